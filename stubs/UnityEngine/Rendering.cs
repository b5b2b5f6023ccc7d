// Stand-in for Unity's rendering types: materials, textures, cameras and resources keep their
// data and the camera math is real; the renderer, GL and Gizmos draw nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAFloat = 20 }
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            Shader s;
            // Any name gives a shader here: one is made on first use and the same one is returned
            // after that. Unity's Find returns null for a shader it does not know.
            if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        public Shader shader;
        public Texture mainTexture;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            values = new Dictionary<string, float>(source.values);
            scales = new Dictionary<string, Vector2>(source.scales);
        }
        protected override Object Copy() { return new Material(this); }

        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetInt(string name, int value) { values[name] = value; }
        public float GetFloat(string name) { float v; return values.TryGetValue(name, out v) ? v : 0; }
        public void SetTextureScale(string name, Vector2 scale) { scales[name] = scale; }
        /// <summary>
        /// Always reports success and sets up nothing, whereas Unity activates the pass for drawing
        /// and can return false.
        /// </summary>
        public bool SetPass(int pass) { return true; }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            // format and mipChain are ignored, so the pixels stay full Color values with no
            // mipmaps.
            Resize(width, height);
        }
        void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }

        /// <summary>Row 0 is the bottom row, as in Unity.</summary>
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
        /// <summary>
        /// Does nothing here, because reads and writes use the same array; in Unity this uploads
        /// the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>The renderer stand-in draws nothing, so the pixels read stay as they are.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        /// <summary>Decodes a PNG or JPEG and takes its size.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                using (var bmp = new Bitmap(new MemoryStream(data)))
                {
                    Resize(bmp.Width, bmp.Height);
                    for (int y = 0; y < bmp.Height; y++)
                    {
                        for (int x = 0; x < bmp.Width; x++)
                        {
                            var c = bmp.GetPixel(x, bmp.Height - 1 - y);
                            pixels[y * width + x] = new Color32(c.R, c.G, c.B, c.A);
                        }
                    }
                }
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public byte[] EncodeToPNG()
        {
            using (var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = pixels[y * width + x];
                        bmp.SetPixel(x, height - 1 - y, System.Drawing.Color.FromArgb(c.a, c.r, c.g, c.b));
                    }
                }
                var ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        /// <summary>
        /// depth is ignored, so no depth buffer is made as in Unity.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Camera : Behaviour
    {
        Matrix4x4? m_projection;
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000;
        public Rect rect = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture;
        public DepthTextureMode depthTextureMode;

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
        }
        public float aspect { get { var r = pixelRect; return r.width / r.height; } }

        /// <summary>Perspective from fieldOfView and the pixel rect until one is set.</summary>
        public Matrix4x4 projectionMatrix
        {
            get { return m_projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
            set { m_projection = value; }
        }

        /// <summary>Camera space looks down -z, as in Unity.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                return Matrix4x4.Scale(new Vector3(1, 1, -1)) *
                    Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            }
        }

        /// <summary>A ray from the near plane through the screen point, in world space.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Rect r = pixelRect;
            float x = 2 * (pos.x - r.x) / r.width - 1;
            float y = 2 * (pos.y - r.y) / r.height - 1;
            Matrix4x4 inv = ClipToWorld();
            Vector3 near = inv.MultiplyPoint(new Vector3(x, y, -1));
            Vector3 far = inv.MultiplyPoint(new Vector3(x, y, 1));
            return new Ray(near, far - near);
        }

        Matrix4x4 m_projectionUsed, m_clipToWorld;
        Vector3 m_positionUsed;
        Quaternion m_rotationUsed;

        /// <summary>The inverse of projection x view, made again only when the pose or projection changes.</summary>
        Matrix4x4 ClipToWorld()
        {
            Matrix4x4 projection = projectionMatrix;
            Vector3 position = transform.position;
            Quaternion rotation = transform.rotation;
            if (!projection.Equals(m_projectionUsed) || !position.Equals(m_positionUsed) || !rotation.Equals(m_rotationUsed))
            {
                m_projectionUsed = projection;
                m_positionUsed = position;
                m_rotationUsed = rotation;
                m_clipToWorld = (projection * worldToCameraMatrix).inverse;
            }
            return m_clipToWorld;
        }

        /// <summary>
        /// Draws nothing, so targetTexture keeps its contents, unlike Unity, which renders the
        /// camera's view.
        /// </summary>
        public void Render() { }
    }

    public static class GL
    {
        public const int LINES = 1;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Vertex(Vector3 v) { }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies nothing and dest keeps its contents, unlike Unity, which draws source into dest
        /// through the material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class Resources
    {
        /// <summary>An asset from the Resources folder shipped beside the scripts; null when missing.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
            string file = Path.Combine(dir, path.Replace('/', Path.DirectorySeparatorChar));
            // Only a Material loads, and only by its .mat file existing: the file is never read,
            // and each call gives a new Material on the Standard shader, named after the last part
            // of the path. Every other type gives null even when its asset is there.
            if (typeof(T) == typeof(Material) && File.Exists(file + ".mat"))
            {
                return new Material(Shader.Find("Standard")) { name = Path.GetFileName(path) } as T;
            }
            return null;
        }
    }
}

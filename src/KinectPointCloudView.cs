/*
 * Renders the Kinect depth frame as a textured surface mesh. Start reads the depth and color frame
 * sizes from KinectManager, builds a grid mesh with one vertex per depth pixel, and gets one
 * camera ray per pixel from DepthMapCamManager. Each Update, unless the static isStop flag is set,
 * puts the user color texture on the material. UpdateMesh then moves every vertex along its ray to
 * the pixel's depth and points its UV at the color pixel that the depth pixel maps to. The
 * triangle buffer is built once and reused, so vertices must stay in row-major depth order.
 */
using System;
using System.IO;
using UnityEngine;

public class KinectPointCloudView : MonoBehaviour
{
    private KinectManager m_kinectManager;

    private Mesh mesh;
    private Vector3[] vertices;
    private Vector2[] uvs;
    private int[] triangles;

    /// <summary>
    /// One ray per depth pixel, indexed y * depthWidth + x like the vertices; UpdateMesh places
    /// each vertex along its ray at the pixel's depth in metres.
    /// </summary>
    private Ray[] camRays;

    public RenderEngine m_renderEngine;

    // Color coords for each depth pixel
    private Vector2[] colorCoords;
    /// <summary>
    /// Raw depth values in millimetres, replaced each frame by GetRawDepthMap and read row-major by
    /// GetAvg.
    /// </summary>
    private ushort[] depthData;

    /// <summary>
    /// With 1, GetAvg reads only the pixel itself, so its result is that pixel's own depth.
    /// </summary>
    private const int SampleSize = 1;

    private int depthWidth;
    private int depthHeight;
    private int colorWidth;
    private int colorHeight;
    private Vector3 colorImageScale = Vector3.one;

    /// <summary>
    /// Static, so setting it anywhere freezes Update on every instance; Start clears it again.
    /// </summary>
    public static bool isStop = false;

    // Use this for initialization

    void Start()
    {
        m_kinectManager = KinectManager.Instance;
        colorImageScale = m_kinectManager.GetColorImageScale();
        depthWidth = m_kinectManager.GetDepthImageWidth();
        depthHeight = m_kinectManager.GetDepthImageHeight();
        colorWidth = m_kinectManager.GetColorImageWidth();
        colorHeight = m_kinectManager.GetColorImageHeight();

        // Must come after colorImageScale is read, because CreateMesh uses it for the initial UVs.
        CreateMesh(depthWidth, depthHeight);
        
        isStop = false;
        
        DepthMapCamManager.SetCameraToKinectCamera();
        // UpdateMesh indexes this array per depth pixel, so it must hold depthWidth * depthHeight
        // rays.
        camRays = DepthMapCamManager.CreateCamRaysForDepthMap();
    }

    // Create the initial mesh
    void CreateMesh(int width, int height)
    {
        mesh = new Mesh();
        // A 32-bit index buffer is needed because one vertex per depth pixel goes far past the
        // 65535 vertices that 16-bit indices reach; for example, a 512 by 424 grid has 217,088
        // vertices.
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        GetComponent<MeshFilter>().sharedMesh = mesh;
        vertices = new Vector3[width * height];
        uvs = new Vector2[width * height];
        // Each inner cell gets two triangles of three indices; for example, a 4 by 3 grid has 3 *
        // 2 cells and 36 indices.
        triangles = new int[6 * ((width - 1) * (height - 1))];

        int triangleIndex = 0;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int currentIndex = y * width + x;
                // The initial UVs spread the grid evenly over the texture; for example, x = 256 of
                // width 512 with scale.x = 1 gives u = 0.5.
                uvs[currentIndex] = new Vector2(colorImageScale.x * x / width, colorImageScale.y * y / height);

                // The last column and last row have no right or lower neighbour, so no cell starts
                // there.
                if (x != width - 1 && y != height - 1)
                {
                    int topLeft = currentIndex;
                    int topRight = topLeft + 1;
                    int bottomLeft = topLeft + width;
                    int bottomRight = bottomLeft + 1;

                    // The two triangles share the topRight to bottomLeft diagonal; the order of
                    // each triple sets the winding, which decides which side of the surface faces
                    // out.
                    triangles[triangleIndex++] = bottomLeft;
                    triangles[triangleIndex++] = topRight;
                    triangles[triangleIndex++] = topLeft;
                    triangles[triangleIndex++] = bottomRight;
                    triangles[triangleIndex++] = topRight;
                    triangles[triangleIndex++] = bottomLeft;
                }
            }
        }

        // All vertices are still at the origin here; real positions arrive with the first
        // UpdateMesh.
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.RecalculateTangents();
        mesh.RecalculateBounds();
    }

    void Update()
    {
        // Check the KinectManager instance
        if (m_kinectManager == null)
        {
            return;
        }

        if (isStop)
        {
            return;
        }


        Material mat = gameObject.GetComponent<Renderer>().material;

        Texture texture = m_kinectManager.GetUsersClrTex();
        mat.mainTexture = texture;
        mat.SetTextureScale("_MainTex", m_kinectManager.GetColorImageScale());
        UpdateMesh();

        if (Input.GetKeyDown(KeyCode.B))
        {
        }

    }

    /// <summary>
    /// If MapDepthFrameToColorCoords returns false, nothing is touched and the mesh keeps the
    /// previous frame's shape.
    /// </summary>
    private void UpdateMesh()
    {
        // Map Depth to Color
        if (m_kinectManager.MapDepthFrameToColorCoords(ref colorCoords))
        {
            // Get the raw depth map
            depthData = m_kinectManager.GetRawDepthMap();

            for (int y = 0; y < depthHeight; ++y)
            {
                for (int x = 0; x < depthWidth; ++x)
                {
                    int currentIndex = y * depthWidth + x;
                    // The depth is in metres, as RayToVector3 receives it.
                    float depth = GetAvg(depthData, x, y);

                    vertices[currentIndex] = DepthMapCamManager.RayToVector3(camRays[currentIndex], depth);

                    // UVs
                    Vector2 cc = colorCoords[y * depthWidth + x];
                    // Mapped color pixel coordinates are normalised by the color frame size; for
                    // example, cc = (960, 540) on a 1920 by 1080 frame with scale (1, 1) gives UV
                    // (0.5, 0.5).
                    uvs[currentIndex] = new Vector2(colorImageScale.x * cc.x / colorWidth, colorImageScale.y * cc.y / colorHeight);
                }
            }

            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
        }
    }

    // Calculate the depth average of the given pixel's neighborhood (SampleSize x SampleSize)
    // SampleSize: the size of the neighborhood
    private float GetAvg(ushort[] depthData, int x, int y)
    {
        // For example, a raw value of 1200 returns 1.2, and a raw 0 counts as 4500 and returns
        // 4.5.
        float Avg = 0;

        for (int i = y; i < y + SampleSize; ++i)
        {
            for (int j = x; j < x + SampleSize; ++j)
            {
                int index = i * depthWidth + j;

                // If depth is 0, set it to 4.5m
                if (depthData[index] == 0)
                {
                    Avg += 4500;
                }
                else
                {
                    Avg += depthData[index];
                }

            }
        }

        // Convert millimetres to metres
        return Avg / 1000f;
    }

    /// <summary>
    /// PNG-encodes the texture; with no path it writes into Application.dataPath under a name of
    /// "Img" plus the current timestamp, and repeats the write until File.Exists reports the file.
    /// </summary>
    public void SaveImg(Texture2D img, string path = null)
    {
        Byte[] texByte = img.EncodeToPNG();
        string savePath = (path == null) ? Application.dataPath + "/Img" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png" : path;
        while (!File.Exists(savePath))
        {
            File.WriteAllBytes(savePath, texByte);
        }
    }

    /// <summary>
    /// Maps pixel (i, j) to (width - 1 - i, height - 1 - j), a half turn; for example, in a 4 by 2
    /// texture (0, 0) goes to (3, 1). Apply uploads the pixels before returning.
    /// </summary>
    Texture2D FlipTexture(Texture2D original)
    {
        Texture2D flipped = new Texture2D(original.width, original.height);
        int xN = original.width;
        int yN = original.height;

        for (int i = 0; i < xN; i++)
        {
            for (int j = 0; j < yN; j++)
            {
                flipped.SetPixel(xN - i - 1, yN - j - 1, original.GetPixel(i, j));
            }
        }
        flipped.Apply();

        return flipped;
    }

    /// <summary>
    /// Writes each normal's components directly as colour channels, with z negated and rows flipped
    /// so that y = 0 lands on the texture's top row.
    /// </summary>
    Texture2D NormalsToTexture2D(Vector3[] normals, int width, int height)
    {
        Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                Vector3 normal = normals[y * width + x];
                result.SetPixel(x, height - y - 1, new Color(normal.x, normal.y, -normal.z, 1f));
            }
        }

        return result;
    }

    /// <summary>
    /// Scales x and y by 2 * fs, subtracts fs, sets z to 1, then rescales by g = 2 / |nn|²; for
    /// example, norm = (0.5, 0.5, 0) gives nn = (0, 0, 1), g = 2 and the result (0, 0, 1).
    /// </summary>
    Vector3 DecodeViewNormalStereo(Vector3 norm)
    {
        float fs = 1.7777f;
        Vector3 nn = Vector3.Scale(norm, new Vector3(2.0f * fs, 2.0f * fs, 0.0f)) + new Vector3(-fs, -fs, 1.0f);
        float g = 2.0f / Vector3.Dot(nn, nn);

        return new Vector3(nn.x * g, nn.y * g, g - 1.0f);
    }

}

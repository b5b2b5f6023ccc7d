/*
 * Turns each Kinect depth frame into a textured grid mesh whose vertices sit at the measured depth
 * along per-pixel camera rays. Start reads the frame sizes and builds a fixed triangle grid. It
 * then switches DepthMapCamManager to the Kinect setup and takes its ray array. That array shares
 * indices with the vertices, so KinectManager must report the same 512x424 depth size
 * DepthMapCamManager uses. Unless stopped, each Update assigns the users' color texture and, when
 * color mapping succeeds, rewrites vertex positions and UVs and recomputes normals and bounds.
 */
using UnityEngine;



public class KinectDepthMeshViewer : MonoBehaviour

{
    private KinectManager m_kinectManager;
    Mesh mesh;
    Vector3[] vertices;
    Vector2[] uvs;
    int[] triangles;

    Ray[] camRays;

    public RenderEngine m_renderEngine;

    #region DepthMap

    private Vector3 colorImageScale = Vector3.one;

    private Vector2[] colorCoords;

    private ushort[] depthData;

    /// <summary>
    /// Side of the square block GetAvg reads for each vertex; at 1, each vertex uses only its own
    /// pixel.
    /// </summary>
    const int SampleSize = 1;

    private int depthWidth;
    private int depthHeight;
    private int colorWidth;
    private int colorHeight;
    #endregion

    // Use this for initialization

    public static bool isStop = false;
    void Start()

    {

        m_kinectManager = KinectManager.Instance;
        colorImageScale = m_kinectManager.GetColorImageScale();

        depthWidth = m_kinectManager.GetDepthImageWidth();
        depthHeight = m_kinectManager.GetDepthImageHeight();
        colorWidth = m_kinectManager.GetColorImageWidth();
        colorHeight = m_kinectManager.GetColorImageHeight();
        CreateMesh(depthWidth, depthHeight);
        DepthMapCamManager.SetCameraToKinectCamera();
        camRays = DepthMapCamManager.CreateCamRaysForDepthMap();
        
        isStop = false;
    }


    /// <summary>
    /// Builds the grid topology once: width*height vertices and two triangles per cell. At 512x424
    /// that is 217,088 vertices, more than the 65,535 that 16-bit indices can address, which is why
    /// UInt32 is set.
    /// </summary>
    public void CreateMesh(int width, int height)

    {

        mesh = new Mesh();
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        GetComponent<MeshFilter>().sharedMesh = mesh;

        vertices = new Vector3[width * height];
        uvs = new Vector2[width * height];


        // Six indices per cell; for 512x424 that is 511*423*6 = 1,296,918.
        triangles = new int[6 * ((width - 1) * (height - 1))];
        int triangleIndex = 0;

        for (int y = 0; y < height; y++)

        {
            for (int x = 0; x < width; x++)

            {
                // 用的是texture的uv
                int i = y * width + x;

                // Initial UVs spread evenly over the texture; UpdateMesh replaces them with mapped
                // color coordinates.
                uvs[i] = new Vector2((colorImageScale.x * x) / width, (colorImageScale.y * y) / height);

                // The last column and last row have no cell to their right or below, so they start
                // no triangles.
                if (x != (width - 1) && y != (height - 1))

                {
                    int topLeft = i;
                    int topRight = topLeft + 1;
                    int bottomLeft = topLeft + width;
                    int bottomRight = bottomLeft + 1;

                    // Each cell is split along the bottomLeft–topRight diagonal, and the winding
                    // order decides which face points toward the camera.
                    triangles[triangleIndex++] = bottomLeft;
                    triangles[triangleIndex++] = topRight;
                    triangles[triangleIndex++] = topLeft;
                    triangles[triangleIndex++] = bottomRight;
                    triangles[triangleIndex++] = topRight;
                    triangles[triangleIndex++] = bottomLeft;
                }
            }

        }

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;

        mesh.RecalculateNormals();
        mesh.RecalculateTangents();
        mesh.RecalculateBounds();
    }

    void Update()

    {
        if (m_kinectManager == null)

            return;

        if (isStop)
        {
            return;
        }

        //----change color texture

        Material material = this.gameObject.GetComponent<Renderer>().material;
        // Renderer.material returns this renderer's own material instance; the texture and its
        // scale are reassigned every frame.
        Texture tx = m_kinectManager.GetUsersClrTex();
        material.mainTexture = tx;
        material.SetTextureScale("_MainTex", m_kinectManager.GetColorImageScale());

        UpdateMesh();

        if (Input.GetKeyDown(KeyCode.B))
        {
        }
    }

    private void UpdateMesh()
    {
        // The mesh changes only when KinectManager fills the depth-to-color coordinate array;
        // otherwise the previous shape stays.
        if (m_kinectManager.MapDepthFrameToColorCoords(ref colorCoords))
        {
            depthData = m_kinectManager.GetRawDepthMap();
            for (int y = 0; y < depthHeight; y++)
            {
                for (int x = 0; x < depthWidth; x++)
                {
                    int idx = y * depthWidth + x;
                    // targetZ is compared with camCenter.z inside RayToVector3, so it is treated
                    // as a world z.
                    float targetZ = GetAvg(depthData, x, y);
                    vertices[idx] = DepthMapCamManager.RayToVector3(camRays[idx], targetZ);

                    Vector2 cc = colorCoords[y * depthWidth + x];
                    // The UV is the mapped color pixel divided by the color frame size, times the
                    // scale; for example cc=(960, 540) on 1920x1080 with scale (1, 1) gives (0.5,
                    // 0.5).
                    uvs[idx] = new Vector2((colorImageScale.x * cc.x) / colorWidth, (colorImageScale.y * cc.y) / colorHeight);
                }
            }

            // 用mesh络上网格
            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.triangles = triangles;

            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
        }
    }

    /// <summary>
    /// Sums the raw values of the SampleSize-square block that starts at (x, y), counting each zero
    /// reading as 4500, then divides the sum by 1000. With SampleSize 1, a reading of 2000 gives
    /// 2.0 and a zero gives 4.5.
    /// </summary>
    private float GetAvg(ushort[] depthData, int x, int y){
        float z = 0;
        for (int i = y; i < y + SampleSize; i++) // height 
            for (int j = x; j < x + SampleSize; j++) // width
            {
                int idx = i * depthWidth + j;
                z += (depthData[idx] == 0) ? 4500 : depthData[idx];
            }
        return z / 1000.0f;
    }

    /// <summary>
    /// Encodes the image as PNG. Without a path, the file is named after the current local time
    /// under Application.dataPath. The write repeats until File.Exists reports the file.
    /// </summary>
    public void SaveImg(Texture2D img, string path = null)
    {
        byte[] bytes = img.EncodeToPNG();
        string path_ = (path == null) ? Application.dataPath + "/Img" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png" : path;
        while (!System.IO.File.Exists(path_))
        {
            System.IO.File.WriteAllBytes(path_, bytes);
        }

    }

    /// <summary>
    /// Mirrors both axes, which is a 180° rotation: pixel (0,0) lands at (width-1, height-1). The
    /// new texture uses Unity's default format.
    /// </summary>
    private Texture2D FlipTexture(Texture2D original)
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
    /// Writes normal components straight into RGBA with z negated and rows flipped, so normal row 0
    /// lands on the top image row; RGBA32 holds 0..1, so negative components are stored as 0.
    /// </summary>
    private Texture2D NormalsToTexture2D(Vector3[] normals, int width, int height)
    {
        Texture2D img = new Texture2D(width, height, TextureFormat.RGBA32, false);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                Vector3 normal = normals[y * width + x];
                img.SetPixel(x, height - y - 1, new Color(normal.x, normal.y, -normal.z, 1));
            }
        }

        return img;
    }

    /// <summary>
    /// Decodes a stereographically encoded normal. x and y are first stretched from 0..1 to
    /// -kScale..kScale, and the input z is ignored. For example, (0.5, 0.5, any) gives nn=(0,0,1)
    /// and g=2, so the result is (0,0,1).
    /// </summary>
    private Vector3 DecodeViewNormalStereo(Vector3 norm)
    {
        float kScale = 1.7777f;
        Vector3 nn = Vector3.Scale(norm, new Vector3(2 * kScale, 2 * kScale, 0)) + new Vector3(-kScale, -kScale, 1);
        float g = 2.0f / Vector3.Dot(nn, nn);

        return new Vector3(nn.x * g, nn.y * g, g - 1);
    }
}

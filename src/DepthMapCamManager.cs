/*
 * Places the scene camera over a depth-map-sized area of the screen and converts depth-map pixels
 * into camera rays and world points. All of its state is static. Awake caches the Camera and its
 * position. One of the SetCameraTo... methods must then run to fill the depth and color sizes and
 * set the viewport before any rays are built. CreateCamRaysForDepthMap builds one ray per depth
 * pixel through CamPointToRay. RayToVector3 and Proj2WorldWithZ then follow a ray from the stored
 * camera position until it reaches a requested world z. Each SetCameraTo... call returns early
 * when that camera type is already active.
 */
using UnityEngine;

public class DepthMapCamManager : MonoBehaviour {

    /// <summary>
    /// Depth and color frame sizes in pixels for each sensor; each SetCameraTo... method copies one
    /// set into the private size fields below.
    /// </summary>
    public static int KinectDepthWidth = 512;
    public static int KinectDepthHeight = 424;
    public static int KinectColorWidth = 1920;
    public static int KinectColorHeight = 1080;

    /// <summary>
    /// The Vi depth size is taller than it is wide, so SetCamera produces a portrait viewport for
    /// it.
    /// </summary>
    public static int ViDepthWidth = 480;
    public static int ViDepthHeight = 640;
    public static int ViColorWidth = 480;
    public static int ViColorHeight = 640;

    #region Singleton
    /// <summary>
    /// Every static method here reads this; it is null until Awake runs on the object carrying the
    /// Camera, so any conversion called earlier fails on a null reference.
    /// </summary>
    public static Camera cam;
    /// <summary>
    /// Captured once in Awake, so later camera moves are not reflected, yet RayToVector3 and
    /// CameraRay measure from this point.
    /// </summary>
    public static Vector3 camCenter;
    #endregion


    /// <summary>
    /// Pixel offset of the viewport's lower-left corner on screen; Camera2Screen adds it to turn
    /// depth-map coordinates into screen coordinates.
    /// </summary>
    public static Vector2 camPositionInScreen;

    private static int depthWidth;
    private static int depthHeight;

    private static int colorWidth;
    private static int colorHeight;

    enum CameraType
    {
        Default,
        Kinect,
        Vi
    }

    /// <summary>
    /// Set to Default in Awake, so the first call to either SetCameraTo... method does its work.
    /// </summary>
    private static CameraType m_cameraType;


    void Awake()
    {
        cam = GetComponent<Camera>();
        camCenter = cam.transform.position;
        m_cameraType = CameraType.Default;
    }

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Copies the Kinect sizes and refits the viewport, and records the type last so a repeated
    /// call is skipped; callers that need the rays call CreateCamRaysForDepthMap again themselves,
    /// as KinectDepthMeshViewer does.
    /// </summary>
    public static void SetCameraToKinectCamera()
    {
        if (m_cameraType == CameraType.Kinect) return;

        depthWidth = KinectDepthWidth;
        depthHeight = KinectDepthHeight;
        colorWidth = KinectColorWidth;
        colorHeight = KinectColorHeight;

        SetCamera();
        CreateCamRaysForDepthMap();

        m_cameraType = CameraType.Kinect;
    }

    /// <summary>
    /// Reads fx, fy, cx and cy from an OpenCV-style intrinsic matrix. It builds a Unity perspective
    /// matrix with vertical field of view 2·atan(cy/fy), aspect cx/cy, near 0.1 and far 1000, which
    /// treats cx and cy as half the image size. With the Vi intrinsics, cy=311.67 and fy=508.30
    /// give about 31.5° per half, so fov_y is about 63°, and the aspect is 237.65/311.67 ≈ 0.76.
    /// </summary>
    public static Matrix4x4 OpenCVCameraParam2UnityCamera(Matrix4x4 m)
    {
        float fx = m[0, 0];
        float fy = m[1, 1];
        float cx = m[0, 2];
        float cy = m[1, 2];

        float fov_x = 2 * Mathf.Rad2Deg * Mathf.Atan2(cx, fx);
        float fov_y = 2 * Mathf.Rad2Deg * Mathf.Atan2(cy, fy);

        Matrix4x4 new_matrix = Matrix4x4.Perspective(fov_y, cx/cy, 0.1f, 1000.0f);

        m[0, 0] = m[0, 0] / 1000.0f;
        m[1, 1] = m[1, 1] / 1000.0f;
        m[0, 2] = m[0, 2] / 1000.0f;
        m[1, 2] = m[1, 2] / 1000.0f;
        m.SetColumn(2, -1 * m.GetColumn(2));

        return new_matrix;
    }

    /// <summary>
    /// Like the Kinect switch, but it also replaces the camera's projection with one built from
    /// fixed intrinsics, and Unity keeps that matrix until it is reset. The viewport and projection
    /// are both set before the rays are built, because ScreenPointToRay depends on each.
    /// </summary>
    public static void SetCameraToViCamera()
    {
        if (m_cameraType == CameraType.Vi) return;

        depthWidth = ViDepthWidth;
        depthHeight = ViDepthHeight;
        colorWidth = ViColorWidth;
        colorHeight = ViColorHeight;

        SetCamera();

        float near = 1000.0f; // 设置为同眼睛间距相同比较好
        float far = 0.3f;
        float tmp2 = -(2 * near * far) / (near - far);
        // The constructor arguments are columns: fx and fy sit on the diagonal of the first two,
        // and the third column holds cx and cy in rows 0 and 1, which is where
        // OpenCVCameraParam2UnityCamera reads them.
        Matrix4x4 depthIntrinsicParam = new Matrix4x4(
         new Vector4(508.9845f, 0.0f, 0f, 0.0f),
         new Vector4(0.0f, 508.30273f, 0f, 0.0f),
         new Vector4(237.65138f, 311.67126f, 1f, 1f),
         new Vector4(0.0f, 0f, tmp2, 0.0f)
        );
        cam.projectionMatrix = OpenCVCameraParam2UnityCamera(depthIntrinsicParam);



        CreateCamRaysForDepthMap();

        m_cameraType = CameraType.Vi;

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// 设置摄像机属性，以匹配DepthMap尺寸（假设DepthMap与原始窗口为居中关系）
    /// </summary>
    static void SetCamera()
    {
        // Centers the depth map on screen in normalized viewport units. For example, a 1920x1080
        // screen with the 512x424 Kinect map gives x=(1920-512)/2/1920 ≈ 0.367,
        // y=(1080-424)/2/1080 ≈ 0.304, width ≈ 0.267 and height ≈ 0.393. If the screen is smaller
        // than the map, the offsets become negative.
        float topLeftCoordX = (Screen.width - depthWidth) / 2.0f / Screen.width;
        float topLeftCoordY = (Screen.height - depthHeight) / 2.0f / Screen.height; 

        float width = depthWidth / (float)Screen.width;
        float height = depthHeight / (float)Screen.height;
        cam.rect = new Rect(topLeftCoordX, topLeftCoordY, width, height);  // 将镜头层放置于depthmap位置（空出状态栏）
        // Turns the same corner back into pixels (704, 328 in the example above) for
        // Camera2Screen.
        camPositionInScreen = new Vector2(topLeftCoordX * Screen.width, topLeftCoordY * Screen.height);
    }

    // 创建从相机出发到达DepthMap每个像素的射线
    public static Ray[] CreateCamRaysForDepthMap()
    {
        // Holds one ray per depth pixel in row-major order at index y*depthWidth+x; before any
        // SetCameraTo... call the sizes are zero and the array is empty.
        Ray[] ret = new Ray[depthHeight * depthWidth];
        for (int y = 0; y < depthHeight; y++)
        {
            for (int x = 0; x < depthWidth; x++)
            {
                int idx = y * depthWidth + x;
                // Both axes are mirrored, so index 0 gets the ray through viewport pixel
                // (depthWidth-1, depthHeight-1).
                ret[idx] = CamPointToRay(depthWidth - x - 1, depthHeight - y - 1); // 人像是相对屏幕翻转的
            }
        }
        return ret;
    }

    // 相机坐标转屏幕坐标
    public static Vector2 Camera2Screen(Vector2 v2)
    {
        return v2 + camPositionInScreen;
    }

    // 将相机坐标点转化为空间中的射线
    public static Ray CamPointToRay(float x, float y)
    {
        // Depth-map pixels are shifted into whole-screen pixels first, because ScreenPointToRay
        // works in screen coordinates.
        return cam.ScreenPointToRay(Camera2Screen(new Vector2(x,y)));
    }

    // 从摄像机出发的射线 (射线，深度信息）
    public static Vector3 RayToVector3(Ray r, float z)
    {
        // Scales the ray direction so that its z change equals z minus the camera's z, starting
        // from camCenter rather than the ray's own origin. For example, a camera at z=0 with
        // direction (0.1, 0, 0.5) and z=2 gives k=4 and the point (0.4, 0, 2). A direction with
        // zero z divides by zero.
        Vector3 dir = r.direction;  // 射线的方向
        float deltaZ = z - camCenter.z;
        float k = deltaZ / dir.z;    // 常数（从相机出发，射线的方向与xyz轴延伸的关系）
        Vector3 ret = camCenter + dir * k;      // （从相机出发，射线贯穿到景象平面时的xyz轴位置）

        return ret;
    }

    // 将屏幕坐标与带有深度信息的图转换成世界坐标
    public static Vector3 Proj2WorldWithZ(Vector3 xyz)
    {
        // xyz.x and xyz.y are depth-map pixels and xyz.z is a world z; unlike
        // CreateCamRaysForDepthMap, no mirroring is applied here.
        Ray r = cam.ScreenPointToRay(Camera2Screen(new Vector2(xyz.x, xyz.y)));
        return RayToVector3(r, xyz.z);
    }

    public static Vector3[] Proj2WorldWithZs(Vector3[] xyzs)
    {
        // The output keeps the input's order and length; an empty input gives an empty array.
        Vector3[] rets = new Vector3[xyzs.Length];
        for (int i = 0; i < xyzs.Length; i++)
        {
            rets[i] = Proj2WorldWithZ(xyzs[i]);
        }
        return rets;
    }

    // 世界坐标转屏幕坐标
    public Vector2 VertexToScreen(Vector3 v)
    {
        // Returns Vector2.zero for any input, as does VectexToDepthMap below.
        return Vector2.zero;
    }

    public Vector2 VectexToDepthMap(Vector3 v)
    {
        return Vector2.zero;
    }

    public static Ray CameraRay(Vector3 v)
    {
        // Unity's Ray constructor normalizes the direction; if v equals camCenter, the direction
        // is zero.
        return new Ray(camCenter, v - camCenter);
    }

}

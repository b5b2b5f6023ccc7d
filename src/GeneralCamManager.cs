/*
 * Replaces the attached camera's projection with one built from pinhole intrinsics for a 1920×1080
 * image. It also provides static helpers that turn pixel coordinates into rays and into world
 * points on a chosen z plane. Start must run before the helpers, since it sets cam, the image size
 * and camCenter, which they read. camCenter keeps the position the camera had in Start.
 */
using UnityEngine;

public class GeneralCamManager : MonoBehaviour
{
    public static Camera cam;
    public static Vector3 camCenter;
    
    static int camH;
    static int camW;
    // Use this for initialization
    void Start()
    {
        cam = GetComponent<Camera>();

        float fx = 1073.5707f;
        float fy = 1072.2777f;
        float cx = 968.5255f;
        float cy = 560.80853f;
        int width = 1920;
        int height = 1080;
        GeneralCamManager.cam.projectionMatrix = LoadProjectionMatrix(width, height, fx, fy, cx, cy, GeneralCamManager.cam);
        camW = width;
        camH = height;
        camCenter = cam.transform.position;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// Converts the intrinsics into frustum bounds on the near plane. For example, with near 0.3,
    /// left = 0.3 × -968.53 / 1073.57 ≈ -0.271 and right ≈ 0.266. bottom comes out positive and top
    /// negative.
    /// </summary>
    Matrix4x4 LoadProjectionMatrix(int pixelW, int pixelH, float fx, float fy,
        float cx, float cy, Camera _mainCamera)
    {
        float near = _mainCamera.nearClipPlane;
        float far = _mainCamera.farClipPlane;

        Matrix4x4 proj = MakeFrustumMatrix(near * (-cx) / fx,
            near * (pixelW - cx) / fx,
            near * (cy) / fy,
            near * (cy - pixelH) / fy,
            near, far);
        return proj;
    }

    Matrix4x4 MakeFrustumMatrix(float left, float right, float bottom, float top,
    float zNear, float zFar)
    {
        // A new Matrix4x4 is all zeros, so [3,3] stays 0 as a perspective matrix needs. The
        // indexer is [row, column].
        var result_t = new Matrix4x4();
        var a = 2 * zNear / (right - left);
        var b = 2 * zNear / (top - bottom);
        var c = (right + left) / (right - left);
        var d = (top + bottom) / (top - bottom);
        var e = -(zFar + zNear) / (zFar - zNear);
        var f = -(2 * zFar * zNear) / (zFar - zNear);
        result_t[0, 0] = a;
        result_t[1, 1] = b;
        result_t[0, 2] = c;
        result_t[1, 2] = d;
        result_t[2, 2] = e;
        result_t[3, 2] = -1;
        result_t[2, 3] = f;

        // Negating row 1 gives the same matrix as a standard frustum whose bottom and top are
        // swapped, so pixel rows that grow downward map to up on screen.
        var x = new Matrix4x4();
        x[0, 0] = 1; x[1, 1] = -1; x[2, 2] = 1; x[3, 3] = 1;
        return x*result_t;
    }

    public static Ray[] CreateCamRaysForDepthMap()
    {
        // Builds one ray per pixel in row-major order, with id = y × width + x, and samples the
        // pixel mirrored on both axes, so id 0 uses pixel (1919, 1079). If Start has not run, the
        // array is empty.
        Ray[] _camRays = new Ray[camH * camW];
        for (int _y = 0; _y < camH; _y++)
        {
            for (int _x = 0; _x < camW; _x++)
            {
                int _id = _y * camW + _x;
                _camRays[_id] = GeneralCamManager.CamPointToRay(camW - _x - 1, camH - _y - 1);
            }
        }
        return _camRays;
    }
    public static Vector2 Camera2Screen(Vector2 v2)
    {
        return v2;
    }
    public static Ray CamPointToRay(float x, float y)
    {
        return GeneralCamManager.cam.ScreenPointToRay(Camera2Screen(new Vector2(x, y)));
    }

    //from camera to vertex
    public static Vector3 RayToVector3(Ray r, float z)
    {
        // Intersects the ray from camCenter with the plane at world z. The scale is (z -
        // camCenter.z) / direction.z; for example, camCenter.z 0, z 2 and direction.z 0.5 give 4.
        // A direction with z = 0 divides by zero.
        float distance = z - camCenter.z;
        float x_bili = distance / r.direction.z;
        return camCenter + r.direction * x_bili;
    }

    public static Vector3 Proj2WorldWithZ(Vector3 xyz)
    {
        // x and y are pixel coordinates and z is the world z of the target plane.
        var r = cam.ScreenPointToRay(Camera2Screen(new Vector2(xyz.x, xyz.y)));
        return RayToVector3(r, xyz.z);
    }
    public static Vector3[] Proj2WorldWithZs(Vector3[] xyzs)
    {
        Vector3[] wxyzs = new Vector3[xyzs.Length];
        for (int i = 0; i < xyzs.Length; i++)
        {
            wxyzs[i] = Proj2WorldWithZ(xyzs[i]);
        }
        return wxyzs;
    }

    public Vector2 VertexToScreen(Vector3 v)
    {
        return Vector2.zero;
    }

    public Vector2 VectexToDepthMap(Vector3 v)
    {
        return Vector2.zero;
       
    }
    //screen to world space
    public static Ray CameraRay(Vector3 v)
    {
        return new Ray(
            camCenter,
            v-camCenter
        );
    }
    

}

/*
 * On each physics step with at most one tracked user, reads the first user's 25 joints as
 * depth-map overlay positions and converts them to world points through DepthMapCamManager. The
 * results go into static arrays, so other scripts can read them without a reference. isStop halts
 * updates, and isUser records whether user 0 is detected.
 */
using UnityEngine;

public class KinectJointViewer : MonoBehaviour {
    private KinectManager m_kinectManager;
    private DepthMapCamManager m_DepthMapCamManager;
    int jointCount = 25;

    public static Vector3[] jointsImage;
    public static Vector3[] joints;
    public static int userCount;

    public static bool isUser = false;
    public static bool isStop = false;
  
    // Use this for initialization
    void Start()
    {
        joints = new Vector3[jointCount];
        jointsImage = new Vector3[jointCount];

        m_kinectManager = KinectManager.Instance;

        m_DepthMapCamManager = GetComponent<DepthMapCamManager>();
    }
    
    void FixedUpdate()
    {
        // Start may have found no instance, so this retries on every step until one appears.
        if (m_kinectManager == null)
        {
            m_kinectManager = KinectManager.Instance;
        }

        if (m_kinectManager == null)
        {
            return;
        }

        // stop flag 
        if (isStop)
        {
            return;
        }

        if (m_kinectManager.GetUsersCount() > 1) // 多人不操作
        {
            return;
        }

        LoadKinectJointData();

        isUser = m_kinectManager.IsUserDetected(0);
    }

    private void LoadKinectJointData()
    {
        if (!m_kinectManager.IsUserDetected(0))
        {
            return;
        }

        long userId = m_kinectManager.GetUserIdByIndex(0);

        for (int joint = 0; joint < jointCount; joint++)
        {
            // The overlay rect spans the Kinect depth size in pixels, so x and y match what
            // Proj2WorldWithZ expects, and it treats the returned z as the target world z.
            jointsImage[joint] = m_kinectManager.GetJointPosDepthOverlay(userId, joint, DepthMapCamManager.cam,
                    new Rect(0f, 0f, DepthMapCamManager.KinectDepthWidth, DepthMapCamManager.KinectDepthHeight));

            joints[joint] = DepthMapCamManager.Proj2WorldWithZ(jointsImage[joint]);
        }
    }

    void OnDrawGizmos()
    {
        if (joints == null)
        {
            return;
        }
    }
}

/*
 * Poses a rigged hand model with an arm bone to match 3D keypoints loaded per frame. Awake gathers
 * the 23 joint objects by child name into keypoints and records the model's starting transform.
 * RefeshHand turns a frame name into hand and arm file paths and reloads the global
 * rotation-translation matrix from an OpenCV XML file. It then loads both point files, mapped
 * through that matrix's inverse with x mirrored, and calls FitRotation and then FitRotation_arm.
 * The matrix must be loaded before the point loaders run, because they read m_GlobalRt. Other
 * methods read whole folders of 3D or 2D keypoints, list files, average points and build
 * axis-angle matrices.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Xml;
using System.IO;
using UnityEngine.UI;


public class MoveSkeletonPerFrame : MonoBehaviour
{
    public InputField IF_PathGlobalRT;
    public InputField IF_PathSkeleton;
    public Button Button_BeginMove;
    public RenderEngine m_renderEngine;

    private string globalRT_path;
    public HandType m_handType;
    private string m_handDataPath_2d;
    /// <summary>
    /// Folder of per-frame keypoint files. RefeshHand expects a left or right subfolder matching
    /// m_handType, plus an arm subfolder. The skeleton input field overwrites this value.
    /// </summary>
    private string m_handDataPath_3d = filePath.DomeImagePath + "Dome_salsa\\Skeleton";

    /// <summary>
    /// Joint objects indexed like the keypoint files: 0 root, 1–4 thumb, 5–8 index, 9–12 middle,
    /// 13–16 ring, 17–20 pinky, 21–22 wrist1 and wrist2.
    /// </summary>
    [HideInInspector]
    public GameObject[] keypoints;

    private GameObject avater;
    private List<Vector3> curMovement;
    private List<Vector3> bodyMovement;
    public static List<List<Detection>> movement_2d;
    private Dictionary<string, int> FrameIds = new Dictionary<string, int>();
    /// <summary>
    /// Filled in Awake with the first joint of the index, middle, ring and pinky fingers.
    /// </summary>
    GameObject[] fingerend = new GameObject[4];

    /// <summary>
    /// Transform of this GameObject, captured at the end of Awake and restored by ResetHand before
    /// every fit.
    /// </summary>
    private Vector3 avater_position;
    private Quaternion avater_rotation;
    private Vector3 avater_scale;

    public enum HandType
    {
        left,
        right
    };

    /// <summary>
    /// Number of landmark lines read for each detection block in LoadKeypoints2d.
    /// </summary>
    public static int keypoint_count = 22;
    /// <summary>
    /// Loop counter of the bone loop in FitRotation, kept as a field.
    /// </summary>
    int kp = 0;
    int frameid;
    String framename = "0000000";
    float deltatime;

    public static bool moved;

    /// <summary>
    /// Set by LoadGlobalRT; the per-frame loaders apply its inverse to every point.
    /// </summary>
    Matrix4x4 m_GlobalRt;

    // Use this for initialization
    void Awake()
    {
        globalRT_path = filePath.DomeImagePath + "Dome_salsa\\xml\\global_RTI.xml";

        IF_PathGlobalRT.onValueChanged.AddListener(Action_PathGlobalRT);
        IF_PathSkeleton.onValueChanged.AddListener(Action_PathSkeleton);
        Button_BeginMove.onClick.AddListener(Action_BeginMoveHand);

        IF_PathGlobalRT.text = globalRT_path;
        IF_PathSkeleton.text = filePath.DomeImagePath + "Dome_salsa\\Skeleton";
        frameid = Math.Max(0, FramePlayer.curFrameId);

        avater = gameObject;
        // Transform.Find returns null for a missing child, so .gameObject throws and Awake stops
        // for a model that lacks any finger joint.
        GameObject root = avater.transform.Find("root").gameObject;
        keypoints = new GameObject[23];

        keypoints[0] = root;////root

        keypoints[1] = root.transform.Find("thumb1").gameObject;
        keypoints[2] = keypoints[1].transform.Find("thumb2").gameObject;
        keypoints[3] = keypoints[2].transform.Find("thumb3").gameObject;
        keypoints[4] = keypoints[3].transform.Find("thumb4").gameObject;
        fingerend[0] = root.transform.Find("index1").gameObject;

        keypoints[5] = root.transform.Find("index1").gameObject;
        keypoints[6] = keypoints[5].transform.Find("index2").gameObject;
        keypoints[7] = keypoints[6].transform.Find("index3").gameObject;
        keypoints[8] = keypoints[7].transform.Find("index4").gameObject;
        fingerend[1] = root.transform.Find("middle1").gameObject;

        keypoints[9] = root.transform.Find("middle1").gameObject;
        keypoints[10] = keypoints[9].transform.Find("middle2").gameObject;
        keypoints[11] = keypoints[10].transform.Find("middle3").gameObject;
        keypoints[12] = keypoints[11].transform.Find("middle4").gameObject;
        fingerend[2] = root.transform.Find("ring1").gameObject;

        keypoints[13] = root.transform.Find("ring1").gameObject;
        keypoints[14] = keypoints[13].transform.Find("ring2").gameObject;
        keypoints[15] = keypoints[14].transform.Find("ring3").gameObject;
        keypoints[16] = keypoints[15].transform.Find("ring4").gameObject;
        fingerend[3] = root.transform.Find("pinky1").gameObject;

        keypoints[17] = root.transform.Find("pinky1").gameObject;
        keypoints[18] = keypoints[17].transform.Find("pinky2").gameObject;
        keypoints[19] = keypoints[18].transform.Find("pinky3").gameObject;
        keypoints[20] = keypoints[19].transform.Find("pinky4").gameObject;

        try
        {
            // The wrist joints fail the same way, but the error is logged first and then rethrown,
            // so Awake still aborts and the starting transform below is never recorded.
            keypoints[21] = root.transform.Find("wrist1").gameObject;
            keypoints[22] = keypoints[21].transform.Find("wrist2").gameObject;
        }
        catch (Exception)
        {
            Debug.Log("This is not a hand model with arm");
            throw;
        }

        avater_position = avater.transform.position;
        avater_rotation = avater.transform.rotation;
        avater_scale = avater.transform.localScale;
    }

    // Update is called once per frame
    void Update()
    {

    }

    void Action_BeginMoveHand()
    {
        LoadGlobalRT();
    }

    void Action_PathGlobalRT(string s)
    {
        globalRT_path = s;
    }

    void Action_PathSkeleton(string s)
    {
        m_handDataPath_3d = s;
    }


    public void RefeshHand(string name)
    {
        // int.Parse drops leading zeros: name 0000012 gives right\12.txt for a right hand and
        // arm\12.txt. A non-numeric name throws.
        string path = m_handDataPath_3d + "\\" + m_handType.ToString() + "\\" + int.Parse(name) + ".txt";
        string pathArm = m_handDataPath_3d + "\\arm\\" + int.Parse(name) + ".txt";

        // The matrix is reloaded first because both loaders below transform points with it.
        // FitRotation_arm must follow FitRotation because it reads the root that FitRotation
        // places.
        LoadGlobalRT();

        curMovement = LoadKeypoints_perframe(path);
        bodyMovement = LoadArmKeypoints_perframe(pathArm);

        FitRotation();
        FitRotation_arm();
    }

    void ResetHand()
    {
        avater.transform.position = avater_position;
        avater.transform.rotation = avater_rotation;
        avater.transform.localScale = avater_scale;
    }

    public void LoadGlobalRT(string s = null)
    {
        // A null argument keeps the path last set from the input field.
        globalRT_path = s == null ? globalRT_path : s;
        m_GlobalRt = GetGlobalRT(globalRT_path);
    }

    public void FitRotation()
    {
        // Starting from the Awake pose on each call keeps the rotations below from compounding
        // across frames.
        ResetHand();

        //change the size of the 3d model

        float ratio1 = Vector3.Distance(curMovement[0], curMovement[1]) / Vector3.Distance(keypoints[0].transform.position, keypoints[1].transform.position);
        // Each ratio compares a data wrist-to-finger-base distance with the model's. The smallest
        // is used: ratios 1.2, 1.1, 1.3, 1.15 and 1.25 give 1.1.
        float ratio2 = Vector3.Distance(curMovement[0], curMovement[5]) / Vector3.Distance(keypoints[0].transform.position, keypoints[5].transform.position);
        float ratio3 = Vector3.Distance(curMovement[0], curMovement[9]) / Vector3.Distance(keypoints[0].transform.position, keypoints[9].transform.position);
        float ratio4 = Vector3.Distance(curMovement[0], curMovement[13]) / Vector3.Distance(keypoints[0].transform.position, keypoints[13].transform.position);
        float ratio5 = Vector3.Distance(curMovement[0], curMovement[17]) / Vector3.Distance(keypoints[0].transform.position, keypoints[17].transform.position);

        float ratio = Mathf.Min(ratio1, ratio2, ratio3, ratio4, ratio5);

        //fit rotation
        if(FramePlayer.curFrameId == 0)
        {
            // Scaling applies to the root joint's local scale, and only on frame 0. ResetHand
            // restores this object's scale but not the root's, so the scale carries over to later
            // frames.
            keypoints[0].transform.localScale = ratio * keypoints[0].transform.localScale;
        }

        // Palm frame from the data: wrist to index base, wrist to pinky base, and their cross
        // product as the palm normal.
        Vector3 refandow = (curMovement[5] - curMovement[0]).normalized;
        Vector3 refanupp = (curMovement[17] - curMovement[0]).normalized;
        Vector3 refandright = Vector3.Cross(refandow, refanupp).normalized;

        Vector3 anandow = (keypoints[5].transform.position - keypoints[0].transform.position).normalized;
        Vector3 ananupp = (keypoints[17].transform.position - keypoints[0].transform.position).normalized;
        Vector3 anandright = Vector3.Cross(anandow, ananupp).normalized;

        // Step one turns the model's palm normal onto the data's palm normal.
        Quaternion rcc = Quaternion.FromToRotation(anandright, refandright);
        avater.transform.rotation = rcc * avater.transform.rotation;

        // The index direction is measured again because step one moved it. Both index directions
        // are now perpendicular to the shared normal, so this second rotation turns about that
        // normal and keeps the first alignment.
        anandow = (keypoints[5].transform.position - keypoints[0].transform.position).normalized;
        Quaternion rcc1 = Quaternion.FromToRotation(anandow, refandow);
        avater.transform.rotation = rcc1 * avater.transform.rotation;

        //fit position
        Vector3 offset = avater.transform.position - keypoints[0].transform.position;

        // Moving the whole object by the root-to-object offset lands the root exactly on data
        // point 0.
        avater.transform.position = curMovement[0] + offset;


        //fit rotation
        int[] effectivepoints = new int[5] { 4, 8, 12, 16, 20 };
        // Fingertips 4, 8, 12, 16 and 20 are skipped, because for them kp + 1 would be the next
        // finger's base rather than a child joint.
        List<int> effectivepointslist = new List<int>(effectivepoints);

        // Joints are visited from base to tip along each finger, so each bone is aimed after its
        // parent has already been moved.
        for (kp = 1; kp < 21; kp++)
        {
            if (!effectivepointslist.Contains(kp))
            {
                Vector3 useda = keypoints[kp].transform.position;
                Vector3 usedb = keypoints[kp + 1].transform.position;
                Vector3 usedabdow = (usedb - useda).normalized;

                Vector3 refa = curMovement[kp];
                Vector3 refb = curMovement[kp + 1];
                Vector3 refabdow = (refb - refa).normalized;

                // For example, kp 6 turns the index2 joint so that the index2-to-index3 direction
                // matches data points 6 to 7; the joint is then placed on data point 6.
                Quaternion rot1 = Quaternion.FromToRotation(usedabdow, refabdow);

                keypoints[kp].transform.rotation = rot1 * keypoints[kp].transform.rotation;

                //length
                float usedlength = Vector3.Distance(usedb, useda);
                float reflength = Vector3.Distance(refa, refb);
                float length_ratio = reflength / usedlength;

                keypoints[kp].transform.position = curMovement[kp];

                // Red lines show the data bones and blue lines the fitted model bones.
                m_renderEngine.DrawLine(curMovement[kp + 1], curMovement[kp], Color.red);
                m_renderEngine.DrawLine(keypoints[kp + 1].transform.position, keypoints[kp].transform.position, Color.blue);
            }
            else
            {

            }


        }
    }


    public void FitRotation_arm()
    {
        // The arm aims at refp, which is body point 14 for a left hand and 11 for a right hand.
        // The arm file must hold at least 16 points, since index 15 is read.
        Vector3 refb, refp;
        if (m_handType == HandType.left)
        {
            refb = bodyMovement[15];
            refp = bodyMovement[14];
        }
        else
        {
            refb = bodyMovement[10];
            refp = bodyMovement[11];
        }

        Vector3 usedw = keypoints[0].transform.position;
        Vector3 usedwb = keypoints[21].transform.position;
        Vector3 usedbwDow = (usedwb - usedw).normalized;

        // The arm direction starts at the model's fitted root, not at a data point.
        Vector3 refw = usedw;
        Vector3 refwb = (refp - refw).normalized;

        // keypoints[21] is turned by the rotation that takes the current root-to-wrist1 direction
        // onto the root-to-refp direction.
        Quaternion rotArm = Quaternion.FromToRotation(usedbwDow, refwb);

        keypoints[21].transform.rotation = rotArm * keypoints[21].transform.rotation;

        //Fit Position

        float lcShoulder = Vector3.Distance(refw, refp);
        float fixpos = 0.3f;
        // wrist1 is then placed on that line at 0.3 of the root-to-refp distance: a distance of 2
        // puts it 0.6 units from the root.
        keypoints[21].transform.position = refw + fixpos * lcShoulder * refwb;
    }


    public List<List<Vector3>> LoadKeypoints(string dir)
    {
        // The folder must exist, since ListFiles returns null otherwise. Each file whose name
        // lacks .meta becomes one list, in ordinal name order.
        FileSystemInfo[] info = ListFiles(new DirectoryInfo(dir));
        List<List<Vector3>> load_movement = new List<List<Vector3>>();

        foreach (var info_i in info)
        {
            if (info_i.Name.Contains(".meta"))
            {
                continue;
            }

            using (StreamReader sr = new StreamReader(File.OpenRead(info_i.FullName)))
            {
                List<Vector3> vList = new List<Vector3>();
                while (sr.Peek() > -1)
                {
                    string curLine = sr.ReadLine();
                    // Values must be separated by single spaces, because a double space yields an
                    // empty field that Parse rejects. Fields after the third are ignored.
                    string[] point_i = curLine.Split(' ');
                    float v_x = Parse(point_i[0]);
                    float v_y = Parse(point_i[1]);
                    float v_z = Parse(point_i[2]);
                    vList.Add(new Vector3(v_x, v_y, v_z));
                }
                sr.Close();
                List<Vector3> vVector = new List<Vector3>(vList);
                load_movement.Add(vVector);
            }
        }

        return load_movement;
    }

    public List<Vector3> LoadKeypoints_perframe(string f)
    {
        List<Vector3> load_movement;
        // The hand file needs at least 21 lines, since FitRotation reads points 0 to 20.
        using (StreamReader sr = new StreamReader(File.OpenRead(f)))
        {
            List<Vector3> vList = new List<Vector3>();
            while (sr.Peek() > -1)
            {
                string curLine = sr.ReadLine();
                string[] point_i = curLine.Split(' ');
                float v_x = Parse(point_i[0]);
                float v_y = Parse(point_i[1]);
                float v_z = Parse(point_i[2]);

                Vector3 curPoint = new Vector3(v_x, v_y, v_z);
                // Each point goes through the inverse global matrix and then has x negated, which
                // mirrors it: a transformed (1, 2, 3) becomes (-1, 2, 3). m_GlobalRt must already
                // be loaded.
                curPoint = m_GlobalRt.inverse.MultiplyPoint3x4(curPoint);

                curPoint = new Vector3(-curPoint.x, curPoint.y, curPoint.z);

                vList.Add(curPoint);
            }
            sr.Close();
            load_movement = new List<Vector3>(vList);
        }

        return load_movement;
    }

    public List<Vector3> LoadArmKeypoints_perframe(string f)
    {
        List<Vector3> load_movement = new List<Vector3>();
        using (StreamReader sr = new StreamReader(File.OpenRead(f)))
        {
            List<Vector3> vList = new List<Vector3>();
            while (sr.Peek() > -1)
            {
                string curLine = sr.ReadLine();
                string[] point_i = curLine.Split(' ');
                float v_x = Parse(point_i[0]);
                float v_y = Parse(point_i[1]);
                float v_z = Parse(point_i[2]);

                Vector3 curPoint = new Vector3(v_x, v_y, v_z);
                // Same mapping as the hand points, so hand and arm points share one coordinate
                // space.
                curPoint = m_GlobalRt.inverse.MultiplyPoint3x4(curPoint);
                curPoint = new Vector3(-curPoint.x, curPoint.y, curPoint.z);

                vList.Add(curPoint);
            }
            sr.Close();
            load_movement = new List<Vector3>(vList);
        }

        return load_movement;
    }

    //load keypoints by detection
    public List<List<Detection>> LoadKeypoints2d(string dir)
    {
        FileSystemInfo[] info = ListFiles(new DirectoryInfo(dir));
        List<List<Detection>> load_movement = new List<List<Detection>>();

        foreach (var info_i in info)
        {
            if (info_i.Name.Contains(".meta"))
            {
                continue;
            }

            using (StreamReader sr = new StreamReader(File.OpenRead(info_i.FullName)))
            {

                // Each block is a frame id line followed by exactly keypoint_count lines of x y z.
                // The id is parsed as a float and truncated, so 12.7 gives 12. A file that ends
                // mid-block makes ReadLine return null and Split throw.
                List<Detection> vList = new List<Detection>();
                while (sr.Peek() > -1)
                {
                    int curFrameId = (int)Parse(sr.ReadLine());
                    List<Vector3> curLandmarks = new List<Vector3>();
                    for (int point_i = 0; point_i < keypoint_count; ++point_i)
                    {
                        string curLine = sr.ReadLine();
                        string[] coors = curLine.Split(' ');
                        float v_x = Parse(coors[0]);
                        float v_y = Parse(coors[1]);
                        float v_z = Parse(coors[2]);
                        curLandmarks.Add(new Vector3(v_x, v_y, v_z));
                    }
                    Detection curDetection = new Detection(curFrameId, curLandmarks);
                    vList.Add(curDetection);
                }
                sr.Close();
                load_movement.Add(vList);
            }
        }

        return load_movement;
    }


    /// <summary>
    /// Returns null when the path is missing or is not a directory. Otherwise it returns the
    /// directory's files sorted by ordinal name, in which 10.txt comes before 2.txt.
    /// </summary>
    public static FileSystemInfo[] ListFiles(FileSystemInfo info)  //list all file.
    {
        if (!info.Exists)
        {
            return null;
        }

        DirectoryInfo dir = info as DirectoryInfo;
        if (dir == null)
        {
            return null;
        }

        FileSystemInfo[] files = dir.GetFiles();
        Array.Sort(files, (a, b) => string.CompareOrdinal(a.Name, b.Name));
        for (int i = 0; i < files.Length; ++i)
        {
            FileInfo file = files[i] as FileInfo;
            if (file == null)
            {
                ListFiles(files[i]);
            }

        }
        return (files);

    }

    public static Vector3 Center(List<Vector3> points)
    {
        Vector3 sum;
        sum = new Vector3();
        foreach (Vector3 v in points)
        {
            sum = sum + v;
        }
        // An empty list divides a zero sum by zero and yields NaN components.
        sum = sum / points.Count;
        return sum;
    }

    /// <summary>
    /// Axis - angle matrix transform, only in right hand coodinate
    /// </summary>
    /// <param name="axis"></param>
    /// <param name="angle"></param>
    /// <returns></returns>
    public static Matrix4x4 RotationMatrix(Vector3 axis, float angle)
    {
        Matrix4x4 AngleAxisMatrix = Matrix4x4.identity;//

        // angle is in radians. Example: axis (0, 0, 1) and angle π/2 give [0,1] = -1 and [1,0] =
        // 1, so the x axis maps onto the y axis.
        float cos = Mathf.Cos(angle);
        float sin = Mathf.Sin(angle);

        // Normalizing changes only the local copy, because Vector3 is a struct passed by value.
        axis.Normalize();

        float x = axis[0];
        float y = axis[1];
        float z = axis[2];

        AngleAxisMatrix[0, 0] = cos + (1 - cos) * x * x;
        AngleAxisMatrix[0, 1] = -sin * z + (1 - cos) * x * y;
        AngleAxisMatrix[0, 2] = sin * y + (1 - cos) * x * z;
        AngleAxisMatrix[0, 3] = 0;

        AngleAxisMatrix[1, 0] = sin * z + (1 - cos) * x * y;
        AngleAxisMatrix[1, 1] = cos + (1 - cos) * y * y;
        AngleAxisMatrix[1, 2] = -sin * x + (1 - cos) * y * z;
        AngleAxisMatrix[1, 3] = 0;

        AngleAxisMatrix[2, 0] = -sin * y + (1 - cos) * z * x;
        AngleAxisMatrix[2, 1] = sin * x + (1 - cos) * z * y;
        AngleAxisMatrix[2, 2] = cos + (1 - cos) * z * z;
        AngleAxisMatrix[2, 3] = 0;

        AngleAxisMatrix[3, 0] = 0;
        AngleAxisMatrix[3, 1] = 0;
        AngleAxisMatrix[3, 2] = 0;
        AngleAxisMatrix[3, 3] = 1;

        return AngleAxisMatrix;
    }

    private Matrix4x4 GetGlobalRT(string path)
    {
        XmlDocument oDom = new XmlDocument();
        oDom.Load(path);

        // In OpenCV XML storage the data text can span lines, so it is split on any whitespace
        // with empty entries dropped. A missing node makes InnerText throw.
        XmlNode xT = oDom.SelectSingleNode("/opencv_storage/T/data");
        string[] sT = xT.InnerText.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        XmlNode xR = oDom.SelectSingleNode("/opencv_storage/R/data");
        string[] sR = xR.InnerText.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        // T fills the last column and the nine R values fill the upper-left 3x3 row by row. The
        // bottom row stays 0 0 0 1 from the identity.
        Matrix4x4 oragin_RT = Matrix4x4.identity;
        //m33
        oragin_RT[0, 3] = Parse(sT[0]);
        oragin_RT[1, 3] = Parse(sT[1]);
        oragin_RT[2, 3] = Parse(sT[2]);

        oragin_RT[0, 0] = Parse(sR[0]);
        oragin_RT[0, 1] = Parse(sR[1]);
        oragin_RT[0, 2] = Parse(sR[2]);

        oragin_RT[1, 0] = Parse(sR[3]);
        oragin_RT[1, 1] = Parse(sR[4]);
        oragin_RT[1, 2] = Parse(sR[5]);

        oragin_RT[2, 0] = Parse(sR[6]);
        oragin_RT[2, 1] = Parse(sR[7]);
        oragin_RT[2, 2] = Parse(sR[8]);

        return oragin_RT;
    }

    private float Parse(string s)
    {
        // The invariant culture keeps '.' as the decimal point whatever the system locale, and
        // NumberStyles.Float also accepts exponents such as 1e-3.
        return float.Parse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
    }
}

/*
 * Drives a rigged body model from per-frame 3D joint files. Awake collects every transform under a
 * fixed child path depth-first into bodyJoints and snapshots their starting pose. Each Update in
 * which FramePlayer signals a new frame loads that frame's joints into bodyMovement, first
 * resetting to the snapshot when the frame id is 0. AnimateBody fits the root's scale, position
 * and orientation, pins fixed joints, then rotates four joint chains and finally the head so that
 * bone directions match the targets. bodyJoints and bodyMovement are matched by index, so the
 * hierarchy order and the file's line order must agree.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Security.Cryptography;
using System.Linq;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine.SceneManagement;

public class MoveSkeletonSMPL : MonoBehaviour {

    // Path 
    public InputField IF_PathSkeleton;
    public RenderEngine m_renderEngine;

    [HideInInspector]
    public string m_BodyDataPath_2d;
    public static List<List<Detection>> movement_2d;

    [HideInInspector]
    public List<Vector3> bodyMovement = new List<Vector3>();
    [HideInInspector]
    public List<Vector3> faceMovement = new List<Vector3>();
    [HideInInspector]
    public List<Vector3> handLeftMovement = new List<Vector3>();
    [HideInInspector]
    public List<Vector3> handRightMovement = new List<Vector3>();
    private Dictionary<string, int> FrameIds = new Dictionary<string, int>();


    [HideInInspector]
    public Vector3 avater_position;
    [HideInInspector]
    public Quaternion avater_rotation;
    [HideInInspector]
    public Vector3 avater_scale;
    [HideInInspector]
    public GameObject[] bodyJoints;
    [HideInInspector]
    public GameObject[] LhandJoints;
    [HideInInspector]
    public GameObject[] RhandJoints;

    // Keypoint
    public static int keypoint_count = 22;
    [HideInInspector]
    public int kp;
    [HideInInspector]
    public int frameid;
    [HideInInspector]
    public float deltatime;
    /// <summary>
    /// Holds one entry per bodyJoints element in the same order; ResetBody indexes both lists with
    /// the same i.
    /// </summary>
    [HideInInspector]
    public List<myTransform> transforms_init = new List<myTransform>();
    private GameObject[] fingerend = new GameObject[4];

    public static bool moved;

    [HideInInspector]
    public Matrix4x4 m_GlobalRt;

    [HideInInspector]
    public string framename = "0000000";


    [HideInInspector]
    public bool isAnimate;

    private void Awake()
    {
        // Clamped so a negative frame id from FramePlayer becomes 0.
        frameid = Math.Max(0, FramePlayer.curFrameId);


        // smpl's head is ("44/Boy/Bip001/Pelvis/Spine1/Spine2/Spine3/Neck/Head")
        // try find smpl
        GameObject smplObject = transform.GetChild(1).gameObject.transform.GetChild(0).gameObject; // find skeleton mesh
        // Depth-first with each parent before its children; this order defines every joint index
        // used below, and index 0 is smplObject itself.
        List<GameObject> temp_gos = new List<GameObject>();
        FindAllChild(temp_gos, smplObject);
        bodyJoints = temp_gos.ToArray();
        foreach (var joint in bodyJoints)
        {
            // Stores world position and rotation but local scale, matching what ResetBody writes
            // back.
            transforms_init.Add(new myTransform(joint.transform.position, joint.transform.rotation, joint.transform.localScale));
        }

        // Only logs; AnimateBody still indexes joints up to 22 regardless.
        if (bodyJoints.Length != 24)
        {
            Debug.Log("Error: This body is not standard pose");
        }
    }

    void Start () {
        isAnimate = true;
    }

    /// <summary>
    /// Recursive pre-order walk that adds the node before visiting its children.
    /// </summary>
    void FindAllChild(List<GameObject> gos, GameObject go) {
        gos.Add(go);
        for (int i = 0; i < go.transform.childCount; ++i) {
            FindAllChild(gos, go.transform.GetChild(i).gameObject);
        }
    }

    void Update()
    {

        // Runs only on frames FramePlayer marks as advanced, so while it does not advance the pose
        // stays as it is.
        if (isAnimate && FramePlayer.ActionNextFrame)
        {
            // Reset body to initial state when rendering new sequence
            if (FramePlayer.curFrameId == 0)
            {
                ResetBody();
            }
            RefreshBody(FramePlayer.curFrameName);
        }
    }

    /// <summary>
    /// Exports only this object's transform through ObjExporter under the fixed name ExportedObj.
    /// </summary>
    private void SaveMesh(GameObject go)
    {
        Transform[] arrayofone = { go.transform };
        ObjExporter.ExportEachSelectionToSingle(arrayofone, "ExportedObj");
        Debug.Log("Exported " + arrayofone[0].gameObject.name);
    }


    /// <summary>
    /// Restores the Awake snapshot, so the root scale that AnimateGeneralTorse multiplies on frame
    /// 0 does not compound across sequences.
    /// </summary>
    void ResetBody() {
        for (int i = 0; i < bodyJoints.Length; ++i)
        {
            bodyJoints[i].transform.position = transforms_init[i].t;
            bodyJoints[i].transform.rotation = transforms_init[i].r;
            bodyJoints[i].transform.localScale = transforms_init[i].s;
        }
    }

    /// <summary>
    /// Builds the path from the frame name parsed as an integer, so leading zeros drop and
    /// "0000012" reads 12.txt. Each line must hold at least three space-separated numbers in
    /// invariant format; an empty or short line, or a missing file, throws.
    /// </summary>
    public void RefreshBody(string name)
    {
        string path = filePath.DomeProjectPath + filePath.Ske3dFolder + int.Parse(name) + ".txt";
        bodyMovement.Clear();
        foreach (string curLine in File.ReadAllLines(path))
        {
            string[] point_i = curLine.Split(' ');
            bodyMovement.Add(new Vector3(Parse(point_i[0]), Parse(point_i[1]), Parse(point_i[2])));
        }

        AnimateBody();
        ShapeBody();
    }

    /// <summary>
    /// Order matters. The torso pass moves the root and, with it, every descendant. Each chain then
    /// re-pins its first joint and rotates from parent to child, and the head comes last. The
    /// chains are bodyJoints indices 12–15, 19–22, 1–4 and 5–8.
    /// </summary>
    public void AnimateBody()
    {
        AnimateGeneralTorse();
        int[] partId = new int[] { 12, 13, 14, 15 };
        AnimatePart(partId);
        int[] partId2 = new int[] { 19, 20, 21, 22 };
        AnimatePart(partId2);
        int[] partId4 = new int[] { 1, 2, 3, 4 };
        AnimatePart(partId4);
        int[] partId5 = new int[] { 5, 6, 7, 8 };
        AnimatePart(partId5);
        AnimateHead();
    }
    
    void AnimateGeneralTorse()
    {
        // Ratio of the target distance to the model distance between joints 0 and 17; for example,
        // 0.6 over 0.5 gives 1.2. It is applied to the root's local scale only on frame 0, so it
        // does not compound.
        float scale = Vector3.Distance(bodyMovement[0], bodyMovement[17]) / Vector3.Distance(bodyJoints[0].transform.position, bodyJoints[17].transform.position);
        if (FramePlayer.curFrameId == 0)
            bodyJoints[0].transform.localScale = scale * bodyJoints[0].transform.localScale;

        // the root position must match the human position
        bodyJoints[0].transform.position = bodyMovement[0];

        //roll Fit
        Vector3 a = bodyMovement[1];
        Vector3 b = bodyMovement[5];
        Vector3 c = bodyMovement[0];
        // m and _m are the normals of the planes through joints 0, 1 and 5 in the target and the
        // model; rotating the root by the rotation between them aligns those planes.
        Vector3 m = Vector3.Cross(b - c, a - c);

        Vector3 _a = bodyJoints[1].transform.position;
        Vector3 _b = bodyJoints[5].transform.position;
        Vector3 _c = bodyJoints[0].transform.position;
        Vector3 _m = Vector3.Cross(_b - _c, _a - _c);

        Quaternion qRoll = Quaternion.FromToRotation(_m, m);
        bodyJoints[0].transform.rotation = qRoll * bodyJoints[0].transform.rotation;

        //pitch Fit
        Vector3 __a = (bodyMovement[1] + bodyMovement[5]) / 2;
        Vector3 __b = bodyMovement[0];

        // Direction from the midpoint of joints 1 and 5 to joint 0; the second rotation aligns
        // this direction.
        Vector3 __m = __b - __a;

        // Model positions are read again here, so they already include the roll rotation and each
        // fit builds on the one before.
        Vector3 ___a = (bodyJoints[1].transform.position + bodyJoints[5].transform.position) / 2;
        Vector3 ___b = bodyJoints[0].transform.position;


        Vector3 ___m = ___b - ___a;

        Quaternion qPitch = Quaternion.FromToRotation(___m, __m);
        bodyJoints[0].transform.rotation = qPitch * bodyJoints[0].transform.rotation;

        //yaw Fit
        Vector3 VecA = bodyMovement[0];
        Vector3 VecB = bodyMovement[17];

        // Each of the three rotations matches only one direction, so this last one, from joint 17
        // to the root, can shift directions matched earlier.
        Vector3 VecM = VecA - VecB;

        Vector3 _VecA = bodyJoints[0].transform.position;
        Vector3 _VecB = bodyJoints[17].transform.position;


        Vector3 _VecM = _VecA - _VecB;

        Quaternion qYaw = Quaternion.FromToRotation(_VecM, VecM);
        bodyJoints[0].transform.rotation = qYaw * bodyJoints[0].transform.rotation;

        //Collar
        bodyJoints[9].transform.position = bodyMovement[9];
        // Like joint 9 above, joints 10 and 11 are moved straight to their targets without any
        // rotation.
        bodyJoints[10].transform.position = bodyMovement[10];
        bodyJoints[11].transform.position = bodyMovement[11];
        
    }

    void AnimateCollar()
    {
        // position
        bodyJoints[12].transform.position = bodyMovement[12];
        bodyJoints[19].transform.position = bodyMovement[19];
    }

    /// <summary>
    /// Pins the first joint. Then, for each consecutive pair, it rotates the parent so the model
    /// bone points along the target bone and moves the child onto its target. For {12,13,14,15}:
    /// rotate 12 toward 13 and place 13, then 13 toward 14 and place 14, then 14 toward 15 and
    /// place 15. A one-element array only pins.
    /// </summary>
    void AnimatePart(int[] indexs)
    {
        bodyJoints[indexs[0]].transform.position = bodyMovement[indexs[0]];
        for (int i = 0; i < indexs.Length - 1; i++)
        {
            int id_first = indexs[i];
            int id_second = indexs[i + 1];
            Vector3 target = bodyMovement[id_second] - bodyMovement[id_first];
            // Read after the previous step placed id_first, so each bone is measured from its
            // already-placed parent.
            Vector3 source = bodyJoints[id_second].transform.position - bodyJoints[id_first].transform.position;
            Quaternion q = Quaternion.FromToRotation(source, target);
            bodyJoints[id_first].transform.rotation = q * bodyJoints[id_first].transform.rotation;
            bodyJoints[id_second].transform.position = bodyMovement[id_second];
        }
    }

    /// <summary>
    /// The same one-bone step as AnimatePart for joints 17 to 18, except that joint 18 is not moved
    /// onto its target afterwards.
    /// </summary>
    void AnimateHead()
    {
        bodyJoints[17].transform.position = bodyMovement[17];
        // 57 -> 58, i.e. 17 -> 18
        int id_head = 17,
            id_head_end = 18;
        Vector3 head_target = bodyMovement[id_head_end] - bodyMovement[id_head];
        Vector3 head_source = bodyJoints[id_head_end].transform.position - bodyJoints[id_head].transform.position;
        Quaternion head_q = Quaternion.FromToRotation(head_source, head_target);
        bodyJoints[id_head].transform.rotation = head_q * bodyJoints[id_head].transform.rotation;
        bodyJoints[id_head].transform.position = bodyMovement[id_head];
    }

    void ShapeBody()
    {
    }

    /// <summary>
    /// Plain snapshot of position, rotation and scale; the constructor overwrites the field
    /// initializers.
    /// </summary>
    public class myTransform
    {
        public Vector3 t = new Vector3();
        public Quaternion r = new Quaternion();
        public Vector3 s = new Vector3();

        public myTransform(Vector3 t_, Quaternion r_, Vector3 s_)
        {
            t = t_;
            r = r_;
            s = s_;
        }
    }
    /// <summary>
    /// Returns null for a missing path or for a file. For a folder it returns only that folder's
    /// direct entries, while subfolders are still walked recursively.
    /// </summary>
    public static FileSystemInfo[] ListFiles(FileSystemInfo info)
    {
        if (!info.Exists) return null;//如果文件|| 文件夹不存在
        DirectoryInfo dir = info as DirectoryInfo;//保存路径，转化为文件夹类型
        if (dir == null) return null;//如果是文件退出
        FileSystemInfo[] files = dir.GetFileSystemInfos();//获取路径下的文件
        for (int i = 0; i < files.Length; i++)//如果有
        {
            FileInfo file = files[i] as FileInfo;//判断是文件或文件夹
            if (file != null) { /* 是文件*/}
            else ListFiles(files[i]);//递归    文件夹的完整路径
        }
        return files;
    }


    /// <summary>
    /// Axis-angle rotation matrix with the angle in radians, since Mathf.Cos and Mathf.Sin take
    /// radians. Vector3 is passed by value, so normalizing does not change the caller's axis. For
    /// example, axis (0,0,1) with π/2 maps (1,0,0) to (0,1,0).
    /// </summary>
    public static Matrix4x4 RotationMatrix(Vector3 axis, float angle)
    {
        //Create a new matrix
        Matrix4x4 matrix = Matrix4x4.identity;

        float c = Mathf.Cos(angle);
        float s = Mathf.Sin(angle);

        axis.Normalize();
        float xx = axis[0];
        float yy = axis[1];
        float zz = axis[2];

        matrix[0, 0] = c + (1 - c) * xx * xx;
        matrix[0, 1] = -s * zz + (1 - c) * xx * yy;
        matrix[0, 2] = s * yy + (1 - c) * xx * zz;
        matrix[0, 3] = 0;
        matrix[1, 0] = s * zz + (1 - c) * xx * yy;
        matrix[1, 1] = c + (1 - c) * yy * yy;
        matrix[1, 2] = -s * xx + (1 - c) * yy * zz;
        matrix[1, 3] = 0;
        matrix[2, 0] = -s * yy + (1 - c) * zz * xx;
        matrix[2, 1] = s * xx + (1 - c) * zz * yy;
        matrix[2, 2] = c + (1 - c) * zz * zz;
        matrix[2, 3] = 0;
        matrix[3, 0] = 0;
        matrix[3, 1] = 0;
        matrix[3, 2] = 0;
        matrix[3, 3] = 1;
        return matrix;
    }

    /// <summary>
    /// Reads OpenCV FileStorage XML: T/data holds three translation values and R/data holds nine
    /// rotation values in row-major order, separated by whitespace. Setting XmlResolver to null
    /// stops the loader from fetching external resources, and a missing node makes SelectSingleNode
    /// return null so the next line throws.
    /// </summary>
    private Matrix4x4 GetGlobalRT(string path) {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load(path);
        XmlNode nodeT = xml.SelectSingleNode("/opencv_storage/T/data");
        string[] t_str = nodeT.InnerText.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        XmlNode nodeR = xml.SelectSingleNode("/opencv_storage/R/data");
        string[] r_str = nodeR.InnerText.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        Matrix4x4 m_global_rt = Matrix4x4.identity;

        m_global_rt[0, 3] = Parse(t_str[0]);
        m_global_rt[1, 3] = Parse(t_str[1]);
        m_global_rt[2, 3] = Parse(t_str[2]);

        m_global_rt[0, 0] = Parse(r_str[0]);
        m_global_rt[0, 1] = Parse(r_str[1]);
        m_global_rt[0, 2] = Parse(r_str[2]);
        m_global_rt[1, 0] = Parse(r_str[3]);
        m_global_rt[1, 1] = Parse(r_str[4]);
        m_global_rt[1, 2] = Parse(r_str[5]);
        m_global_rt[2, 0] = Parse(r_str[6]);
        m_global_rt[2, 1] = Parse(r_str[7]);
        m_global_rt[2, 2] = Parse(r_str[8]);

        return m_global_rt;
    }

    /// <summary>
    /// Invariant culture keeps '.' as the decimal separator whatever the system locale, so the data
    /// files parse the same way on every machine.
    /// </summary>
    private float Parse(string s) {
        return float.Parse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Draws the model's joints in white and the target keypoints in green, with smaller spheres
    /// for the face and hand points.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        // Draw template skeleton
        if (bodyJoints.Length > 0)
        {
            foreach (var go in bodyJoints)
                Gizmos.DrawSphere(go.transform.position, 0.02f);
        }

        // body
        Gizmos.color = Color.green;
        if (bodyMovement.Count > 0)
        {
            foreach (var v in bodyMovement)
                Gizmos.DrawSphere(v, 0.02f);
        }

        // Face
        Gizmos.color = Color.red;
        if (faceMovement.Count > 0)
        {
            foreach (var v in faceMovement)
                Gizmos.DrawSphere(v, 0.005f);
        }

        // Left Hand
        Gizmos.color = Color.yellow;
        if (handLeftMovement.Count > 0)
        {
            foreach (var v in handLeftMovement)
                Gizmos.DrawSphere(v, 0.005f);
        }

        // Right Hand
        Gizmos.color = Color.blue;
        if (handRightMovement.Count > 0)
        {
            foreach (var v in handRightMovement)
                Gizmos.DrawSphere(v, 0.005f);
        }
    }
}

/*
 * Holds static folder and file paths that other scripts read and, as with DomeProjectPath,
 * overwrite. The capture paths are built from prefix, num and a fixed suffix. Each frame,
 * NameManager rebuilds them when numCheck differs from num.
 */
using UnityEngine;
using System;


public class filePath : MonoBehaviour {


    public static string DomeImagePath = @"D:\Desktop\DomeImage\";
    public static string ProjectPath = @"D:\Desktop\ParametricHuman\";
    public static string DomeProjectPath = @"D:\Desktop\ParametricHuman\";
    public static string DesktopPath = @"D:\Desktop\";

    public static string Ske3dFolder = @"\Skeleton\body\";


    public static string prefix = @"D:\Desktop\SelvabexData\";
    public static string[] numset = { "1532638322255" };
    public static int pathI = 0;
    /// <summary>
    /// num is chosen from numset by pathI once, at static initialisation; changing pathI later does
    /// not change num.
    /// </summary>
    public static string num = numset[pathI];
    /// <summary>
    /// Each path is prefix, then num, then a suffix: prefix "P\" and num "7" give "P\7_joints.txt".
    /// </summary>
    public static string rawJointsPath = String.Format("{0}{1}_RGB.yuv_keypoints.json", prefix, num);
    public static string jointsPath = String.Format("{0}{1}_joints.txt", prefix, num);
    public static string depthPath = String.Format("{0}{1}_reproject_depth.txt", prefix, num);
    public static string colorPath = String.Format("{0}{1}_RGB.yuv.png", prefix, num);
    public static string facePath = String.Format("{0}{1}_RGB.face.png", prefix, num);


    public static string FaceReconBinPath = @"D:\Desktop\Vive_Cloth\FaceRecon\";
    public static string HumanResultsPath = @"D:\Desktop\Vive_Cloth\Results_obj\";
    public static bool selvabexDataInited = false;
    public static bool vivojointInited = false;

    public static string SelvabexConvert = @"D:\Desktop\Vive_Cloth\SelvabexConvert\";
    public static string openPose = @"D:\Desktop\Vive_Cloth\openpose-1.3.0-win64-gpu-binaries\";
    void NameManager()
    {
        // The paths are rebuilt whenever numCheck differs from num. numCheck starts as null, so
        // while it is unassigned the rebuild happens every frame.
        if (numCheck != num)
        {
            rawJointsPath = String.Format("{0}{1}_RGB.yuv_keypoints.json", prefix, num);
            jointsPath = String.Format("{0}{1}_joints.txt", prefix, num);
            depthPath = String.Format("{0}{1}_reproject_depth.txt", prefix, num);
            colorPath = String.Format("{0}{1}_RGB.yuv.png", prefix, num);
            facePath = String.Format("{0}{1}_RGB.face.png", prefix, num);
        }
    }

    void Update()
    {
        NameManager();
    }
    public static string numCheck;
}

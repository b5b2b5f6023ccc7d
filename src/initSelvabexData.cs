using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Diagnostics;

public class initSelvabexData : MonoBehaviour
{
    private bool depthFinished = false;
    private bool poseFinished = false;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update() {
        if (Input.GetKeyDown(KeyCode.I)) {
            exeDepth();
            exePose();
            filePath.selvabexDataInited = false;
        }
    }

    private void exeDepth() {
        print("Convert img and align depthmap...");
        Process exe_depth = new Process();
        exe_depth.StartInfo.FileName = @"ipython";
        // Passes the script path, filePath.prefix twice, then the RGB intrinsics, depth intrinsics
        // and RT files, all joined by single spaces.
        exe_depth.StartInfo.Arguments = string.Format("{0} {1} {2} {3} {4} {5}",
            filePath.SelvabexConvert+"SelvabexConvert.py",
            filePath.prefix,
            filePath.prefix,
            filePath.SelvabexConvert+"Intrinsics_RGB.txt",
            filePath.SelvabexConvert+"Intrinsics_Depth.txt",
            filePath.SelvabexConvert+"RT.txt"
        );
        exe_depth.StartInfo.CreateNoWindow = true;
        // With UseShellExecute off, FileName is started directly as a process rather than opened
        // through the shell.
        exe_depth.StartInfo.UseShellExecute = false;
        exe_depth.Start();
        exe_depth.WaitForExit();//可能超时
        exe_depth.Close();
    }

    void exep_depth_Exited(object sender, System.EventArgs e)
    {
        depthFinished = true;
    }

    private void exePose() {
        print("Run openopse...");
        Process exe_pose = new Process();
        exe_pose.StartInfo.FileName = filePath.openPose + @"bin\OpenPoseDemo.exe";
        exe_pose.StartInfo.Arguments = string.Format("--image_dir {0} --write_json {1} --write_images {2}{3} --display 0",
            filePath.prefix,
            filePath.prefix,//jsons
            filePath.prefix,
            "oprender/"
            );         
        // Runs from the OpenPose folder. JSON goes straight into prefix, while rendered images go
        // to an oprender/ subfolder under it.
        exe_pose.StartInfo.WorkingDirectory = filePath.openPose;
        exe_pose.StartInfo.CreateNoWindow = true;
        exe_pose.StartInfo.UseShellExecute = false;
        
        exe_pose.Start();
        exe_pose.WaitForExit();//可能超时
        exe_pose.Close();
    }

    void exep_pose_Exited(object sender, System.EventArgs e)
    {
        poseFinished = true;
    }
}

/*
 * Each test builds the scene, writes its input files into a fresh temporary folder and drives the
 * program with host commands. It then checks where joints and meshes end up, or what was read and
 * written. The hand test loads a calibration file and per-frame keypoint files and checks finger
 * joint positions. The loader test reads 3D and 2D keypoint files directly, and the body test
 * poses the SMPL joints from the next frame's body file. The editor test loads skeletons by
 * pattern, and the repair test checks cut meshes, exported OBJ files and the config file that
 * repair writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The hand and SMPL body that follow the frames, the skeleton editor and the repair.</summary>
public class SkeletonTests
{
    [Fact]
    public void Hand_BeginMoveLoadsTheGlobalRTAndRefeshHandFitsTheFrame()
    {
        // The body runs under de-DE, where the current culture's decimal separator is a comma,
        // while rt.xml and the point files are written with dots.
        TestScene.InCommaCulture(HandFitsTheFrame);
    }

    static void HandFitsTheFrame()
    {
        string dir = TestScene.TempDir();
        // OpenCV's storage spreads the data over lines with runs of spaces.
        File.WriteAllText(Path.Combine(dir, "rt.xml"), "<opencv_storage><R><data>\n    1. 0. 0.  0. 1. 0.\n    0. 0. 1.</data></R>" +
            "<T><data>\n    1.0e+00 0. 0.</data></T></opencv_storage>");
        // The matrix in rt.xml is the identity and the translation is (1, 0, 0), so the inverse
        // transform only subtracts 1 from x. The arm folder gets sixteen points, but only finger
        // joints are checked below.
        Directory.CreateDirectory(Path.Combine(dir, "left"));
        Directory.CreateDirectory(Path.Combine(dir, "arm"));
        // The root, then four joints for each finger, spread out.
        var hand = new List<Vector3> { new Vector3(1, 0, 0.3f) };
        // After the root, joint j of finger f lands at index 1 + 4f + (j - 1), so the first finger
        // takes indices 1 to 4 and the second starts at 5.
        for (int f = 0; f < 5; f++)
            for (int j = 1; j <= 4; j++) hand.Add(new Vector3(1 + 0.02f * f - 0.04f, 0.03f * j, 0.3f + 0.005f * f));
        // The file is named 3.txt while the call below passes 0003; the checks only pass if this
        // file's points reach the hand.
        TestScene.WritePoints(Path.Combine(dir, "left", "3.txt"), hand);
        TestScene.WritePoints(Path.Combine(dir, "arm", "3.txt"), Enumerable.Range(0, 16).Select(i => new Vector3(1, -0.02f * i, 0.3f)));

        TestScene.Build();
        // One frame runs before the fields are typed, and the begin-move click then takes the RT
        // path and the skeleton folder.
        TestScene.Run("frames 1", "type Canvas/Function_Contact/IF_PathGlobalRT " + Path.Combine(dir, "rt.xml"),
            "type Canvas/Function_Contact/IF_PathSkeleton " + dir, "click Canvas/Function_Contact/Button_BeginMove");
        // RefeshHand is called directly with frame 0003 rather than by playing frames, and nothing
        // it prints may contain "error".
        Assert.DoesNotContain("error", TestScene.Run("call Hand MoveSkeletonPerFrame RefeshHand 0003"));

        // Points come back through the inverse RT (x - 1), then x is mirrored.
        var root = TestScene.Find("Hand").transform.Find("root");
        // thumb1 is finger 0, joint 1, written at (0.96, 0.03, 0.3); x - 1 gives -0.04, which is
        // mirrored to 0.04.
        TestScene.Near(new Vector3(0.04f, 0.03f, 0.3f), root.Find("thumb1").position);
        // index1/index2 is finger 1, joint 2, written at (0.98, 0.06, 0.305); x - 1 gives -0.02,
        // which is mirrored to 0.02.
        TestScene.Near(new Vector3(0.02f, 0.06f, 0.305f), root.Find("index1/index2").position);
    }

    [Fact]
    public void Hand_LoadKeypointsReadsEachFileOfASequence()
    {
        string dir = TestScene.TempDir();
        // Files are written out of order and named by bare numbers; the assertion expects them
        // back in numeric order 0 to 5, with file i holding (i, i, i) and then up.
        foreach (int i in new[] { 3, 0, 5, 1, 4, 2 }) TestScene.WritePoints(Path.Combine(dir, i + ".txt"), new[] { Vector3.one * i, Vector3.up });
        // This file shares the 0.txt prefix but is not a .txt file; the sequence still has exactly
        // six frames, so it is not read as one.
        File.WriteAllText(Path.Combine(dir, "0.txt.meta"), "skipped");
        // One block is a camera id line, 7, followed by keypoint_count lines of "index 2 0.5",
        // read as x, y and confidence. The block is written twice into cam0.txt.
        var frames = new List<string> { "7" };
        frames.AddRange(Enumerable.Range(0, MoveSkeletonPerFrame.keypoint_count).Select(i => i + " 2 0.5"));
        string dir2d = TestScene.TempDir();
        File.WriteAllLines(Path.Combine(dir2d, "cam0.txt"), frames.Concat(frames));

        TestScene.Build();
        var mover = TestScene.Get<MoveSkeletonPerFrame>("Hand");
        var sequence = mover.LoadKeypoints(dir);
        Assert.Equal(Enumerable.Range(0, 6).Select(i => new[] { Vector3.one * i, Vector3.up }), sequence.Select(f => f.ToArray()));
        // Single expects one entry for the one file in dir2d, and that entry holds two detections,
        // one for each block. Reading point 21 needs keypoint_count above 21.
        var detections = mover.LoadKeypoints2d(dir2d).Single();
        Assert.Equal(2, detections.Count);
        Assert.Equal(7, detections[1].cam_id);
        Assert.Equal(new Vector2(21, 2), detections[1].points[21]);
        Assert.Equal(0.5f, detections[1].confidence[0]);
    }

    [Fact]
    public void SmplBody_EachNextFramePosesTheJointsFromThatFramesBodyFile()
    {
        // Same comma culture as the hand test; the body file below is written with dots by
        // WritePoints.
        TestScene.InCommaCulture(BodyFollowsTheFrames);
    }

    static void BodyFollowsTheFrames()
    {
        string dir = TestScene.TempDir();
        Directory.CreateDirectory(Path.Combine(dir, "model"));
        Directory.CreateDirectory(Path.Combine(dir, "Skeleton", "body"));
        // The two pyramids make frames 0000 and 0001; the body file for frame 0001 is written
        // later as Skeleton/body/1.txt.
        TestScene.WritePly(Path.Combine(dir, "model", "0000.ply"));
        TestScene.WritePly(Path.Combine(dir, "model", "0001.ply"));
        File.WriteAllText(Path.Combine(dir, "gender.txt"), "0");

        TestScene.Build();
        TestScene.Run("frames 1");
        // After one frame the Body component holds its joints. The target pose moves every joint's
        // start position by (0.5, 0, 0.2), so any joint left at its start fails the check.
        var joints = TestScene.Get<MoveSkeletonSMPL>("Body").bodyJoints;
        Assert.Equal(24, joints.Length);
        var pose = joints.Select(j => j.transform.position + new Vector3(0.5f, 0, 0.2f)).ToList();
        TestScene.WritePoints(Path.Combine(dir, "Skeleton", "body", "1.txt"), pose);

        // The folder is loaded through the data panel. After three frames, key D steps to frame
        // 0001, whose body file should place each joint on its target.
        TestScene.Run("choose Canvas/Function_Data/Dropdown_CurFolder 1", "type Canvas/Function_Data/IF_LoadFolder " + dir,
            "frames 1", "click Canvas/Function_Data/Button_Load", "frames 3", "key D");
        Assert.Equal("0001", FramePlayer.curFrameName);
        TestScene.Near(pose[0], joints[0].transform.position);
        TestScene.Near(pose[17], joints[17].transform.position);
        TestScene.Near(pose[21], joints[21].transform.position);
    }

    [Fact]
    public void SkeletonEditor_LoadReadsTheMatchingFilesInNameOrder()
    {
        TestScene.InCommaCulture(EditorLoadsSkeletons);
    }

    static void EditorLoadsSkeletons()
    {
        string dir = TestScene.TempDir();
        // b.txt is written before a.txt so that creation order and name order differ; c.dat is
        // left out by the *.txt pattern.
        TestScene.WritePoints(Path.Combine(dir, "b.txt"), new[] { Vector3.one, Vector3.up, Vector3.right });
        TestScene.WritePoints(Path.Combine(dir, "a.txt"), new[] { new Vector3(0.5f, 0, 0), Vector3.forward });
        File.WriteAllText(Path.Combine(dir, "c.dat"), "1 2 3");

        TestScene.Build();
        TestScene.Run("frames 1", "type Canvas/Function_SkeletonEditor/IF_Path " + dir,
            "type Canvas/Function_SkeletonEditor/IF_Pattern *.txt", "click Canvas/Function_SkeletonEditor/Button_Load");
        var skeletons = TestScene.Get<SkeEditor>("SkeEditor").skeletons;
        Assert.Equal(2, skeletons.Count);
        // The first skeleton is a.txt's two points, so files are taken in name order; b.txt's
        // three points come second.
        Assert.Equal(new[] { new Vector3(0.5f, 0, 0), Vector3.forward }, skeletons[0]);
        Assert.Equal(3, skeletons[1].Count);
    }

    [Fact]
    public void Repair_ItsButtonPlaysAndEachFrameIsCutAndExportedOnce()
    {
        string project = TestScene.TempDir();
        foreach (var sub in new[] { "model", "xml", "indexCut" }) Directory.CreateDirectory(Path.Combine(project, sub));
        TestScene.WritePly(Path.Combine(project, "model", "0000.ply"));
        // The second frame's pyramid is shifted by 2 along x.
        TestScene.WritePly(Path.Combine(project, "model", "0001.ply"), 2);
        File.WriteAllText(Path.Combine(project, "gender.txt"), "0");
        File.WriteAllText(Path.Combine(project, "xml", "Calib_1.xml"), "<opencv_storage/>");
        // Vertex 0 is cut, and with it the two faces that use it.
        File.WriteAllText(Path.Combine(project, "indexCut", "0000.txt"), "0\n");
        File.WriteAllText(Path.Combine(project, "indexCut", "0001.txt"), "0\n");
        // work serves as both the project path and the working folder. The tools run from there
        // with the stub bin folder first on PATH, and the config is written into its Matlab
        // subfolder.
        string work = TestScene.TempDir();
        Directory.CreateDirectory(Path.Combine(work, "Matlab"));
        TestScene.InFolder(work, Path.Combine(TestScene.Repo, "stubs/bin"), () =>
        {
            TestScene.Build();
            // ProjectPath is given a trailing slash. The eight frames after the repair click give
            // it time to process both frames.
            TestScene.Run("frames 1", "set filePath.ProjectPath " + work + "/",
                "choose Canvas/Function_Data/Dropdown_CurFolder 1", "type Canvas/Function_Data/IF_LoadFolder " + project,
                "frames 1", "click Canvas/Function_Data/Button_Load", "frames 3",
                "click Canvas/Function_ObjectMatcher/Button_Repair", "frames 8");
        });

        // The config lists the loaded project folder first, then the calibration file's path, then
        // each frame name in order.
        var config = File.ReadAllLines(Path.Combine(work, "Matlab", "config_selectvertex.txt"));
        Assert.Equal(project, config[0]);
        Assert.EndsWith("Calib_1.xml", config[1]);
        Assert.Equal(new[] { "0000", "0001" }, config.Skip(2));
        foreach (var name in new[] { "0000", "0001" })
        {
            var mesh = TestScene.Find("Player").transform.Find(name).GetComponent<MeshFilter>().sharedMesh;
            // The pyramid's faces are {0,1,4}, {1,2,4}, {2,3,4} and {3,0,4}. Cutting vertex 0
            // drops the first and last, leaving 4 of the 5 vertices and 2 faces, which is 6
            // indices.
            Assert.Equal(4, mesh.vertexCount);
            Assert.Equal(6, mesh.triangles.Length);
            var obj = File.ReadAllLines(Path.Combine(work, "ExportedObj", name + ".obj"));
            Assert.Equal(4, obj.Count(l => l.StartsWith("v ")));
            Assert.Equal(2, obj.Count(l => l.StartsWith("f ")));
        }
    }
}

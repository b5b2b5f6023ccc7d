using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>Refine joints, prepare data, align body and head; refineJoints' rules.</summary>
public class SkeletonDataTests
{
    [Fact]
    public void RefineJoints_KeyJ_LiftsOpenPoseJointsWithTheViDepthMap_To22Joints()
    {
        string dir = TestScene.TempDir();
        // Vi depth: line c is image column c (480), its 640 values the rows; a plane at the given
        // depth with the body at its own (columns 150-329, rows 150-489).
        Action<string, string> writeDepth = (body, plane) =>
        {
            var depth = new StringBuilder();
            for (int c = 0; c < 480; c++)
            {
                for (int r = 0; r < 640; r++) depth.Append(c >= 150 && c < 330 && r >= 150 && r < 490 ? body + " " : plane + " ");
                depth.Append('\n');
            }
            File.WriteAllText(Path.Combine(dir, "depth.txt"), depth.ToString());
        };
        writeDepth("1", "1.5");
        // OpenPose: 18 (column, row, confidence) triples on the body.
        var keypoints = Enumerable.Range(0, 18).SelectMany(k => new[] { 200 + 5 * k, 210 + 12 * k, 0.9f });
        File.WriteAllText(Path.Combine(dir, "keypoints.json"), "{\"people\":[{\"pose_keypoints_2d\":[" +
            string.Join(",", keypoints.Select(v => v.ToString(CultureInfo.InvariantCulture))) + "]}]}");
        string output = Path.Combine(dir, "joints.txt");

        // filePath sets these from its prefix each frame: each capture sets them again.
        string[] capture = { "set filePath.rawJointsPath " + Path.Combine(dir, "keypoints.json"),
            "set filePath.depthPath " + Path.Combine(dir, "depth.txt"), "set filePath.jointsPath " + output, "key J" };
        TestScene.Build();
        TestScene.Run("frames 1");
        TestScene.Run(capture);

        var joints = File.ReadAllLines(output).Select(l => l.Split(' ').Select(w => float.Parse(w, CultureInfo.CurrentCulture)).ToArray()).ToList();
        Assert.Equal(22, joints.Count);
        Assert.All(joints, j => Assert.Equal(3, j.Length));
        // Joint 17 is keypoint 0 with x and y swapped, at the body's depth.
        TestScene.Near(new Vector3(210, 200, 1), new Vector3(joints[17][0], joints[17][1], joints[17][2]), 1e-3f);
        Assert.All(joints, j => Assert.InRange(j[2], 0.8f, 1.05f));

        // A second capture, the body now at 2.5 m, finds its own depth range.
        File.Delete(output);
        writeDepth("2.5", "1.5");
        TestScene.Run(capture);
        Assert.All(File.ReadAllLines(output), l => Assert.InRange(float.Parse(l.Split(' ')[2], CultureInfo.CurrentCulture), 2.3f, 2.55f));

        // A blank depth map: the search for a depth around a keypoint gives up, and the joints are written.
        File.Delete(output);
        writeDepth("0", "0");
        TestScene.Run(capture);
        Assert.Equal(22, File.ReadAllLines(output).Length);
    }

    [Fact]
    public void PrepareData_KeyI_RunsTheConverterThenOpenPose()
    {
        string dir = TestScene.TempDir();
        string prefix = dir + "/";
        string output = TestScene.Start(dir,
            "set filePath.SelvabexConvert " + TestScene.Repo + "/stubs/SelvabexConvert/",
            "set filePath.openPose " + TestScene.Repo + "/stubs/openpose/",
            "set filePath.prefix " + prefix,
            "frames 1",
            "key I");

        var lines = output.Split('\n').ToList();
        int convert = lines.FindIndex(l => l.StartsWith("SelvabexConvert.py in " + dir + ": " + prefix + " " + prefix + " "));
        int pose = lines.FindIndex(l => l.StartsWith("OpenPoseDemo.exe in " + TestScene.Repo + "/stubs/openpose: --image_dir " + prefix));
        Assert.True(convert >= 0 && pose > convert, output);
        Assert.EndsWith("--write_json " + prefix + " --write_images " + prefix + "oprender/ --display 0", lines[pose]);
    }

    /// <summary>The first vertex with the largest y, as alignBodyAndHead takes the head.</summary>
    static Vector3 Top(Vector3[] vertices)
    {
        return vertices.Aggregate((best, v) => v.y > best.y ? v : best);
    }

    [Fact]
    public void AlignBodyAndHead_AtStart_PutsTheBodysTopVertexOnTheTargets()
    {
        TestScene.Build();
        var body = TestScene.Find("male_bs_all").transform;
        var target = TestScene.Find("target").transform;
        // Neither stands at the origin as it was made.
        target.position = new Vector3(2, 0.5f, 1);
        body.rotation = Quaternion.Euler(0, 30, 0);
        Vector3 before = body.position;
        TestScene.Run("frames 1");

        Assert.NotEqual(before, body.position);
        Vector3 bodyHead = body.TransformPoint(Top(TestScene.Get<SkinnedMeshRenderer>("male_bs_all").sharedMesh.vertices));
        Vector3 targetHead = target.TransformPoint(Top(TestScene.Get<MeshFilter>("target").sharedMesh.vertices));
        TestScene.Near(targetHead, bodyHead, 1e-3f);
    }

    [Fact]
    public void AlignMatrixHelpers_DecomposeSetAndMove_GiveBackPositionRotationAndScale()
    {
        var position = new Vector3(1, 2, 3);
        var rotation = Quaternion.Euler(30, 45, 10);
        var scale = Vector3.one;
        var m = Matrix4x4.TRS(position, rotation, scale);
        var scaled = Matrix4x4.TRS(position, rotation, new Vector3(2, 3, 4));
        TestScene.Near(new Vector3(2, 3, 4), alignBodyAndHead.ExtractScaleFromMatrix(ref scaled), 1e-3f);

        Vector3 p, s;
        Quaternion r;
        alignBodyAndHead.DecomposeMatrix(ref m, out p, out r, out s);
        TestScene.Near(position, p, 1e-3f);
        TestScene.Near(scale, s, 1e-3f);
        Assert.True(Quaternion.Angle(rotation, r.normalized) < 0.1f, "rotation " + r.normalized.eulerAngles);
        // The scale is divided out, and a half turn (trace -1) still gives its rotation.
        alignBodyAndHead.DecomposeMatrix(ref scaled, out p, out r, out s);
        Assert.True(Quaternion.Angle(rotation, r.normalized) < 0.1f, "scaled rotation " + r.normalized.eulerAngles);
        var half = Matrix4x4.TRS(position, Quaternion.Euler(0, 180, 0), scale);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 180, 0), alignBodyAndHead.MatrixToQuaternion(ref half)) < 0.1f);

        var go = new GameObject("matrix");
        alignBodyAndHead.SetTransformFromMatrix(go.transform, ref m);
        TestScene.Near(position, go.transform.localPosition, 1e-3f);
        TestScene.Near(scale, go.transform.localScale, 1e-3f);

        // Move: the matrix on top of the current pose (here a rotation and a shift of a unit pose at (1, 0, 0)).
        go.transform.localPosition = new Vector3(1, 0, 0);
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        var move = Matrix4x4.TRS(new Vector3(0, 2, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
        alignBodyAndHead.MoveTransformFromMatrix(go.transform, ref move);
        TestScene.Near(new Vector3(0, 2, -1), go.transform.localPosition, 1e-3f);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), go.transform.localRotation) < 0.1f);
    }

    static Vector3[] Skeleton(params KeyValuePair<int, Vector3>[] joints)
    {
        var s = new Vector3[22];
        for (int i = 0; i < 22; i++) s[i] = new Vector3(i, i * 0.5f, -i);   // distinct, nothing zero-length
        foreach (var j in joints) s[j.Key] = j.Value;
        return s;
    }

    static KeyValuePair<int, Vector3> J(int i, float x, float y, float z) { return new KeyValuePair<int, Vector3>(i, new Vector3(x, y, z)); }

    [Fact]
    public void RefineJointsRules_UnifyLeftAndRight_ScaleBonesWithinBounds_AndFindTheZRange()
    {
        // Left bone 13-14 of 2 and right bone 19-20 of 4 both become 2*2*4/(2+4).
        var s = Skeleton(J(13, 0, 0, 0), J(14, 2, 0, 0), J(19, 0, 1, 0), J(20, 4, 1, 0));
        refineJoints.refineLength(ref s);
        TestScene.Near(new Vector3(16f / 6, 0, 0), s[14], 1e-3f);
        TestScene.Near(new Vector3(16f / 6, 1, 0), s[20], 1e-3f);

        // Bone lengths relative to the upper body (joint 0 to 16, here 1): measured 1 is clamped
        // to 0.69, 0.2 raised to 0.40, 0.75 blended to 0.8*0.75+0.2*0.9; bone 14-15 takes its
        // default 0.35 whatever it measures.
        s = Skeleton(J(0, 0, 0, 0), J(16, 0, 1, 0),
            J(13, 1, 0, 0), J(14, 2, 0, 0), J(15, 2.5f, 0, 0),
            J(19, -1, 0, 0), J(20, -1.2f, 0, 0),
            J(5, 0.5f, -1, 0), J(6, 0.5f, -1.75f, 0));
        s = refineJoints.refineScale(s);
        TestScene.Near(new Vector3(1.69f, 0, 0), s[14], 1e-3f);
        TestScene.Near(new Vector3(2.04f, 0, 0), s[15], 1e-3f);
        TestScene.Near(new Vector3(-1.4f, 0, 0), s[20], 1e-3f);
        TestScene.Near(new Vector3(0.5f, -1.78f, 0), s[6], 1e-3f);

        // findRangeOfZ: 0.4-wide bins from the smallest z; the bin that rises most over the one
        // before wins, bin 0 competing with its own count.
        TestScene.Build();
        var refine = TestScene.Get<refineJoints>("DepthCamera");
        var find = typeof(refineJoints).GetMethod("findRangeOfZ", BindingFlags.NonPublic | BindingFlags.Instance);
        Func<float[], float[]> range = z =>
        {
            var args = new object[] { z.ToList(), 0f, 0f };
            find.Invoke(refine, args);
            return new[] { (float)args[1], (float)args[2] };
        };
        Func<int, float, IEnumerable<float>> bin = (count, z) => Enumerable.Repeat(z, count);
        var counts3_10_4 = new[] { 1.0f, 1.1f, 1.2f }.Concat(bin(10, 1.5f)).Concat(new[] { 1.9f, 2.0f, 2.1f, 2.15f }).ToArray();
        Assert.Equal(new[] { 1.4f, 1.8f }, range(counts3_10_4).Select(v => (float)Math.Round(v, 4)));
        var counts10_3_12 = bin(10, 1.0f).Concat(bin(3, 1.5f)).Concat(bin(12, 1.9f)).ToArray();
        Assert.Equal(new[] { 1.0f, 1.4f }, range(counts10_3_12).Select(v => (float)Math.Round(v, 4)));
    }
}

using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The Kinect viewers over a loaded frame, the depth-map and general cameras, the depth/normal render.</summary>
public class KinectCameraTests
{
    const int W = 512, H = 424;

    static int Idx(int x, int y) { return y * W + x; }

    /// <summary>
    /// A Kinect frame: depth 2 m, none (0) in the 10x10 top-left corner, a 10x10 user at 1.5 m
    /// (x 200-209, y 100-109, body index 0); joints 0-23 on the user, joint 24 at (300, 300).
    /// Loads it into the scene's sensor stand-in and runs a frame.
    /// </summary>
    static void BuildWithKinectFrame(string dir)
    {
        var depth = new byte[2 * W * H];
        var bodyIndex = new byte[W * H];
        for (int y = 0; y < H; y++)
        {
            for (int x = 0; x < W; x++)
            {
                bool user = x >= 200 && x < 210 && y >= 100 && y < 110;
                int mm = x < 10 && y < 10 ? 0 : user ? 1500 : 2000;
                depth[2 * Idx(x, y)] = (byte)(mm & 0xff);
                depth[2 * Idx(x, y) + 1] = (byte)(mm >> 8);
                bodyIndex[Idx(x, y)] = user ? (byte)0 : (byte)255;
            }
        }
        File.WriteAllBytes(Path.Combine(dir, "depth.raw"), depth);
        File.WriteAllBytes(Path.Combine(dir, "body.raw"), bodyIndex);
        File.WriteAllLines(Path.Combine(dir, "joints.txt"), Enumerable.Range(0, 25).Select(j => JointPixel(j).x + " " + JointPixel(j).y));

        TestScene.Build();
        TestScene.Run("frames 1");
        string loaded = TestScene.Run("call KinectController KinectManager LoadFrame " + Path.Combine(dir, "depth.raw") + " " +
            Path.Combine(dir, "body.raw") + " " + Path.Combine(dir, "joints.txt"));
        Assert.Contains("LoadFrame -> True", loaded);
        TestScene.Run("frames 1");
    }

    static Vector2 JointPixel(int j) { return j == 24 ? new Vector2(300, 300) : new Vector2(200 + j % 10, 100 + j / 3); }

    [Fact]
    public void KinectJoints_LandOnTheDepthMeshVertexOfTheirPixel()
    {
        BuildWithKinectFrame(TestScene.TempDir());

        Assert.True(KinectJointViewer.isUser);
        var vertices = TestScene.Get<MeshFilter>("KinectDepthMesh").sharedMesh.vertices;
        for (int j = 0; j < 25; j++)
        {
            var p = JointPixel(j);
            TestScene.Near(vertices[Idx((int)p.x, (int)p.y)], KinectJointViewer.joints[j], 1e-3f);
            Assert.Equal(j == 24 ? 2.0f : 1.5f, KinectJointViewer.joints[j].z, 3);
        }
        Assert.NotEqual(KinectJointViewer.joints[0].x, KinectJointViewer.joints[1].x);
    }

    [Fact]
    public void DepthMeshAndPointCloud_HaveAVertexPerPixel_NoDepthAt4_5m_ColourUvs_AndSaveAPng()
    {
        string dir = TestScene.TempDir();
        BuildWithKinectFrame(dir);

        foreach (var viewer in new[] { "KinectDepthMesh KinectDepthMeshViewer", "KinectPointCloud KinectPointCloudView" })
        {
            string name = viewer.Split(' ')[0];
            var mesh = TestScene.Get<MeshFilter>(name).sharedMesh;
            var v = mesh.vertices;
            var uv = mesh.uv;
            Assert.Equal(W * H, v.Length);
            Assert.Equal(6 * (W - 1) * (H - 1), mesh.triangles.Length);
            Assert.Equal(4.5f, v[Idx(0, 0)].z, 3);      // no depth
            Assert.Equal(2.0f, v[Idx(300, 300)].z, 3);
            Assert.Equal(1.5f, v[Idx(205, 105)].z, 3);
            Assert.True(v[Idx(300, 0)].y > 0 && v[Idx(300, H - 1)].y < 0, "the top row is up");
            Assert.Equal(new Vector2(0.5f, 0.5f), uv[Idx(256, 212)]);
            Assert.Equal(new Vector2(0.25f, 0.25f), uv[Idx(128, 106)]);

            string png = Path.Combine(dir, name + ".png");
            Assert.Contains("SaveImg done", TestScene.Run("call " + viewer + " SaveImg " + name + " " + png));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(png).Take(4).ToArray());
        }
    }

    [Fact]
    public void UserMesh_HasTrianglesOnlyWhereTheBodyIndexMarksTheUser()
    {
        BuildWithKinectFrame(TestScene.TempDir());

        var mesh = TestScene.Get<MeshFilter>("KinectUserMesh").sharedMesh;
        Assert.Equal(100, mesh.vertexCount);               // the 10x10 user pixels
        Assert.Equal(9 * 9 * 2, mesh.triangles.Length / 3);
        Assert.All(mesh.vertices, p => Assert.Equal(1.5f, p.z, 3));
    }

    [Fact]
    public void DepthMapCamera_KinectAndViSetups_Rays_IntrinsicsAndPixelDepthToWorld()
    {
        TestScene.Build();
        TestScene.Run("frames 1");   // the Kinect viewers set up the Kinect camera
        var cam = DepthMapCamManager.cam;

        // The camera covers the depth map, centred on the screen.
        Assert.Equal(new Rect((Screen.width - 512) / 2f / Screen.width, (Screen.height - 424) / 2f / Screen.height,
            512f / Screen.width, 424f / Screen.height), cam.rect);
        Assert.Equal(512 * 424, DepthMapCamManager.CreateCamRaysForDepthMap().Length);
        // The centre pixel lies on the axis; z is the given depth (camCenter.z is 0).
        TestScene.Near(new Vector3(0, 0, 2), DepthMapCamManager.Proj2WorldWithZ(new Vector3(256, 212, 2)), 1e-3f);
        var corner = DepthMapCamManager.Proj2WorldWithZ(new Vector3(0, 0, 3));
        Assert.True(corner.x < 0 && corner.y < 0);
        Assert.Equal(3f, corner.z, 4);
        // A camera off the origin: the point is found from where the camera stands.
        cam.transform.position = DepthMapCamManager.camCenter = new Vector3(1, 0.5f, 0);
        TestScene.Near(new Vector3(1, 0.5f, 2), DepthMapCamManager.Proj2WorldWithZ(new Vector3(256, 212, 2)), 1e-3f);

        DepthMapCamManager.SetCameraToViCamera();
        Assert.Equal(new Rect((Screen.width - 480) / 2f / Screen.width, (Screen.height - 640) / 2f / Screen.height,
            480f / Screen.width, 640f / Screen.height), cam.rect);
        Assert.Equal(480 * 640, DepthMapCamManager.CreateCamRaysForDepthMap().Length);
        // OpenCV intrinsics (fy 508.30273, cx 237.65138, cy 311.67126): vertical focal fy/cy, aspect cx/cy.
        var p = cam.projectionMatrix;
        Assert.Equal(508.30273f / 311.67126f, p[1, 1], 4);
        Assert.Equal(p[1, 1] * 311.67126f / 237.65138f, p[0, 0], 4);
    }

    [Fact]
    public void GeneralCamera_ProjectionFromIntrinsics_RaysAndPixelDepthToWorld()
    {
        const float fx = 1073.5707f, fy = 1072.2777f, cx = 968.5255f, cy = 560.80853f;
        TestScene.Build();
        TestScene.Run("frames 1");

        // A ray per pixel of the 1920x1080 image (about 2 s).
        Assert.Equal(1920 * 1080, GeneralCamManager.CreateCamRaysForDepthMap().Length);

        // A camera-space point (x right, y up, 2 m ahead) lands on the pixel the intrinsics give
        // (rows counted from the top; the screen counts from the bottom).
        Vector3 ndc = GeneralCamManager.cam.projectionMatrix.MultiplyPoint(new Vector3(0.3f, -0.2f, -2f));
        Assert.Equal(cx + fx * 0.3f / 2, (ndc.x + 1) / 2 * 1920, 1);
        Assert.Equal(1080 - (cy + fy * 0.2f / 2), (ndc.y + 1) / 2 * 1080, 1);

        // The image fills the camera's pixel rect (the player sets the screen to 1080x960). The
        // principal point lies on the axis; fx pixels to the right is 45 degrees off it.
        Rect r = GeneralCamManager.cam.pixelRect;
        System.Func<float, float, Vector3> pixel = (x, y) => new Vector3(x * r.width / 1920, (1080 - y) * r.height / 1080, 2);
        TestScene.Near(new Vector3(0, 0, 2), GeneralCamManager.Proj2WorldWithZ(pixel(cx, cy)), 0.01f);
        TestScene.Near(new Vector3(2, 0, 2), GeneralCamManager.Proj2WorldWithZ(pixel(cx + fx, cy)), 0.01f);
        GeneralCamManager.cam.transform.position = GeneralCamManager.camCenter = new Vector3(1, 0.5f, 0);
        TestScene.Near(new Vector3(1, 0.5f, 2), GeneralCamManager.Proj2WorldWithZ(pixel(cx, cy)), 0.01f);
    }

    [Fact]
    public void DepthNormalRender_KeyESwitches_PrepareCaptureAndDestroy()
    {
        TestScene.Build();
        TestScene.Run("frames 1");
        var render = TestScene.Get<DepthNormalRender>("DepthNormalCamera");
        Assert.Equal(1f, render.mat_depthNormal.GetFloat("_showNormalColors"));
        TestScene.Run("key E");
        Assert.Equal(0f, render.mat_depthNormal.GetFloat("_showNormalColors"));
        TestScene.Run("key E");
        Assert.Equal(1f, render.mat_depthNormal.GetFloat("_showNormalColors"));

        var camera = TestScene.Get<Camera>("DepthNormalCamera");
        TestScene.Run("call DepthNormalCamera DepthNormalRender PrepareDepthRender male_bs_all target false");
        Assert.Equal(512, camera.targetTexture.width);
        string output = TestScene.Run(
            "call DepthNormalCamera DepthNormalRender GetDepthMap",
            "call DepthNormalCamera DepthNormalRender CaptureCameraTexture");
        Assert.Contains("GetDepthMap -> Texture2D 512x424", output);
        Assert.Contains("CaptureCameraTexture -> Texture2D 512x424", output);
        var anchor = TestScene.Find("ForRender_Anchor").transform;
        Assert.Equal(2, anchor.childCount);
        // Not Kinect: the anchor puts the mean of both meshes' vertices (body as baked, target in
        // the world) at (0, 0, 2), turned about y.
        var target = TestScene.Find("target");
        var all = TestScene.Get<SkinnedMeshRenderer>("male_bs_all").sharedMesh.vertices
            .Concat(target.GetComponent<MeshFilter>().sharedMesh.vertices.Select(target.transform.TransformPoint)).ToList();
        var mean = new Vector3(all.Average(p => p.x), all.Average(p => p.y), all.Average(p => p.z));
        TestScene.Near(new Vector3(0, 0, 2) - mean, anchor.position, 1e-3f);
        Assert.Equal(180f, anchor.eulerAngles.y, 2);

        TestScene.Run("call DepthNormalCamera DepthNormalRender DestoryDepthRender");
        Assert.Equal(2, anchor.childCount);   // destroyed at the end of the frame
        TestScene.Run("frames 1");
        Assert.Equal(0, anchor.childCount);
    }
}

/*
 * Drives the scene built by TestScene through command strings passed to TestScene.Run, such as
 * frames, type, click, choose, slide, key and toggle. After those commands run, the tests inspect
 * the object named Player, which gets one child per .ply file, named after the file, and check
 * each child's mesh, texture and active state. Helpers rebuild the scene and load one folder,
 * optionally after choosing a folder type on Dropdown_CurFolder. Some tests call PlyLoader's
 * static ReadDataHeader and LoadAsMesh directly, and others check the play controls and render
 * toggles against the loaded frames.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Loading and playing frame sequences (FramePlayer, PlyLoader, PlyLoaderDll).</summary>
public class FrameTests
{
    /// <summary>
    /// Paths of the folder input field and the load button, used with the type and click commands.
    /// </summary>
    const string Folder = "Canvas/Function_Data/IF_LoadFolder";
    const string Load = "Canvas/Function_Data/Button_Load";

    /// <summary>
    /// Calls TestScene.Build first on every call, so a test can load several folders in turn. When
    /// a folder type is given, it is chosen before the path is typed. The four frames after the
    /// click are what the tests rely on for their small folders to appear under Player.
    /// </summary>
    static Transform LoadSequence(string dir, string folderType = null)
    {
        TestScene.Build();
        TestScene.Run("frames 1");
        if (folderType != null) TestScene.Run("choose Canvas/Function_Data/Dropdown_CurFolder " + folderType);
        TestScene.Run("type " + Folder + " " + dir, "frames 1", "click " + Load, "frames 4");
        return TestScene.Find("Player").transform;
    }

    /// <summary>
    /// Gives the children in the order the Transform enumerates them, so comparing arrays checks
    /// both the frame names and their order.
    /// </summary>
    static string[] Names(Transform t) { return t.Cast<Transform>().Select(c => c.gameObject.name).ToArray(); }

    /// <summary>
    /// Writes 0001.ply before 0000.ply. The expected order 0000, 0001 therefore does not come from
    /// the order the files were written.
    /// </summary>
    static string TwoFrames()
    {
        string dir = TestScene.TempDir();
        TestScene.WritePly(Path.Combine(dir, "0001.ply"), 2);
        TestScene.WritePly(Path.Combine(dir, "0000.ply"));
        return dir;
    }

    [Fact]
    public void LoadPlySequence_OneFileAFrameThenFrameZeroShowsAndCameraCentresOnIt()
    {
        string dir = TwoFrames();
        TestScene.Build();
        // Uses the steps of LoadSequence one by one, because the first check is made only one
        // frame after the click.
        TestScene.Run("frames 1", "type " + Folder + " " + dir, "click " + Load, "frames 1");
        var player = TestScene.Find("Player").transform;
        // One frame after the click, only one child exists, and both exist after three more
        // frames. Loading is therefore spread over several frames.
        Assert.Equal(1, player.childCount);

        TestScene.Run("frames 3");
        Assert.Equal(new[] { "0000", "0001" }, Names(player));
        Assert.True(player.Find("0000").gameObject.activeSelf);
        Assert.False(player.Find("0001").gameObject.activeSelf);
        var mesh = player.Find("0000").GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(5, mesh.vertexCount);
        // The 12 triangle indices make 4 triangles over the file's 5 vertices.
        Assert.Equal(12, mesh.triangles.Length);
        // x is mirrored: the pyramid's centre (0.5, 0.5, 0.2) is seen at x -0.5.
        Assert.Equal(new Vector3(-0.5f, 0.5f, 0.2f), TestScene.Get<ModelViewer>("Main Camera").center);
        Assert.Equal("0", TestScene.Get<InputField>("IF_FrameIndex").text);

        // A second folder replaces the frames: its frame 0 shows and the camera centres on it.
        string second = TestScene.TempDir();
        // The extra argument 4 moves the expected centre's x from 0.5 to 4.5. Mirrored, that is
        // the -4.5 asserted below.
        TestScene.WritePly(Path.Combine(second, "0005.ply"), 4);
        TestScene.Run("type " + Folder + " " + second, "click " + Load, "frames 3");
        Assert.Equal(new[] { "0005" }, Names(player));
        // The earlier frames 0000 and 0001 are gone, and the new frame 0 is active.
        Assert.True(player.GetChild(0).gameObject.activeSelf);
        Assert.Equal(new Vector3(-4.5f, 0.5f, 0.2f), TestScene.Get<ModelViewer>("Main Camera").center);

        // A loader on its own, given another folder, takes its earlier models away.
        var loader = new GameObject("loader").AddComponent<PlyLoader>();
        loader.LoadFromFolder(dir);
        TestScene.Run("frames 4");
        loader.LoadFromFolder(second);
        TestScene.Run("frames 3");
        Assert.Equal(new[] { "0005" }, Names(loader.transform));
    }

    [Fact]
    public void LoadPlySequence_NoPlyDoesNothingAndABadFileGivesAFrameWithNoVertices()
    {
        string empty = TestScene.TempDir();
        // An empty folder adds no frames and leaves Button_Play interactable.
        Assert.Equal(0, LoadSequence(empty).childCount);
        Assert.True(TestScene.Get<Button>("Button_Play").interactable);

        string dir = TestScene.TempDir();
        // Writes a header with the ascii format and no elements, which ReadDataHeader rejects in
        // the test below. The sequence still gets a frame 0 for this file, holding an empty mesh,
        // and then goes on to 1.ply.
        File.WriteAllText(Path.Combine(dir, "0.ply"), "ply\nformat ascii 1.0\nend_header\n");
        TestScene.WritePly(Path.Combine(dir, "1.ply"));
        var player = LoadSequence(dir);
        Assert.Equal(new[] { "0", "1" }, Names(player));
        Assert.True(player.GetChild(0).gameObject.activeSelf);
        Assert.Equal(0, player.GetChild(0).GetComponent<MeshFilter>().sharedMesh.vertexCount);
        // Stepping on from the empty frame still reaches frame 1.
        TestScene.Run("click Canvas/PlayGroup/Button_NextFrame");
        Assert.True(player.GetChild(1).gameObject.activeSelf);
    }

    [Fact]
    public void ReadDataHeader_RejectsWhatItCannotReadAndKeepsTheTextureName()
    {
        // Wraps an ASCII string in a stream, so headers can be fed to ReadDataHeader without
        // files.
        Func<string, PlyLoader.DataHeader> read = text =>
            PlyLoader.ReadDataHeader(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(text))));
        // Three headers are rejected in turn: one that does not start with ply, one with the ascii
        // format, and one with a uchar vertex property, whose message is checked.
        Assert.Throws<ArgumentException>(() => read("obj\nformat binary_little_endian 1.0\nend_header\n"));
        Assert.Throws<ArgumentException>(() => read("ply\nformat ascii 1.0\nend_header\n"));
        var e = Assert.Throws<ArgumentException>(() => read("ply\nformat binary_little_endian 1.0\nelement vertex 1\nproperty uchar x\nend_header\n"));
        Assert.Contains("Invalid property type", e.Message);

        // The material element between vertex and face is read past. Its double property does not
        // join vertexProperties, which holds only X, while the single list line for faces gives
        // four faceProperties entries. TextureFile comes from the comment line.
        var header = read("ply\nformat binary_little_endian 1.0\ncomment TextureFile skin.png\nelement vertex 2\n" +
            "property float x\nelement material 1\nproperty double weight\nelement face 1\nproperty list uchar int vertex_indices\nend_header\n");
        Assert.Equal("skin.png", header.TextureFile);
        Assert.Equal(2, header.vertexCount);
        Assert.Equal(new[] { PlyLoader.DataProperty.X }, header.vertexProperties.ToArray());
        Assert.Equal(4, header.faceProperties.Count);
    }

    [Fact]
    public void LoadAsMesh_SkipsNormalsAndColours()
    {
        string dir = TestScene.TempDir();
        TestScene.WritePly(Path.Combine(dir, "plain.ply"));
        TestScene.WritePly(Path.Combine(dir, "full.ply"), normals: true, colors: true);
        // LoadAsMesh is static and needs no scene.
        var plain = PlyLoader.LoadAsMesh(Path.Combine(dir, "plain.ply"));
        var full = PlyLoader.LoadAsMesh(Path.Combine(dir, "full.ply"));
        // Equal vertices and triangles show that normal and colour properties are read past
        // without shifting positions or faces.
        Assert.Equal(plain.vertices, full.vertices);
        Assert.Equal(plain.triangles, full.triangles);
        // The winding is reversed with the mirrored x: face (0, 1, 4) becomes (4, 1, 0).
        Assert.Equal(new[] { 4, 1, 0 }, full.triangles.Take(3).ToArray());
        // The file is closed again.
        using (File.Open(Path.Combine(dir, "full.ply"), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
    }

    [Fact]
    public void LoadTexturedSequence_EachFrameHasItsUVsAndTexture()
    {
        string dir = TestScene.TempDir();
        // An 8 by 4 image, whose width is checked later on the loaded texture.
        var image = new Texture2D(8, 4);
        File.WriteAllBytes(Path.Combine(dir, "skin.png"), image.EncodeToPNG());
        TestScene.WritePly(Path.Combine(dir, "0000.ply"), textureFile: "skin.png");
        TestScene.WritePly(Path.Combine(dir, "0001.ply"), textureFile: "skin.png");
        var player = LoadSequence(dir, "0");

        Assert.Equal(new[] { "0000", "0001" }, Names(player));
        var mesh = player.GetChild(0).GetComponent<MeshFilter>().sharedMesh;
        // 12 vertices for the 5-vertex pyramid: one for each corner of its 4 faces, so that every
        // corner can carry its own UV.
        Assert.Equal(12, mesh.vertexCount);
        // Face (0, 1, 4) reversed: its first corner is vertex 4, mirrored, with vertex 4's UV.
        Assert.Equal(new Vector3(-0.5f, 0.5f, 1), mesh.vertices[0]);
        Assert.Equal(new Vector2(0.5f, 0.5f), mesh.uv[0]);
        var textures = player.Cast<Transform>().Select(c => c.GetComponent<MeshRenderer>().sharedMaterial.mainTexture).ToArray();
        Assert.Equal(8, textures[0].width);
        // Each frame gets its own texture object, even though both frames name the same file.
        Assert.NotSame(textures[0], textures[1]);
    }

    [Fact]
    public void LoadProjectFolder_LoadsItsModelFolderAndFindsTheCalibration()
    {
        string dir = TestScene.TempDir();
        // Lays out a project folder: models under model, calibration XML under xml, and gender.txt
        // next to them.
        Directory.CreateDirectory(Path.Combine(dir, "model"));
        Directory.CreateDirectory(Path.Combine(dir, "xml"));
        TestScene.WritePly(Path.Combine(dir, "model", "0000.ply"));
        File.WriteAllText(Path.Combine(dir, "gender.txt"), "1");
        File.WriteAllText(Path.Combine(dir, "xml", "Calib_1.xml"), "<opencv_storage/>");
        var player = LoadSequence(dir, "1");

        Assert.Equal(new[] { "0000" }, Names(player));
        // Static fields on FramePlayer keep the project folder and the calibration file found
        // under xml.
        Assert.Equal(dir, FramePlayer.m_projectFolder);
        Assert.EndsWith("Calib_1.xml", FramePlayer.m_calibFilePath);

        // The folder typed before "project" is chosen is the project too.
        TestScene.Build();
        // Here the path is typed before the project type is chosen, and the load still treats the
        // typed folder as the project, as filePath.DomeProjectPath shows.
        TestScene.Run("frames 1", "type " + Folder + " " + dir, "choose Canvas/Function_Data/Dropdown_CurFolder 1", "frames 1", "click " + Load, "frames 4");
        Assert.Equal(new[] { "0000" }, Names(TestScene.Find("Player").transform));
        Assert.Equal(dir, filePath.DomeProjectPath);
        Assert.EndsWith("Calib_1.xml", FramePlayer.m_calibFilePath);
    }

    [Fact]
    public void ChoosingAFolderType_PicksTheLoader()
    {
        string dir = TestScene.TempDir();
        TestScene.WritePly(Path.Combine(dir, "0000.ply"));
        // The textured loader gives a vertex per face corner, the plain one a vertex per vertex.
        Assert.Equal(12, LoadSequence(dir, "0").GetChild(0).GetComponent<MeshFilter>().sharedMesh.vertexCount);
        Assert.Equal(5, LoadSequence(dir, "2").GetChild(0).GetComponent<MeshFilter>().sharedMesh.vertexCount);
        // A project folder looks for its models in <folder>\model\, here empty.
        Assert.Equal(0, LoadSequence(dir, "1").childCount);
    }

    [Fact]
    public void Play_StepsThroughTheFramesByButtonKeySliderScrollbarAndFields()
    {
        string dir = TestScene.TempDir();
        // Writes three frames, 0000 to 0002, each with its own index as the extra argument.
        for (int i = 0; i < 3; i++) TestScene.WritePly(Path.Combine(dir, i.ToString("0000") + ".ply"), i);
        var player = LoadSequence(dir);
        // Single throws unless exactly one child is active, so every call also checks that only
        // one frame shows.
        Func<string> shown = () => player.Cast<Transform>().Single(c => c.gameObject.activeSelf).gameObject.name;
        var index = TestScene.Get<InputField>("IF_FrameIndex");
        Assert.Equal("Frame: 3 frames", TestScene.Get<Text>("Text_DataInfo").text);

        var playIcon = TestScene.Get<Image>("Button_Play").sprite;
        // Clicking Play swaps the button's sprite, and one frame of playing moves the shown frame
        // from 0000 to 0001.
        TestScene.Run("click Canvas/PlayGroup/Button_Play", "frames 1");
        Assert.NotSame(playIcon, TestScene.Get<Image>("Button_Play").sprite);
        Assert.Equal("0001", shown());
        // Play is clicked a second time before the speed change. A slider value of 5 is shown as X
        // 5.
        TestScene.Run("click Canvas/PlayGroup/Button_Play", "slide Canvas/PlayGroup/Slider_PlaySpeed 5");
        Assert.Equal("X 5", TestScene.Get<Text>("Text_PlaySpeed").text);

        TestScene.Run("click Canvas/PlayGroup/Button_NextFrame");
        Assert.Equal("0002", shown());
        Assert.Equal("2", index.text);
        // D on the last frame wraps to 0000, and LeftArrow on 0000 wraps back to 0002. After that,
        // PreFrame and then A step back from 0002 through 0001 to 0000.
        TestScene.Run("key D");
        Assert.Equal("0000", shown());
        TestScene.Run("key LeftArrow");
        Assert.Equal("0002", shown());
        TestScene.Run("click Canvas/PlayGroup/Button_PreFrame", "key A");
        Assert.Equal("0000", shown());

        // A scrollbar value of 1 selects the last frame. Typing a frame name or an index jumps to
        // that frame, and entering an index also updates the name field.
        TestScene.Run("slide Canvas/PlayGroup/Scrollbar_PlayBar 1");
        Assert.Equal("0002", shown());
        TestScene.Run("type Canvas/PlayGroup/IF_FrameName 0001");
        Assert.Equal("0001", shown());
        TestScene.Run("type Canvas/PlayGroup/IF_FrameIndex 0");
        Assert.Equal("0000", shown());
        Assert.Equal("0000", TestScene.Get<InputField>("IF_FrameName").text);
    }

    [Fact]
    public void DisplayToggles_TextureShaderModelAndSkeletonTracer()
    {
        string dir = TestScene.TempDir();
        File.WriteAllBytes(Path.Combine(dir, "skin.png"), new Texture2D(8, 4).EncodeToPNG());
        TestScene.WritePly(Path.Combine(dir, "0000.ply"), textureFile: "skin.png");
        var frame = LoadSequence(dir, "0").GetChild(0).GetComponent<MeshRenderer>();
        var texture = frame.sharedMaterial.mainTexture;

        // Each render toggle is switched off and then on again. The same texture object comes
        // back, and the shader returns to Standard.
        TestScene.Run("toggle Canvas/Function_Render/Toggle_Texture off");
        Assert.Null(frame.sharedMaterial.mainTexture);
        TestScene.Run("toggle Canvas/Function_Render/Toggle_Texture on");
        Assert.Same(texture, frame.sharedMaterial.mainTexture);

        TestScene.Run("toggle Canvas/Function_Render/Toggle_Diffuse off");
        Assert.Equal("Unlit/Texture", frame.sharedMaterial.shader.name);
        TestScene.Run("toggle Canvas/Function_Render/Toggle_Diffuse on");
        Assert.Equal("Standard", frame.sharedMaterial.shader.name);

        // The Model and Skeleton toggles deactivate the Player and SkeTracer objects themselves.
        TestScene.Run("toggle Canvas/Function_Render/Toggle_Model off");
        Assert.False(TestScene.Find("Player").activeSelf);
        TestScene.Run("toggle Canvas/Function_Render/Toggle_Skeleton off");
        Assert.False(TestScene.Find("SkeTracer").activeSelf);
    }
}

/*
 * Helpers shared by the tests. Build makes a fresh scene, and Run feeds host command lines and
 * collects what they print. Find, Get and PathOf locate objects by name through a depth-first walk
 * of the scene. Other helpers write input files (pyramid PLYs and point lists) into fresh temp
 * folders, or run a body under a comma culture or with a changed working folder and PATH,
 * restoring both afterwards. Start runs the built program as a separate process that reads
 * commands from standard input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// The scene and the scripts keep static state, as in one running program: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds example/'s scene afresh and drives it with the host's commands.</summary>
public static class TestScene
{
    /// <summary>
    /// Each test calls this first so that it starts from a freshly built scene.
    /// </summary>
    public static void Build()
    {
        SceneBuilder.Build();
    }

    /// <summary>Runs host commands and returns what they print.</summary>
    public static string Run(params string[] lines)
    {
        // One writer collects the output of every line in order, so a check for "error" sees the
        // output of all the commands together.
        var output = new StringWriter();
        foreach (var line in lines) Host.Execute(line, output);
        return output.ToString();
    }

    /// <summary>The path of the scene's object with this name, as the host's commands take it.</summary>
    public static string PathOf(string name)
    {
        // First throws if no object has this name; with duplicates, the first one in All's
        // depth-first order wins.
        var go = All().First(g => g.name == name);
        string path = go.name;
        // Each parent's name is prepended up to the root: index2 under index1, root and Hand gives
        // Hand/root/index1/index2.
        for (var t = go.transform.parent; t != null; t = t.parent) path = t.gameObject.name + "/" + path;
        return path;
    }

    public static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f)
    {
        // The comparison on the distance is strict, so the default means within 0.0001 units; the
        // message prints both vectors with four decimals.
        Assert.True((expected - actual).magnitude < tolerance, "expected " + expected.ToString("F4") + ", got " + actual.ToString("F4"));
    }

    /// <summary>
    /// Like PathOf, Find throws when nothing matches the name.
    /// </summary>
    public static GameObject Find(string name) { return All().First(g => g.name == name); }
    public static T Get<T>(string name) { return Find(name).GetComponent<T>(); }

    static IEnumerable<GameObject> All()
    {
        // Roots are pushed in reverse and children last to first, so each pop visits a node before
        // its children and siblings in hierarchy order. As an iterator, it stops as soon as First
        // finds a match.
        var stack = new Stack<Transform>(UnityEngine.SceneManagement.SceneLoop.GetRootGameObjects().Select(g => g.transform).Reverse());
        while (stack.Count > 0)
        {
            var t = stack.Pop();
            yield return t.gameObject;
            for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
        }
    }

    /// <summary>Runs body where decimals are written with a comma, as on a German system.</summary>
    public static void InCommaCulture(Action body)
    {
        // The old culture is kept so that finally restores it even when an assertion inside body
        // throws, and later tests see the original culture.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try { body(); }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    /// <summary>Runs body from folder dir with bin first on PATH, as the tools are started from there.</summary>
    public static void InFolder(string dir, string bin, Action body)
    {
        string cwd = Environment.CurrentDirectory;
        string path = Environment.GetEnvironmentVariable("PATH");
        try
        {
            Environment.CurrentDirectory = dir;
            // The ':' separator is Unix style. bin goes first so that its programs are found
            // before any program of the same name later on PATH.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            body();
        }
        finally
        {
            // Both are restored in finally, so a failing body does not leave the process in dir or
            // with the changed PATH.
            Environment.CurrentDirectory = cwd;
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    public static string TempDir()
    {
        // A GUID in N format (32 hex digits) gives each call its own folder under motion-tests in
        // the system temp path; the folders are not removed here.
        string dir = Path.Combine(Path.GetTempPath(), "motion-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>A binary little-endian PLY of a pyramid (5 vertices, 4 faces), offset by dx.</summary>
    public static void WritePly(string path, float dx = 0, bool normals = false, bool colors = false, string textureFile = null)
    {
        // The four triangles join each pair of base corners to apex 4; the base square has no
        // face.
        var vs = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0), new Vector3(0.5f, 0.5f, 1) };
        var fs = new[] { new[] { 0, 1, 4 }, new[] { 1, 2, 4 }, new[] { 2, 3, 4 }, new[] { 3, 0, 4 } };
        // Properties are declared in the same order the values are written below, since a reader
        // walks the header to learn the layout.
        var head = new StringBuilder("ply\nformat binary_little_endian 1.0\n");
        if (textureFile != null) head.Append("comment TextureFile " + textureFile + "\n");
        head.Append("element vertex 5\nproperty float x\nproperty float y\nproperty float z\n");
        if (normals) head.Append("property float nx\nproperty float ny\nproperty float nz\n");
        if (colors) head.Append("property uchar red\nproperty uchar green\nproperty uchar blue\nproperty uchar alpha\n");
        head.Append("element face 4\nproperty list uchar int vertex_indices\n");
        if (textureFile != null) head.Append("property list uchar float texcoord\n");
        head.Append("end_header\n");
        using (var w = new BinaryWriter(File.Create(path)))
        {
            // Writing the byte array rather than the string keeps BinaryWriter from adding a
            // length prefix, so the file starts with the plain ply text.
            w.Write(Encoding.ASCII.GetBytes(head.ToString()));
            foreach (var v in vs)
            {
                // dx shifts x only. BinaryWriter always writes little-endian, which matches the
                // format line.
                w.Write(v.x + dx); w.Write(v.y); w.Write(v.z);
                if (normals) { w.Write(0f); w.Write(0f); w.Write(1f); }
                // Four raw bytes per vertex, one for each uchar colour property.
                if (colors) w.Write(new byte[] { 255, 0, 0, 255 });
            }
            foreach (var f in fs)
            {
                // The count is cast to byte so that it takes one byte, as the uchar list count
                // declares; each index is written as a four-byte int.
                w.Write((byte)3); w.Write(f[0]); w.Write(f[1]); w.Write(f[2]);
                if (textureFile != null)
                {
                    // Six floats per face: the x and y of each corner, taken from the unshifted
                    // vertices, so dx does not change the texture coordinates.
                    w.Write((byte)6);
                    foreach (int i in f) { w.Write(vs[i].x); w.Write(vs[i].y); }
                }
            }
        }
    }

    /// <summary>Lines of "x y z".</summary>
    public static void WritePoints(string path, IEnumerable<Vector3> points)
    {
        // The invariant culture keeps a dot in every coordinate, even inside InCommaCulture.
        File.WriteAllLines(path, points.Select(p => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}", p.x, p.y, p.z)));
    }

    /// <summary>Runs the start command with these commands on standard input and returns what it printed.</summary>
    public static string Start(string folder, params string[] commands)
    {
        // Runs Example.exe under mono from the tests' own binary folder, starting in folder with
        // standard input and output redirected.
        var info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe"))
        {
            WorkingDirectory = folder,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        // The stub tools come first on the child's PATH, as InFolder arranges for runs inside the
        // test process.
        info.EnvironmentVariables["PATH"] = Path.Combine(Repo, "stubs/bin") + ":" + Environment.GetEnvironmentVariable("PATH");
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (var p = Process.Start(info))
        {
            p.StandardInput.Write(string.Join("\n", commands) + "\n");
            // Closing standard input marks the end of input once all the commands are sent.
            p.StandardInput.Close();
            // Output is read to the end before WaitForExit, because waiting first could block once
            // the child fills the output pipe.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }

    /// <summary>
    /// Four folders up from the binary folder, made absolute; the stub bin folder is found relative
    /// to it.
    /// </summary>
    public static string Repo { get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../..")); } }
}

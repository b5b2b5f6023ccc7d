/*
 * Tests for the outside-tool launchers (MATLAB and MeshLab), the MeshUtils mesh and stroke
 * helpers, RANSAC line fitting, VectorN and PriorityQueue. The tool tests drive a scene through
 * TestScene commands in a temporary folder, then check the files written and the launch lines in
 * the returned output. The MeshUtils tests build small meshes by hand, chiefly the hexagon fan
 * from Fan, and feed the duplicate lists from FindDuplicateVertices, or the empty lists from
 * NoDuplicates, into the neighbour, boundary, edge and smoothing calls. The queue tests share
 * Item, Queue and Drain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MyGeometry;
using NumericalRecipes;
using UnityEngine;
using Xunit;

/// <summary>The MATLAB and MeshLab controllers, MeshUtils, RANSAC lines, VectorN, PriorityQueue.</summary>
public class MeshToolTests
{
    // ------------------------------------------------------------------ outside tools

    [Fact]
    public void MatlabControler_WritesTheSelectVertexConfig_AndRunsTheToolsInMatlab()
    {
        string dir = TestScene.TempDir();
        Directory.CreateDirectory(Path.Combine(dir, "Matlab"));
        string output = TestScene.Start(dir,
            "call Player MatlabControler Set_SelectVertexConfig /data/project calib.txt a.ply,b.ply",
            "call Player MatlabControler Run_SeletctVertex",
            "call Player MatlabControler Run_MatlabScript");

        // The config file holds the project folder, the calibration file and then each
        // comma-separated mesh name, one per line, in that order.
        Assert.Equal(new[] { "/data/project", "calib.txt", "a.ply", "b.ply" }, File.ReadAllLines(Path.Combine(dir, "Matlab", "config_selectvertex.txt")));
        // The output is expected to record the executable's launch with the Matlab subfolder of
        // the work folder as its working directory.
        Assert.Contains("SelectVertex_compile.exe in " + dir + "/Matlab:", output);
        Assert.Contains("MatlabControler.Run_MatlabScript done", output);
        Assert.DoesNotContain("error:", output);
    }

    [Fact]
    public void MatlabControler_RunMatlabScript_FinishesWhenTheScriptPrintsMoreThanAPipeHolds()
    {
        string work = TestScene.TempDir();
        Directory.CreateDirectory(Path.Combine(work, "Matlab"));
        string bin = TestScene.TempDir();
        File.WriteAllText(Path.Combine(bin, "matlab"), "#!/bin/sh\nhead -c 300000 /dev/zero\nhead -c 300000 /dev/zero >&2\n");
        // The script must be executable before Build, so chmod is waited on rather than left
        // running.
        System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "matlab")).WaitForExit();
        TestScene.InFolder(work, bin, () =>
        {
            TestScene.Build();
            // Running on a task lets the test time out: Wait(20000) returns false if
            // Run_MatlabScript is still blocked, instead of hanging the test thread.
            var run = System.Threading.Tasks.Task.Run(() => TestScene.Get<MatlabControler>("Player").Run_MatlabScript());
            Assert.True(run.Wait(20000), "Run_MatlabScript still waits for matlab");
        });
    }

    [Fact]
    public void MeshlabPoisson_RunsMeshConvertorWithTheFoldersAndFormats()
    {
        string dir = TestScene.TempDir();
        string output = TestScene.Start(dir,
            "frames 1",
            "type Canvas/Function_Meshlab/serverPath " + dir,
            "type Canvas/Function_Meshlab/XMLScriptPath " + dir + "/poisson.mlx",
            "type Canvas/Function_Meshlab/IF_Meshlab_Output " + dir + "/out",
            "call Player MeshlabControler MeshlabPoisson " + dir + "/in");

        // Expected argument order: the .mlx script, the input folder, input format obj, the output
        // folder, output format ply, the server path, then Poisson.
        Assert.Contains("MeshConvertor.bat in " + dir + ": " + dir + "/poisson.mlx " + dir + "/in obj " + dir + "/out ply " + dir + " Poisson", output);
        Assert.True(Directory.Exists(Path.Combine(dir, "out")));
    }

    // ------------------------------------------------------------------ MeshUtils

    /// <summary>
    /// A hexagon fan in z = 0: centre 0, ring 1-6. With a seam, triangles 4-6 use vertex 7, a
    /// copy of the centre at the same place.
    /// </summary>
    static Mesh Fan(bool seam, float centreZ = 0)
    {
        // centreZ lifts only the centre copies; the ring stays at z = 0, which gives the smoothing
        // tests a point to pull back.
        var v = new List<Vector3> { new Vector3(0, 0, centreZ) };
        for (int k = 0; k < 6; k++) v.Add(new Vector3(Mathf.Cos(k * Mathf.PI / 3), Mathf.Sin(k * Mathf.PI / 3), 0));
        v.Add(new Vector3(0, 0, centreZ));
        var t = new List<int>();
        // i % 6 + 1 wraps the last triangle back to ring vertex 1, e.g. i = 6 gives (7, 6, 1) with
        // a seam and (0, 6, 1) without.
        for (int i = 1; i <= 6; i++) t.AddRange(new[] { seam && i > 3 ? 7 : 0, i, i % 6 + 1 });
        return new Mesh { vertices = v.ToArray(), triangles = t.ToArray() };
    }

    /// <summary>
    /// One empty list per vertex: no vertex has a copy, so seams stay open.
    /// </summary>
    static List<List<int>> NoDuplicates(int n) { return Enumerable.Range(0, n).Select(i => new List<int>()).ToList(); }

    [Fact]
    public void MeshUtils_WorldMesh_AndConfirmMesh_BakeTheTransform()
    {
        TestScene.Build();
        var target = TestScene.Find("target");
        target.transform.rotation = Quaternion.Euler(0, 90, 0);
        target.transform.localScale = new Vector3(2, 2, 2);
        var local = target.GetComponent<MeshFilter>().sharedMesh.vertices;
        var world = local.Select(target.transform.TransformPoint).ToArray();

        // GetGlobalMesh returns a new mesh with the rotation and scale of 2 applied to each
        // vertex, while the object's shared mesh keeps its local vertices.
        var global = MeshUtils.GetGlobalMesh(target);
        for (int i = 0; i < world.Length; i++) TestScene.Near(world[i], global.vertices[i]);
        Assert.Equal(local, target.GetComponent<MeshFilter>().sharedMesh.vertices);   // the object's own mesh is kept

        // ConfirmMesh writes the world positions into the shared mesh and resets the transform, so
        // the object looks the same afterwards.
        MeshUtils.ConfirmMesh(target);
        for (int i = 0; i < world.Length; i++) TestScene.Near(world[i], target.GetComponent<MeshFilter>().sharedMesh.vertices[i]);
        Assert.Equal(Vector3.zero, target.transform.position);
        Assert.Equal(Vector3.one, target.transform.localScale);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, target.transform.rotation), 3);
    }

    [Fact]
    public void MeshUtils_NeighboursBoundaryAndEdges_FollowDuplicatesAcrossASeam()
    {
        var fan = Fan(seam: true);
        // Vertices 0 and 7 share a position, so each is listed as the other's copy.
        var dup = MeshUtils.FindDuplicateVertices(fan.vertices);
        List<List<int>> n1, n2;
        MeshUtils.FindNeighbors(fan, dup, out n1, out n2);
        // With the copies joined the fan is closed around its centre, leaving only the ring on the
        // boundary; Distinct is needed because a vertex may be reported more than once.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, MeshUtils.FindBoundary(fan, n1, n2).Distinct().OrderBy(i => i));
        // Without the duplicates the seam is open: both copies of the centre lie on it.
        MeshUtils.FindNeighbors(fan, NoDuplicates(8), out n1, out n2);
        Assert.Equal(Enumerable.Range(0, 8), MeshUtils.FindBoundary(fan, n1, n2).Distinct().OrderBy(i => i));

        // Edges of a closed tetrahedron: each edge knows the two vertices across it.
        var tetra = new Mesh
        {
            vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, Vector3.forward },
            triangles = new[] { 0, 2, 1, 0, 1, 3, 0, 3, 2, 1, 2, 3 },
        };
        MeshUtils.FindNeighbors(tetra, NoDuplicates(4), out n1, out n2);
        // Each tetrahedron vertex has three neighbours, hence three edges.
        var edges = MeshUtils.FindEdge(tetra, n1, n2, NoDuplicates(4));
        for (int i = 0; i < 4; i++)
        {
            // iiVn1 and iiVn2 index this merged, de-duplicated list of n1 then n2, not the vertex
            // array.
            var n = n1[i].Concat(n2[i]).Distinct().ToList();
            Assert.Equal(3, edges[i].Count);
            foreach (var e in edges[i])
            {
                Assert.Equal(i, e.iV);
                var across = new[] { n[e.iiVn1], n[e.iiVn2] }.OrderBy(x => x);
                // E.g. for vertex 0 and the edge to vertex 1, the vertices across it must be 2 and
                // 3.
                Assert.Equal(Enumerable.Range(0, 4).Where(x => x != i && x != e.iVn), across);
            }
        }

        // An open fan: a rim edge has one triangle, so nothing lies across its other side.
        var open = Fan(seam: false);
        MeshUtils.FindNeighbors(open, NoDuplicates(8), out n1, out n2);
        // Single picks vertex 1's edge to ring vertex 2 and fails unless there is exactly one;
        // only triangle (0, 1, 2) touches it.
        var rim = MeshUtils.FindEdge(open, n1, n2, NoDuplicates(8))[1].Single(e => e.iVn == 2);
        Assert.Equal(0, n1[1].Concat(n2[1]).Distinct().ToList()[rim.iiVn1]);
        Assert.Equal(-1, rim.iiVn2);
    }

    [Fact]
    public void MeshUtils_Duplicates_FoundSavedAndReadBack()
    {
        // The zero vector sits at 0, 2 and 4, right at 1 and 3, up only at 5; each list names the
        // other indices at its vertex's position, never the vertex itself.
        var vs = new[] { Vector3.zero, Vector3.right, Vector3.zero, Vector3.right, Vector3.zero, Vector3.up };
        var dup = MeshUtils.FindDuplicateVertices(vs);
        Assert.Equal(new[] { 2, 4 }, dup[0]);
        Assert.Equal(new[] { 3 }, dup[1]);
        Assert.Equal(new[] { 0, 4 }, dup[2]);
        Assert.Empty(dup[5]);

        string dir = TestScene.TempDir();
        // The folder is made under the temp directory before the save, and the working directory
        // is moved there so the relative file names resolve inside it.
        Directory.CreateDirectory(Path.Combine(dir, "Assets/06_ParameterizedModel/DuplicatedPoint"));
        string old = Environment.CurrentDirectory;
        try
        {
            Environment.CurrentDirectory = dir;
            MeshUtils.SaveDuplicatedPointsToFile(dup, "dups.txt");
            Assert.Equal(dup, MeshUtils.ReadDuplicatedPointsFromFile("dups.txt"));
            // A file that does not exist gives null rather than an exception.
            Assert.Null(MeshUtils.ReadDuplicatedPointsFromFile("missing.txt"));
        }
        finally
        {
            // The current directory belongs to the whole process, so it is restored even when an
            // assertion fails.
            Environment.CurrentDirectory = old;
        }
    }

    [Fact]
    public void MeshUtils_LaplacianAndHcFilters_AverageNeighboursAcrossDuplicates_AndHcWeighsTheOriginals()
    {
        var original = Fan(seam: true);
        var lifted = Fan(seam: true, centreZ: 1);
        var dup = MeshUtils.FindDuplicateVertices(lifted.vertices);
        var adjacent = MeshUtils.FindFirstNeighbor(lifted);

        // The centre (both copies) moves to the mean of the whole ring.
        var smooth = MeshUtils.laplacianFilter(lifted.vertices, lifted.triangles, dup, adjacent);
        // The ring is a regular hexagon in z = 0 centred on the origin, so its mean is (0, 0, 0);
        // both centre copies land there because duplicates pool their neighbours.
        TestScene.Near(Vector3.zero, smooth[0]);
        TestScene.Near(Vector3.zero, smooth[7]);

        // HC: alpha weighs the original points against the current ones.
        Func<Vector3[], float, Vector3[]> hc = (orig, alpha) => MeshUtils.hcFilter(lifted.vertices, orig, lifted.triangles, alpha, 0.5f, dup, adjacent);
        // Against the flat fan as original, alpha 0 and 1 give different centres.
        Assert.NotEqual(hc(original.vertices, 0)[0], hc(original.vertices, 1)[0]);
        // When the originals are the current points themselves, alpha has nothing to weigh, so the
        // result does not depend on it.
        Assert.Equal(hc(lifted.vertices, 0)[0], hc(lifted.vertices, 1)[0]);
    }

    [Fact]
    public void MeshUtils_BordersInOrder_AndStrokeSmoothing()
    {
        var fan = Fan(seam: true);
        var dup = MeshUtils.FindDuplicateVertices(fan.vertices);
        var neighbours = MeshUtils.GetAllNeighbors(fan, dup);
        var borders = MeshUtils.GetBorders(fan, dup, neighbours);
        // On the seamed fan the border is the six ring vertices in index order.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, borders);
        var ordered = MeshUtils.OrderBorders(borders, dup, neighbours);
        // The ring forms a single closed loop, returned as one ordered list.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, Assert.Single(ordered));
        Assert.Null(MeshUtils.OrderBorders(new List<int>(), dup, neighbours));

        // Stroke ids [0, 1, 1'] (1' a copy of 1): the point before index 2 that differs is 0.
        var copies = new List<List<int>> { new List<int>(), new List<int> { 2 }, new List<int> { 1 } };
        // Stepping back from index 2, id 1 is a copy of 2 and is skipped, leaving 0.
        Assert.Equal(0, MeshUtils.LastDiffPointID(2, new List<int> { 0, 1, 2 }, copies));
        // From index 1 the only later point is a copy, and the expected answer is 0.
        Assert.Equal(0, MeshUtils.NextDiffPointID(1, new List<int> { 0, 1, 2 }, copies));

        // Average: a closed hexagon stroke with point 3 pushed out and point 1 given twice (6).
        var ring = Enumerable.Range(0, 6).Select(k => new Vector3(Mathf.Cos(k * Mathf.PI / 3), Mathf.Sin(k * Mathf.PI / 3), 0)).ToList();
        var pts = ring.Concat(new[] { ring[1] }).ToList();
        // Point 3 is doubled to length 2, away from the unit ring.
        pts[3] *= 2;
        // Id 6 is placed right after id 1 so the copy sits next to its original in the stroke.
        var ids = new List<int> { 0, 1, 6, 2, 3, 4, 5 };
        var same = NoDuplicates(7);
        same[1].Add(6);
        same[6].Add(1);
        MeshUtils.SmoothStroke_Ave(ids, ref pts, same);
        Assert.InRange(pts[3].magnitude, 0.5f, 1.5f);
        // The two copies of point 1 must end at the same position.
        Assert.Equal(pts[1], pts[6]);
        Assert.NotEqual(ring[1], pts[1]);

        // Curvature: the pushed point takes back the original stroke's curvature; far points stay.
        var orig = ring.ToList();
        var curr = ring.ToList();
        curr[2] *= 1.5f;
        // Only curr is scaled at point 2; orig keeps the unit ring whose curvature is restored.
        MeshUtils.SmoothStroke_Curvature(Enumerable.Range(0, 6).ToList(), ref orig, ref curr, NoDuplicates(6));
        TestScene.Near(ring[2], curr[2]);
        TestScene.Near(ring[4], curr[4]);

        // Bilateral: an open stroke keeps its ends and lowers its bump; under 5 points it is left as is.
        var stroke = Enumerable.Range(0, 7).Select(x => new Vector3(x, x == 3 ? 1 : 0, 0)).ToList();
        var normals = stroke.Select(p => Vector3.forward).ToList();
        // All normals point along +z, across the bump, which lies in y.
        var bf = MeshUtils.SmoothStroke_BF(stroke, normals);
        Assert.Equal(stroke[0], bf[0]);
        Assert.Equal(stroke[6], bf[6]);
        Assert.InRange(bf[3].y, 0.01f, 0.9f);
        var shortStroke = stroke.Take(4).ToList();
        // Assert.Same checks that a stroke under five points comes back as the very same list
        // instance.
        Assert.Same(shortStroke, MeshUtils.SmoothStroke_BF(shortStroke, normals));
    }

    // ------------------------------------------------------------------ RANSAC, VectorN, PriorityQueue

    [Fact]
    public void Ransac2dAnd3d_FindTheLineThroughThePoints_AndLeaveTheOutlierOut()
    {
        var points2 = Enumerable.Range(0, 10).Select(i => new Vector2(i, 2 * i + 1)).ToList();
        var outlier2 = new Vector2(5, 40);
        var ransac2 = new RansacLine2d(0.5, 0.9);
        Line2 line2 = ransac2.Estimate(points2.Concat(new[] { outlier2 }).ToList());
        Assert.NotNull(line2);
        Assert.All(points2, p => Assert.True(line2.DistanceToLine(p) < 1e-3f));
        // The outlier sits 29 above the line at x = 5, so its perpendicular distance is 29 /
        // sqrt(5), about 12.97.
        Assert.True(line2.DistanceToLine(outlier2) > 10);
        Assert.Equal(8, ransac2.inliers.Count);   // the two samples are not counted
        Assert.DoesNotContain(outlier2, ransac2.inliers);
        Assert.Contains(ransac2.inliers, p => (p - line2.start).magnitude < 1e-3f);
        Assert.Contains(ransac2.inliers, p => (p - line2.end).magnitude < 1e-3f);

        // The points run along direction (1, 2, -1) through the origin; the outlier (0, 5, 0) lies
        // sqrt(25 - 100 / 6), about 2.89, from that line.
        var points3 = Enumerable.Range(0, 10).Select(i => new Vector3(i, 2 * i, -i) * 0.1f).ToList();
        var outlier3 = new Vector3(0, 5, 0);
        var ransac3 = new RansacLine3d(0.01, 0.9);
        Line3 line3 = ransac3.Estimate(points3.Concat(new[] { outlier3 }).ToList());
        Assert.NotNull(line3);
        Assert.All(points3, p => Assert.True(line3.DistanceToLine(p) < 1e-3f));
        Assert.True(line3.DistanceToLine(outlier3) > 1);
        Assert.Equal(8, ransac3.inliers.Count);
        Assert.DoesNotContain(outlier3, ransac3.inliers);
        Assert.Contains(ransac3.inliers, p => (p - line3.start).magnitude < 1e-3f);
        Assert.Contains(ransac3.inliers, p => (p - line3.end).magnitude < 1e-3f);
    }

    [Fact]
    public void Ransac_NeedsThreeInliersBesidesTheSamples_ElseNull()
    {
        Func<int, List<Vector2>> line2 = n => Enumerable.Range(0, n).Select(i => new Vector2(i, i)).ToList();
        Func<int, List<Vector3>> line3 = n => Enumerable.Range(0, n).Select(i => new Vector3(i, i, i) * 0.1f).ToList();
        // Four points leave two besides the samples, one short of three, so the estimate is null;
        // five points pass.
        Assert.Null(new RansacLine2d(0.5, 0.9).Estimate(line2(4)));
        Assert.NotNull(new RansacLine2d(0.5, 0.9).Estimate(line2(5)));
        Assert.Null(new RansacLine3d(0.01, 0.9).Estimate(line3(4)));
        Assert.NotNull(new RansacLine3d(0.01, 0.9).Estimate(line3(5)));
        Assert.Null(new RansacLine2d(0.5, 0.9).Estimate(new List<Vector2>()));
    }

    [Fact]
    public void VectorN_LengthIsTheEuclideanLength_AndNormalizeMakesItOne()
    {
        var v = new VectorN(new[] { 3f, 4f });
        // For (3, 4): 9 + 16 = 25, root 5, and dividing by 5 gives (0.6, 0.8).
        Assert.Equal(25f, v.LengthSquare(), 4);
        Assert.Equal(5f, v.Length(), 4);
        v.Normalize();
        Assert.Equal(0.6f, v[0], 4);
        Assert.Equal(0.8f, v[1], 4);
        Assert.Equal(1f, v.Length(), 4);
    }

    class Item : PriorityQueueElement
    {
        public float Priority;
        public int PQIndex { get; set; }
        /// <summary>
        /// Comparing priorities in ascending order makes the smallest value come out first from
        /// DeleteMin.
        /// </summary>
        public int CompareTo(PriorityQueueElement other) { return Priority.CompareTo(((Item)other).Priority); }
    }

    static PriorityQueue Queue(IEnumerable<Item> items)
    {
        var q = new PriorityQueue();
        foreach (var item in items) q.Insert(item);
        return q;
    }

    /// <summary>
    /// Drain is lazy: each element pulled calls DeleteMin, so enumerating it empties the queue.
    /// </summary>
    static IEnumerable<float> Drain(PriorityQueue q)
    {
        while (!q.IsEmpty()) yield return ((Item)q.DeleteMin()).Priority;
    }

    [Fact]
    public void PriorityQueue_DeleteMin_GivesTheSmallestFirst()
    {
        var q = Queue(new[] { 5f, 3f, 8f, 1f, 9f, 2f, 7f }.Select(p => new Item { Priority = p }));
        Assert.Equal(new[] { 1f, 2f, 3f, 5f, 7f, 8f, 9f }, Drain(q).ToArray());
        // Assert.Throws matches the exact type, so an empty DeleteMin must throw a plain
        // Exception.
        Assert.Throws<Exception>(() => q.DeleteMin());
    }

    [Fact]
    public void PriorityQueue_Update_MovesAChangedElementUpOrDown()
    {
        var items = new[] { 5f, 3f, 8f, 1f, 9f, 2f, 7f }.Select(p => new Item { Priority = p }).ToList();
        var q = Queue(items);
        items[4].Priority = 0;     // 9 -> 0: up to the top
        // Update is called after the priority changes so the queue can move the element from its
        // current place.
        q.Update(items[4]);
        items[3].Priority = 10;    // 1 -> 10: down to the bottom
        q.Update(items[3]);
        Assert.Same(items[4], q.GetMin());
        // The former 9, now 0, comes out first and the former 1, now 10, comes out last.
        Assert.Equal(new[] { 0f, 2f, 3f, 5f, 7f, 8f, 10f }, Drain(q).ToArray());
    }
}

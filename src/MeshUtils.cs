/*
 * Builds per-vertex connectivity for Unity meshes whose vertices are split at seams, then uses it
 * to smooth meshes and border strokes. FindDuplicateVertices groups vertex indices that share a
 * position. That table, or a copy saved to and reloaded from a text file, is passed to most other
 * methods so that all indices of a group act as one point. Neighbor data comes either from
 * FindNeighbors and FindEdge (paired per-triangle lists, flattened by EdgesList2IntArrary) or from
 * FindFirstNeighbor and FindNNearestNeighbors through GetAllNeighbors. GetBorders and OrderBorders
 * turn the merged neighbor table into ordered border runs. The SmoothStroke methods then move
 * those runs in place and write each new position to every duplicate of a point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

/// <summary>
/// Deriving from MonoBehaviour makes the unqualified Instantiate call in GetGlobalMesh resolve to
/// UnityEngine.Object.Instantiate; every member declared here is static.
/// </summary>
public class MeshUtils : MonoBehaviour
{
    /// <summary>
    /// 获取模型网格的世界坐标
    /// </summary>
    public static Mesh GetGlobalMesh(GameObject go)
    {
        // Instantiate clones the shared mesh, so the vertex rewrite below lands on a new Mesh and
        // the asset referenced by the MeshFilter keeps its local coordinates; the returned mesh is
        // not assigned to any component.
        Mesh mesh = Instantiate<Mesh>(go.GetComponent<MeshFilter>().sharedMesh);  // 实例化mesh
        Vector3[] vertices = new Vector3[mesh.vertices.Length];
        mesh.vertices.CopyTo(vertices, 0);
        for(int i=0;i<vertices.Length;i++)
        {
            vertices[i] = go.transform.TransformPoint(vertices[i]);       // 顶点局部坐标换成世界坐标
        }
        mesh.vertices = vertices;
        // Normals and bounds still describe the local-space shape until they are recomputed after
        // the vertex swap.
        mesh.RecalculateNormals();  // 重新计算mesh的法线
        mesh.RecalculateBounds();   // 重新计算物体的包围盒
        return mesh;
    }

    /// <summary>
    /// Bakes the object's transform into its own mesh and then resets the transform to identity, so
    /// an object without a transformed parent keeps its world placement while its vertices now hold
    /// world coordinates. The vertex rewrite must come before the reset, because TransformPoint
    /// reads the transform that is about to be cleared.
    /// </summary>
    public static void ConfirmMesh(GameObject go)
    {
        // MeshFilter.mesh, unlike sharedMesh, gives this filter its own mesh instance, so the
        // rewrite does not reach other objects that use the same asset.
        Mesh mesh = go.GetComponent<MeshFilter>().mesh;
        Vector3[] vertices = new Vector3[mesh.vertices.Length];
        mesh.vertices.CopyTo(vertices, 0);

        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] = go.transform.TransformPoint(vertices[i]);
        }

        mesh.vertices = vertices;
        mesh.RecalculateNormals();  // 重新计算mesh的法线
        mesh.RecalculateBounds();   // 重新计算物体的包围盒

        go.transform.position = Vector3.zero;
        go.transform.rotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// 根据模型网格计算模型的邻域
    /// 找出模型网格三个相邻顶点，并记录保存
    /// 最后将记录好相邻顶点的list赋值给
    /// 与该点重复的所有顶点的相邻顶点list
    /// </summary>
    /// <param name="m">输入输入网格</param>
    /// <param name="Neighbors1">通过m计算出来的顶点相邻顶点1</param>
    /// <param name="Neighbors2">通过m计算出来的顶点相邻顶点2</param>
    public static void FindNeighbors(Mesh m, List<List<int>> duplicatedPoints, out List<List<int>> Neighbors1, out List<List<int>> Neighbors2)
    {
        // Neighbors1[v] and Neighbors2[v] are parallel lists: for each triangle touching v, the
        // same position holds that triangle's two other corners, one in each list, so entry k of
        // both lists describes one triangle. Corners are first mapped to the smallest index of
        // their duplicate group, so a seam does not split the fan of a point.
        Vector3[] vs = m.vertices;
        int[] ts = m.triangles;
        Neighbors1 = new List<List<int>>();
        Neighbors2 = new List<List<int>>();
        List<List<int>> points = new List<List<int>>();
        for (int i = 0; i < vs.Length; i++)
        {
            Neighbors1.Add(new List<int>());
            Neighbors2.Add(new List<int>());
            points.Add(new List<int>());
        }

        for (int i = 0; i < ts.Length / 3; i++)
        {
            // Example: triangle (4, 7, 9) with no duplicates appends 7 and 9 to vertex 4's lists,
            // 4 and 9 to vertex 7's lists, and 4 and 7 to vertex 9's lists.
            int v31 = ts[3 * i];
            int v32 = ts[3 * i + 1];
            int v33 = ts[3 * i + 2];

            // duplicatedPoints needs one list per vertex, as FindDuplicateVertices or
            // ReadDuplicatedPointsFromFile produce; a shorter table throws on indexing.
            int v31Orig = FindOrigForDuplicated(duplicatedPoints[v31], v31);
            int v32Orig = FindOrigForDuplicated(duplicatedPoints[v32], v32);
            int v33Orig = FindOrigForDuplicated(duplicatedPoints[v33], v33);

            Neighbors1[v31Orig].Add(v32Orig);
            Neighbors2[v31Orig].Add(v33Orig);

            Neighbors1[v32Orig].Add(v31Orig);
            Neighbors2[v32Orig].Add(v33Orig);

            Neighbors1[v33Orig].Add(v31Orig);
            Neighbors2[v33Orig].Add(v32Orig);

            points[v31Orig].Add(i);
            points[v32Orig].Add(i);
            points[v33Orig].Add(i);
        }

        // Each duplicate index is then given the same list objects as its group's smallest index;
        // the lists are shared, not copied, so appending through one index changes them for the
        // whole group.
        for (int i = 0; i < vs.Length; i++)
        {
            for (int j = 0; j < duplicatedPoints[i].Count; j++)
            {
                int v = duplicatedPoints[i][j];
                Neighbors1[v] = Neighbors1[i];
                Neighbors2[v] = Neighbors2[i];
                points[v] = points[i];
            }
        }
    }

    /// <summary>
    /// 找出网格中只被包含一次的顶点
    /// </summary>
    /// <param name="m">输入输入网格</param>
    /// <param name="Neighbors1">输入输入网格中顶点的邻居节点集1</param>
    /// <param name="Neighbors2">输入输入网格中顶点的邻居节点集2</param>
    public static List<int> FindBoundary(Mesh m, List<List<int>> Neighbors1, List<List<int>> Neighbors2)
    {
        List<int> boundaries = new List<int>();
        Vector3[] vs = m.vertices;
        for (int i = 0; i < Neighbors1.Count; i++)
        {
            List<int> n1 = Neighbors1[i];   // 获取顶点的第一组邻居
            List<int> n2 = Neighbors2[i];   // 获取顶点的第二组邻居
            List<int> n3 = new List<int>();
            n3.AddRange(n1);    // 合并第一和第二组邻居
            n3.AddRange(n2);
            List<int> n = n3.Distinct().ToList();   // 去除合并后重复的邻居节点

            // A neighbor that occurs only once across n1 and n2 lies in a single triangle of this
            // vertex's fan, and that neighbor index is collected. In a closed fan every neighbor
            // sits in two triangles and counts 2. The result holds neighbor indices, not i, and
            // the same index can be listed several times, once for each fan in which it qualifies.
            for (int j = 0; j < n.Count; j++)
            {
                if (FindElement(n1, n[j]).Count + FindElement(n2, n[j]).Count < 2)  // 该节点被其他两个邻居节点包含超过两次，说明不是边界点
                {
                    boundaries.Add(n[j]);
                }
            }
        }
        return boundaries;
    }

    /// <summary>
    /// Builds, for each vertex, one Edge per distinct neighbor that records where the third corners
    /// of the triangles on that edge sit in the vertex's distinct neighbor list. It reads the
    /// paired lists from FindNeighbors.
    /// </summary>
    public static List<List<Edge>> FindEdge(Mesh m, List<List<int>> Neighbors1, List<List<int>> Neighbors2, List<List<int>> duplicatedPoints)
    {
        Vector3[] vs = m.vertices;
        List<List<Edge>> edges = new List<List<Edge>>();

        for (int i = 0;i<vs.Length;i++)
        {
            edges.Add(new List<Edge>());

            List<int> n1 = Neighbors1[i];
            List<int> n2 = Neighbors2[i];
            List<int> n3 = new List<int>();
            n3.AddRange(n1);
            n3.AddRange(n2);
            // Distinct keeps first occurrences in order, so each neighbor appears once in n, and
            // the positions stored in an Edge index into this order.
            List<int> n = n3.Distinct().ToList();

            for(int j = 0;j<n.Count;j++)
            {
                Edge edge = new Edge();
                List<int> corsn = new List<int>();
                edge.iV = i;    // 顶点的下标
                edge.iVn = n[j];    // 当前顶点的邻居顶点下标
                // FindElement gives the positions of the neighbor in one list, and GetCorVs reads
                // the partner list at those positions, which yields the third corner of each
                // triangle on the edge. Example: n1=[7,4], n2=[9,7], edge to 7: position 0 in n1
                // gives 9 and position 1 in n2 gives 4, so corsn=[9,4].
                corsn.AddRange(GetCorVs(FindElement(n1, edge.iVn), n2));    // 寻找与当前顶点存在边的另一个邻居顶点
                corsn.AddRange(GetCorVs(FindElement(n2, edge.iVn), n1));
                // corsn has at least one entry here, because every entry of n came from a triangle
                // that also supplies a third corner; with more than two triangles on the edge,
                // entries past the second are not stored.
                edge.iiVn1 = VsIndex2NeighborIndex(corsn[0], n);    // 在邻居节点集合中存储这个满足条件的节点
                edge.iiVn2 = corsn.Count > 1 ? VsIndex2NeighborIndex(corsn[1], n) : -1;    // 边界边只有一个三角形时为-1
                edges[i].Add(edge);     // 将这个边加入edges列表
            }
        }

        // After this loop every index of a group holds the list built for the group's smallest
        // index, so Edge.iV inside it names that smallest index.
        for(int i = 0;i<duplicatedPoints.Count;i++)
        {
            foreach(int j in duplicatedPoints[i])
            {
                edges[j] = edges[i];
            }
        }

        return edges;
    }

    /// <summary>
    /// Returns true when the list holds any index below iV, that is, when iV is not the smallest
    /// index of its group; an empty list gives false.
    /// </summary>
    public static bool isDuplicated(List<int> dps,int iV)
    {
        foreach(int i in dps)
        {
            if(i<iV)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first entry below iV, or iV itself. Lists from FindDuplicateVertices are
    /// ascending, so this is the group's smallest index: for group {2, 5, 8}, iV=8 with list [2, 5]
    /// returns 2, and iV=2 with list [5, 8] returns 2.
    /// </summary>
    public static int FindOrigForDuplicated(List<int> dps,int iV)
    {
        foreach(int i in dps)
        {
            if(i < iV)
            {
                return i;
            }
        }
        return iV;
    }

    /// <summary>
    /// Compares every pair of positions, O(n²), and links two indices whose distance is below 1e-10
    /// by adding each to the other's list. Entries arrive in ascending order, so three coincident
    /// vertices 2, 5 and 8 get the lists [5, 8], [2, 8] and [2, 5]. An index never appears in its
    /// own list.
    /// </summary>
    public static List<List<int>> FindDuplicateVertices(Vector3[] vs)
    {
        List<List<int>> duplicatedPoints = new List<List<int>>();
        for(int i = 0;i<vs.Length;i++)
        {
            duplicatedPoints.Add(new List<int>());
        }

        for (int i = 0;i < vs.Length;i++)
        {
            for (int j = i + 1;j < vs.Length;j++)
            {
                if (!duplicatedPoints[i].Contains(j) && !duplicatedPoints[j].Contains(i))
                {
                    if (Vector3.Distance(vs[i], vs[j]) < 1e-10)
                    {
                        duplicatedPoints[i].Add(j);
                        duplicatedPoints[j].Add(i);
                    }
                }
            }
        }
        return duplicatedPoints;
    }

    /// <summary>
    /// Writes one line per vertex, with each index followed by a single space and an empty line for
    /// a vertex with no duplicates; ReadDuplicatedPointsFromFile depends on that trailing space.
    /// FileMode.Create replaces any file of the same name in the fixed folder beneath the working
    /// directory.
    /// </summary>
    public static void SaveDuplicatedPointsToFile(List<List<int>> dss,string name)
    {
        if (dss == null)
        {
            Debug.Log("Error: No data for writing!");
            return;
        }
        string root = Directory.GetCurrentDirectory();
        name = root + "/Assets/06_ParameterizedModel/DuplicatedPoint/" + name;
        FileStream swFile = new FileStream(name, FileMode.Create);
        StreamWriter swwFile = new StreamWriter(swFile);
        
        foreach (List<int> duplicatedPoints in dss)
        {
            if (duplicatedPoints.Count == 0)
            {
                swwFile.WriteLine();
            }
            else
            {
                foreach (int i in duplicatedPoints)
                {
                    swwFile.Write(i.ToString() + " ");
                }
                swwFile.WriteLine();
            }
        }

        swwFile.Flush();
        swwFile.Close();
        swFile.Close();
    }

    /// <summary>
    /// Reverses SaveDuplicatedPointsToFile: each line becomes one list, so the list count equals
    /// the line count, and nothing ties it to a mesh's vertex count. Returns null when the file
    /// does not exist.
    /// </summary>
    public static List<List<int>> ReadDuplicatedPointsFromFile(string name)
    {
        List<List<int>> dss = new List<List<int>>();
        string root = Directory.GetCurrentDirectory();
        name = root + "/Assets/06_ParameterizedModel/DuplicatedPoint/" + name;
        if (!File.Exists(name))
        {
            Debug.Log("No such File!");
            return null;
        }
        FileStream srFile = File.OpenRead(name);
        StreamReader srrFile = new StreamReader(srFile);
        string line = srrFile.ReadLine();
        while (line != null)
        {
            if(line.Length == 0)
            {
                dss.Add(new List<int>());
            }
            else
            {
                // Example: the line "2 5 " splits into "2", "5" and an empty piece; the loop stops
                // before the last piece and yields [2, 5], so a line written without the trailing
                // space would lose its last number.
                String[] readDS = line.Split(' ');
                List<int> curr_dss = new List<int>();
                for (int i = 0; i < readDS.Length - 1; i++)
                {
                    curr_dss.Add(Int32.Parse(readDS[i]));
                }
                dss.Add(curr_dss);
            }
            line = srrFile.ReadLine();
        }
        
        srrFile.Close();
        return dss;
    }

    /// <summary>
    /// 拉普拉斯滤波算法
    /// </summary>
    public static Vector3[] laplacianFilter(Vector3[] sv, int[] t, List<List<int>> duplicatedVertices_id, List<List<int>> adjacentVertices_id)
    {
        // Replaces each vertex by the mean of its one-ring. FindNNearestNeighbors with N=1 merges
        // the rings of all duplicate indices and excludes the vertex's own group. A vertex with no
        // neighbors is left at the default zero vector in fv. The ring can hold several indices at
        // one position, and each of them counts in the mean.
        Vector3[] fv = new Vector3[sv.Length];
        List<Vector3> av = new List<Vector3>();
        float x = 0, y = 0, z = 0;
        for(int id =0;id<sv.Length;id++)    // 遍历每个顶点
        {
            av.Clear();
            List<int> adjacentNeighbors = FindNNearestNeighbors(id, 1, duplicatedVertices_id, adjacentVertices_id);
            foreach(int adjacentNeighbor in adjacentNeighbors)  // 遍历顶点的每个邻居顶点，计算
            {
                av.Add(sv[adjacentNeighbor]);
            }
            if(av.Count != 0)
            {
                x = 0; y = 0; z = 0;
                for(int i = 0;i< av.Count;i++)
                {
                    x += av[i].x;
                    y += av[i].y;
                    z += av[i].z;
                }
                fv[id].x = x / av.Count;
                fv[id].y = y / av.Count;
                fv[id].z = z / av.Count;
            }
        }
        return fv;
    }

    /// <summary>
    /// hc拉普拉斯滤波算法
    /// </summary>
    public static Vector3[] hcFilter(Vector3[] sv, Vector3[] pv, int[] t, float alpha, float beta, List<List<int>> duplicatedVertices_id, List<List<int>> adjacentVertices_id)
    {
        Vector3[] fv = new Vector3[sv.Length];
        Vector3[] bi = new Vector3[sv.Length];

        // After one Laplacian pass, bi measures how far each smoothed point moved from a blend of
        // pv and sv (alpha=0 uses sv only, alpha=1 uses pv only). Each point is then pulled back
        // by beta times its own bi plus (1−beta) times the mean bi of its one-ring. Example: with
        // alpha=0 and beta=1, bi=fv−sv and the pull-back returns sv exactly.
        fv = laplacianFilter(sv, t, duplicatedVertices_id, adjacentVertices_id);

        for (int id = 0; id < fv.Length; id++)
        {
            bi[id].x = fv[id].x - (alpha * pv[id].x + (1f - alpha) * sv[id].x);
            bi[id].y = fv[id].y - (alpha * pv[id].y + (1f - alpha) * sv[id].y);
            bi[id].z = fv[id].z - (alpha * pv[id].z + (1f - alpha) * sv[id].z);
        }

        List<int> adjacentNeighbors = new List<int>();
        float x = 0, y = 0, z = 0;
        // This loop reads only bi, which is complete before it starts, so the visiting order of
        // vertices does not change the result.
        for (int id = 0; id < bi.Length; id++)    // 遍历每个顶点
        {
            adjacentNeighbors.Clear();
            adjacentNeighbors = FindNNearestNeighbors(id, 1, duplicatedVertices_id, adjacentVertices_id);
            x = 0; y = 0; z = 0;
            for (int i = 0; i < adjacentNeighbors.Count; i++)
            {
                x += bi[adjacentNeighbors[i]].x;
                y += bi[adjacentNeighbors[i]].y;
                z += bi[adjacentNeighbors[i]].z;
            }
            fv[id].x -= beta * bi[id].x + (1 - beta) / adjacentNeighbors.Count * x;
            fv[id].y -= beta * bi[id].y + (1 - beta) / adjacentNeighbors.Count * y;
            fv[id].z -= beta * bi[id].z + (1 - beta) / adjacentNeighbors.Count * z;
        }

        return fv;
    }

    /// <summary>
    /// 将点的邻域存储为数组
    /// 这样存储数据会减小内存的占用
    /// 增大程序的运行速度
    /// </summary>
    /// <param name="edgesList">存放点邻域的数据</param>
    public static void EdgesList2IntArrary(List<List<Edge>> edgesList, out int[] iNs, out int[] iiN1s, out int[] iiN2s, out int[] iNCounts)
    {
        // Flattens the per-vertex Edge lists into three parallel arrays plus a count per vertex,
        // and vertex i's entries start at the sum of iNCounts before i. Example: counts [3, 2] put
        // vertex 0 in entries 0–2 and vertex 1 in entries 3–4. A list shared by duplicate indices
        // is written again for each index that holds it.
        int len = edgesList.Count;
        iNCounts = new int[len];
        // len * 10 is only the starting capacity; the lists grow past it when needed.
        List<int> inList = new List<int>(len * 10);
        List<int> in1List = new List<int>(len * 10);
        List<int> in2List = new List<int>(len * 10);
        for (int i = 0; i < edgesList.Count; i++)
        {
            List<Edge> items = edgesList[i];
            iNCounts[i] = items.Count;
            foreach (Edge item in items)
            {
                inList.Add(item.iVn);
                in1List.Add(item.iiVn1);
                in2List.Add(item.iiVn2);
            }
        }
        iNs = inList.ToArray();
        iiN1s = in1List.ToArray();
        iiN2s = in2List.ToArray();

    }

    /// <summary>
    /// 计算xs中a的下标
    /// </summary>
    /// <param name="xs">待处理的列表</param>
    /// <param name="a">待查找的数</param>
    public static List<int> FindElement(List<int> xs, int a)
    {
        // Positions are collected in ascending order, and an empty result means a is absent.
        List<int> index = new List<int>();
        for (int i = 0; i < xs.Count; i++)
        {
            if (xs[i] == a)
            {
                index.Add(i);
            }
        }
        return index;
    }

    /// <summary>
    /// Maps each position in iCors to the value at that position of ns, so every position must be
    /// valid for ns. FindEdge uses it with FindElement on the partner list to read third triangle
    /// corners.
    /// </summary>
    public static List<int> GetCorVs(List<int> iCors, List<int> ns)
    {
        List<int> corVs = new List<int>();
        foreach (int c in iCors)
        {
            corVs.Add(ns[c]);
        }
        return corVs;
    }

    /// <summary>
    /// Returns the last position of iiV in iNs, or 0 when iiV is absent, so a miss cannot be told
    /// apart from a match at position 0.
    /// </summary>
    public static int VsIndex2NeighborIndex(int iiV, List<int> iNs)
    {
        int neighborIndex = 0;
        for (int i = 0; i < iNs.Count; i++)
        {
            if (iNs[i] == iiV)
            {
                neighborIndex = i;
            }
        }
        return neighborIndex;
    }

    /// <summary>
    /// 找到当前顶点的邻居节点
    /// </summary>
    public static List<int> findAdjacentNeighbors(Vector3[] v, int[] t, Vector3 vertex)
    {
        // Every vertex whose position matches vertex within Mathf.Approximately is examined,
        // including all duplicates at that point. The other two corners of each triangle using any
        // of them are collected. A corner is skipped when one at an approximately equal position
        // was already taken, so the result holds one index per neighboring position. Each match
        // scans the whole triangle array.
        List<Vector3> adjacentV = new List<Vector3>();
        List<int> adjacentI = new List<int>();     // 记录已经包含的顶点的下边
        List<int> foundTriangles = new List<int>();    // 保存已经找到的相邻顶点
        int tsCount = 0;   // 所有顶点总的相邻顶点的数量

        // 遍历顶点，找到输入的顶点，并计算该顶点的邻域节点
        for (int i = 0; i < v.Length; i++)
        {
            if(Mathf.Approximately(vertex.x,v[i].x) && Mathf.Approximately(vertex.y, v[i].y) && Mathf.Approximately(vertex.z, v[i].z))
            {
                int tn1 = 0;
                int tn2 = 0;
                bool isnieghbor = false;
                // 线性搜索顶点在三角形顶点集中的位置，
                // 并通过该位置的取余计算当前三角形
                // 记录其余两个顶点
                for (int j = 0; j < t.Length; j += 3)
                {
                    // foundTriangles stores triangle start offsets, so a triangle reached through
                    // one duplicate is not read again through another.
                    if (!foundTriangles.Contains(j))
                    {
                        tn1 = 0; tn2 = 0; isnieghbor = false;
                        // The checks below set tn1 and tn2 to the two corners other than i, in
                        // triangle order.
                        if (i == t[j])
                        {
                            tn1 = t[j + 1];
                            tn2 = t[j + 2];
                            isnieghbor = true;
                        }
                        if (i == t[j + 1])
                        {
                            tn1 = t[j];
                            tn2 = t[j + 2];
                            isnieghbor = true;
                        }
                        if (i == t[j + 2])
                        {
                            tn1 = t[j];
                            tn2 = t[j + 1];
                            isnieghbor = true;
                        }
                        tsCount += 1;
                        if (isnieghbor)
                        {
                            foundTriangles.Add(j);
                            if (!isVertexExist(adjacentV, v[tn1]))
                            {
                                adjacentV.Add(v[tn1]);
                                adjacentI.Add(tn1);
                            }
                            if (!isVertexExist(adjacentV, v[tn2]))
                            {
                                adjacentV.Add(v[tn2]);
                                adjacentI.Add(tn2);
                            }

                            isnieghbor = false;
                        }
                    }
                }
            }
            else
            {
                continue;
            }
        }
        return adjacentI;
    }

    /// <summary>
    /// 返回当前顶点完整的邻域列表，用索引表示
    /// </summary>
    public static List<int> findAdjacentNeighborIndexes(Vector3[] v, int[] t, Vector3 vertex)
    {
        // Same search as findAdjacentNeighbors: it returns one vertex index per distinct
        // neighboring position, gathered across all vertices at the query position.
        List<int> adjacentI = new List<int>();
        List<Vector3> adjacentV = new List<Vector3>();
        List<int> foundTriangles = new List<int>();    // 保存已经找到的相邻顶点
        int tsCount = 0;   // 所有顶点总的相邻顶点的数量
        for (int i = 0; i < v.Length; i++)
        {
            if (Mathf.Approximately(vertex.x, v[i].x) && Mathf.Approximately(vertex.y, v[i].y) && Mathf.Approximately(vertex.z, v[i].z))
            {
                int tn1 = 0;
                int tn2 = 0;
                bool isnieghbor = false;
                for (int j = 0; j < t.Length; j += 3)
                {
                    if (!foundTriangles.Contains(j))
                    {
                        tn1 = 0; tn2 = 0; isnieghbor = false;
                        if (i == t[j])
                        {
                            tn1 = t[j + 1];
                            tn2 = t[j + 2];
                            isnieghbor = true;
                        }
                        if (i == t[j + 1])
                        {
                            tn1 = t[j];
                            tn2 = t[j + 2];
                            isnieghbor = true;
                        }
                        if (i == t[j + 2])
                        {
                            tn1 = t[j];
                            tn2 = t[j + 1];
                            isnieghbor = true;
                        }
                        tsCount += 1;
                        if (isnieghbor)         // 计入索引列表
                        {
                            foundTriangles.Add(j);
                            if (!isVertexExist(adjacentV, v[tn1]))
                            {
                                adjacentV.Add(v[tn1]);
                                adjacentI.Add(tn1);
                            }
                            if (!isVertexExist(adjacentV, v[tn2]))
                            {
                                adjacentV.Add(v[tn2]);
                                adjacentI.Add(tn2);
                            }

                            isnieghbor = false;
                        }
                    }
                }
            }
            else
            {
                continue;
            }
        }
        return adjacentI;
    }

    public static List<List<int>> FindFirstNeighbor(Mesh mesh)
    {
        // Lists, per vertex index, every other index that shares a triangle with it. Duplicates
        // are not merged, so a seam vertex only sees triangles that use its own index. Example:
        // triangles (0,1,2) and (0,2,3) give vertex 0 the list [1, 2, 3] after Distinct.
        int[] t = mesh.triangles;
        List<List<int>> findedIsNeighbor = new List<List<int>>();
        for(int i =0;i<mesh.vertexCount;i++)
        {
            findedIsNeighbor.Add(new List<int>());
        }
        for(int i =0;i<t.Length;i+=3)
        {
            findedIsNeighbor[t[i]].Add(t[i + 1]);
            findedIsNeighbor[t[i]].Add(t[i + 2]);
            findedIsNeighbor[t[i + 1]].Add(t[i]);
            findedIsNeighbor[t[i + 1]].Add(t[i + 2]);
            findedIsNeighbor[t[i + 2]].Add(t[i]);
            findedIsNeighbor[t[i + 2]].Add(t[i + 1]);
        }
        for(int i =0;i<mesh.vertexCount;i++)
        {
            findedIsNeighbor[i] = findedIsNeighbor[i].Distinct().ToList();
        }
        return findedIsNeighbor;
    }

    /// <summary>
    /// Grows an N-ring around v_id. The first ring is the union of adjacentVertices_id over v_id
    /// and its duplicates. Each further ring adds the neighbors of every current member and of that
    /// member's duplicates. The result is sorted and excludes v_id and its duplicates, but it can
    /// still hold several indices that share one position.
    /// </summary>
    public static List<int> FindNNearestNeighbors(int v_id, int N, List<List<int>> duplicatedVertices_id, List<List<int>> adjacentVertices_id)
    {
        List<int> findedIsNeighbor = new List<int>();
        List<int> currVerticesID = new List<int>();
        currVerticesID.Add(v_id);
        currVerticesID.AddRange(duplicatedVertices_id[v_id]);
        findedIsNeighbor.AddRange(adjacentVertices_id[v_id]);
        foreach(int dv_id in duplicatedVertices_id[v_id])
        {
            findedIsNeighbor.AddRange(adjacentVertices_id[dv_id]);
        }
        
        findedIsNeighbor = findedIsNeighbor.Distinct().ToList();
        // N-- accounts for the ring already gathered, so the while body runs N−1 times: N=1 or
        // less gives one ring, and N=3 gives two more expansions.
        N--;
        while (N-- > 0)
        {
            // cnt is read once, so members appended during this pass are expanded only in the next
            // pass.
            for (int cnt = findedIsNeighbor.Count, j = 0; j < cnt; ++j)
            {
                findedIsNeighbor.AddRange(adjacentVertices_id[findedIsNeighbor[j]]);
                foreach (int k in duplicatedVertices_id[findedIsNeighbor[j]])
                {
                    findedIsNeighbor.AddRange(adjacentVertices_id[k]);
                }
            }

            findedIsNeighbor = findedIsNeighbor.Distinct().ToList();
        }
        // After Distinct each index occurs once, so one Remove per group index drops the center,
        // which re-enters through its neighbors from the second ring on.
        findedIsNeighbor.Sort();
        foreach(int cv in currVerticesID)
        {
            findedIsNeighbor.Remove(cv);
        }
        
        return findedIsNeighbor;
    }

    /// <summary>
    /// 当前点是否存在邻域中
    /// </summary>
    private static bool isVertexExist(List<Vector3> adjacentV, Vector3 v)
    {
        // Each component is compared with Mathf.Approximately, so two indices at the same position
        // count as one neighbor.
        bool isNeighbor = false;
        foreach (Vector3 tv in adjacentV)
        {
            if(Mathf.Approximately(tv.x,v.x) && Mathf.Approximately(tv.y, v.y) && Mathf.Approximately(tv.z, v.z))
            {
                isNeighbor = true;
                break;
            }
        }
        return isNeighbor;
    }

    /// <summary>
    /// Chains border vertex indices into ordered runs. tmp holds unvisited points and curr_border
    /// the current run, and each step looks in neighbor_table, at the last index added, for
    /// neighbors still in tmp. A point goes in and out together with all its duplicates, so tmp
    /// shrinks every step and the loop ends once it is empty.
    /// </summary>
    public static List<List<int>> OrderBorders(List<int> borders, List<List<int>> duplicatedVertices_id, List<List<int>> neighbor_table)
    {
        //此点和它的相同的点不存在下一个的点了，即本轮for循环遍历前，orderedBorders里面不能存在两个相同坐标的点；
        if (borders.Count == 0)
        {
            // Null, not an empty list, signals that there are no borders.
            return null;
        }
        List<List<int>> output = new List<List<int>>();
        List<int> curr_border = new List<int>();
        List<int> tmp = new List<int>();

        tmp.AddRange(borders);
        AddAllSamePoints(ref curr_border, tmp[0], duplicatedVertices_id);
        RemoveAllSamePoints(ref tmp, tmp[0], duplicatedVertices_id);
        List<int> tmp_n;
        bool curr_border_finish = false;//当前这个border结束的标记
        while (true)
        {
            // Last() is the final duplicate appended by AddAllSamePoints; with a table from
            // GetAllNeighbors, every index of a group yields the same neighbor list.
            tmp_n = neighbor_table[curr_border.Last()];
            curr_border_finish = false;
            //存在下一个节点
            List<int> hasFinded = new List<int>();
            // curr_border_finish becomes true when at least one neighbor is still unvisited, and
            // it stays false only when the run has nowhere to go.
            foreach (int item in tmp_n)
            {
                if (tmp.Contains(item))
                {
                    curr_border_finish = true;
                    hasFinded.Add(item);
                }
            }
            if (hasFinded.Count == 1)
            {
                AddAllSamePoints(ref curr_border, hasFinded[0], duplicatedVertices_id);
                RemoveAllSamePoints(ref tmp, hasFinded[0], duplicatedVertices_id);
            }
            else if (hasFinded.Count != 0)//存在多个,当找到边界的交点时会发生这种情况,经测试，这些交点所存的值是两两相同。
            {
                // With several candidates, the first one is taken whose own neighbors are
                // exhausted once the current point, all candidates and their duplicates are
                // removed, meaning its only links lie within this junction; failing that, the
                // first candidate is used.
                bool hasAdd_rightful = false;
                foreach (int item in hasFinded)
                {
                    List<int> other_n = new List<int>();
                    other_n.AddRange(neighbor_table[item]);//复制后再排除是因为避免造成环
                    RemoveAllSamePoints(ref other_n, curr_border.Last(), duplicatedVertices_id);
                    foreach (int has_item in hasFinded)
                    {
                        RemoveAllSamePoints(ref other_n, has_item, duplicatedVertices_id);                    
                    }
                    if (other_n.Count == 0)
                    {
                        AddAllSamePoints(ref curr_border, item, duplicatedVertices_id);
                        RemoveAllSamePoints(ref tmp, item, duplicatedVertices_id);
                        hasAdd_rightful = true;
                        break;
                    }
                }

                if (!hasAdd_rightful)
                {
                    AddAllSamePoints(ref curr_border, hasFinded[0], duplicatedVertices_id);
                    RemoveAllSamePoints(ref tmp, hasFinded[0], duplicatedVertices_id);
                }
            }

            //对于刚刚加进去的顶点，如果临近邻域中不存在下一个顶点了，当前边界结束了。
            if (!curr_border_finish)
            {
                
                // A run closes when no unvisited neighbor remains; the start point left tmp at the
                // outset, so a closed loop ends without repeating it.
                output.Add(curr_border);
                curr_border = new List<int>();
                if (tmp.Count == 0)//所有边界都已添加
                {
                    return output;
                }
                // The next run starts from whatever index is first in tmp.
                AddAllSamePoints(ref curr_border, tmp[0], duplicatedVertices_id);
                RemoveAllSamePoints(ref tmp, tmp[0], duplicatedVertices_id);
            }
        }
    }

    /// <summary>
    /// 将v_id的所有重复点添加到此列表中
    /// </summary>
    public static void AddAllSamePoints(ref List<int> list, int v_item, List<List<int>> duplicatedVertices_id)
    {
        // The point goes in first and its duplicates after it, so the list's last element is a
        // duplicate whenever the group has more than one index.
        list.Add(v_item);
        list.AddRange(duplicatedVertices_id[v_item]);
    }

    /// <summary>
    /// 将v_id的所有重复点从此列表中移除
    /// </summary>
    public static void RemoveAllSamePoints(ref List<int> list, int v_item, List<List<int>> duplicatedVertices_id)
    {
        // List.Remove drops only the first occurrence of each index, so an index listed twice in
        // the input stays once after removal.
        list.Remove(v_item);
        foreach (int vid in duplicatedVertices_id[v_item])
        {
            list.Remove(vid);
        }
    }

    public static List<int> GetBorders(Mesh mesh, List<List<int>> duplicatedVertices_id, List<List<int>> neighbor_table)
    {
        List<int> borders = new List<int>();

        // 用第一层次整理在一起的同一个顶点的所有neighbors的集合的交集的个数大于1，则当前顶点又边
        int vn = mesh.vertexCount;
        List<int> first_neighbors;
        for (int v = 0; v < vn; v++)
        {
            first_neighbors = neighbor_table[v];
            for (int i = 0; i < first_neighbors.Count; i++)
            {
                if (FindCommonNum(first_neighbors, neighbor_table[first_neighbors[i]]) == 1)//条件是交集的数量恰好等于1
                {
                    borders.Add(v);
                    // One qualifying neighbor is enough, so each vertex index is listed at most
                    // once.
                    break;
                }
            }
        }
        return borders;
    }

    /// <summary>
    /// Counts the entries of list1 that occur in list2; an entry repeated in list1 is counted each
    /// time.
    /// </summary>
    public static int FindCommonNum(List<int> list1,List<int> list2)
    {
        int result = 0;
        for(int i =0;i<list1.Count;i++)
        {
            if(list2.Contains(list1[i]))
            {
                result++;   
            }
        }
        return result;
    }

    /// <summary>
    /// 获取整个网格的邻域集合
    /// </summary>
    public static List<List<int>> GetAllNeighbors(Mesh mesh, List<List<int>> duplicatedVertices_id, int N = 1)
    {
        // Builds the raw one-ring table once and then asks FindNNearestNeighbors for each vertex,
        // so every entry merges duplicates and omits the vertex's own group; with N=1 this is the
        // table that GetBorders and OrderBorders read.
        List<List<int>> allNeighbors_id = new List<List<int>>();
        List<List<int>> adjacentVertices_id = FindFirstNeighbor(mesh);
        int vn = mesh.vertexCount;
        List<int> n_n;
        for (int v = 0; v < vn; v++)
        {
            n_n = FindNNearestNeighbors(v, N, duplicatedVertices_id, adjacentVertices_id);
            allNeighbors_id.Add(n_n);
        }
        return allNeighbors_id;
    }


    /// <summary>
    /// 对于有重复点的顶点的笔画进行笔画平滑
    /// </summary>
    public static void SmoothStroke_Ave(List<int> verts_id, ref List<Vector3> curr_verts, List<List<int>> duplicatedVertices_id,
        int iteration = 1, float THRESHOLD = 0.05f)
    {
        do
        {
            // iteration is decremented at the start of each pass and checked when the pass wraps,
            // so a starting value of k runs k passes.
            iteration--;
            List<Vector3> verts;
            Vector3 node_nn, node_n, node, node_N, node_NN;
            Vector3 tmp;
            int nn_id, n_id, id, N_id, NN_id, last_id, last_pos, pos_id, pos;
            for (int i = 0; i < verts_id.Count;)
            {
                // Five points are averaged: the current one plus two distinct points on each side,
                // found by skipping runs of duplicate indices and wrapping around the ends, so
                // verts_id acts as a closed loop. Example: for [a, a', b, c, d, e] with a' a
                // duplicate of a, i=0 averages d, e, a, b and c.
                last_id = LastDiffPointID(i, verts_id, duplicatedVertices_id);
                last_pos = LastDiffPointID(last_id, verts_id, duplicatedVertices_id);

                pos_id = NextDiffPointID(i, verts_id, duplicatedVertices_id);
                pos = NextDiffPointID(pos_id, verts_id, duplicatedVertices_id);

                nn_id = verts_id[last_pos];
                n_id = verts_id[last_id];
                id = verts_id[i];
                N_id = verts_id[pos_id];
                NN_id = verts_id[pos];

                verts = new List<Vector3>();

                node_n = curr_verts[n_id];
                verts.Add(node_n);

                node = curr_verts[id];
                verts.Add(node);

                node_N = curr_verts[N_id];
                verts.Add(node_N);

                node_nn = curr_verts[nn_id];
                verts.Add(node_nn);

                node_NN = curr_verts[NN_id];
                verts.Add(node_NN);

                tmp = new Vector3();

                foreach (Vector3 v in verts)
                {
                    tmp = tmp + v;
                }

                tmp = tmp / verts.Count;
                // Writes happen in place, so a point already moved in this pass feeds the average
                // of the next one.
                SetAllSamePoints(id, ref curr_verts, tmp, duplicatedVertices_id);

                // NextDiffPointID returns 0 after the last distinct point, which ends the pass and
                // hands control back to the do-loop.
                i = NextDiffPointID(i, verts_id, duplicatedVertices_id);

                if (i == 0)
                {
                    if (iteration == 0)
                    {
                        return;
                    }
                    break;
                }
            }
        } while (true);
    }

    /// <summary>
    /// 针对有重复点的顶点的笔画进行笔画校正
    /// </summary>
    public static void SmoothStroke_Curvature(List<int> verts_id, ref List<Vector3> orig_verts, ref List<Vector3> curr_verts, List<List<int>> duplicatedVertices_id)
    {
        for (int i = 0; i < verts_id.Count;)
        {
            // One in-place pass over the distinct points of the closed loop. k1 and k2 are the
            // second differences (next − 2·point + previous) of the original and current stroke,
            // and the current point is shifted by k2 − k1.
            int last = verts_id[LastDiffPointID(i, verts_id, duplicatedVertices_id)];
            int curr = verts_id[i];
            int next = verts_id[NextDiffPointID(i, verts_id, duplicatedVertices_id)];

            Vector3 ap, op, on, p1, k1, k2, ki;

            // orig_verts and curr_verts are read through the same vertex indices, and the
            // neighbors in curr_verts may already have moved earlier in this pass.
            ap = orig_verts[last];
            op = orig_verts[curr];
            on = orig_verts[next];
            k1 = on - 2 * op + ap;

            ap = curr_verts[last];
            op = curr_verts[curr];
            on = curr_verts[next];
            k2 = on - 2 * op + ap;

            ki = k2 - k1;

            p1 = ki + op;

            SetAllSamePoints(curr, ref curr_verts, p1, duplicatedVertices_id);

            i = NextDiffPointID(i, verts_id, duplicatedVertices_id);

            if (i == 0)
            {
                return;
            }

        }
    }

    /// <summary>
    /// Walks back to the nearest entry whose index is not a duplicate of the entry right after it,
    /// which is the last entry of the previous group. Index 0, or a walk that runs off the front,
    /// wraps to Count−1. Example: for [a, a', b] with a' a duplicate of a, 2 gives 1, and 1 passes
    /// a and wraps to 2.
    /// </summary>
    public static int LastDiffPointID(int curr_id, List<int> verts_id, List<List<int>> duplicatedVertices_id)
    {
        if (curr_id == 0)
        {
            return verts_id.Count - 1;
        }

        curr_id--;
        do
        {
            if (!isSame(verts_id[curr_id], verts_id[curr_id + 1], duplicatedVertices_id))
            {
                return curr_id;
            }
            curr_id--;
        } while (curr_id >= 0);
        return verts_id.Count - 1;
    }

    /// <summary>
    /// Mirror of LastDiffPointID: it steps past entries that duplicate the one before them and
    /// returns the first entry of the next group, wrapping to 0 at or past the end. Example: for
    /// [a, a', b], 0 gives 2 and 2 gives 0.
    /// </summary>
    public static int NextDiffPointID(int curr_id, List<int> verts_id, List<List<int>> duplicatedVertices_id)
    {
        if (curr_id == verts_id.Count - 1)
        {
            return 0;
        }
        curr_id++;
        do
        {
            if (!isSame(verts_id[curr_id], verts_id[curr_id - 1], duplicatedVertices_id))
            {
                return curr_id;
            }
            curr_id++;
        } while (curr_id < verts_id.Count);
        return 0;
    }

    /// <summary>
    /// Only the index lists are consulted, not positions; an index is never in its own list, so
    /// isSame(v, v) is false and a repeated index counts as a separate point.
    /// </summary>
    public static bool isSame(int v1, int v2, List<List<int>> duplicatedVertices_id)
    {
        return duplicatedVertices_id[v1].Contains(v2);
    }

    /// <summary>
    /// Writes p to v_id and every duplicate, so coincident indices keep one shared position.
    /// </summary>
    public static void SetAllSamePoints(int v_id, ref List<Vector3> verts, Vector3 p, List<List<int>> duplicatedVertices_id)
    {
        verts[v_id] = p;
        foreach (int d_v_id in duplicatedVertices_id[v_id])
        {
            verts[d_v_id] = p;
        }
    }

    /// <summary>
    /// Bilateral smoothing of a closed stroke given by vertex indices. Each pass visits the
    /// distinct points in order, computes a weighted average with SmoothGetNewSinglePoint_New and
    /// writes it to all duplicates at once. Later points in a pass see earlier results. Strokes
    /// with fewer than five entries are left unchanged, and stroke_normals is read through vertex
    /// indices and not updated.
    /// </summary>
    public static void SmoothStroke_BF_New(List<int> verts_id, ref List<Vector3> curr_verts, List<Vector3> stroke_normals, List<List<int>> duplicatedVertices_id, int loop = 1)
    {
        if (verts_id.Count < 5)
        {
            return;
        }

        int verts_count = verts_id.Count;
        for (; loop > 0; loop--)
        {
            Vector3 newP;
            for (int i = 0; i < verts_count;)
            {
                newP = SmoothGetNewSinglePoint_New(i, verts_id, curr_verts, stroke_normals, duplicatedVertices_id);
                SetAllSamePoints(verts_id[i], ref curr_verts, newP, duplicatedVertices_id);
                i = NextDiffPointID(i, verts_id, duplicatedVertices_id);
                if (i == 0)
                {
                    if (loop == 0)
                    {
                        return;
                    }

                    // Breaking out lets the for-statement decrement loop, so a starting value of k
                    // runs k passes.
                    break;
                }
            }

        }
        return;
    }

    /// <summary>
    /// 双边滤波平滑
    /// </summary>
    public static List<Vector3> SmoothStroke_BF(List<Vector3> stroke, List<Vector3> stroke_normals, int loop = 1)
    {
        // A short stroke is returned as the same list object, not a copy.
        if (stroke.Count < 5)
        {
            return stroke;
        }
        // Open-polyline variant: the first and last points stay fixed, and each pass builds
        // new_stroke only from the previous pass's curr_stroke, so points in one pass do not see
        // each other's updates. stroke_normals must match stroke point for point.
        List<Vector3> curr_stroke = new List<Vector3>();
        curr_stroke.AddRange(stroke);

        List<Vector3> new_stroke = new List<Vector3>();
        int verts_count = curr_stroke.Count;
        for (; loop > 0; loop--)
        {
            new_stroke.Clear();
            new_stroke.Add(curr_stroke[0]);
            Vector3 newP;
            for (int i = 1; i < verts_count - 1; i++) // [from,to)
            {
                newP = SmoothGetNewSinglePoint(curr_stroke, stroke_normals, i);
                new_stroke.Add(newP);
            }
            new_stroke.Add(curr_stroke[verts_count - 1]);
            curr_stroke.Clear();
            curr_stroke.AddRange(new_stroke);
        }
        return new_stroke;
    }

    /// <summary>
    /// Weights each point in a window of three places on each side of index by a spatial term
    /// exp(−d²/200) and a normal term exp(−(1−n·n₀)²/0.1). Near the ends the window is clipped, not
    /// wrapped. Both weight sets are normalised by their own totals, but the final division by sum
    /// cancels those constants, so the result equals the plain average weighted by w_v·w_n.
    /// </summary>
    private static Vector3 SmoothGetNewSinglePoint(List<Vector3> points, List<Vector3> pts_normal, int index, int scope = 3)
    {
        float sigma_d = 200;
        float sigma_r = 0.1f;

        float gaussian_delta_v = sigma_d;
        float gaussian_delta_normal = sigma_r;

        int count = points.Count;
        Vector3 newPoint = points[index];
        Vector3 averagePoint = new Vector3(0, 0, 0);

        List<float> weights_v = new List<float>();
        List<float> weights_normal = new List<float>();
        float total = 0;
        float total_normal = 0;
        float sum = 0;
        scope = 3;                  //参照大小 -1 是与当前点的间隔数，半径用的距离大小，与上面的间隔数无关，值为1说明跳过一个点开始计算，所以当前值为加权时相邻两个点间隔一个点。

        #region 权重

        for (int i = -scope; i <= scope; i++)
        {
            int trueIndex = i + index;
            if (i + index < 0 || i + index >= points.Count)
            {
                continue;
            }
            float dist = Vector3.Distance(points[(trueIndex) % count], points[index]);//  //获得第i个参考点的在空间中的距离

            weights_v.Add(Mathf.Exp(-Mathf.Pow(dist, 2) / gaussian_delta_v));  //将距离的高斯和添加到集合 距离越大，weight_v[i]的值越小；

            // Example: parallel unit normals give d_n = 0 and weight 1, and perpendicular ones
            // give d_n = 1 and weight exp(−10) ≈ 4.5e-5; a point 1 unit away gets exp(−1/200) ≈
            // 0.995, so at small spacing the normal term dominates.
            float d_n = 1 - Vector3.Dot(pts_normal[(trueIndex) % count], pts_normal[index]);

            weights_normal.Add(Mathf.Exp(-Mathf.Pow(d_n, 2) / gaussian_delta_normal));
            //如果索引(i + index)过大，大到那个点的存在的云图中的位置超过当前云图索引对应的数值，就换成求余的索引值，指向起点

            total += weights_v[weights_v.Count - 1];
            total_normal += weights_normal[weights_normal.Count - 1];

        }

        int t = 0;
        // This loop repeats the skip test of the first one, so t walks the stored weights in the
        // order they were added.
        for (int i = -scope; i <= scope; i++)
        {
            int true_index = i + index;
            if (i + index < 0 || i + index >= points.Count)
            {
                continue;
            }
            //将距离的高斯和添加到集合后，此集合中包含了那个距离参照点的远近排序； 但distance参数还在，参数的值是参照点与参照范围内中某个点的距离，没有赋值新值。

            weights_v[t] /= total;
            weights_normal[t] /= total_normal;

            sum += weights_v[t] * weights_normal[t];

            //使用的值
            averagePoint += points[(true_index) % count] * weights_v[t] * weights_normal[t];
            t++;
        }
        #endregion

        averagePoint /= sum;

        //将新的值赋给三维网格点的坐标点
        newPoint = averagePoint;
        return newPoint;
    }

    /// <summary>
    /// Uses the same bilateral weights as SmoothGetNewSinglePoint, but walks the window through
    /// verts_id with LastDiffPointID and NextDiffPointID. The walk skips duplicate indices and
    /// wraps around the closed stroke instead of being clipped, and scope sets the reach on each
    /// side. On a stroke with few distinct points, the walk can reach one point from both sides and
    /// weight it twice.
    /// </summary>
    private static Vector3 SmoothGetNewSinglePoint_New(int curr_id, List<int> verts_id, List<Vector3> points, List<Vector3> pts_normal, List<List<int>> duplicatedVertices_id, int scope = 3)
    {
        float sigma_d = 200;
        float sigma_r = 0.1f;

        float gaussian_delta_v = sigma_d;
        float gaussian_delta_normal = sigma_r;

        int count = points.Count;
        int last_id, next_id;
        // points and pts_normal are both read through vertex indices taken from verts_id.
        Vector3 newPoint = points[verts_id[curr_id]];
        Vector3 averagePoint = new Vector3(0, 0, 0);

        List<float> weights_v = new List<float>();
        List<float> weights_normal = new List<float>();
        float total = 0;
        float total_normal = 0;
        float sum = 0;

        #region 权重

        for (int i = -scope; i <= scope; i++)
        {
            // last_id starts at the center and is stepped |i| times, backwards for negative i and
            // forwards for positive i, while i=0 leaves it on the center. Example: with scope 3,
            // i=−2 calls LastDiffPointID twice.
            last_id = curr_id;
            next_id = i;
            for (; next_id < 0; next_id++)
            {
                last_id = LastDiffPointID(last_id, verts_id, duplicatedVertices_id);
            }

            for (; next_id > 0; next_id--)
            {
                last_id = NextDiffPointID(last_id, verts_id, duplicatedVertices_id);
            }
            float dist = Vector3.Distance(points[verts_id[last_id]], points[verts_id[curr_id]]);//  //获得第i个参考点的在空间中的距离
            weights_v.Add(Mathf.Exp(-Mathf.Pow(dist, 2) / gaussian_delta_v));  //将距离的高斯和添加到集合 距离越大，weight_v[i]的值越小；

            float d_n = 1 - Vector3.Dot(pts_normal[verts_id[last_id]], pts_normal[verts_id[curr_id]]);

            weights_normal.Add(Mathf.Exp(-Mathf.Pow(d_n, 2) / gaussian_delta_normal));

            total += weights_v[weights_v.Count - 1];
            total_normal += weights_normal[weights_normal.Count - 1];

        }

        int t = 0;
        for (int i = -scope; i <= scope; i++)
        {
            // The walk repeats the first loop exactly, so weight t belongs to the same point it
            // was computed for.
            last_id = curr_id;
            next_id = i;
            for (; next_id < 0; next_id++)
            {
                last_id = LastDiffPointID(last_id, verts_id, duplicatedVertices_id);
            }
            for (; next_id > 0; next_id--)
            {
                last_id = NextDiffPointID(last_id, verts_id, duplicatedVertices_id);
            }

            //将距离的高斯和添加到集合后，此集合中包含了那个距离参照点的远近排序； 但distance参数还在，参数的值是参照点与参照范围内中某个点的距离，没有赋值新值。

            weights_v[t] /= total;
            weights_normal[t] /= total_normal;

            sum += weights_v[t] * weights_normal[t];

            //使用的值

            averagePoint += points[verts_id[last_id]] * weights_v[t] * weights_normal[t];
            t++;
        }

        #endregion

        averagePoint /= sum;

        //将新的值赋给三维网格点的坐标点
        newPoint = averagePoint;
        return newPoint;
    }

    /// <summary>
    /// One directed edge built by FindEdge. iV is the vertex the list was built for and iVn the
    /// neighbor index. iiVn1 and iiVn2 are positions, in that vertex's distinct neighbor list, of
    /// the third corners of the triangles on the edge, and iiVn2 is -1 when only one triangle was
    /// found.
    /// </summary>
    public class Edge
    {
        public int iV;
        public int iVn;
        public int iiVn1;

        public int iiVn2;
    }
}

/*
 * Repairs a sequence of per-frame body meshes while frames play back. Pressing the repair button
 * arms the process and starts playback. On each frame advance, Update calls RepairUpdater, which
 * reloads the body lists and runs the vertex-selection step through m_matlabControler once, before
 * the first frame. It then hides and shows neighbouring frames, trims the current frame's mesh
 * using an index list read from a text file named after the frame, and saves the result.
 * index_cut_folder comes from Update whenever the folder changes, and RepairModel builds its file
 * path from it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using System.IO;
using Tracker;
using UnityEngine.UI;

public class ModelRepairer : ObjectMatcher
{
    public MatlabControler m_matlabControler;
    public Button Button_Repair;
    /// <summary>
    /// isRepair is set by the repair button; repairCount counts frames repaired since then, and
    /// repairing stops once it reaches bodyList.Count.
    /// </summary>
    private bool isRepair = false;
    private int repairCount;

    private string index_cut_folder;

    // Start is called before the first frame update
    void Start()
    {
        Button_Repair.onClick.AddListener(Action_begin);
    }

    void Update()
    {
        // && binds tighter than ||, so this reads: folder type changed, or (project folder and
        // folder changed).
        if (FramePlayer.isFolderTypeChanged || FramePlayer.isProjectFolder && FramePlayer.isFolderChanged)
        {
            index_cut_folder = FramePlayer.FindIndexCutFolder(FramePlayer.m_currentFolder);
        }
        if (FramePlayer.ActionNextFrame)
        {
            RepairUpdater();
        }
    }


    void Action_begin()
    {
        isRepair = true;
        repairCount = 0;
        // The repair itself happens later, one frame per player advance, in RepairUpdater.
        this.GetComponent<FramePlayer>().Action_PlayAndPause();
    }


    void UpdateRepairer()
    {
        // Both lists are cleared and reloaded on every call, so the indices used below refer to
        // the freshly loaded list.
        bodyList.Clear();            
        AllBodyList.Clear();       

        LoadBodyList();
    }

    public void RepairUpdater()
    {
        UpdateRepairer();

        // Vertex selection runs only on the first repaired frame and receives the names of all
        // loaded bodies.
        if (isRepair && repairCount == 0)
        {
            RunSelectVertex();
        }
        if (isRepair && repairCount < bodyList.Count)
        {
            // Example with curFrameId 5: frames 5, 3 and 6 are hidden and frame 4 is shown. At
            // frame 0 the clamps hide frame 0 and then show it again, so it stays visible. At the
            // last frame the show step is skipped.
            bodyList[FramePlayer.curFrameId].SetActive(false);
            bodyList[Math.Max(FramePlayer.curFrameId - 2, 0)].SetActive(false);
            bodyList[Math.Min(FramePlayer.curFrameId + 1, bodyList.Count-1)].SetActive(false);

            if (FramePlayer.curFrameId != bodyList.Count-1)
            {
                bodyList[Math.Max(FramePlayer.curFrameId - 1, 0)].SetActive(true);
            }

            RepairModel();

            // The output folder is set before each save; the object saved is AllBodyList's entry
            // for the current frame.
            this.OutputFolder = filePath.ProjectPath + "ExportedObj";

            this.SaveMesh(this.AllBodyList[FramePlayer.curFrameId]);

            this.repairCount += 1;
        }

    }



    /// <summary>
    /// 修复模型
    /// </summary>
    void RepairModel()
    {
        int frameID = FramePlayer.curFrameId;

        string currentFile;
        currentFile = FramePlayer.curFrameName; 

        GameObject modelObj = bodyList[frameID];

        // For example, folder X and frame name 000012 give X\000012.txt.
        string index_cutpath = index_cut_folder + "\\" + currentFile + ".txt";

        List<int> index_cut = LoadIndexCut(index_cutpath);

        //删除门限外的点面片
        DeleteInvisibleVs(modelObj, index_cut);  //delete by Camerahull
    }

    void DeleteInvisibleVs(GameObject model, List<int> index_cut)
    {
        // Vertices are flattened into x, y, z triplets, so vertex 2 lands at floats 6, 7 and 8.
        Mesh m_mesh = LoadMesh(model);
        //保存修复前的面片和点序号
        Vector3[] myVertices = m_mesh.vertices;
        int[] myTriangles = m_mesh.triangles;

        int myVertices_count = myVertices.Length;
        //修复前的点数组转为Float数组
        float[] myVertices_flt = new float[myVertices_count * 3];
        for (int i = 0; i < myVertices_count; i++)
        {
            myVertices_flt[3 * i] = myVertices[i].x;
            myVertices_flt[3 * i + 1] = myVertices[i].y;
            myVertices_flt[3 * i + 2] = myVertices[i].z;
        }

        int useOldMethod = 1;

        // Counts are passed as vertex and triangle counts, not array lengths: 10 vertices give 30
        // floats and a count of 10.
        UpdateMeshVertex(DllIO.Array2IntPtr(myVertices_flt), myVertices_flt.Length / 3,
            DllIO.Array2IntPtr(myTriangles), myTriangles.Length / 3,
            DllIO.Array2IntPtr(index_cut.ToArray()), index_cut.Count, 1000,
            useOldMethod);

        // The result is read back afterwards: GetFaceSize() triangles of three indices each, plus
        // the vertex list from LoadVsData.
        int[] myTriangles_opt = DllIO.IntPrt2Int(GetTrias(), GetFaceSize() * 3);

        List<Vector3> newVertices = new List<Vector3>();
        newVertices.InsertRange(0, LoadVsData());

        //重新设置点和面片信息
        m_mesh.Clear();
        // The mesh is cleared first so that old triangle indices never point past the end of a
        // shorter new vertex list; bounds and normals are then recomputed for the new geometry.
        m_mesh.SetVertices(newVertices);
        m_mesh.SetTriangles(myTriangles_opt, 0);
        m_mesh.RecalculateBounds();
        m_mesh.RecalculateNormals();
    }

    /// <summary>
    /// 加载门限输出的标记列表
    /// </summary>
    /// <param name="f">对应的index_cut.txt文件</param>
    /// <returns></returns>
    public List<int> LoadIndexCut(string f)
    {
        // Expects one integer per line. An empty file gives an empty list, and a blank or
        // non-numeric line makes int.Parse throw.
        List<int> output = new List<int>();
        using (StreamReader sr = new StreamReader(File.OpenRead(f)))
        {
            while (sr.Peek() > -1)
            {
                string curLine = sr.ReadLine();
                int ocur = int.Parse(curLine);
                output.Add(ocur);
            }
            sr.Close();
        }

        return output;
    }

    private void RunSelectVertex()
    {
        List<string> bodyNameList = new List<string>();
        foreach (var body in bodyList)
        {
            bodyNameList.Add(body.name);
        }

        m_matlabControler.Set_SelectVertexConfig(FramePlayer.m_projectFolder, FramePlayer.m_calibFilePath, bodyNameList);
        m_matlabControler.Run_SeletctVertex();
    }
}

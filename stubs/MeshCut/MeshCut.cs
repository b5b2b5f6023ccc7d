// Stand-in for the native mesh-cut library (the DLL behind ObjectMatcher): removes listed
// vertices from a mesh held in unmanaged arrays and hands the result back in unmanaged buffers.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public static class MeshCutLibrary
{
    static IntPtr trias = IntPtr.Zero;
    static int faceSize;
    static IntPtr vs = IntPtr.Zero;
    static int vsSize;

    /// <summary>
    /// verts: nVerts * 3 floats (xyz); tris: nTris * 3 ints; cut: nCut vertex indices (0-based).
    /// Drops the vertices listed in cut and every triangle that uses one (or an index out of
    /// range), then re-indexes the rest keeping their order. threshold and method are unused.
    /// The buffers of the previous call are freed.
    /// </summary>
    public static void UpdateMeshVertex(IntPtr verts, int nVerts, IntPtr tris, int nTris, IntPtr cut, int nCut, int threshold, int method)
    {
        float[] v = new float[Math.Max(nVerts, 0) * 3];
        int[] t = new int[Math.Max(nTris, 0) * 3];
        int[] c = new int[Math.Max(nCut, 0)];
        if (v.Length > 0) Marshal.Copy(verts, v, 0, v.Length);
        if (t.Length > 0) Marshal.Copy(tris, t, 0, t.Length);
        if (c.Length > 0) Marshal.Copy(cut, c, 0, c.Length);

        bool[] removed = new bool[nVerts];
        foreach (int i in c)
        {
            if (i >= 0 && i < nVerts) removed[i] = true;
        }

        // newIndex[i] is vertex i's index after the cut, or -1 if it is cut.
        int[] newIndex = new int[nVerts];
        List<float> keptVs = new List<float>();
        int kept = 0;
        for (int i = 0; i < nVerts; i++)
        {
            if (removed[i])
            {
                newIndex[i] = -1;
                continue;
            }
            newIndex[i] = kept++;
            keptVs.Add(v[3 * i]);
            keptVs.Add(v[3 * i + 1]);
            keptVs.Add(v[3 * i + 2]);
        }

        List<int> keptTris = new List<int>();
        for (int f = 0; f + 2 < t.Length; f += 3)
        {
            bool keep = true;
            for (int k = 0; k < 3; k++)
            {
                int i = t[f + k];
                if (i < 0 || i >= nVerts || newIndex[i] < 0) keep = false;
            }
            if (!keep) continue;
            keptTris.Add(newIndex[t[f]]);
            keptTris.Add(newIndex[t[f + 1]]);
            keptTris.Add(newIndex[t[f + 2]]);
        }

        Free();
        vsSize = kept;
        faceSize = keptTris.Count / 3;
        vs = Marshal.AllocHGlobal(sizeof(float) * Math.Max(keptVs.Count, 1));
        if (keptVs.Count > 0) Marshal.Copy(keptVs.ToArray(), 0, vs, keptVs.Count);
        trias = Marshal.AllocHGlobal(sizeof(int) * Math.Max(keptTris.Count, 1));
        if (keptTris.Count > 0) Marshal.Copy(keptTris.ToArray(), 0, trias, keptTris.Count);
    }

    static void Free()
    {
        if (vs != IntPtr.Zero) Marshal.FreeHGlobal(vs);
        if (trias != IntPtr.Zero) Marshal.FreeHGlobal(trias);
        vs = IntPtr.Zero;
        trias = IntPtr.Zero;
        vsSize = 0;
        faceSize = 0;
    }

    /// <summary>
    /// GetFaceSize() * 3 ints, valid until the next UpdateMeshVertex. Zero before any call.
    /// </summary>
    public static IntPtr GetTrias()
    {
        return trias;
    }

    public static int GetFaceSize()
    {
        return faceSize;
    }

    /// <summary>
    /// GetVsSize() * 3 floats (xyz), valid until the next UpdateMeshVertex. Zero before any call.
    /// </summary>
    public static IntPtr GetVs()
    {
        return vs;
    }

    public static int GetVsSize()
    {
        return vsSize;
    }
}

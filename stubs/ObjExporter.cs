// Stand-in for the ObjExporter editor script: writes each selected object's mesh to a Wavefront
// .obj file, undoing the x mirror and winding reversal that the PLY loaders apply.
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public class ObjExporter
{
    /// <summary>
    /// Writes the sharedMesh of each object's MeshFilter to folder/name.obj, making the folder if
    /// it is missing. Objects without a MeshFilter or mesh are skipped with an error logged.
    /// Vertices are in the mesh's local space.
    /// </summary>
    public static void ExportEachSelectionToSingle(Transform[] selection, string folder)
    {
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
        foreach (Transform t in selection)
        {
            MeshFilter filter = t.gameObject.GetComponent<MeshFilter>();
            if (filter == null || filter.sharedMesh == null)
            {
                Debug.LogError("ObjExporter: " + t.gameObject.name + " has no mesh.");
                continue;
            }
            string file = Path.Combine(folder, t.gameObject.name + ".obj");
            File.WriteAllText(file, MeshToString(filter.sharedMesh, t.gameObject.name));
        }
    }

    static string Number(float f)
    {
        return f.ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// "v -x y z" per vertex, "vt u v" per vertex when the mesh has as many UVs as vertices, and
    /// "f" per triangle with 1-based indices in reversed order ("f c/c b/b a/a" with UVs).
    /// </summary>
    static string MeshToString(Mesh mesh, string name)
    {
        Vector3[] vertices = mesh.vertices;
        Vector2[] uv = mesh.uv;
        int[] triangles = mesh.triangles;
        bool hasUV = uv != null && uv.Length > 0 && uv.Length == vertices.Length;

        StringBuilder sb = new StringBuilder();
        sb.Append("g ").Append(name).Append('\n');
        foreach (Vector3 v in vertices)
        {
            sb.Append("v ").Append(Number(-v.x)).Append(' ').Append(Number(v.y)).Append(' ').Append(Number(v.z)).Append('\n');
        }
        if (hasUV)
        {
            foreach (Vector2 v in uv)
            {
                sb.Append("vt ").Append(Number(v.x)).Append(' ').Append(Number(v.y)).Append('\n');
            }
        }
        for (int i = 0; i + 2 < triangles.Length; i += 3)
        {
            sb.Append('f');
            for (int k = 2; k >= 0; k--)
            {
                int index = triangles[i + k] + 1;
                sb.Append(' ').Append(index);
                if (hasUV)
                {
                    sb.Append('/').Append(index);
                }
            }
            sb.Append('\n');
        }
        return sb.ToString();
    }
}

using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Loads every textured .ply file in a folder, one file per step, under this object, as PlyLoader
/// does: each new model is shown and the previous one hidden. The faces' texcoords become the
/// mesh's UVs and the header's "comment TextureFile" image, beside the .ply, its texture.
/// </summary>
public class PlyLoaderDll : MonoBehaviour
{
    public List<GameObject> models = new List<GameObject>();
    /// <summary>
    /// Index of the last file whose model was added, -1 before any. Unlike PlyLoader's it belongs
    /// to this loader and is reset by each LoadFromFolder.
    /// </summary>
    int completedNumber = -1;

    public void LoadFromFolder(string folder)
    {
        foreach (var model in models) Destroy(model);
        models.Clear();
        completedNumber = -1;
        // Only PLYs allowed
        var files = Directory.GetFiles(folder, "*.ply");
        if (files.Length == 0)
        {
            return;
        }
        // Sorted by name so the frames come in order whatever the file system lists first.
        Array.Sort(files, StringComparer.Ordinal);
        StartCoroutine(SyncLoadModels(files));
    }

    /// <summary>
    /// Loads one file per frame, starting on the next frame, as PlyLoader's SyncLoading and
    /// SyncLoadModels do between them.
    /// </summary>
    IEnumerator SyncLoadModels(string[] files)
    {
        while (completedNumber < files.Length - 1)
        {
            yield return null;

            int number = completedNumber + 1;
            var model = LoadPlyToGameObject(files[number]);
            model.transform.parent = this.gameObject.transform;
            model.SetActive(true);
            if (models.Count > 0)
            {
                // Hides the previous model before the new one is added, so only one is visible.
                models.Last().SetActive(false);
            }
            models.Add(model);
            completedNumber = number;
        }
    }

    /// <summary>
    /// Made inactive like PlyLoader's objects; the caller activates it. A file that fails to parse
    /// still gives a GameObject, with a null mesh and no texture.
    /// </summary>
    public static GameObject LoadPlyToGameObject(string path)
    {
        var obj = new GameObject();
        obj.name = Path.GetFileNameWithoutExtension(path);
        obj.SetActive(false);

        string textureFile;
        var mesh = LoadAsMesh(path, out textureFile);
        var filter = obj.AddComponent<MeshFilter>();
        filter.sharedMesh = mesh;

        var renderer = obj.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = PlyLoader.GetDefaultMaterial();

        var texture = LoadTexture(path, textureFile);
        if (texture != null)
        {
            // material gives this renderer its own copy, so each frame keeps its own texture.
            renderer.material.mainTexture = texture;
        }
        return obj;
    }

    /// <summary>
    /// The image named by the header, looked for in the .ply's folder. Null, with an error logged,
    /// when the header names none or the file is missing.
    /// </summary>
    static Texture2D LoadTexture(string plyPath, string textureFile)
    {
        if (string.IsNullOrEmpty(textureFile))
        {
            Debug.LogError("No TextureFile comment in " + plyPath + ".");
            return null;
        }
        string file = Path.Combine(Path.GetDirectoryName(plyPath), textureFile);
        if (!File.Exists(file))
        {
            Debug.LogError("Texture " + file + " not found.");
            return null;
        }
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(file));
        return texture;
    }

    /// <summary>
    /// The header is read by PlyLoader.ReadDataHeader and the body by ReadTexturedBody. Any parse
    /// or I/O exception is logged and turned into a null mesh.
    /// </summary>
    public static Mesh LoadAsMesh(string path, out string textureFile)
    {
        textureFile = null;
        try
        {
            using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var header = PlyLoader.ReadDataHeader(new StreamReader(stream));
                textureFile = header.TextureFile;
                var data = ReadTexturedBody(header, new BinaryReader(stream));

                Mesh mesh = new Mesh();
                mesh.name = Path.GetFileNameWithoutExtension(path);
                // we need a lot of vertices so set Index Format to 32-bit
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                mesh.SetVertices(new List<Vector3>(data.vertices));
                mesh.SetTriangles(data.triangles, 0);
                mesh.uv = data.uv;

                mesh.RecalculateBounds();
                mesh.RecalculateNormals();

                return mesh;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed importing " + path + ". " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Walks the properties in header order like PlyLoader.ReadFreedom, but keeps the texcoords.
    /// Each face corner gets its own vertex so that it can have its own UV: face i becomes
    /// vertices 3i..3i+2, in reversed winding (corner 2, 1, 0) to match the mirrored x.
    /// Faces without texcoords get UV (0,0).
    /// </summary>
    public static PlyLoader.DataBody ReadTexturedBody(PlyLoader.DataHeader header, BinaryReader reader)
    {
        Vector3[] positions = new Vector3[header.vertexCount];
        var x = 0f;
        var y = 0f;
        var z = 0f;
        for (int i = 0; i < header.vertexCount; i++)
        {
            foreach (var p in header.vertexProperties)
            {
                switch (p)
                {
                    case PlyLoader.DataProperty.X:
                        x = reader.ReadSingle();
                        break;
                    case PlyLoader.DataProperty.Y:
                        y = reader.ReadSingle();
                        break;
                    case PlyLoader.DataProperty.Z:
                        z = reader.ReadSingle();
                        break;
                    default:
                        reader.BaseStream.Position += PlyLoader.GetPropertySize(p);
                        break;
                }
            }
            // Negating x mirrors the model as PlyLoader does.
            positions[i] = new Vector3(-x, y, z);
        }

        int cornerCount = header.triangleCount * 3;
        Vector3[] vertices = new Vector3[cornerCount];
        Vector2[] uvs = new Vector2[cornerCount];
        int[] triangles = new int[cornerCount];
        int[] index = new int[3];
        float[] t = new float[6];
        for (int i = 0; i < header.triangleCount; i++)
        {
            Array.Clear(t, 0, t.Length);
            foreach (var p in header.faceProperties)
            {
                switch (p)
                {
                    case PlyLoader.DataProperty.f0:
                    case PlyLoader.DataProperty.f1:
                    case PlyLoader.DataProperty.f2:
                        index[p - PlyLoader.DataProperty.f0] = reader.ReadInt32();
                        break;
                    case PlyLoader.DataProperty.t0:
                    case PlyLoader.DataProperty.t1:
                    case PlyLoader.DataProperty.t2:
                    case PlyLoader.DataProperty.t3:
                    case PlyLoader.DataProperty.t4:
                    case PlyLoader.DataProperty.t5:
                        t[p - PlyLoader.DataProperty.t0] = reader.ReadSingle();
                        break;
                    default:
                        // List counts are skipped too: every face has 3 indices and 6 texcoords.
                        reader.BaseStream.Position += PlyLoader.GetPropertySize(p);
                        break;
                }
            }
            for (int k = 0; k < 3; k++)
            {
                // Corner k of the new triangle is corner 2 - k of the file's face.
                int corner = 2 - k;
                int v = 3 * i + k;
                vertices[v] = positions[index[corner]];
                uvs[v] = new Vector2(t[2 * corner], t[2 * corner + 1]);
                triangles[v] = v;
            }
        }

        PlyLoader.DataBody data = new PlyLoader.DataBody(0, 0);
        data.SetVertices(vertices);
        data.SetFaces(triangles);
        data.SetUVs(uvs);
        return data;
    }
}

/*
 * Loads a folder of binary little-endian PLY files into Unity meshes, one GameObject per file, and
 * shows them one at a time as a sequence. LoadFromFolder destroys earlier models and starts a
 * coroutine chain. SyncLoading launches SyncLoadModels for one file, waits until the shared static
 * completedNumber reaches that index, then starts itself for the next index. For each file,
 * ReadDataHeader turns the text header into DataHeader property lists and moves the stream to the
 * binary body. ReadDataBody then hands off to a reader that fills a DataBody with positions and
 * triangle indices, which LoadAsMesh turns into a Mesh.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;
using UnityEngine;

public class PlyLoader : MonoBehaviour
{
    public int filesNum;
    public static DataParseMethod dataParseMethod;
    /// <summary>
    /// Names a record layout that ReadDataBody dispatches on. The two fixed layouts are read at
    /// fixed byte offsets, while Default walks the header's property lists.
    /// </summary>
    public enum DataParseMethod 
    {
        /// <summary>
        /// position(vertex shader) + cofidence(compute shader) + f_dc(face shader) + texcoord(tile shader) <BR />
        /// to position(vertex shader) + face(face shader)
        /// </summary>
        Vs_CS_FS_TS_2_Vs_Fs,
        /// <summary>
        /// position(vertex shader) + cofidence(compute shader) + f_dc(face shader) + texcoord(tile shader) <BR />
        /// to position(vertex shader) + cofidence(compute shader) + face(face shader)
        /// </summary>
        Vs_CS_FS_TS_2_Vs_Cs_Fs,
        /// <summary>
        /// any vertex and face properties <BR />
        /// to position + face
        /// </summary>
        Default,
    }
    /// <summary>
    /// Holds one entry per field of a body record, in file order. Data8, Data16 and Data32 cover
    /// any other scalar of that byte width so it can be skipped. F and T are header markers that
    /// ReadDataHeader expands into a count entry followed by index or coordinate entries.
    /// </summary>
    public enum DataProperty 
    {
        Invalid,

        X, Y, Z,
        nx, ny, nz,
        R, G, B, A,
        Data8, Data16, Data32,
        // face
        F,
        // texcoord
        T,
        f, f0, f1, f2,
        t, t0, t1, t2, t3, t4, t5,
    }
    /// <summary>
    /// Byte width of one property in the binary body, used to check a header's declared type
    /// against a known name and by PlyLoaderDll to skip what it does not read. F and T give -1
    /// because they are expanded into f/f0..f2 and t/t0..t5 entries.
    /// </summary>
    internal static int GetPropertySize(DataProperty p) 
    {
        // The widths match the scalar types the header accepts: 1 for char and uchar, 2 for short
        // and ushort, and 4 for int, uint and float.
        switch (p) 
        {
            case DataProperty.Invalid:
                return 0;
            case DataProperty.X:
            case DataProperty.Y:
            case DataProperty.Z:
            case DataProperty.nx:
            case DataProperty.ny:
            case DataProperty.nz:
                return 4;
            case DataProperty.R:
            case DataProperty.G:
            case DataProperty.B:
            case DataProperty.A:
            case DataProperty.Data8:
                return 1;
            case DataProperty.Data16:
                return 2;
            case DataProperty.Data32:
            case DataProperty.f0:
            case DataProperty.f1:
            case DataProperty.f2:
                return 4;
            case DataProperty.F:
            case DataProperty.T:
                return -1;
            case DataProperty.f:
            case DataProperty.t:
                return 1;
            case DataProperty.t0:
            case DataProperty.t1:
            case DataProperty.t2:
            case DataProperty.t3:
            case DataProperty.t4:
            case DataProperty.t5:
                return 4;
        }
        return 0;
    }
    /// <summary>
    /// Holds the loaded frames in load order; SyncLoadModels hides the previous newest each time it
    /// adds one.
    /// </summary>
    public List<GameObject> models = new List<GameObject>();
    /// <summary>
    /// Both counts stay -1 until the matching element line is read. Each property list holds its
    /// element's per-record layout in file order.
    /// </summary>
    public class DataHeader
    {
        public string TextureFile;
        public List<DataProperty> vertexProperties = new List<DataProperty>();
        public List<DataProperty> faceProperties = new List<DataProperty>();

        public int vertexCount = -1;
        public int triangleCount = -1;
    }
    /// <summary>
    /// The constructor preallocates arrays for the given counts, with three ints per face. The
    /// readers build their own arrays and swap them in through the setters. uv stays null unless
    /// SetUVs is called.
    /// </summary>
    public class DataBody 
    {
        public Vector3[] vertices;
        public Color32[] colors;
        public int[] triangles;
        public Vector2[] uv;

        public DataBody(int vertexCount, int triangleCount)
        {
            vertices = new Vector3[vertexCount];
            colors = new Color32[vertexCount];
            triangles = new int[triangleCount * 3];
        }
        public void SetVertices(Vector3[] vs) 
        {
            vertices = vs;
        }
        public void SetColors(Color32[] cs)
        {
            colors = cs;
        }
        public void SetFaces(int[] fs)
        {
            triangles = fs;
        }
        public void SetUVs(Vector2[] uvs)
        {
            uv = uvs;
        }
    }
    static private Dictionary<string, int> fh;
    private void Start()
    {
    }

    /// <summary>
    /// Earlier frames are destroyed before the folder is listed, so a folder with no .ply files
    /// leaves no models.
    /// </summary>
    public void LoadFromFolder(string folder) 
    {
        
        foreach (var model in models) Destroy(model);
        models.Clear();
        // Only PLYs allowed
        var files = Directory.GetFiles(folder, "*.ply");
        if (files.Length == 0)
        {
            return;
        }
        // Frames load in name order, whatever order the file system lists them in.
        Array.Sort(files, StringComparer.Ordinal);
        // Loading starts at index 0, and each step starts the next one.
        StartCoroutine(SyncLoading(0, files));
    }
    /// <summary>
    /// Index of the last file whose GameObject has been added, or -1 before any. It is static, so
    /// every PlyLoader shares it, and SyncLoading polls it to know when to move on.
    /// </summary>
    public static int completedNumber = -1;
    /// <summary>
    /// Starts the load of files[currentNumber], checks once per end of frame until completedNumber
    /// equals that index, then starts itself for the next index. For three files, indices 0, 1 and
    /// 2 load in order, each at least a frame apart. The chain stops after 2 because 2 is not below
    /// 3 - 1.
    /// </summary>
    public IEnumerator SyncLoading(int currentNumber , string[] files)
    {
        StartCoroutine(SyncLoadModels(currentNumber, files));
        if (files.Length <= 0)
        {
            yield return null;
        }
        do
        {
            yield return new WaitForEndOfFrame();
        } while (completedNumber != currentNumber);
        if (completedNumber < files.Length - 1)
        {
            StartCoroutine(SyncLoading(completedNumber + 1, files));
        }
        
    }
    /// <summary>
    /// Waits one frame, then builds the object, parents it under this loader, shows it and hides
    /// the previous newest, so the new frame replaces the old one on screen. A file that fails to
    /// import still gives an object with no mesh, because LoadAsMesh returns null instead of
    /// throwing. Setting completedNumber at the end is what releases the waiting SyncLoading step.
    /// </summary>
    public IEnumerator SyncLoadModels(int currentNumber , string[] files)
    {
        yield return null;
        
        int number = currentNumber;
        var model = LoadPlyToGameObject(files[number]);
        model.transform.parent = this.gameObject.transform;
        model.SetActive(true);
        if(models.Count > 0)
        {
            models.Last().SetActive(false);
            
        }
        models.Add(model);
        completedNumber = currentNumber;
    }
    
    
    /// <summary>
    /// Loads the material by path from a Resources folder; every model shares it through
    /// sharedMaterial.
    /// </summary>
    public static Material GetDefaultMaterial() 
    {
        return Resources.Load<Material>("Data_Material/material_0");
    }
    /// <summary>
    /// Builds the object inactive, named after the file without its extension, with the loaded mesh
    /// and the default material. The caller decides when to activate it.
    /// </summary>
    public static GameObject LoadPlyToGameObject(string path)
    {
        // set GameObject
        var obj = new GameObject();
        obj.name = Path.GetFileNameWithoutExtension(path);
        obj.SetActive(false);
        // load mesh by path
        var mesh = LoadAsMesh(path);
        // set MeshFilter
        var filter = obj.AddComponent<MeshFilter>();
        filter.sharedMesh = mesh;

        // set Mesh Renderer
        var renderer = obj.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = GetDefaultMaterial();
        // return gameObject
        return obj;
    }
    public static Mesh LoadAsMesh(string path)
    {
        try
        {
            DataHeader header;
            DataBody data;
            // Header and body come from the same stream. ReadDataHeader must run first, because it
            // leaves the stream at the first body byte that ReadDataBody expects.
            using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                header = ReadDataHeader(new StreamReader(stream));
                data = ReadDataBody(header, new BinaryReader(stream));
            }

            Mesh mesh = new Mesh();
            mesh.name = Path.GetFileNameWithoutExtension(path);
            // we need a lot of vertices so set Index Format to 32-bit
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            // Only positions and triangle indices reach the mesh; normals are computed from the
            // triangles below.
            mesh.SetVertices(new List<Vector3>(data.vertices));

            mesh.SetTriangles(data.triangles, 0);

            mesh.RecalculateBounds();
            mesh.RecalculateNormals();

            return mesh;
        }
        catch (Exception e)
        {
            // Any read or format error is logged here and turned into null, so callers never see
            // the exception.
            Debug.LogError("Failed importing " + path + ". " + e.Message);
            return null;
        }
    }
    /// <summary>
    /// Accepts only binary little-endian PLY 1.0 and throws ArgumentException otherwise. Lines are
    /// parsed until end_header. Each property line adds entries to the list of the current element,
    /// vertex or face.
    /// </summary>
    public static DataHeader ReadDataHeader(StreamReader reader) 
    {
        DataHeader header = new DataHeader();

        // Keeps a running count of header characters. Each + 1 adds the one-character line ending
        // that ReadLine removes, so with single-byte text and one-character line endings the total
        // equals the byte offset of the body.
        var length = 0;
        // ply
        var line = reader.ReadLine();
        length += line.Length + 1;
        if (line != "ply")
        {
            throw new ArgumentException("Magic number ('ply') mismatch.");
        }
        // format
        line = reader.ReadLine();
        length += line.Length + 1;
        if (line != "format binary_little_endian 1.0")
        {
            throw new ArgumentException("Invalid data format ('" + line + "'). Should be binary/little endian.");
        }
        // parse header
        List<DataProperty> data = new List<DataProperty>();
        bool nextLoop = false;
        while (true)
        {
            line = reader.ReadLine();
            length += line.Length + 1;
            if (line == "end_header")
            {
                break;
            }
            // Split with no arguments splits on whitespace. For 'property float x' the type is
            // words[1] and the name is the last word; for a list property words[1] is 'list'.
            var words = line.Split();
            // A line starting 'comment TextureFile' stores its third word as the texture file
            // name.
            if (words[0] == "comment" && words[1] == "TextureFile") 
            {
                header.TextureFile = words[2];
            }

            if (words[0] == "element")
            {
                if (words[1] == "vertex") 
                {
                    header.vertexCount = Convert.ToInt32(words[2]);
                    data = header.vertexProperties;
                    nextLoop = false;
                }
                else if (words[1] == "face") 
                {
                    header.triangleCount = Convert.ToInt32(words[2]);
                    data = header.faceProperties;
                    nextLoop = false;


                }
                else 
                {
                    // While nextLoop is set, properties of any element other than vertex or face
                    // are not recorded. The next vertex or face element line clears it.
                    nextLoop = true;
                }
                

            }
            if (nextLoop) continue;
            
            if (words[0] == "property")
            {
                // asume it is a valid PLY header
                // get enum
                DataProperty p = DataProperty.Invalid;
                // Known names map to their own entries, and unknown names stay Invalid until the
                // type check below.
                switch (words.Last()) 
                {
                    case "x":
                        p = DataProperty.X;
                        break;
                    case "y":
                        p = DataProperty.Y;
                        break;
                    case "z":
                        p = DataProperty.Z;
                        break;
                    case "nx":
                        p = DataProperty.nx;
                        break;
                    case "ny":
                        p = DataProperty.ny;
                        break;
                    case "nz":
                        p = DataProperty.nz;
                        break;
                    case "red":
                        p = DataProperty.R;
                        break;
                    case "green":
                        p = DataProperty.G;
                        break;
                    case "blue":
                        p = DataProperty.B;
                        break;
                    case "alpha":
                        p = DataProperty.A;
                        break;
                    case "vertex_indices":
                        p = DataProperty.F;
                        break;
                    case "texcoord":
                        p = DataProperty.T;
                        break;
                    default:
                        break;
                }
                // check type
                if (words[1] == "char" || words[1] == "uchar")
                {
                    if (p == DataProperty.Invalid)
                    {
                        p = DataProperty.Data8;
                    }
                    // validate vertex type
                    else if (GetPropertySize(p) != 1)
                    {
                        throw new System.ArgumentException("Invalid property type ('" + line + "').");
                    }
                }
                else if (words[1] == "short" || words[1] == "ushort")
                {
                    if (p == DataProperty.Invalid)
                    {
                        p = DataProperty.Data16;
                    }
                    // validate vertex type
                    else if (GetPropertySize(p) != 2)
                    {
                        throw new System.ArgumentException("Invalid property type ('" + line + "').");
                    }
                }
                else if (words[1] == "int" || words[1] == "uint" || words[1] == "float")
                {
                    if (p == DataProperty.Invalid)
                    {
                        p = DataProperty.Data32;
                    }
                    // validate vertex type
                    else if (GetPropertySize(p) != 4)
                    {
                        throw new System.ArgumentException("Invalid property type ('" + line + "').");
                    }
                }
                else
                {
                    // Reached for list properties and for any unmatched type, such as double.
                    // vertex_indices becomes a count entry and three index entries, and texcoord
                    // becomes a count entry and six coordinate entries. The readers treat these as
                    // 1 byte followed by 4-byte values, and anything else throws.
                    if (p == DataProperty.F)
                    {
                        // list count
                        data.Add(DataProperty.f);
                        // f0
                        data.Add(DataProperty.f0);
                        // f1
                        data.Add(DataProperty.f1);
                        // f2
                        data.Add(DataProperty.f2);
                        continue;
                    }
                    if (p == DataProperty.T)
                    {
                        data.Add(DataProperty.t);
                        // t0
                        data.Add(DataProperty.t0);
                        // t1
                        data.Add(DataProperty.t1);
                        // t2
                        data.Add(DataProperty.t2);
                        // t3
                        data.Add(DataProperty.t3);
                        // t4
                        data.Add(DataProperty.t4);
                        // t5
                        data.Add(DataProperty.t5);
                        continue;
                    }
                    throw new System.ArgumentException("Unsupported property type ('" + line + "').");
                }
                // add prop to its list
                data.Add(p);
            }
        }
        // jump to the binary body on the stream
        reader.BaseStream.Position = length;

        return header;
    }
    /// <summary>
    /// Expects the reader to be at the first body byte. It scans the property lists for the markers
    /// of the fixed layouts, then hands off to one reader. Each reader reads all vertex records
    /// first and then all face records.
    /// </summary>
    public static DataBody ReadDataBody(DataHeader header, BinaryReader reader)
    {
        DataParseMethod dataParseMethod = DataParseMethod.Default;

        bool hasPosition = false;
        bool hasNormal = false;
        bool hasColor = false;
        bool hasFaceColor = false;
        bool hasTexcoord = false;
        foreach (var p in header.vertexProperties) 
        {
            if (p == DataProperty.X)
            {
                hasPosition = true;
            }
            if (p == DataProperty.nx)
            {
                hasNormal = true;
            }
            if (p == DataProperty.R)
            {
                hasColor = true;
            }
        }
        foreach (var p in header.faceProperties)
        {
            if (p == DataProperty.f0)
            {
                hasFaceColor = true;
            }
            if (p == DataProperty.t0)
            {
                hasTexcoord = true;
            }
        }
        if (hasPosition && !hasNormal && hasColor && hasFaceColor && hasTexcoord) 
        {
            dataParseMethod = DataParseMethod.Vs_CS_FS_TS_2_Vs_Fs;
        }
        dataParseMethod = DataParseMethod.Default;
        


        switch (dataParseMethod)
        {
            case DataParseMethod.Vs_CS_FS_TS_2_Vs_Fs:
                return ReadVsFs(header, reader);
            case DataParseMethod.Vs_CS_FS_TS_2_Vs_Cs_Fs:
                return ReadVsCsFs(header, reader);
            case DataParseMethod.Default:
                return ReadFreedom(header, reader);
            default:
                return new DataBody(header.vertexCount, header.triangleCount);
        }
    }
    /// <summary>
    /// Reads a fixed layout without consulting the property lists. Each vertex is three floats plus
    /// 4 skipped bytes, 16 bytes in all. Each face is a count byte, three int32 indices and 25
    /// skipped bytes, 38 bytes in all.
    /// </summary>
    public static DataBody ReadVsFs(DataHeader header, BinaryReader reader)
    {
        DataBody data = new DataBody(header.vertexCount, header.triangleCount);
        Vector3[] vertices = new Vector3[header.vertexCount];
        int[] triangles = new int[header.triangleCount * 3];
        var x = 0f;
        var y = 0f;
        var z = 0f;
        var index0 = 0;
        var index1 = 0;
        var index2 = 0;

        for (int i = 0; i < header.vertexCount; i++) 
        {
            // position
            x = reader.ReadSingle();
            y = reader.ReadSingle();
            z = reader.ReadSingle();
            // confidence
            reader.BaseStream.Position += 4;

            // Negating x mirrors the model across the YZ plane. A mirror flips triangle winding,
            // and the reversed index order below undoes that so faces keep pointing the same way.
            vertices[i].x = -x;
            vertices[i].y = y;
            vertices[i].z = z;
        }

        // 25 bytes is the texcoord count byte plus six 4-byte floats.
        int skipBytePerData = 4 * 3 * 2 + 1;
        for (int i = 0; i < header.triangleCount; i++) 
        {
            reader.BaseStream.Position += 1;

            index0 = reader.ReadInt32();
            index1 = reader.ReadInt32();
            index2 = reader.ReadInt32();

            reader.BaseStream.Position += skipBytePerData;

            // Stores the indices in reverse order, so face (0, 1, 2) becomes 2, 1, 0.
            triangles[3 * i + 0] = index2;
            triangles[3 * i + 1] = index1;
            triangles[3 * i + 2] = index0;
        }
        data.SetVertices(vertices);
        data.SetFaces(triangles);

        return data;

    }
    /// <summary>
    /// Uses the same face layout as ReadVsFs. Each vertex is three floats plus four color bytes
    /// read as RGBA, 16 bytes in all, and the colors go into DataBody alongside the positions.
    /// </summary>
    public static DataBody ReadVsCsFs(DataHeader header, BinaryReader reader)
    {
        DataBody data = new DataBody(header.vertexCount, header.triangleCount);
        float x = 0f;
        float y = 0f;
        float z = 0f;
        int index0 = 0;
        int index1 = 0;
        int index2 = 0;

        const byte full = 255;
        byte r = full;
        byte g = full;
        byte b = full;
        byte a = full;

        Vector3[] vertices = new Vector3[header.vertexCount];
        Color32[] colors = new Color32[header.vertexCount];
        int[] triangles = new int[header.triangleCount * 3];


        for (int i = 0; i < header.vertexCount; i++)
        {
            // position
            x = reader.ReadSingle();
            y = reader.ReadSingle();
            z = reader.ReadSingle();
            // color
            r = reader.ReadByte();
            g = reader.ReadByte();
            b = reader.ReadByte();
            a = reader.ReadByte();

            vertices[i].x = -x;
            vertices[i].y = y;
            vertices[i].z = z;
            colors[i].r = r;
            colors[i].g = g;
            colors[i].b = b;
            colors[i].a = a;
        }

        // Skips each face's texcoord count and six floats, as in ReadVsFs.
        int skipBytePerData = 4 * 3 * 2 + 1;
        for (int i = 0; i < header.triangleCount; i++)
        {
            reader.BaseStream.Position += 1;

            index0 = reader.ReadInt32();
            index1 = reader.ReadInt32();
            index2 = reader.ReadInt32();

            reader.BaseStream.Position += skipBytePerData;

            triangles[3 * i + 0] = index2;
            triangles[3 * i + 1] = index1;
            triangles[3 * i + 2] = index0;
        }
        data.SetVertices(vertices);
        data.SetColors(colors);
        data.SetFaces(triangles);

        return data;

    }
    /// <summary>
    /// Walks the header's property lists for every record, so any property order works. X, Y and Z
    /// are read as floats, and other vertex fields are skipped by their width. On faces, count
    /// bytes are skipped, f0 to f2 are read as int32 and t0 to t5 as floats. With X, Y, Z, R, G, B,
    /// A each vertex takes 16 bytes, and with f, f0, f1, f2 each face takes 13.
    /// </summary>
    public static DataBody ReadFreedom(DataHeader header, BinaryReader reader)
    {
        DataBody data = new DataBody(header.vertexCount, header.triangleCount);
        bool hasColor = false;
        bool hasNormal = false;

        Vector3[] vertices = new Vector3[header.vertexCount];
        int[] triangles = new int[header.triangleCount * 3];
        
        foreach (var p in header.vertexProperties)
        {

            if (p == DataProperty.R)
            {
                hasColor = true;
            }
            if (p == DataProperty.nx)
            {
                hasNormal = true;
            }
        }

        var x = 0f;
        var y = 0f;
        var z = 0f;
        var index0 = 0;
        var index1 = 0;
        var index2 = 0;
        var u0 = 0f;
        var v0 = 0f;
        var u1 = 0f;
        var v1 = 0f;
        var u2 = 0f;
        var v2 = 0f;
        for (int i = 0; i < header.vertexCount; i++)
        {
            // Each entry moves the stream forward by its width, so the stream ends each record at
            // the start of the next one.
            foreach (var p in header.vertexProperties) 
            {
                switch (p)
                {
                    case DataProperty.X:
                        x = reader.ReadSingle();
                        break;
                    case DataProperty.Y:
                        y = reader.ReadSingle();
                        break;
                    case DataProperty.Z:
                        z = reader.ReadSingle();
                        break;
                    case DataProperty.nx:
                        // Normals are skipped here because LoadAsMesh recomputes them from the
                        // triangles.
                        reader.BaseStream.Position += 4;
                        break;
                    case DataProperty.ny:
                        reader.BaseStream.Position += 4;
                        break;
                    case DataProperty.nz:
                        reader.BaseStream.Position += 4;
                        break;
                    case DataProperty.R:
                        reader.BaseStream.Position += 1;
                        break;
                    case DataProperty.G:
                        reader.BaseStream.Position += 1;
                        break;
                    case DataProperty.B:
                        reader.BaseStream.Position += 1;
                        break;
                    case DataProperty.A:
                        reader.BaseStream.Position += 1;
                        break;
                    case DataProperty.Data8:
                        reader.BaseStream.Position += 1;
                        break;
                    case DataProperty.Data16:
                        reader.BaseStream.Position += 2;
                        break;
                    case DataProperty.Data32:
                        reader.BaseStream.Position += 4;
                        break;
                    default:
                        break;
                }
            }
            // Mirrors x as in ReadVsFs, and the face loop below reverses the winding to match.
            vertices[i].x = -x;
            vertices[i].y = y;
            vertices[i].z = z;
        }
        for (int i = 0; i < header.triangleCount; i++) 
        {
            foreach (var p in header.faceProperties) 
            {
                switch (p)
                {
                    // The list count byte is skipped without being read, so each face is taken to
                    // hold exactly three indices.
                    case DataProperty.f:
                        reader.BaseStream.Position += 1;
                        break;
                    case DataProperty.f0:
                        index0 = reader.ReadInt32();
                        break;
                    case DataProperty.f1:
                        index1 = reader.ReadInt32();
                        break;
                    case DataProperty.f2:
                        index2 = reader.ReadInt32();
                        break;
                    case DataProperty.t:
                        reader.BaseStream.Position += 1;
                        break;
                    case DataProperty.t0:
                        u0 = reader.ReadSingle();
                        break;
                    case DataProperty.t1:
                        v0 = reader.ReadSingle();
                        break;
                    case DataProperty.t2:
                        u1 = reader.ReadSingle();
                        break;
                    case DataProperty.t3:
                        v1 = reader.ReadSingle();
                        break;
                    case DataProperty.t4:
                        u2 = reader.ReadSingle();
                        break;
                    case DataProperty.t5:
                        v2 = reader.ReadSingle();
                        break;
                    default:
                        break;
                }
            }
            // Uses the same reversed order as ReadVsFs to undo the winding flip caused by the
            // mirrored x.
            triangles[3 * i + 0] = index2;
            triangles[3 * i + 1] = index1;
            triangles[3 * i + 2] = index0;
        }
        data.SetVertices(vertices);
        data.SetFaces(triangles);

        return data;
    }
}

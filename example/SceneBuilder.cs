// The scene, built in code as the Unity scene would hold it: every component of src/
// on its object, public fields filled as the Inspector fills them, placeholder art.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class SceneBuilder
{
    /// <summary>The panels under the Canvas, in the order CanvasManager lists them.</summary>
    static readonly string[] Panels =
    {
        "Function_Data", "Function_Render", "PlayGroup", "Function_Contact", "Function_ObjectMatcher",
        "Function_SkeletonEditor", "Function_Meshlab", "Function_Record", "Function_Command", "Function_Email",
    };

    /// <summary>Where a component's widgets sit: a panel, or "" for the Canvas itself.</summary>
    static readonly Dictionary<string, string> PanelOfComponent = new Dictionary<string, string>
    {
        { "CanvasManager", "" },
        { "FramePlayer", "PlayGroup" },
        { "ModelViewer", "Function_Command" },
        { "AxisXYZ", "Function_Render" },
        { "LightController", "Function_Render" },
        { "MoveSkeletonPerFrame", "Function_Contact" },
        { "MoveSkeletonSMPL", "Function_Record" },
        { "SkeEditor", "Function_SkeletonEditor" },
        { "MeshlabControler", "Function_Meshlab" },
        { "ModelRepairer", "Function_ObjectMatcher" },
    };

    /// <summary>Widgets placed apart from the rest of their component's widgets.</summary>
    static readonly Dictionary<string, string> PanelOfField = new Dictionary<string, string>
    {
        { "FramePlayer.Button_Load", "Function_Data" },
        { "FramePlayer.Dropdown_CurFolder", "Function_Data" },
        { "FramePlayer.IF_LoadFolder", "Function_Data" },
        { "FramePlayer.Text_Console", "Function_Data" },
        { "FramePlayer.Toggle_Texture", "Function_Render" },
        { "FramePlayer.Toggle_Diffuse", "Function_Render" },
        { "FramePlayer.Toggle_Model", "Function_Render" },
        { "FramePlayer.Toggle_Skeleton", "Function_Render" },
    };

    /// <summary>Dropdown options as the scene lists them (the scripts cast the index to their enums).</summary>
    static readonly Dictionary<string, string[]> DropdownOptions = new Dictionary<string, string[]>
    {
        { "FramePlayer.Dropdown_CurFolder", new[] { "model folder", "project", "model folder (no texture)" } },
        { "ModelViewer.Dropdown_Control", new[] { "X", "Y", "Z", "Re_X", "Re_Y", "Re_Z" } },
    };

    /// <summary>Slider ranges as the scene sets them (min, max).</summary>
    static readonly Dictionary<string, float[]> SliderRanges = new Dictionary<string, float[]>
    {
        { "FramePlayer.Slider_PlaySpeed", new[] { 1f, 30f } },
        { "ModelViewer.Slider_Control", new[] { 0f, 360f } },
        { "ModelViewer.Slider_Control_z", new[] { 0f, 360f } },
        { "LightController.Slider_Light", new[] { 0f, 360f } },
    };

    /// <summary>Reference fields the scene leaves empty on purpose.</summary>
    static readonly HashSet<string> LeftEmpty = new HashSet<string>
    {
        // Optional in the Kinect asset: without it the user mesh is placed in Kinect space.
        "KinectUserMeshViewer.foregroundCamera",
    };

    static GameObject canvas;
    static readonly Dictionary<string, GameObject> panels = new Dictionary<string, GameObject>();

    /// <summary>Empties the scene and builds it again, then wakes it as a scene load does.</summary>
    public static void Build()
    {
        SceneLoop.Reset();
        ResetStatics();
        panels.Clear();
        SceneLoop.BeginLoad();
        try
        {
            BuildObjects();
        }
        finally
        {
            SceneLoop.EndLoad();
        }
    }

    static void BuildObjects()
    {
        // ---- cameras and light
        var mainCamera = new GameObject("Main Camera");
        mainCamera.transform.position = new Vector3(0, 1, -5);
        mainCamera.AddComponent<Camera>();
        var modelViewer = mainCamera.AddComponent<ModelViewer>();
        mainCamera.AddComponent<AxisXYZ>();
        // The background planes start hidden; VisualizeBackground shows them.
        modelViewer.planeTop = Plane("planeTop");
        modelViewer.planeDown = Plane("planeDown");

        var light = new GameObject("Light");
        light.transform.position = new Vector3(0, 3, 0);
        light.transform.rotation = Quaternion.Euler(50, -30, 0);
        light.AddComponent<LightController>();

        // ---- the UI
        canvas = new GameObject("Canvas");
        canvas.AddComponent<CanvasManager>();
        foreach (var name in Panels)
        {
            var panel = new GameObject(name);
            panel.transform.SetParent(canvas.transform, false);
            panels[name] = panel;
        }
        // The e-mail panel starts hidden: Button_Email shows it.
        panels["Function_Email"].SetActive(false);
        canvas.GetComponent<CanvasManager>().Function_Email = panels["Function_Email"];

        // ---- the player (no children: every child of it is a loaded frame)
        var player = new GameObject("Player");
        var framePlayer = player.AddComponent<FramePlayer>();
        player.AddComponent<PlyLoader>();
        player.AddComponent<PlyLoaderDll>();
        player.AddComponent<ModelRepairer>();
        player.AddComponent<MatlabControler>();
        player.AddComponent<MeshlabControler>();
        player.AddComponent<SmoothRotation>();
        framePlayer.SkeTracer = new GameObject("SkeTracer");
        framePlayer.shaderStandard = Shader.Find("Standard");
        framePlayer.shaderTexture = Shader.Find("Unlit/Texture");

        // ---- the depth camera, the general camera, the depth/normal camera
        var depthCamera = new GameObject("DepthCamera");
        depthCamera.AddComponent<Camera>();
        depthCamera.AddComponent<DepthMapCamManager>();
        depthCamera.AddComponent<KinectJointViewer>();
        depthCamera.AddComponent<refineJoints>();
        depthCamera.AddComponent<initSelvabexData>();

        var generalCamera = new GameObject("GeneralCamera");
        generalCamera.AddComponent<Camera>();
        generalCamera.AddComponent<GeneralCamManager>();

        var renderEngine = new GameObject("RenderEngine");
        renderEngine.AddComponent<RenderEngine>();

        var depthNormalCamera = new GameObject("DepthNormalCamera");
        depthNormalCamera.AddComponent<Camera>();
        var depthNormal = depthNormalCamera.AddComponent<DepthNormalRender>();
        depthNormal.mat_depthNormal = new Material(Shader.Find("Custom/DepthNormal")) { name = "mat_depthNormal" };
        depthNormal.Template_ForRender_PM = Template("Template_ForRender_PM");
        depthNormal.Template_ForRender_Target = Template("Template_ForRender_Target");
        depthNormal.ForRender_Anchor = new GameObject("ForRender_Anchor");

        // ---- Kinect: the manager first, then the three mesh viewers
        var kinect = new GameObject("KinectController");
        kinect.AddComponent<KinectManager>();
        MeshViewer<KinectDepthMeshViewer>("KinectDepthMesh");
        MeshViewer<KinectPointCloudView>("KinectPointCloud");
        MeshViewer<KinectUserMeshViewer>("KinectUserMesh");

        // ---- the hand, the SMPL body, the body and target of alignBodyAndHead
        var hand = BuildHand();
        hand.GetComponent<MoveSkeletonPerFrame>().m_handType = MoveSkeletonPerFrame.HandType.left;
        BuildBody();

        var body = new GameObject("male_bs_all");
        body.AddComponent<SkinnedMeshRenderer>().sharedMesh = Box("male_bs_all", new Vector3(0, 0.85f, 0), new Vector3(0.4f, 1.7f, 0.25f));
        body.GetComponent<SkinnedMeshRenderer>().sharedMaterial = Placeholder("male_bs_all");
        var target = new GameObject("target");
        target.AddComponent<MeshFilter>().sharedMesh = Box("target", new Vector3(0, 0.9f, 0), new Vector3(0.45f, 1.8f, 0.3f));
        target.AddComponent<MeshRenderer>().sharedMaterial = Placeholder("target");
        new GameObject("Hips").transform.position = new Vector3(0, 0.95f, 0);
        new GameObject("alignBodyAndHead").AddComponent<alignBodyAndHead>();

        // ---- the rest of src/'s components, each on its own object
        new GameObject("SkeEditor").AddComponent<SkeEditor>();
        new GameObject("filePath").AddComponent<filePath>();
        new GameObject("MeshUtils").AddComponent<MeshUtils>();
        new GameObject("UI_Dailog").AddComponent<UI_Dailog>();

        FillFields();

        // Only one lite button shows at a time: the scene starts with Button_Lite.
        var canvasManager = canvas.GetComponent<CanvasManager>();
        canvasManager.Button_Lite2.gameObject.SetActive(false);
        canvasManager.Button_LiteStop.gameObject.SetActive(false);
    }

    // ------------------------------------------------------------------ the Inspector's part

    /// <summary>
    /// Every public field of a script that the Inspector would show and that names a widget, a
    /// GameObject, a component, a material or a shader gets what the scene gives it: a widget
    /// under its component's panel, or the one component of that type in the scene.
    /// </summary>
    static void FillFields()
    {
        var scripts = SceneLoop.GetRootGameObjects()
            .SelectMany(go => go.GetComponentsInChildren<MonoBehaviour>())
            .Where(c => !IsEngineType(c.GetType()))
            .ToList();
        foreach (var c in scripts)
        {
            foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (IsEngineType(f.DeclaringType) || f.IsDefined(typeof(HideInInspector), true)) continue;
                if (!IsReferenceField(f.FieldType)) continue;
                if (f.GetValue(c) as Object) continue;
                string key = c.GetType().Name + "." + f.Name;
                if (LeftEmpty.Contains(key)) continue;
                object value = IsWidget(f.FieldType) ? Widget(c, f) : Unique(f.FieldType);
                if (value == null)
                {
                    Console.WriteLine("host: " + key + " is left empty (nothing in the scene fits)");
                    continue;
                }
                f.SetValue(c, value);
            }
        }
    }

    static bool IsEngineType(Type t)
    {
        return t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
    }

    static bool IsReferenceField(Type t)
    {
        return t == typeof(GameObject) || t == typeof(Material) || t == typeof(Shader) || typeof(Component).IsAssignableFrom(t);
    }

    static bool IsWidget(Type t)
    {
        return typeof(Selectable).IsAssignableFrom(t) || typeof(Graphic).IsAssignableFrom(t);
    }

    /// <summary>The one component of that type in the scene, or null when none or several.</summary>
    static object Unique(Type t)
    {
        if (!typeof(Component).IsAssignableFrom(t)) return null;
        var found = SceneLoop.GetRootGameObjects()
            .SelectMany(go => go.GetComponentsInChildren<Component>())
            .Where(t.IsInstanceOfType)
            .ToList();
        return found.Count == 1 ? found[0] : null;
    }

    /// <summary>A GameObject named as the field, with the widget, under the component's panel.</summary>
    static Component Widget(Component owner, FieldInfo f)
    {
        string type = owner.GetType().Name, key = type + "." + f.Name;
        string panelName;
        if (!PanelOfField.TryGetValue(key, out panelName) && !PanelOfComponent.TryGetValue(type, out panelName))
        {
            panelName = "Function_Command";
            Console.WriteLine("host: no panel is set for " + type + "'s widgets; " + f.Name + " goes under " + panelName);
        }
        Transform parent = panelName == "" ? canvas.transform : panels[panelName].transform;
        if (parent.Find(f.Name) != null)
        {
            throw new InvalidOperationException("two widgets at " + parent.name + "/" + f.Name);
        }
        var go = new GameObject(f.Name);
        go.transform.SetParent(parent, false);
        var widget = go.AddComponent(f.FieldType);

        if (widget is Button)
        {
            // FramePlayer swaps the play and pause icons: each button has its own sprite.
            go.AddComponent<Image>().sprite = new Sprite { name = f.Name + "_icon" };
        }
        var dropdown = widget as Dropdown;
        if (dropdown != null)
        {
            var label = new GameObject("Label");
            label.transform.SetParent(go.transform, false);
            dropdown.captionText = label.AddComponent<Text>();
            string[] options;
            if (DropdownOptions.TryGetValue(key, out options))
            {
                dropdown.options = options.Select(o => new Dropdown.OptionData(o)).ToList();
                dropdown.captionText.text = options[0];
            }
            else
            {
                Console.WriteLine("host: no options are set for " + key);
            }
        }
        var slider = widget as Slider;
        float[] range;
        if (slider != null && SliderRanges.TryGetValue(key, out range))
        {
            slider.minValue = range[0];
            slider.maxValue = range[1];
        }
        return widget;
    }

    // ------------------------------------------------------------------ objects and art

    static GameObject Plane(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<MeshFilter>().sharedMesh = Quad(name, 10);
        go.AddComponent<MeshRenderer>().sharedMaterial = Placeholder(name);
        go.SetActive(false);
        return go;
    }

    /// <summary>A template with MeshFilter and MeshRenderer (DepthNormalRender copies it).</summary>
    static GameObject Template(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>().sharedMaterial = Placeholder(name);
        return go;
    }

    static void MeshViewer<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture")) { name = name };
        go.AddComponent<T>();
    }

    static Material Placeholder(string name)
    {
        return new Material(Shader.Find("Standard")) { name = name };
    }

    /// <summary>A square in the xz plane, facing up.</summary>
    static Mesh Quad(string name, float size)
    {
        float h = size / 2;
        var mesh = new Mesh { name = name };
        mesh.vertices = new[] { new Vector3(-h, 0, -h), new Vector3(-h, 0, h), new Vector3(h, 0, h), new Vector3(h, 0, -h) };
        mesh.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
        mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>A box: 8 vertices, 12 triangles facing out.</summary>
    static Mesh Box(string name, Vector3 center, Vector3 size)
    {
        Vector3 e = size * 0.5f;
        var v = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            v[i] = center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
        }
        var mesh = new Mesh { name = name };
        mesh.vertices = v;
        mesh.triangles = new[]
        {
            0, 2, 3, 0, 3, 1, // -z
            4, 5, 7, 4, 7, 6, // +z
            0, 4, 6, 0, 6, 2, // -x
            1, 3, 7, 1, 7, 5, // +x
            0, 1, 5, 0, 5, 4, // -y
            2, 6, 7, 2, 7, 3, // +y
        };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    static GameObject Joint(string name, Transform parent, Vector3 worldPosition)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.position = worldPosition;
        return go;
    }

    /// <summary>
    /// A left hand, open, palm towards -z, fingers up: root/thumb1..4, index1..4, middle1..4,
    /// ring1..4, pinky1..4 (each finger a chain), root/wrist1/wrist2 (the forearm).
    /// </summary>
    static GameObject BuildHand()
    {
        var hand = new GameObject("Hand");
        hand.transform.position = new Vector3(-1.5f, 1.2f, 0);
        var skeleton = hand.AddComponent<MoveSkeletonPerFrame>();
        Vector3 o = hand.transform.position;
        var root = Joint("root", hand.transform, o).transform;
        var fingers = new Dictionary<string, Vector3[]>
        {
            { "thumb", new[] { new Vector3(0.030f, 0.020f, -0.010f), new Vector3(0.050f, 0.045f, -0.015f), new Vector3(0.065f, 0.070f, -0.018f), new Vector3(0.080f, 0.090f, -0.020f) } },
            { "index", new[] { new Vector3(0.025f, 0.090f, 0), new Vector3(0.028f, 0.125f, -0.005f), new Vector3(0.030f, 0.150f, -0.008f), new Vector3(0.032f, 0.170f, -0.010f) } },
            { "middle", new[] { new Vector3(0.005f, 0.095f, 0), new Vector3(0.005f, 0.135f, -0.005f), new Vector3(0.005f, 0.162f, -0.008f), new Vector3(0.005f, 0.185f, -0.010f) } },
            { "ring", new[] { new Vector3(-0.015f, 0.090f, 0), new Vector3(-0.018f, 0.125f, -0.005f), new Vector3(-0.020f, 0.150f, -0.008f), new Vector3(-0.022f, 0.170f, -0.010f) } },
            { "pinky", new[] { new Vector3(-0.035f, 0.080f, 0), new Vector3(-0.040f, 0.105f, -0.005f), new Vector3(-0.044f, 0.125f, -0.008f), new Vector3(-0.047f, 0.140f, -0.010f) } },
        };
        foreach (var finger in fingers)
        {
            Transform parent = root;
            for (int i = 0; i < 4; i++)
            {
                parent = Joint(finger.Key + (i + 1), parent, o + finger.Value[i]).transform;
            }
        }
        var wrist1 = Joint("wrist1", root, o + new Vector3(0, -0.08f, 0.01f));
        Joint("wrist2", wrist1.transform, o + new Vector3(0.02f, -0.32f, 0.04f));
        return hand;
    }

    /// <summary>
    /// The SMPL body: child 0 the mesh, child 1 the armature whose child 0 (Pelvis) and its
    /// descendants are the 24 joints, depth first in SMPL's order as MoveSkeletonSMPL indexes
    /// them (0 pelvis, 1-4 left leg, 5-8 right leg, 9-11 spine, 12-16 left arm, 17 neck, 18 head,
    /// 19-23 right arm). A standing pose facing +z, metres.
    /// </summary>
    static void BuildBody()
    {
        var body = new GameObject("Body");
        var smpl = body.AddComponent<MoveSkeletonSMPL>();
        var mesh = new GameObject("Mesh");
        mesh.transform.SetParent(body.transform, false);
        mesh.AddComponent<SkinnedMeshRenderer>().sharedMesh = Box("Body", new Vector3(0, 0.85f, 0), new Vector3(0.4f, 1.7f, 0.25f));
        mesh.GetComponent<SkinnedMeshRenderer>().sharedMaterial = Placeholder("Body");
        var armature = new GameObject("Armature");
        armature.transform.SetParent(body.transform, false);

        var pelvis = Joint("Pelvis", armature.transform, new Vector3(0, 0.95f, 0)).transform;
        Chain(pelvis, new[] { "L_Hip", "L_Knee", "L_Ankle", "L_Foot" },
            new[] { new Vector3(0.09f, 0.87f, 0), new Vector3(0.10f, 0.50f, 0.01f), new Vector3(0.10f, 0.09f, -0.02f), new Vector3(0.11f, 0.02f, 0.10f) });
        Chain(pelvis, new[] { "R_Hip", "R_Knee", "R_Ankle", "R_Foot" },
            new[] { new Vector3(-0.09f, 0.87f, 0), new Vector3(-0.10f, 0.50f, 0.01f), new Vector3(-0.10f, 0.09f, -0.02f), new Vector3(-0.11f, 0.02f, 0.10f) });
        var spine3 = Chain(pelvis, new[] { "Spine1", "Spine2", "Spine3" },
            new[] { new Vector3(0, 1.05f, -0.01f), new Vector3(0, 1.18f, 0), new Vector3(0, 1.25f, 0.01f) });
        Chain(spine3, new[] { "L_Collar", "L_Shoulder", "L_Elbow", "L_Wrist", "L_Hand" },
            new[] { new Vector3(0.07f, 1.38f, 0), new Vector3(0.18f, 1.40f, -0.01f), new Vector3(0.44f, 1.39f, -0.02f), new Vector3(0.68f, 1.39f, 0), new Vector3(0.76f, 1.38f, 0.01f) });
        Chain(spine3, new[] { "Neck", "Head" }, new[] { new Vector3(0, 1.48f, 0.01f), new Vector3(0, 1.60f, 0.03f) });
        Chain(spine3, new[] { "R_Collar", "R_Shoulder", "R_Elbow", "R_Wrist", "R_Hand" },
            new[] { new Vector3(-0.07f, 1.38f, 0), new Vector3(-0.18f, 1.40f, -0.01f), new Vector3(-0.44f, 1.39f, -0.02f), new Vector3(-0.68f, 1.39f, 0), new Vector3(-0.76f, 1.38f, 0.01f) });
    }

    /// <summary>A chain of joints under parent; returns the last one.</summary>
    static Transform Chain(Transform parent, string[] names, Vector3[] positions)
    {
        for (int i = 0; i < names.Length; i++)
        {
            parent = Joint(names[i], parent, positions[i]).transform;
        }
        return parent;
    }

    // ------------------------------------------------------------------ a fresh start

    /// <summary>
    /// Entering play mode reloads the scripts, so their static fields start from their
    /// initializers again; a scene built again here starts the same way. Static fields are
    /// cleared, then the initializers run (twice, so one class's initializer may read another's).
    /// </summary>
    static void ResetStatics()
    {
        var types = typeof(FramePlayer).Assembly.GetTypes()
            .Where(t => !t.IsDefined(typeof(CompilerGeneratedAttribute), false) && !t.IsGenericTypeDefinition)
            .ToList();
        foreach (var t in types)
        {
            foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsLiteral || f.IsInitOnly) continue;
                f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            }
        }
        for (int pass = 0; pass < 2; pass++)
        {
            foreach (var t in types)
            {
                if (t.TypeInitializer != null) t.TypeInitializer.Invoke(null, null);
            }
        }
    }
}

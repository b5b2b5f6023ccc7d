// The user's part: one command a line, each answered on the output. The frame loop
// and the widgets are the engine stand-in's; this only turns lines into what a user does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
    /// <summary>
    /// Invariant culture makes numbers parse and print with '.' on any machine locale, so "0.5"
    /// parses as one half and 0.5f prints as "0.5".
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>A line that cannot be carried out; printed as "error: message".</summary>
    class HostError : Exception
    {
        /// <summary>
        /// Raised for mistakes in a line. Execute prints only its message, while any other
        /// exception is printed with its type and the script frame it came from.
        /// </summary>
        public HostError(string message) : base(message) { }
    }

    /// <summary>A word of the line and where it ends (so the rest of the line can be taken as is).</summary>
    struct Word
    {
        /// <summary>
        /// The word as the command sees it, with any surrounding double quotes already removed.
        /// </summary>
        public string Text;
        /// <summary>
        /// Index in the line just past the word, or past the closing quote for a quoted word.
        /// CmdType and CmdSet take the rest of the line from End + 1, which skips exactly one
        /// separator.
        /// </summary>
        public int End;
    }

    /// <summary>Carries out one command line. Blank lines and lines starting with # do nothing.</summary>
    public static void Execute(string line, TextWriter output)
    {
        // A null line, as TextReader.ReadLine gives at end of input, prints nothing.
        if (line == null) return;
        // Only line breaks are cut from the end. Leading spaces stay because Split runs on this
        // string, and the End indices it records must match the line that CmdType and CmdSet cut.
        line = line.TrimEnd('\r', '\n');
        string trimmed = line.Trim();
        // A line of only spaces, or one whose first visible character is '#', produces no output
        // at all.
        if (trimmed.Length == 0 || trimmed.StartsWith("#")) return;
        try
        {
            // Split yields at least one word here, because the trimmed line is not empty. An
            // unclosed quote throws HostError inside the try, so it is printed like any other
            // error.
            var words = Split(line);
            // Command names are matched case-insensitively, so "Click" and "CLICK" both reach
            // CmdClick; the error still echoes the word as typed.
            string command = words[0].Text.ToLowerInvariant();
            switch (command)
            {
                case "frames": CmdFrames(words, output); break;
                case "click": CmdClick(words, output); break;
                // The raw line goes to type and set as well as the words, because their last
                // argument is the rest of the line taken as is.
                case "type": CmdType(line, words, output); break;
                case "toggle": CmdToggle(words, output); break;
                case "slide": CmdSlide(words, output); break;
                case "choose": CmdChoose(words, output); break;
                case "key": CmdKey(words, output); break;
                case "mouse": CmdMouse(words, output); break;
                case "scroll": CmdScroll(words, output); break;
                case "call": CmdCall(words, output); break;
                case "set": CmdSet(line, words, output); break;
                case "show": CmdShow(words, output); break;
                default: throw new HostError("unknown command '" + words[0].Text + "' (frames, click, type, toggle, slide, choose, key, mouse, scroll, call, set, show)");
            }
        }
        catch (HostError e)
        {
            // HostError messages are already worded for the user, so they are printed without the
            // exception type.
            output.WriteLine("error: " + e.Message);
        }
        catch (Exception e)
        {
            // Any other exception, including one thrown by a script listener, is reduced to one
            // line so the session can go on with the next command.
            output.WriteLine("error: " + Describe(e));
        }
    }

    // ------------------------------------------------------------------ commands

    static void CmdFrames(List<Word> words, TextWriter output)
    {
        Need(words, 2, "frames N");
        // The count must be a plain integer, so "frames 2.5" is reported as not a whole number.
        int n = ParseInt(words[1].Text);
        if (n < 0) throw new HostError("frames: N must not be negative");
        // Frames run one after another in this call. "frames 0" runs none and still prints the
        // current frame count.
        for (int i = 0; i < n; i++) SceneLoop.RunFrame();
        output.WriteLine("ran " + n + " frame" + (n == 1 ? "" : "s") + " (frame " + SceneLoop.frameCount + ")");
    }

    /// <summary>
    /// The path is resolved preferring an object that holds a Button. The widget is checked for
    /// usability before its listeners run, so an inactive or non-interactable button prints a
    /// reason instead of firing.
    /// </summary>
    static void CmdClick(List<Word> words, TextWriter output)
    {
        Need(words, 2, "click PATH");
        int next;
        // A path may span several words; "click Main Camera/Play" is tried as "Main", then "Main
        // Camera/Play".
        var go = PathAt(words, 1, out next, typeof(Button));
        var button = Widget<Button>(go);
        string why = WhyNot(button);
        if (why != null)
        {
            output.WriteLine("not clicked: " + PathOf(go) + " " + why);
            return;
        }
        // onClick is invoked directly, not through pointer events, so only the button's registered
        // listeners run.
        Invoke(() => button.onClick.Invoke());
        output.WriteLine("clicked " + PathOf(go));
    }

    /// <summary>type PATH TEXT: TEXT is the rest of the line after one space, maybe empty.</summary>
    static void CmdType(string line, List<Word> words, TextWriter output)
    {
        Need(words, 2, "type PATH TEXT");
        int next;
        // next is one past the last word of the path, and the text starts after that word.
        var go = PathAt(words, 1, out next, typeof(InputField));
        var field = Widget<InputField>(go);
        // For "type Canvas/Name hello world", next is 2 and word 1 ends at 16, so the text is
        // Substring(17), which gives "hello world". Repeated spaces and quotes in the text are
        // kept as typed.
        int start = words[next - 1].End;
        // When the path ends the line, the text is empty and the field is cleared.
        string text = start < line.Length ? line.Substring(start + 1) : "";
        string why = WhyNot(field);
        if (why != null)
        {
            output.WriteLine("not typed: " + PathOf(go) + " " + why);
            return;
        }
        var events = EventSystem.current;
        // The field is made the selected object while its listeners run. The finally block clears
        // the selection again even if a listener throws.
        events.currentSelectedGameObject = go;
        try
        {
            Invoke(() =>
            {
                field.text = text;
                // onEndEdit receives the value read back from field.text, not the raw line text.
                field.onEndEdit.Invoke(field.text);
            });
        }
        finally
        {
            events.currentSelectedGameObject = null;
        }
        // The text is read back after the listeners, so any change they made is what gets printed.
        output.WriteLine("typed " + PathOf(go) + ": text=" + Quote(field.text));
    }

    static void CmdToggle(List<Word> words, TextWriter output)
    {
        // Three words is only the minimum; a path of several words is checked again below, once
        // its end is known.
        Need(words, 3, "toggle PATH on|off");
        int next;
        var go = PathAt(words, 1, out next, typeof(Toggle));
        var toggle = Widget<Toggle>(go);
        // The on/off word must follow the resolved path; "toggle Main Camera" names an object but
        // leaves no state.
        if (next >= words.Count) throw new HostError("usage: toggle PATH on|off");
        bool on;
        switch (words[next].Text.ToLowerInvariant())
        {
            // The same spellings that Convert accepts for a bool parameter: on/true/1 and
            // off/false/0, in any case.
            case "on": case "true": case "1": on = true; break;
            case "off": case "false": case "0": on = false; break;
            default: throw new HostError("toggle: '" + words[next].Text + "' is not on or off");
        }
        string why = WhyNot(toggle);
        if (why != null)
        {
            output.WriteLine("not toggled: " + PathOf(go) + " " + why);
            return;
        }
        // The toggle is switched by setting isOn, and the state printed is read back after the
        // change.
        Invoke(() => toggle.isOn = on);
        output.WriteLine(PathOf(go) + ": isOn=" + toggle.isOn);
    }

    static void CmdSlide(List<Word> words, TextWriter output)
    {
        Need(words, 3, "slide PATH VALUE");
        int next;
        // No preferred component is given, so the shortest word prefix naming any object wins; the
        // Slider or Scrollbar check follows.
        var go = PathAt(words, 1, out next, null);
        if (next >= words.Count) throw new HostError("usage: slide PATH VALUE");
        float value = ParseFloat(words[next].Text);
        var slider = go.GetComponent<Slider>();
        var scrollbar = go.GetComponent<Scrollbar>();
        // When an object has both components, the Slider is used.
        Selectable widget = slider != null ? (Selectable)slider : scrollbar;
        if (widget == null) throw new HostError(PathOf(go) + " has no Slider or Scrollbar");
        string why = WhyNot(widget);
        if (why != null)
        {
            output.WriteLine("not slid: " + PathOf(go) + " " + why);
            return;
        }
        if (slider != null)
        {
            // The value printed is read back from the widget, so it shows what the widget actually
            // holds after the set.
            Invoke(() => slider.value = value);
            output.WriteLine(PathOf(go) + ": value=" + F(slider.value));
        }
        else
        {
            Invoke(() => scrollbar.value = value);
            output.WriteLine(PathOf(go) + ": value=" + F(scrollbar.value));
        }
    }

    static void CmdChoose(List<Word> words, TextWriter output)
    {
        Need(words, 3, "choose PATH INDEX");
        int next;
        var go = PathAt(words, 1, out next, typeof(Dropdown));
        var dropdown = Widget<Dropdown>(go);
        if (next >= words.Count) throw new HostError("usage: choose PATH INDEX");
        // The remaining words are joined with single spaces, so "choose Menu/Level Very Hard"
        // looks for the option "Very Hard"; runs of spaces collapse to one.
        string rest = string.Join(" ", words.Skip(next).Select(w => w.Text));
        int index;
        // A whole number is always taken as an index first, so an option whose text is "2" is
        // reached as index 2 rather than by its text.
        if (!int.TryParse(rest, NumberStyles.Integer, Inv, out index))
        {
            // The option's text names it as well.
            index = dropdown.options.FindIndex(o => o.text == rest);
            if (index < 0) throw new HostError(PathOf(go) + " has no option " + Quote(rest));
        }
        // This range check matters only for a numeric index, because FindIndex returns an index
        // that exists or the error above.
        if (index < 0 || index >= dropdown.options.Count)
        {
            throw new HostError(PathOf(go) + " has " + dropdown.options.Count + " options; " + index + " is none of them");
        }
        string why = WhyNot(dropdown);
        if (why != null)
        {
            output.WriteLine("not chosen: " + PathOf(go) + " " + why);
            return;
        }
        Invoke(() => dropdown.value = index);
        // OptionText gives the label for the chosen index, or "" if the value lies outside the
        // option list.
        output.WriteLine(PathOf(go) + ": value=" + dropdown.value + " " + Quote(OptionText(dropdown)));
    }

    static void CmdKey(List<Word> words, TextWriter output)
    {
        Need(words, 2, "key KEY");
        KeyCode key;
        // Enum.TryParse also accepts numbers, even undefined ones. IsDefined rejects the undefined
        // ones and IsNumber rejects every numeric word, so only a key name such as "space" or
        // "Space" passes.
        if (!Enum.TryParse(words[1].Text, true, out key) || !Enum.IsDefined(typeof(KeyCode), key) || IsNumber(words[1].Text))
        {
            throw new HostError("no KeyCode '" + words[1].Text + "' (" + string.Join(", ", Enum.GetNames(typeof(KeyCode))) + ")");
        }
        // Key, mouse and scroll each hand the input to Input and then run exactly one frame, so
        // the printed frame count rises by one.
        Input.PressKey(key);
        SceneLoop.RunFrame();
        output.WriteLine("key " + key + ", ran 1 frame (frame " + SceneLoop.frameCount + ")");
    }

    static void CmdMouse(List<Word> words, TextWriter output)
    {
        Need(words, 4, "mouse BUTTON DX DY");
        int button = ParseInt(words[1].Text);
        // Buttons outside 0 to 2 are refused before any input is given.
        if (button < 0 || button > 2) throw new HostError("mouse: BUTTON is 0 (left), 1 (right) or 2 (middle)");
        float dx = ParseFloat(words[2].Text), dy = ParseFloat(words[3].Text);
        Input.HoldMouse(button, dx, dy);
        SceneLoop.RunFrame();
        output.WriteLine("mouse " + button + " (" + F(dx) + ", " + F(dy) + "), ran 1 frame (frame " + SceneLoop.frameCount + ")");
    }

    static void CmdScroll(List<Word> words, TextWriter output)
    {
        Need(words, 2, "scroll DELTA");
        float delta = ParseFloat(words[1].Text);
        Input.Scroll(delta);
        SceneLoop.RunFrame();
        output.WriteLine("scroll " + F(delta) + ", ran 1 frame (frame " + SceneLoop.frameCount + ")");
    }

    /// <summary>set CLASS.FIELD VALUE: a public static field or property of a class of src/.</summary>
    static void CmdSet(string line, List<Word> words, TextWriter output)
    {
        Need(words, 2, "set CLASS.FIELD VALUE");
        string name = words[1].Text;
        // The last dot splits class from member, so "Outer.Inner.Count" names member "Count" of
        // class "Outer.Inner". A dot at either end, or no dot at all, is refused.
        int dot = name.LastIndexOf('.');
        if (dot <= 0 || dot == name.Length - 1) throw new HostError("set: '" + name + "' is not CLASS.FIELD");
        var type = FindClass(name.Substring(0, dot));
        string member = name.Substring(dot + 1);
        int start = words[1].End;
        // The value is the rest of the line, spaces included; with no value it is empty.
        string raw = start < line.Length ? line.Substring(start + 1) : "";
        // One pair of surrounding quotes is removed, so `set A.Name "two words"` stores "two
        // words" and `""` stores an empty string.
        if (raw.Length >= 2 && raw.StartsWith("\"") && raw.EndsWith("\"")) raw = raw.Substring(1, raw.Length - 2);

        // FlattenHierarchy lets a public static declared on a base class be set through the
        // derived class name.
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        var field = type.GetField(member, flags);
        // A field is preferred over a property of the same name, and a property without a setter
        // counts as absent.
        var property = field == null ? type.GetProperty(member, flags) : null;
        if (field == null && (property == null || !property.CanWrite))
        {
            throw new HostError(type.Name + " has no public static field or settable property '" + member + "'");
        }
        // Constants and readonly fields are refused before any conversion is tried.
        if (field != null && (field.IsLiteral || field.IsInitOnly)) throw new HostError(type.Name + "." + member + " is read-only");
        Type valueType = field != null ? field.FieldType : property.PropertyType;
        object value = Convert(raw, valueType, true);
        if (field != null) field.SetValue(null, value);
        else property.SetValue(null, value, null);
        // The value is read back after the set, so the output shows what the member holds, for
        // example after a property setter changes it.
        object now = field != null ? field.GetValue(null) : property.GetValue(null, null);
        output.WriteLine(type.Name + "." + member + " = " + Format(now));
    }

    /// <summary>call PATH COMPONENT METHOD [ARG...]: a public method, as an Inspector event calls it.</summary>
    static void CmdCall(List<Word> words, TextWriter output)
    {
        // The minimum is a path, a component and a method; arguments are optional.
        Need(words, 4, "call PATH COMPONENT METHOD [ARG...]");
        // The path is the fewest words that name an object holding the named component.
        GameObject go = null, firstGo = null;
        Component component = null;
        int next = -1, firstNext = -1;
        // The bound 1 + n < Count keeps one word after the path for the component name. "call Main
        // Camera Camera Render" tries "Main", then "Main Camera" with component word "Camera".
        for (int n = 1; 1 + n < words.Count; n++)
        {
            var candidate = Find(string.Join(" ", words.Skip(1).Take(n).Select(w => w.Text)));
            if (candidate == null) continue;
            // The first object found is kept so that, when no prefix pairs with the component, the
            // error lists that object's components.
            if (firstGo == null)
            {
                firstGo = candidate;
                firstNext = 1 + n;
            }
            var c = ComponentNamed(candidate, words[1 + n].Text);
            if (c == null) continue;
            go = candidate;
            component = c;
            next = 1 + n;
            break;
        }
        // When no prefix names an object, Missing explains only the first word of the path.
        if (firstGo == null) throw new HostError(Missing(words[1].Text));
        if (go == null)
        {
            throw new HostError(PathOf(firstGo) + " has no component " + words[firstNext].Text + " (it has " +
                string.Join(", ", firstGo.GetComponents<Component>().Select(c => c.GetType().Name)) + ")");
        }
        // The word after the component must be a method name; nothing after the component is a
        // usage error.
        if (next + 1 >= words.Count) throw new HostError("usage: call PATH COMPONENT METHOD [ARG...]");
        string methodName = words[next + 1].Text;
        var args = words.Skip(next + 2).Select(w => w.Text).ToList();
        var type = component.GetType();
        // Overloads are tried in order of parameter count, fewest first, and the first that binds
        // is called. Generic method definitions are left out because they cannot be invoked
        // without type arguments.
        var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .Where(m => m.Name == methodName && !m.IsGenericMethodDefinition)
            .OrderBy(m => m.GetParameters().Length)
            .ToList();
        if (methods.Count == 0)
        {
            throw new HostError(type.Name + " has no public method " + methodName);
        }

        // Only the problem from the first overload tried, the one with the fewest parameters, is
        // reported when none binds.
        string firstProblem = null;
        foreach (var method in methods)
        {
            object[] values;
            string problem = Bind(method, args, out values);
            if (problem != null)
            {
                if (firstProblem == null) firstProblem = problem;
                continue;
            }
            object result = null;
            // Static methods are invoked with no instance; instance methods run on the component
            // that was found.
            Invoke(() => result = method.Invoke(method.IsStatic ? null : component, values));
            var text = new StringBuilder(type.Name + "." + methodName);
            text.Append(method.ReturnType == typeof(void) ? " done" : " -> " + Format(result));
            var parameters = method.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
            {
                // Reflection writes ref and out results back into the values array, so they are
                // printed after the call, for example "; hits=3".
                if (parameters[i].ParameterType.IsByRef)
                {
                    text.Append("; " + parameters[i].Name + "=" + Format(values[i]));
                }
            }
            output.WriteLine(text.ToString());
            return;
        }
        throw new HostError(type.Name + "." + methodName + ": " + firstProblem);
    }

    /// <summary>show PATH: what the object shows.</summary>
    static void CmdShow(List<Word> words, TextWriter output)
    {
        Need(words, 2, "show PATH");
        // Unlike the widget commands, show joins all remaining words into one path with no prefix
        // search.
        string path = string.Join(" ", words.Skip(1).Select(w => w.Text));
        var go = Find(path);
        if (go == null) throw new HostError(Missing(path));
        var t = go.transform;
        var s = new StringBuilder();
        // Printed as activeSelf/activeInHierarchy; "True/False" means the object is on but an
        // ancestor is off.
        s.Append(PathOf(go) + ": active=" + go.activeSelf + "/" + go.activeInHierarchy);
        s.Append(" pos=" + t.position + " rot=" + t.eulerAngles);
        // Scale is printed only when it differs from (1, 1, 1).
        if (t.localScale != Vector3.one) s.Append(" scale=" + t.localScale);
        s.Append(" children=" + t.childCount);
        if (t.childCount > 0)
        {
            // Child names are listed in transform order.
            s.Append(" [" + string.Join(", ", t.Cast<Transform>().Select(c => c.gameObject.name)) + "]");
        }
        s.Append(MeshText(go));
        s.Append(WidgetText(go));
        output.WriteLine(s.ToString());
    }

    // ------------------------------------------------------------------ what an object shows

    static string MeshText(GameObject go)
    {
        var filter = go.GetComponent<MeshFilter>();
        var skinned = go.GetComponent<SkinnedMeshRenderer>();
        var s = new StringBuilder();
        if (filter != null || skinned != null)
        {
            // A MeshFilter is preferred over a SkinnedMeshRenderer when both are present.
            Mesh mesh = filter != null ? filter.sharedMesh : skinned.sharedMesh;
            if (mesh == null)
            {
                s.Append(" no mesh");
            }
            else
            {
                var vertices = mesh.vertices;
                // Computed from the vertices, as Unity keeps bounds up to date when they are set.
                Bounds bounds = new Bounds();
                // An empty mesh keeps the default bounds, with centre and size both zero.
                if (vertices.Length > 0)
                {
                    Vector3 min = vertices[0], max = vertices[0];
                    foreach (var v in vertices)
                    {
                        min = Vector3.Min(min, v);
                        max = Vector3.Max(max, v);
                    }
                    // The centre is the midpoint and the size is the extent. Vertices (0,0,0) and
                    // (2,4,0) give centre (1,2,0) and size (2,4,0).
                    bounds = new Bounds((min + max) * 0.5f, max - min);
                }
                // Each triangle uses three indices, so 36 indices print as 12 tris.
                s.Append(" mesh=" + vertices.Length + " verts, " + mesh.triangles.Length / 3 + " tris, uv=" + mesh.uv.Length + ", bounds " + bounds);
            }
        }
        // Any Renderer is looked at, whether or not a mesh was found above.
        var renderer = go.GetComponent<Renderer>();
        if (renderer != null)
        {
            // sharedMaterial: reading material would give the renderer its own copy.
            var material = renderer.sharedMaterial;
            if (material == null) s.Append(" material=none");
            else
            {
                s.Append(" shader=" + (material.shader != null ? material.shader.name : "none"));
                // The texture size is printed only when the material has a main texture.
                if (material.mainTexture != null) s.Append(" texture=" + material.mainTexture.width + "x" + material.mainTexture.height);
            }
        }
        return s.ToString();
    }

    /// <summary>
    /// Each widget type is checked on its own, so an object with, for example, both a Button and an
    /// Image prints both parts.
    /// </summary>
    static string WidgetText(GameObject go)
    {
        var s = new StringBuilder();
        var button = go.GetComponent<Button>();
        if (button != null) s.Append(" Button interactable=" + button.interactable);
        var image = go.GetComponent<Image>();
        if (image != null) s.Append(" sprite=" + (image.sprite != null ? image.sprite.name : "none"));
        var toggle = go.GetComponent<Toggle>();
        if (toggle != null) s.Append(" Toggle isOn=" + toggle.isOn + " interactable=" + toggle.interactable);
        var slider = go.GetComponent<Slider>();
        if (slider != null) s.Append(" Slider value=" + F(slider.value) + " range=" + F(slider.minValue) + ".." + F(slider.maxValue) + " interactable=" + slider.interactable);
        var scrollbar = go.GetComponent<Scrollbar>();
        if (scrollbar != null) s.Append(" Scrollbar value=" + F(scrollbar.value) + " size=" + F(scrollbar.size) + " steps=" + scrollbar.numberOfSteps + " interactable=" + scrollbar.interactable);
        var dropdown = go.GetComponent<Dropdown>();
        if (dropdown != null)
        {
            s.Append(" Dropdown value=" + dropdown.value + " " + Quote(OptionText(dropdown)) + " options=[" +
                string.Join(", ", dropdown.options.Select(o => o.text)) + "] interactable=" + dropdown.interactable);
        }
        var field = go.GetComponent<InputField>();
        if (field != null) s.Append(" InputField text=" + Quote(field.text) + " interactable=" + field.interactable);
        var text = go.GetComponent<Text>();
        if (text != null) s.Append(" Text text=" + Quote(text.text));
        return s.ToString();
    }

    static string OptionText(Dropdown d)
    {
        // An empty option list or an out-of-range value gives "", not an exception.
        return d.value >= 0 && d.value < d.options.Count ? d.options[d.value].text : "";
    }

    // ------------------------------------------------------------------ paths

    /// <summary>An object by its path from the scene root ("Canvas/PlayGroup/Button_Play"), active or not.</summary>
    static GameObject Find(string path)
    {
        // Surrounding spaces and slashes are ignored, so "/Canvas/" finds the same object as
        // "Canvas".
        path = path.Trim().Trim('/');
        if (path.Length == 0) return null;
        int slash = path.IndexOf('/');
        string rootName = slash < 0 ? path : path.Substring(0, slash);
        // Several roots may share a name. Each is tried in scene order, and the first whose rest
        // of path resolves is returned.
        foreach (var root in SceneLoop.GetRootGameObjects())
        {
            if (root.name != rootName) continue;
            if (slash < 0) return root;
            // Transform.Find also finds inactive children, which lets commands report an inactive
            // widget instead of a missing one.
            var t = root.transform.Find(path.Substring(slash + 1));
            if (t != null) return t.gameObject;
        }
        return null;
    }

    static string PathOf(GameObject go)
    {
        var names = new List<string>();
        // Names are inserted at the front while walking up, giving a root-first path such as
        // "Canvas/Menu/Play".
        for (var t = go.transform; t != null; t = t.parent) names.Insert(0, t.gameObject.name);
        return string.Join("/", names);
    }

    /// <summary>Why a path names nothing: the deepest part that exists and what is under it.</summary>
    static string Missing(string path)
    {
        var parts = path.Trim().Trim('/').Split('/');
        GameObject found = null;
        int i = 0;
        // Longer and longer prefixes are tried. For "Canvas/Menu/Nope", "Canvas" and "Canvas/Menu"
        // exist, so the message lists Menu's children.
        for (; i < parts.Length; i++)
        {
            var go = Find(string.Join("/", parts.Take(i + 1)));
            if (go == null) break;
            found = go;
        }
        // When even the root part is missing, the message lists the scene roots instead.
        if (found == null)
        {
            return "no object at " + path + " (roots: " + string.Join(", ", SceneLoop.GetRootGameObjects().Select(r => r.name)) + ")";
        }
        return "no object at " + path + " (" + PathOf(found) + " has " +
            (found.transform.childCount == 0 ? "no children" : string.Join(", ", found.transform.Cast<Transform>().Select(c => c.gameObject.name))) + ")";
    }

    /// <summary>
    /// The object named by the words from index start on: the fewest words (joined by spaces,
    /// for names such as "Main Camera") that name an object, preferring one with the wanted component.
    /// </summary>
    static GameObject PathAt(List<Word> words, int start, out int next, Type wanted)
    {
        GameObject first = null;
        int firstNext = -1;
        // Every prefix up to all remaining words is tried. The shortest one holding the wanted
        // component is returned right away.
        for (int n = 1; start + n <= words.Count; n++)
        {
            var go = Find(string.Join(" ", words.Skip(start).Take(n).Select(w => w.Text)));
            if (go == null) continue;
            if (wanted == null || go.GetComponent(wanted) != null)
            {
                next = start + n;
                return go;
            }
            // The shortest prefix that names any object is remembered, for the case where no
            // prefix has the wanted component.
            if (first == null)
            {
                first = go;
                firstNext = start + n;
            }
        }
        // No prefix names an object, so only the first word is explained.
        if (first == null) throw new HostError(Missing(words[start].Text));
        // The object falls back to the first one found; the callers' Widget or component checks
        // then report what it lacks.
        next = firstNext;
        return first;
    }

    static T Widget<T>(GameObject go) where T : Component
    {
        var w = go.GetComponent<T>();
        if (w == null)
        {
            // The error lists the object's actual component types to help name the right object.
            throw new HostError(PathOf(go) + " has no " + typeof(T).Name + " (it has " +
                string.Join(", ", go.GetComponents<Component>().Select(c => c.GetType().Name)) + ")");
        }
        return w;
    }

    /// <summary>Why the user cannot use a widget now, or null when they can.</summary>
    static string WhyNot(Selectable widget)
    {
        // The inactive check comes first, then enabled, then interactable, so only the first
        // reason that applies is reported.
        if (!widget.gameObject.activeInHierarchy)
        {
            var t = widget.transform;
            while (t.parent != null && t.gameObject.activeSelf) t = t.parent;
            // The walk up stops at the first object switched off itself. If that is an ancestor,
            // its path is named as the cause.
            return t.gameObject == widget.gameObject ? "is inactive" : "is inactive (" + PathOf(t.gameObject) + " is inactive)";
        }
        if (!widget.enabled) return "is disabled";
        if (!widget.interactable) return "is not interactable";
        return null;
    }

    static Component ComponentNamed(GameObject go, string typeName)
    {
        var all = go.GetComponents<Component>();
        // An exact type match by short or full name is tried before any base-class match. In each
        // pass, the first component in GetComponents order wins.
        var exact = all.FirstOrDefault(c => c.GetType().Name == typeName || c.GetType().FullName == typeName);
        if (exact != null) return exact;
        // A base class names the component too (ObjectMatcher for ModelRepairer).
        return all.FirstOrDefault(c =>
        {
            for (var t = c.GetType().BaseType; t != null; t = t.BaseType) if (t.Name == typeName) return true;
            return false;
        });
    }

    static Type FindClass(string name)
    {
        // Only these two assemblies are searched, in this order.
        var assemblies = new[] { typeof(FramePlayer).Assembly, typeof(KinectManager).Assembly };
        foreach (var a in assemblies)
        {
            // A nested class can be written with '.' in place of '+'. If two types share a short
            // name, the first in GetTypes order wins.
            var t = a.GetTypes().FirstOrDefault(x => x.FullName == name || x.Name == name || x.FullName.Replace('+', '.') == name);
            if (t != null) return t;
        }
        throw new HostError("no class " + name + " in src/");
    }

    // ------------------------------------------------------------------ arguments

    static string Bind(MethodInfo method, List<string> args, out object[] values)
    {
        var parameters = method.GetParameters();
        values = new object[parameters.Length];
        int a = 0;
        for (int i = 0; i < parameters.Length; i++)
        {
            var p = parameters[i];
            // For ref and out parameters the word is converted to the element type, not the by-ref
            // type.
            Type type = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
            // Pure out parameters use no word; they start at the type's default (0, false or
            // null), and the call fills them.
            if (p.IsOut && !p.IsIn)
            {
                values[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
                continue;
            }
            if (a >= args.Count)
            {
                if (p.IsOptional)
                {
                    // DBNull marks an optional parameter with no recorded default; null is passed
                    // for it.
                    values[i] = p.DefaultValue == DBNull.Value ? null : p.DefaultValue;
                    continue;
                }
                return "needs " + Signature(method);
            }
            try
            {
                // a is incremented before Convert runs, so the argument number in an error message
                // counts from 1.
                values[i] = Convert(args[a++], type, false);
            }
            catch (HostError e)
            {
                return "argument " + a + " (" + p.Name + "): " + e.Message + "; it needs " + Signature(method);
            }
        }
        // Words left over after every parameter is filled make this overload fail, so a longer
        // overload can be tried next.
        if (a < args.Count) return "too many arguments; it needs " + Signature(method);
        return null;
    }

    static string Signature(MethodInfo m)
    {
        // Gives text like "Move(float x, out Int32 hits, Boolean fast = True)", using reflection
        // type names and formatted defaults.
        return m.Name + "(" + string.Join(", ", m.GetParameters().Select(p =>
            (p.IsOut ? "out " : p.ParameterType.IsByRef ? "ref " : "") +
            TypeName(p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType) + " " + p.Name +
            (p.IsOptional ? " = " + Format(p.DefaultValue == DBNull.Value ? null : p.DefaultValue) : ""))) + ")";
    }

    static string TypeName(Type t)
    {
        if (!t.IsGenericType) return t.Name;
        // The arity suffix is cut, so List`1 of Int32 prints as "List<Int32>".
        return t.Name.Substring(0, t.Name.IndexOf('`')) + "<" + string.Join(", ", t.GetGenericArguments().Select(TypeName)) + ">";
    }

    /// <summary>
    /// A word as the parameter needs it: a number, a bool, an enum name, a string, the path of a
    /// GameObject (for GameObject, Transform or component parameters), "null", numbers joined by
    /// commas for a vector, quaternion, colour, rect or matrix (16, row by row), or values joined by
    /// commas for an array or list.
    /// </summary>
    static object Convert(string word, Type type, bool wholeLine)
    {
        // "null" gives null only for reference types; for a string parameter the word "null" is
        // never passed as text.
        if (word == "null" && !type.IsValueType) return null;
        if (type == typeof(string)) return word;
        // An object parameter receives the word as a string.
        if (type == typeof(object)) return word;
        if (type == typeof(bool))
        {
            switch (word.ToLowerInvariant())
            {
                case "true": case "on": case "1": return true;
                case "false": case "off": case "0": return false;
            }
            throw new HostError("'" + word + "' is not true or false");
        }
        if (type.IsEnum)
        {
            try
            {
                // Numeric words are refused for enums. An unknown name makes Enum.Parse throw
                // ArgumentException, which is turned into the list of names.
                if (!IsNumber(word)) return Enum.Parse(type, word, true);
            }
            catch (ArgumentException) { }
            throw new HostError("'" + word + "' is not one of " + string.Join(", ", Enum.GetNames(type)));
        }
        if (type.IsPrimitive || type == typeof(decimal))
        {
            double d;
            if (!double.TryParse(word, NumberStyles.Float, Inv, out d)) throw new HostError("'" + word + "' is not a number");
            try
            {
                // Integer types are rounded with Math.Round, which rounds halves to even, so "2.6"
                // gives 3 and "2.5" gives 2. A value out of range, such as "300" for a byte,
                // throws OverflowException and is reported as not fitting.
                return System.Convert.ChangeType(IsInteger(type) ? Math.Round(d) : d, type, Inv);
            }
            catch (OverflowException)
            {
                throw new HostError("'" + word + "' does not fit a " + type.Name);
            }
        }
        if (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type))
        {
            // GameObject, Transform and component parameters are all given by scene path; a
            // component must sit on that object itself.
            var go = Find(word);
            if (go == null) throw new HostError(Missing(word));
            if (type == typeof(GameObject)) return go;
            var c = go.GetComponent(type);
            if (c == null) throw new HostError(PathOf(go) + " has no " + type.Name);
            return c;
        }
        if (typeof(Texture).IsAssignableFrom(type))
        {
            // A texture is given by the object whose renderer shows it.
            var go = Find(word);
            if (go == null) throw new HostError(Missing(word));
            var r = go.GetComponent<Renderer>();
            var tex = r != null && r.sharedMaterial != null ? r.sharedMaterial.mainTexture : null;
            // The renderer's main texture must also be of the parameter's exact texture class or a
            // subclass of it.
            if (tex == null || !type.IsInstanceOfType(tex)) throw new HostError(PathOf(go) + " shows no " + type.Name);
            return tex;
        }
        // Only one-dimensional arrays are built here; other array shapes fall through to the final
        // error.
        if (type.IsArray && type.GetArrayRank() == 1)
        {
            var items = SplitList(word, type.GetElementType());
            var array = Array.CreateInstance(type.GetElementType(), items.Count);
            for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
            return array;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var list = (IList)Activator.CreateInstance(type);
            foreach (var item in SplitList(word, type.GetGenericArguments()[0])) list.Add(item);
            return list;
        }
        // Any other struct is built from comma-separated numbers.
        if (type.IsValueType)
        {
            return Numbers(word, type);
        }
        throw new HostError("a " + TypeName(type) + " cannot be given on the command line");
    }

    static List<object> SplitList(string word, Type element)
    {
        // An empty word gives an empty array or list.
        if (word.Length == 0) return new List<object>();
        // Vectors in a list are separated by ';', other items by ','.
        bool compound = element.IsValueType && !element.IsPrimitive && !element.IsEnum;
        return word.Split(compound ? ';' : ',').Select(x => Convert(x.Trim(), element, false)).ToList();
    }

    /// <summary>A vector, quaternion, colour, rect or matrix from numbers joined by commas.</summary>
    static object Numbers(string word, Type type)
    {
        // Brackets are trimmed from both ends, so "(1, 2, 3)" is read the same as "1,2,3" once
        // quoted as one word.
        var parts = word.Trim('(', ')', '[', ']').Split(',');
        var numbers = new float[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            if (!float.TryParse(parts[i].Trim(), NumberStyles.Float, Inv, out numbers[i]))
            {
                throw new HostError("'" + word + "' is not numbers joined by commas (a " + type.Name + ")");
            }
        }
        if (type == typeof(Matrix4x4))
        {
            if (numbers.Length != 16) throw new HostError("a Matrix4x4 is 16 numbers, row by row");
            var m = new Matrix4x4();
            // Row by row: numbers[6] goes to row 1, column 2, since 6 / 4 = 1 and 6 % 4 = 2.
            for (int i = 0; i < 16; i++) m[i / 4, i % 4] = numbers[i];
            return m;
        }
        // The public constructor taking exactly that many floats is used. Three numbers make a
        // Vector3, and four make a Quaternion, Color or Rect according to the parameter type.
        var ctor = type.GetConstructors().FirstOrDefault(c =>
            c.GetParameters().Length == numbers.Length && c.GetParameters().All(p => p.ParameterType == typeof(float)));
        if (ctor == null) throw new HostError("a " + type.Name + " cannot be made from " + numbers.Length + " numbers");
        return ctor.Invoke(numbers.Cast<object>().ToArray());
    }

    static bool IsInteger(Type t)
    {
        return t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte) ||
            t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte);
    }

    static bool IsNumber(string s)
    {
        double d;
        return double.TryParse(s, NumberStyles.Float, Inv, out d);
    }

    static int ParseInt(string s)
    {
        int n;
        if (!int.TryParse(s, NumberStyles.Integer, Inv, out n)) throw new HostError("'" + s + "' is not a whole number");
        return n;
    }

    static float ParseFloat(string s)
    {
        float f;
        if (!float.TryParse(s, NumberStyles.Float, Inv, out f)) throw new HostError("'" + s + "' is not a number");
        return f;
    }

    // ------------------------------------------------------------------ output

    /// <summary>A value as the host prints it.</summary>
    static string Format(object value)
    {
        if (value == null) return "null";
        var unityObject = value as Object;
        // A destroyed Unity object is false under Unity's overloaded bool even though the C#
        // reference is not null.
        if (!ReferenceEquals(unityObject, null) && !unityObject) return "null (destroyed)";
        if (value is string) return Quote((string)value);
        if (value is bool) return value.ToString();
        if (value is float) return F((float)value);
        // "R" prints a double so it parses back to the same value.
        if (value is double) return ((double)value).ToString("R", Inv);
        // Integers and other primitives print with the invariant culture, so there are no group
        // separators.
        if (value is IFormattable && value.GetType().IsPrimitive) return ((IFormattable)value).ToString(null, Inv);
        if (value is Enum) return value.ToString();
        var go = value as GameObject;
        if (go != null) return "GameObject " + PathOf(go);
        var component = value as Component;
        if (component != null) return component.GetType().Name + " on " + PathOf(component.gameObject);
        var texture = value as Texture;
        if (texture != null) return texture.GetType().Name + " " + texture.width + "x" + texture.height;
        var mesh = value as Mesh;
        // Triangle count is the index count divided by three, as in MeshText.
        if (mesh != null) return "Mesh " + mesh.vertexCount + " verts, " + mesh.triangles.Length / 3 + " tris";
        var array = value as Array;
        if (array != null)
        {
            var dims = Enumerable.Range(0, array.Rank).Select(r => array.GetLength(r).ToString(Inv));
            // float[3] prints "Single[3] count=3"; int[2,3] prints "Int32[2,3]" with no count.
            return TypeName(value.GetType().GetElementType()) + "[" + string.Join(",", dims) + "]" + (array.Rank == 1 ? " count=" + array.Length : "");
        }
        var collection = value as ICollection;
        // Lists and other collections show their type and item count, not their items.
        if (collection != null) return TypeName(value.GetType()) + " count=" + collection.Count;
        if (value is IEnumerator) return TypeName(value.GetType());
        if (value is Matrix4x4)
        {
            var m = (Matrix4x4)value;
            // Prints four rows separated by " | ", each row's values separated by commas.
            return "[" + string.Join(" | ", Enumerable.Range(0, 4).Select(r =>
                string.Join(", ", Enumerable.Range(0, 4).Select(c => F(m[r, c]))))) + "]";
        }
        // One line whatever the value's ToString gives.
        return string.Join(" ", value.ToString().Split(new[] { '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries));
    }

    static string F(float f)
    {
        return f.ToString(Inv);
    }

    static string Quote(string s)
    {
        return "\"" + s + "\"";
    }

    /// <summary>A script's exception, on one line: type, message and the script frame it came from.</summary>
    static string Describe(Exception e)
    {
        while ((e is TargetInvocationException || e is TypeInitializationException) && e.InnerException != null) e = e.InnerException;
        // Reflection wraps a script's exception in TargetInvocationException; the loop above
        // unwraps it so the script's own type and message are shown.
        string where = "";
        if (e.StackTrace != null)
        {
            var frames = e.StackTrace.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("at ")).ToList();
            // The first frame in the scripts, not in the framework under them.
            var frame = frames.FirstOrDefault(l => !l.StartsWith("at System.") && !l.StartsWith("at Mono.") && !l.StartsWith("at (wrapper"))
                ?? frames.FirstOrDefault();
            if (frame != null)
            {
                int paren = frame.IndexOf(" (", StringComparison.Ordinal);
                int bracket = frame.IndexOf(" [", StringComparison.Ordinal);
                // The frame is cut at whichever of " (" or " [" comes first. "at Game.Start ()
                // [0x0001] in x" becomes "at Game.Start".
                int cut = new[] { paren, bracket }.Where(x => x > 0).DefaultIfEmpty(frame.Length).Min();
                where = " (" + frame.Substring(0, cut) + ")";
            }
        }
        return e.GetType().Name + ": " + e.Message + where;
    }

    /// <summary>Runs what the user's action sets off in the scripts.</summary>
    static void Invoke(Action action)
    {
        // The action runs straight away on the calling thread, and anything it throws reaches
        // Execute's catch.
        action();
    }

    // ------------------------------------------------------------------ the line

    /// <summary>Words split at spaces; "double quotes" keep spaces in a word.</summary>
    static List<Word> Split(string line)
    {
        var words = new List<Word>();
        int i = 0;
        while (i < line.Length)
        {
            while (i < line.Length && char.IsWhiteSpace(line[i])) i++;
            if (i >= line.Length) break;
            var s = new StringBuilder();
            if (line[i] == '"')
            {
                // A quoted word runs to the next quote; a quote inside an unquoted word is kept as
                // an ordinary character.
                int close = line.IndexOf('"', i + 1);
                if (close < 0) throw new HostError("a quote is not closed");
                s.Append(line, i + 1, close - i - 1);
                // Reading resumes right after the closing quote, so `"a"b` yields the two words
                // "a" and "b".
                i = close + 1;
            }
            else
            {
                while (i < line.Length && !char.IsWhiteSpace(line[i])) s.Append(line[i++]);
            }
            words.Add(new Word { Text = s.ToString(), End = i });
        }
        return words;
    }

    static void Need(List<Word> words, int count, string usage)
    {
        // Only a lower bound on the word count; commands that take paths of several words check
        // again once the path is resolved.
        if (words.Count < count) throw new HostError("usage: " + usage);
    }
}

// The player's input commands (shared/DESIGN.md, "The start"): mouse, down, up, key, click, type, call, file, frames,
// dump, quit. Each command but frames and dump runs one frame after it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using SFB;

public class Commands
{
    /// <summary>
    /// Read only by the quit command, which looks through its Hub for the save-check dialog.
    /// </summary>
    readonly Scene scene;
    /// <summary>
    /// Set by the quit command; the read loop in Program stops after the first command that leaves
    /// it true.
    /// </summary>
    public bool Quit { get; private set; }

    public Commands(Scene scene)
    {
        this.scene = scene;
    }

    /// <summary>
    /// Numbers are parsed and printed with the invariant culture, so "1.5" means one and a half
    /// whatever the machine's locale.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Runs one command line; returns what it prints ("" when nothing).</summary>
    public string Run(string line)
    {
        // A null, blank or '#' line prints nothing and runs no frame, so script comments and empty
        // lines cost no time.
        if (line == null) return "";
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return "";
        var parts = Split(line);
        // Only the command word is lower-cased; the arguments keep their case for object names and
        // key names.
        string cmd = parts[0].ToLowerInvariant();
        try
        {
            switch (cmd)
            {
                case "mouse":
                    // A missing coordinate throws ArgumentOutOfRangeException, which the catch
                    // below turns into an "error:" line.
                    Input.SetMousePosition(F(parts[1]), F(parts[2]));
                    return Frame();
                case "down":
                    // Without a button number the button is 0.
                    Input.PressMouseButton(parts.Count > 1 ? int.Parse(parts[1], Inv) : 0);
                    return Frame();
                case "up":
                    Input.ReleaseMouseButton(parts.Count > 1 ? int.Parse(parts[1], Inv) : 0);
                    return Frame();
                case "scroll":
                    Input.SetScroll(F(parts[1]));
                    return Frame();
                case "key":
                    {
                        // Key names are parsed case-insensitively into KeyCode, so "key
                        // leftcontrol s" works. All keys go down before any goes up, which lets a
                        // line press a combination.
                        var keys = parts.Skip(1).Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToList();
                        foreach (var k in keys) Input.PressKey(k);
                        foreach (var k in keys) Input.ReleaseKey(k);
                        // The release takes effect in the frame after the press, so the keys are up when the next command runs.
                        Frame();
                        return Frame();
                    }
                case "click":
                    {
                        // For "click My Panel 1", TakePath tries "My Panel 1" first, then "My
                        // Panel"; if that names an object, next is 3 and the button is 1.
                        var go = TakePath(parts, 1, out int next);
                        int button = parts.Count > next ? int.Parse(parts[next], Inv) : 0;
                        // The click comes in the frame's pointer events, where the EventSystem sends its clicks.
                        void Click() { EngineLoop.PointerEvents -= Click; EventSystem.current.SimulateClick(go, button); }
                        EngineLoop.PointerEvents += Click;
                        return Frame();
                    }
                case "type":
                    {
                        // Any following argument fits, so the shortest path that names an object
                        // wins and the rest is the text. If the whole line is a path, next equals
                        // the argument count and the typed text is empty.
                        var go = TakePathBefore(parts, 1, out int next, p => true);
                        string text = string.Join(" ", parts.Skip(next));
                        Type(go, text);
                        return Frame();
                    }
                case "call":
                    {
                        // The path ends just before the first argument holding a dot after an
                        // object has been named, so a path may hold blanks while
                        // "Component.Method" marks where it stops.
                        var go = TakePathBefore(parts, 1, out int next, p => p.Contains('.'));
                        var result = Call(go, parts[next], parts.Skip(next + 1).ToList());
                        string f = Frame();
                        // The method's printed result comes before whatever the frame prints;
                        // Frame() itself always returns "".
                        return result != null ? result + f : f;
                    }
                case "file":
                    // The rest of the line, rejoined with single blanks, is handed to
                    // StandaloneFileBrowser.QueueAnswer; with no argument it passes "".
                    StandaloneFileBrowser.QueueAnswer(parts.Count > 1 ? string.Join(" ", parts.Skip(1)) : "");
                    return Frame();
                case "frames":
                    // Runs the given number of frames (1 by default) and prints nothing, unlike
                    // the other commands, which run exactly one frame or two.
                    EngineLoop.RunFrames(parts.Count > 1 ? int.Parse(parts[1], Inv) : 1);
                    return "";
                case "dump":
                    // With no path this dumps every root; a path that names nothing throws from
                    // TakePath.
                    return Dump(parts.Count > 1 ? TakePath(parts, 1, out _) : null);
                case "quit":
                    {
                        // The program's quit handler asks to save first when there are unsaved changes; otherwise
                        // the player stops here (the program's own end is a process kill a second later).
                        Application.Quit();
                        // One frame lets Application.Quit's handling and any save dialog appear
                        // before the check below.
                        EngineLoop.RunFrame();
                        var check = scene.Hub != null ? scene.Hub.saveCheckScript : null;
                        bool asking = check != null && check.SaveCheckUI != null && check.SaveCheckUI.activeInHierarchy;
                        // The player quits when the loop saw a quit request or when no save-check
                        // dialog is showing; otherwise it keeps reading commands.
                        Quit = EngineLoop.QuitRequested || !asking;
                        return Quit ? "" : "quit: the program asks whether to save first\n";
                    }
                default:
                    return "unknown command: " + cmd + "\n";
            }
        }
        catch (Exception e) when (!(e is OutOfMemoryException))
        {
            // Methods called through reflection throw TargetInvocationException, so the inner
            // exception's message is shown instead when there is one.
            return "error: " + line + ": " + (e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e).Message + "\n";
        }
    }

    static string Frame()
    {
        EngineLoop.RunFrame();
        return "";
    }

    static float F(string s) => float.Parse(s, Inv);

    /// <summary>Splits on blanks; "double quotes" keep blanks in one argument.</summary>
    static List<string> Split(string line)
    {
        var result = new List<string>();
        var sb = new StringBuilder();
        // any marks that an argument has begun, so a pair of quotes with nothing between them
        // still yields an empty argument.
        bool quoted = false, any = false;
        foreach (char ch in line)
        {
            // Quote marks toggle quoting and are dropped: `type "My Field" a  b` gives type, My
            // Field, a, b, and runs of blanks between arguments count once.
            if (ch == '"') { quoted = !quoted; any = true; continue; }
            if (!quoted && char.IsWhiteSpace(ch))
            {
                if (any) { result.Add(sb.ToString()); sb.Clear(); any = false; }
                continue;
            }
            sb.Append(ch);
            any = true;
        }
        if (any) result.Add(sb.ToString());
        return result;
    }

    // ------------------------------------------------------------------ paths

    /// <summary>Live root objects (active or not), in creation order.</summary>
    public static List<GameObject> Roots()
    {
        // Only transforms without a parent are kept, so each result is a scene root, inactive ones
        // included.
        return UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID)
            .Where(t => t.parent == null).Select(t => t.gameObject).ToList();
    }

    /// <summary>The object at a '/'-separated path of names from a root; null when there is none.</summary>
    public static GameObject Find(string path)
    {
        // Leading and trailing slashes are ignored, so "/Canvas/Panel" and "Canvas/Panel" find the
        // same object.
        var names = path.Trim('/').Split('/');
        foreach (var root in Roots())
        {
            // Several roots may share a name; each is tried in turn until one holds the rest of
            // the path.
            if (root.name != names[0]) continue;
            var t = Descend(root.transform, names, 1);
            if (t != null) return t.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Depth-first search with backtracking: when two siblings share a name and the first lacks the
    /// rest of the path, the second is tried. It returns t once every name has been matched.
    /// </summary>
    static Transform Descend(Transform t, string[] names, int i)
    {
        if (i == names.Length) return t;
        for (int c = 0; c < t.childCount; c++)
        {
            var child = t.GetChild(c);
            if (child.name != names[i]) continue;
            var r = Descend(child, names, i + 1);
            if (r != null) return r;
        }
        return null;
    }

    /// <summary>The longest run of arguments from start that names an object (paths may hold blanks).</summary>
    static GameObject TakePath(List<string> parts, int start, out int next)
    {
        // Tries the longest join first, down to a single argument; for k = Count, next equals
        // Count, meaning no arguments remain.
        for (int k = parts.Count; k > start; k--)
        {
            var go = Find(string.Join(" ", parts.Skip(start).Take(k - start)));
            if (go != null) { next = k; return go; }
        }
        throw new ArgumentException("no object at " + (start < parts.Count ? string.Join(" ", parts.Skip(start)) : "(no path)"));
    }

    /// <summary>The shortest run of arguments from start that names an object and is followed by an argument
    /// that fits (the text to type, the Component.Method to call).</summary>
    static GameObject TakePathBefore(List<string> parts, int start, out int next, Func<string, bool> follows)
    {
        // k stops before the last argument so that parts[k] always exists to be checked by
        // follows.
        for (int k = start + 1; k < parts.Count; k++)
        {
            var go = Find(string.Join(" ", parts.Skip(start).Take(k - start)));
            if (go != null && follows(parts[k])) { next = k; return go; }
        }
        // When no shorter path is followed by a fitting argument, the longest path wins, which may
        // use up every argument.
        return TakePath(parts, start, out next);
    }

    static GameObject Go(string path)
    {
        var go = Find(path);
        if (go == null) throw new ArgumentException("no object at " + path);
        return go;
    }

    public static string PathOf(GameObject go)
    {
        var names = new List<string>();
        // Walks up to the root collecting names, then reverses them, so the result is a path that
        // Find accepts again unless names repeat or contain '/'.
        for (var t = go.transform; t != null; t = t.parent) names.Add(t.name);
        names.Reverse();
        return string.Join("/", names);
    }

    // ------------------------------------------------------------------ type

    static void Type(GameObject go, string text)
    {
        // A TMP_InputField is preferred; only without one is a legacy InputField used, which gets
        // its text set and onEndEdit raised directly.
        var tmp = go.GetComponent<TMP_InputField>();
        // Focus is given before either kind of field is filled.
        EventSystem.current.Focus(go);
        if (tmp != null)
        {
            tmp.SimulateTyping(text);
            tmp.SimulateEndEdit();
            return;
        }
        var field = go.GetComponent<InputField>();
        if (field == null) throw new ArgumentException("no input field at " + PathOf(go));
        field.text = text;
        field.onEndEdit?.Invoke(text);
    }

    // ------------------------------------------------------------------ call

    string Call(GameObject go, string target, List<string> args)
    {
        string path = PathOf(go);
        // The last dot splits the target, so "Namespace.Type.Method" keeps "Namespace.Type" as the
        // component name, which can match FullName.
        int dot = target.LastIndexOf('.');
        if (dot < 0) throw new ArgumentException("call needs Component.Method");
        string compName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
        var comp = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == compName || c.GetType().FullName == compName);
        object instance = comp;
        if (comp == null)
        {
            // "GameObject" names the object itself when no component of that name is found, so its
            // own public methods can be called.
            if (compName == "GameObject") instance = go;
            else throw new ArgumentException("no " + compName + " on " + path);
        }
        var methods = instance.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .Where(m => m.Name == methodName && !m.ContainsGenericParameters).ToList();
        if (methods.Count == 0) throw new ArgumentException("no method " + methodName + " on " + compName);
        Exception last = null;
        // Overloads are tried in order of how close their parameter count is to the argument
        // count; the first whose arguments all convert is invoked.
        foreach (var m in methods.OrderBy(m => Math.Abs(m.GetParameters().Length - args.Count)))
        {
            var ps = m.GetParameters();
            int required = ps.Count(p => !p.IsOptional);
            // Omitted trailing arguments are allowed only for optional parameters, which take
            // their declared default values.
            if (args.Count < required || args.Count > ps.Length) continue;
            object[] values = new object[ps.Length];
            try
            {
                for (int i = 0; i < ps.Length; i++)
                    values[i] = i < args.Count ? Convert(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
            }
            catch (Exception e) { last = e; continue; }
            object r = m.Invoke(instance, values);
            // A void method prints nothing.
            if (m.ReturnType == typeof(void)) return null;
            // A returned IEnumerator is started as a coroutine on the component rather than shown,
            // so its steps run in the frames that follow.
            if (r is System.Collections.IEnumerator routine && instance is MonoBehaviour mb)
            {
                mb.StartCoroutine(routine);
                return null;
            }
            return "= " + Show(r) + "\n";
        }
        throw last ?? new ArgumentException("no " + methodName + " taking " + args.Count + " argument(s)");
    }

    static object Convert(string arg, Type t)
    {
        if (t == typeof(string)) return arg;
        if (t == typeof(bool)) return bool.Parse(arg);
        if (t == typeof(int)) return int.Parse(arg, Inv);
        if (t == typeof(float)) return float.Parse(arg, Inv);
        if (t == typeof(double)) return double.Parse(arg, Inv);
        if (t.IsEnum) return Enum.Parse(t, arg, true);
        // The word null passes null for GameObject, Component and Nullable parameters; otherwise
        // the argument is a path as Find takes it.
        if (t == typeof(GameObject)) return arg == "null" ? null : Go(arg);
        if (typeof(Component).IsAssignableFrom(t))
        {
            if (arg == "null") return null;
            var c = Go(arg).GetComponent(t);
            if (c == null) throw new ArgumentException("no " + t.Name + " at " + arg);
            return c;
        }
        if (t == typeof(Vector2)) { var p = arg.Split(','); return new Vector2(F(p[0]), F(p[1])); }
        // Vectors are written without blanks as "x,y" or "x,y,z"; "1,2" as a Vector3 gives
        // (1,2,0).
        if (t == typeof(Vector3)) { var p = arg.Split(','); return new Vector3(F(p[0]), F(p[1]), p.Length > 2 ? F(p[2]) : 0f); }
        if (Nullable.GetUnderlyingType(t) is Type u) return arg == "null" ? null : Convert(arg, u);
        throw new ArgumentException("cannot pass " + arg + " as " + t.Name);
    }

    static string Show(object o)
    {
        if (o == null) return "null";
        // Destroyed Unity objects compare equal to null through the overloaded ==, so they show as
        // null too.
        if (o is UnityEngine.Object uo && uo == null) return "null";
        if (o is GameObject g) return PathOf(g);
        if (o is Component c && !(c is null)) return c.GetType().Name + "@" + PathOf(c.gameObject);
        // "0.###" keeps at most three decimals: 1.23456 shows as 1.235, 2.0 as 2.
        if (o is float f) return f.ToString("0.###", Inv);
        if (o is Vector3 v) return V(v);
        // Strings are enumerable but are kept whole; other collections show as [a, b] with each
        // item shown by the same rules.
        if (o is System.Collections.IEnumerable e && !(o is string))
            return "[" + string.Join(", ", e.Cast<object>().Select(Show)) + "]";
        return System.Convert.ToString(o, Inv);
    }

    // ------------------------------------------------------------------ dump

    static string V(Vector3 v) => "(" + R(v.x) + "," + R(v.y) + (Math.Abs(v.z) > 0.001f ? "," + R(v.z) : "") + ")";
    /// <summary>
    /// Rounds to two decimals and drops trailing zeros: 3.14159 gives 3.14, 2.5 gives 2.5.
    /// </summary>
    static string R(float f) => Math.Round(f, 2).ToString("0.##", Inv);

    /// <summary>
    /// These components appear on most objects and are left out of the listed components and of the
    /// text details.
    /// </summary>
    static readonly HashSet<Type> Quiet = new HashSet<Type> { typeof(Transform), typeof(RectTransform), typeof(CanvasRenderer) };

    /// <summary>The tree under go (or every root): names, [off] when inactive, components, positions, texts, line points.</summary>
    public static string Dump(GameObject go)
    {
        var sb = new StringBuilder();
        if (go != null) DumpTree(sb, go, 0);
        else foreach (var r in Roots()) DumpTree(sb, r, 0);
        return sb.ToString();
    }

    static void DumpTree(StringBuilder sb, GameObject go, int depth)
    {
        // Two blanks of indent per level of depth, one line for each object.
        sb.Append(' ', depth * 2).Append(DescribeLine(go)).Append('\n');
        for (int i = 0; i < go.transform.childCount; i++) DumpTree(sb, go.transform.GetChild(i).gameObject, depth + 1);
    }

    public static string DescribeLine(GameObject go)
    {
        var sb = new StringBuilder(go.name);
        if (!go.activeSelf) sb.Append(" [off]");
        var comps = go.GetComponents<Component>().Where(c => !Quiet.Contains(c.GetType())).ToList();
        if (comps.Count > 0)
            sb.Append(" {").Append(string.Join(" ", comps.Select(c => c is Behaviour b && !b.enabled ? c.GetType().Name + "(off)" : c.GetType().Name))).Append('}');
        // The world position, with z shown only when it is not near zero: (10,20) rather than
        // (10,20,0).
        sb.Append(" @").Append(V(go.transform.position));
        foreach (var c in comps)
        {
            switch (c)
            {
                // TMP_InputField is matched before TMP_Text, and only the first matching case for
                // each component adds its detail.
                case TMP_InputField f: sb.Append(" input=\"").Append(Esc(f.text)).Append('"'); break;
                case TMP_Text t: sb.Append(" text=\"").Append(Esc(t.text)).Append('"'); break;
                case Text t2: sb.Append(" text=\"").Append(Esc(t2.text)).Append('"'); break;
                case Toggle tg: sb.Append(" on=").Append(tg.isOn ? "true" : "false"); break;
                case Slider sl: sb.Append(" value=").Append(R(sl.value)); break;
                case TMP_Dropdown dd: sb.Append(" option=").Append(dd.value); break;
                case LineRenderer lr:
                    {
                        sb.Append(" points=[");
                        for (int i = 0; i < lr.positionCount; i++) sb.Append(i > 0 ? " " : "").Append(V(lr.GetPosition(i)));
                        sb.Append(']');
                        break;
                    }
                case Camera cam: sb.Append(" size=").Append(R(cam.orthographicSize)); break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Newlines become \n so each object's text stays on one dump line.
    /// </summary>
    static string Esc(string s) => (s ?? "").Replace("\n", "\\n");
}

// Stand-in for the engine's player loop: scenes built by the game's start, the frame loop at 30
// frames a second, Invoke and coroutine scheduling, and the typed commands read from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        internal static bool building;
        static int? pendingScene;
        static int waitFrames;

        /// <summary>Builds the objects of a scene by its build index (set by the game's start).</summary>
        public static Action<int> sceneBuilder;
        /// <summary>Names of the open popups, for the show command (set by the game's start).</summary>
        public static Func<IEnumerable<string>> openPopups;
        public static int sceneIndex { get; private set; } = -1;
        /// <summary>Runs at the start of each frame, before any script (the rooms stand-in hands out its events here).</summary>
        public static event Action update;

        internal class Invocation { public MonoBehaviour target; public string method; public float at; }

        /// <summary>Marks a made object as a template that never runs, optionally loadable by path.</summary>
        public static GameObject Prefab(GameObject g, string path = null)
        {
            foreach (var t in Tree(g.transform)) { t.gameObject.isPrefab = true; objects.Remove(t.gameObject); }
            if (path != null) prefabs[path] = g;
            return g;
        }

        internal static GameObject LoadPrefab(string path) { return prefabs.TryGetValue(path, out var g) ? g : null; }

        static IEnumerable<Transform> Tree(Transform t) { return new[] { t }.Concat(t.children.ToList().SelectMany(Tree)); }

        /// <summary>Every live object, roots in the order they were made, each followed by its children.</summary>
        public static IEnumerable<GameObject> Hierarchy()
        {
            return objects.Where(g => g.transform.parent == null).ToList().SelectMany(g => Tree(g.transform)).Select(t => t.gameObject);
        }

        /// <summary>The components of that type, active ones first, each group in hierarchy order.</summary>
        public static List<T> Find<T>() { return Find(c => c is T).OfType<T>().ToList(); }

        static List<Component> Find(Func<Component, bool> match)
        {
            var all = Hierarchy().SelectMany(g => g.components.Where(match)).ToList();
            return all.Where(c => c.gameObject.activeInHierarchy).Concat(all.Where(c => !c.gameObject.activeInHierarchy)).ToList();
        }

        internal static List<MonoBehaviour> Running()
        {
            return Hierarchy().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.awoken && b.enabled).ToList();
        }

        /// <summary>Sends a message to every running script, as the engine does when the app is paused or quits.</summary>
        public static void Send(string message, object value = null)
        {
            foreach (var b in Running()) if (!b.destroyed) b.Call(message, value);
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour b) || b.awoken || b.destroyed) return;
            b.awoken = true;
            b.Call("Awake", null);
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) b.Call("OnEnable", null);
        }

        static void AwakenTree(GameObject g)
        {
            foreach (var t in Tree(g.transform).Where(t => t.gameObject.activeInHierarchy))
                foreach (var c in t.gameObject.components.ToList()) Awaken(c);
        }

        internal static void ActivationChanged(GameObject g, bool active)
        {
            foreach (var t in Tree(g.transform))
                foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!active && b.awoken && b.enabled && t.gameObject.activeSelf) b.Call("OnDisable", null);
                    else if (active && t.gameObject.activeInHierarchy)
                    {
                        if (!b.awoken) Awaken(b);
                        else if (b.enabled) b.Call("OnEnable", null);
                    }
                }
        }

        internal static void DestroyObject(GameObject g)
        {
            if (g.destroyed) return;
            foreach (var t in Tree(g.transform).Reverse())
            {
                foreach (var c in t.gameObject.components.ToList()) DestroyComponent(c);
                t.gameObject.destroyed = true;
                objects.Remove(t.gameObject);
            }
            g.transform.SetParent(null);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b && b.awoken)
            {
                if (b.enabled && b.gameObject.activeInHierarchy) b.Call("OnDisable", null);
                b.Call("OnDestroy", null);
            }
            c.destroyed = true;
            if (!(c is Transform)) c.gameObject.components.Remove(c);
        }

        internal static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = Clone(source, null, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                CopyFields((Component)pair.Key, (Component)pair.Value, map);
            copy.name = source.name + "(Clone)";
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (!building) AwakenTree(copy);
            return (T)map[original];
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.activeSelf = source.activeSelf;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if (parent != null) { copy.transform.parent = parent; parent.children.Add(copy.transform); }
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.gameObject = copy;
                copy.components.Add(d);
                map[c] = d;
            }
            foreach (var child in source.transform.children) Clone(child.gameObject, copy.transform, map);
            return copy;
        }

        // Copies what the engine would serialize: a script's public and [SerializeField] fields, all
        // the fields of the stand-ins' own components; references into the copied tree point at the copies.
        static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            if (source is Behaviour b) ((Behaviour)target).isEnabled = b.isEnabled;
            for (var t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || (t.Assembly != typeof(Engine).Assembly && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                    f.SetValue(target, Remap(f.GetValue(source), map));
                }
        }

        /// <summary>
        /// Only Object references and arrays of Object are remapped; any other value, such as a
        /// List or an array of numbers, is handed over as the same instance, so the copy and the
        /// original share it, whereas Unity's Instantiate serializes such fields into new
        /// collections of their own.
        /// </summary>
        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            return value;
        }

        internal static void LoadScene(int index) { pendingScene = index; }

        static void LoadNow(int index)
        {
            pendingScene = null;
            foreach (var g in objects.Where(g => g.transform.parent == null && !g.kept).ToList()) DestroyObject(g);
            invokes.RemoveAll(i => i.target.destroyed);
            sceneIndex = index;
            Console.WriteLine("scene " + index);
            int first = objects.Count;
            building = true;
            try { sceneBuilder(index); }
            finally { building = false; }
            foreach (var g in objects.Skip(first).Where(g => g.transform.parent == null).ToList()) AwakenTree(g);
            foreach (var b in Running()) b.Call("OnLevelWasLoaded", index);
        }

        /// <summary>Destroys every object and forgets the schedule (tests start each game from here).</summary>
        public static void Reset()
        {
            foreach (var g in objects.Where(g => g.transform.parent == null).ToList()) DestroyObject(g);
            invokes.Clear();
            coroutines.Clear();
            prefabs.Clear();
            pendingScene = null;
            waitFrames = 0;
            Time.Reset();
        }

        /// <summary>One frame: Start, Update, due invokes and coroutines, LateUpdate, then a pending scene load.</summary>
        public static void Frame()
        {
            // The clock always moves by exactly one thirtieth of a second, whatever real time has
            // passed, while Unity's deltaTime follows the measured length of each frame.
            Time.Advance(FrameTime);
            update?.Invoke();
            foreach (var b in Running().Where(b => !b.started)) { b.started = true; b.Call("Start", null); }
            foreach (var b in Running().Where(b => b.started && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy)) b.Call("Update", null);
            foreach (var i in invokes.Where(i => i.at <= Time.time).ToList())
            {
                invokes.Remove(i);
                if (!i.target.destroyed) i.target.Call(i.method, null, false);
            }
            foreach (var c in coroutines.ToList())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
                else if (!c.Waiting()) c.Step();
                if (c.done) coroutines.Remove(c);
            }
            foreach (var b in Running().Where(b => b.started)) b.Call("LateUpdate", null);
            if (pendingScene.HasValue) LoadNow(pendingScene.Value);
            Input.tap = null;
        }

        /// <summary>Loads scene 0 (unless start is false), then runs frames while it carries out the typed
        /// commands of input, one a frame, until quit or the end of input. In real time it keeps 30 frames a second.</summary>
        public static void Run(TextReader input, bool realTime, bool start = true)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() => { string line; while ((line = input.ReadLine()) != null) lines.Add(line); lines.CompleteAdding(); }) { IsBackground = true };
            reader.Start();
            if (start) LoadNow(0);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (long frame = 1; ; frame++)
            {
                if (waitFrames > 0) waitFrames--;
                else if (lines.TryTake(out var line)) { if (!Command(line.Trim())) return; }
                else if (lines.IsCompleted) return;
                Frame();
                if (realTime)
                {
                    var ahead = frame * FrameTime * 1000 - clock.ElapsedMilliseconds;
                    if (ahead > 0) Thread.Sleep((int)ahead);
                }
            }
        }

        /// <summary>Carries out one typed command; false for quit.</summary>
        public static bool Command(string line)
        {
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            try
            {
                switch (words[0])
                {
                    case "quit": return false;
                    case "pause": Send("OnApplicationPause", true); break;
                    case "wait": waitFrames = (int)Math.Round(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) / FrameTime); break;
                    case "tap": Tap(words); break;
                    case "show": Show(); break;
                    case "press": Press(words[1], words.Length > 2 ? words[2] : null); break;
                    case "type": TypeText(words[1], words.Length > 2 ? words[2] : string.Empty); break;
                    default: Console.WriteLine("unknown command: " + line); break;
                }
            }
            catch (Exception e) when (!(e is TargetInvocationException)) { Console.WriteLine("cannot " + line + ": " + e.Message); }
            return true;
        }

        static void Tap(string[] words)
        {
            Vector2 at;
            if (words[1] == "left") at = new Vector2(Screen.width / 4f, Screen.height / 2f);
            else if (words[1] == "right") at = new Vector2(Screen.width * 3 / 4f, Screen.height / 2f);
            else
            {
                var xy = (words[1] + " " + words[2]).Split(' ');
                at = new Vector2(float.Parse(xy[0]), float.Parse(xy[1]));
            }
            Input.tap = at;
            Input.mousePosition = new Vector3(at.x, at.y, 0);
        }

        // "Type.Member" or "Type[N].Member": the component (active ones first, or the N-th in hierarchy order) and the member name.
        static (Component, string) Target(string spec)
        {
            int dot = spec.LastIndexOf('.');
            string type = spec.Substring(0, dot), member = spec.Substring(dot + 1);
            int bracket = type.IndexOf('[');
            Component c;
            if (bracket < 0) c = Find(x => x.GetType().Name == type).FirstOrDefault();
            else
            {
                int n = int.Parse(type.Substring(bracket + 1, type.Length - bracket - 2));
                c = Hierarchy().SelectMany(g => g.components).Where(x => x.GetType().Name == type.Substring(0, bracket)).ElementAtOrDefault(n);
            }
            if (c == null) throw new InvalidOperationException("no " + type);
            return (c, member);
        }

        static void Press(string spec, string arg)
        {
            var (c, name) = Target(spec);
            // A button of the scene named after the method is pressed only while it is shown.
            var buttons = Hierarchy().Where(g => g.name == name && g.GetComponent<UI.Button>() != null).ToList();
            if (buttons.Count > 0 && !buttons.Any(g => g.activeInHierarchy)) { Console.WriteLine(spec + ": not shown"); return; }
            var method = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == name)
                .OrderBy(m => m.GetParameters().Length == (arg == null ? 0 : 1) ? 0 : 1).First();
            var parameters = method.GetParameters();
            var args = parameters.Select(p => p.HasDefaultValue && arg == null ? p.DefaultValue : Convert.ChangeType(arg, p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            try
            {
                var result = method.Invoke(c, args);
                if (method.ReturnType != typeof(void)) Console.WriteLine(spec + " = " + result);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static void TypeText(string spec, string text)
        {
            var (c, name) = Target(spec);
            var field = c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            ((UI.Text)field.GetValue(c)).text = text;
        }

        static void Show()
        {
            Console.WriteLine("scene " + sceneIndex);
            foreach (var g in Hierarchy().Where(g => g.activeInHierarchy))
                foreach (var t in g.components.OfType<UI.Text>())
                    Console.WriteLine(Path(g.transform) + " = " + (t.text ?? string.Empty).Replace("\n", "\\n"));
            Console.WriteLine("popups: " + string.Join(", ", openPopups?.Invoke() ?? Enumerable.Empty<string>()));
        }

        public static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }
    }
}

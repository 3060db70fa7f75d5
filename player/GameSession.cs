// The player: starts the game as Unity's player would (persistent objects, then the first scene), runs the
// frame loop and carries out the typed commands of DESIGN.md. Tests drive the same class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GamePlayer
{
    /// <summary>
    /// GameSession holds the loaded command table and drives the engine. Construct it, call Start,
    /// then call Run or Output once per line, and call Stop at the end.
    /// </summary>
    public class GameSession
    {
        public const string FirstScene = "ContentDownload";
        /// <summary>
        /// The player's own types, searched for [Scene], [Persistent] and [Command] methods.
        /// </summary>
        static readonly Type[] playerTypes = typeof(GameSession).Assembly.GetTypes();
        /// <summary>
        /// The game's assembly. Its static fields are reset by the constructor.
        /// </summary>
        static readonly Assembly gameAssembly = typeof(GameStatic).Assembly;
        /// <summary>
        /// Maps a command word to its [Command] method. A later method with the same name
        /// overwrites an earlier one.
        /// </summary>
        readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>();

        public GameSession()
        {
            // Clears the engine before any game state is rebuilt.
            Engine.Reset();
            // A new start of the program: the game's static fields as they are when it loads.
            foreach (var t in gameAssembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                // Only fields this type declares itself, and not constants, which can't be set.
                var fields = t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsLiteral).ToList();
                // A type with no settable static fields, or with any readonly static field, is
                // left as it is.
                if (fields.Count == 0 || fields.Any(f => f.IsInitOnly)) continue;
                // Value types get their zero value and reference types get null, then the static
                // constructor runs again to restore its initial values.
                foreach (var f in fields) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                if (t.TypeInitializer != null) RunAgain(t.TypeInitializer);
            }
            // Clears the registries so that scenes from an earlier session don't stay behind.
            Engine.Scenes.Clear(); Engine.SceneAliases.Clear();
            foreach (var m in Methods<SceneAttribute>())
            {
                var names = m.GetCustomAttribute<SceneAttribute>().Names;
                // The first name is the scene's key. The lambda captures this iteration's method,
                // so each scene calls its own builder.
                Engine.Scenes[names[0]] = () => m.Invoke(null, null);
                // Every further name is an alias that maps to the first name.
                foreach (var alias in names.Skip(1)) Engine.SceneAliases[alias] = names[0];
            }
            foreach (var m in Methods<CommandAttribute>()) commands[m.GetCustomAttribute<CommandAttribute>().Name] = m;
        }
        // Runs a static constructor's body once more (ConstructorInfo.Invoke only makes sure it has run).
        static void RunAgain(ConstructorInfo typeInitializer)
        {
            // A dynamic method in the type's module, with visibility checks skipped, emits a
            // direct call to the static constructor. This runs the body again, which
            // ConstructorInfo.Invoke would not do.
            var run = new System.Reflection.Emit.DynamicMethod("cctor", null, System.Type.EmptyTypes, typeInitializer.Module, true);
            var il = run.GetILGenerator();
            il.Emit(System.Reflection.Emit.OpCodes.Call, typeInitializer);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            run.Invoke(null, null);
        }
        static IEnumerable<MethodInfo> Methods<T>() where T : Attribute
        {
            // Searches only static methods, public or not, on all of the player's types.
            return playerTypes.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.IsDefined(typeof(T)));
        }

        // Creates the persistent objects, opens the scene and runs until it has settled.
        public void Start(string scene)
        {
            // If UNITY_SEED is set, Random is seeded with it so runs repeat. A value that isn't an
            // integer makes int.Parse throw.
            var seed = Environment.GetEnvironmentVariable("UNITY_SEED");
            if (seed != null) UnityEngine.Random.InitState(int.Parse(seed));
            Engine.RunOnMain(() =>
            {
                Engine.Build(Engine.persistent, () =>
                {
                    // Persistent builders run in ascending Order, so Order 0 (data and backend)
                    // comes before 10 (managers).
                    foreach (var m in Methods<PersistentAttribute>().OrderBy(m => m.GetCustomAttribute<PersistentAttribute>().Order)) m.Invoke(null, null);
                    return 0;
                });
                // Loops over a copy of the roots, so changes to the list during activation don't
                // disturb the loop.
                foreach (var root in Engine.persistent.roots.ToArray()) Engine.Activate(root);
                // The scene loads only after the persistent objects are active, so its scripts can
                // find them.
                Engine.LoadNow(scene, LoadSceneMode.Single);
            });
            // Runs frames until the first scene has settled before any command is read.
            Engine.RunUntilIdle();
        }
        /// <summary>
        /// Quits only if the game has not quit already. It then clears the flag and resets the
        /// engine, so another session can start in the same process.
        /// </summary>
        public void Stop() { if (!Application.isQuitting) Engine.Quit(); Application.isQuitting = false; Engine.Reset(); }

        // Carries out one typed command, then runs frames until nothing is pending (at most 10 s of game time).
        public void Run(string line)
        {
            line = line.Trim();
            // Empty lines and lines starting with "#" are ignored and run no frames.
            if (line.Length == 0 || line.StartsWith("#")) return;
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Joins the words from index `from` with single spaces. For example, "type Name a   b"
            // gives "a b".
            string rest(int from) { return string.Join(" ", words.Skip(from)); }
            try
            {
                // A missing argument (for example "click" alone) throws IndexOutOfRange. The catch
                // below prints this as "! message".
                switch (words[0])
                {
                    case "click": OnMain(() => Click(Find(words[1]))); break;
                    case "type": OnMain(() => Type(Find(words[1]), rest(2))); break;
                    // Only the word "on" switches the toggle on. Any other word switches it off.
                    case "toggle": OnMain(() => Get<Toggle>(words[1]).isOn = words[2] == "on"); break;
                    case "select": OnMain(() => Select(Find(words[1]), int.Parse(words[2]))); break;
                    case "slide": OnMain(() => Get<Slider>(words[1]).value = Number(words[2])); break;
                    case "call": OnMain(() => Call(Find(words[1]), words[2], words.Skip(3).ToArray())); break;
                    case "tap": UnityEngine.Input.Tap(new Vector2(Number(words[1]), Number(words[2]))); break;
                    case "drag": UnityEngine.Input.Drag(new Vector2(Number(words[1]), Number(words[2])), new Vector2(Number(words[3]), Number(words[4]))); break;
                    case "key": UnityEngine.Input.Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); break;
                    case "wait": Engine.RunFor(Number(words[1])); break;
                    case "show": Console.Write(Show(words.Length > 1 ? words[1] : null)); break;
                    case "scene": Console.WriteLine(string.Join(", ", Engine.LoadedScenes.Select(s => s.name)) + " (active: " + SceneManager.GetActiveScene().name + ")"); break;
                    case "spawn": OnMain(() => Spawn(words[1], words.Length > 2 ? Find(words[2]).transform : null)); break;
                    default:
                        MethodInfo handler;
                        // An unknown command prints a message and returns before any frames run.
                        if (!commands.TryGetValue(words[0], out handler)) { Console.WriteLine("Unknown command: " + words[0]); return; }
                        // The handler gets the remaining words as one string array.
                        OnMain(() => handler.Invoke(null, new object[] { words.Skip(1).ToArray() }));
                        break;
                }
            }
            catch (Exception e) { Console.WriteLine("! " + (e.InnerException ?? e).Message); return; }
            Engine.RunUntilIdle();
        }
        // Runs a command and returns what it printed.
        public string Output(string line)
        {
            // Console output is redirected to a StringWriter only while the command runs. The
            // finally restores it even if Run throws.
            var saved = Console.Out; var sw = new StringWriter();
            Console.SetOut(sw);
            try { Run(line); } finally { Console.SetOut(saved); }
            return sw.ToString();
        }

        static void OnMain(Action a)
        {
            Exception error = null;
            // An exception inside the main-thread action is caught there and rethrown on the
            // caller's thread, so Run's catch reports it.
            Engine.RunOnMain(() => { try { a(); } catch (Exception e) { error = e; } });
            if (error != null) throw error;
        }
        static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        // PATH: a GameObject name or an a/b/c path among the loaded scenes; active objects first.
        // PATH#N: the Nth of them (from 1, in scene order).
        public static GameObject Find(string path)
        {
            // "Button#2" gives name "Button" and n=2. "a#b" fails to parse, so the whole text is
            // the name and n=1. With "#3" the '#' is at 0, so "#3" itself is the name.
            int n, hash = path.LastIndexOf('#');
            if (hash < 1 || !int.TryParse(path.Substring(hash + 1), out n)) { n = 1; hash = path.Length; }
            var name = path.Substring(0, hash);
            // A name with '/' is matched as a path suffix. Otherwise the object's own name must
            // match exactly.
            var go = Engine.AllSceneObjects().Where(g => name.Contains("/") ? PathMatches(g, name) : g.name == name)
                .OrderBy(g => !g.activeInHierarchy).ElementAtOrDefault(n - 1);
            if (go == null) throw new ArgumentException("No object " + path);
            return go;
        }
        static bool PathMatches(GameObject g, string path)
        {
            var full = Engine.PathOf(g);
            // "b/c" matches "a/b/c" and "b/c" but not "ab/c", because the suffix must follow a
            // '/'.
            return full == path || full.EndsWith("/" + path);
        }
        static T Get<T>(string path) where T : Component
        {
            var c = Find(path).GetComponent<T>();
            if (c == null) throw new ArgumentException(path + " has no " + typeof(T).Name);
            return c;
        }

        static void Click(GameObject go)
        {
            // Clicking an inactive object, or a Button or Toggle that isn't interactable, is
            // refused.
            if (!go.activeInHierarchy) throw new ArgumentException(go.name + " is not active");
            var button = go.GetComponent<Button>();
            var toggle = go.GetComponent<Toggle>();
            // The Button if there is one, otherwise the Toggle.
            var selectable = (Selectable)button ?? toggle;
            if (selectable != null && !selectable.interactable) throw new ArgumentException(go.name + " is not interactable");
            // Every pointer event goes out at screen position (0,0).
            var data = new PointerEventData(EventSystem.current) { position = Vector2.zero };
            foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
            foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
            // Pointer down and up handlers run first, then the button's onClick, then the toggle
            // flips.
            if (button != null) button.onClick.Invoke();
            if (toggle != null) toggle.isOn = !toggle.isOn;
        }
        static void Type(GameObject go, string text)
        {
            var field = go.GetComponent<InputField>();
            if (field == null) throw new ArgumentException(go.name + " has no input field");
            // Sets the text and then fires onEndEdit with it, as if the user had finished typing.
            field.text = text; field.onEndEdit.Invoke(text);
        }
        static void Select(GameObject go, int index)
        {
            var dropdown = go.GetComponent<Dropdown>();
            if (dropdown == null) throw new ArgumentException(go.name + " has no dropdown");
            dropdown.value = index;
        }
        static void Call(GameObject go, string target, string[] args)
        {
            var parts = target.Split('.');
            // The component is matched by its simple type name, and the first match on the object
            // is used.
            var component = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == parts[0]);
            if (component == null) throw new ArgumentException(go.name + " has no " + parts[0]);
            var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Length == args.Length);
            if (method == null) throw new ArgumentException(parts[0] + " has no public " + parts[1] + " taking " + args.Length);
            // Each text argument is converted to its parameter's type.
            var values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
            var result = method.Invoke(component, values);
            // A method that returns IEnumerator on a MonoBehaviour is started as a coroutine, so
            // it runs across later frames.
            if (result is System.Collections.IEnumerator routine && component is MonoBehaviour mb) mb.StartCoroutine(routine);
        }
        internal static object Convert(string s, System.Type t)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            // Only "true", "on" or "1" (case-sensitive) give true. Anything else gives false.
            if (t == typeof(bool)) return s == "true" || s == "on" || s == "1";
            if (t == typeof(GameObject)) return Find(s);
            // A component parameter is given by the object path. The object is found and that
            // component is taken from it.
            if (typeof(Component).IsAssignableFrom(t)) return Find(s).GetComponent(t);
            // Any other type is parsed with invariant culture. For example, "2.5" to float gives
            // 2.5.
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }
        // One of the game's scripts by its class name.
        internal static System.Type Script(string typeName)
        {
            // Only Component types in the game's assembly are searched. The first one whose simple
            // name matches is used.
            var type = gameAssembly.GetTypes().FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
            if (type == null) throw new ArgumentException("No component " + typeName);
            return type;
        }
        static void Spawn(string typeName, Transform parent)
        {
            var type = Script(typeName);
            // Under a UI parent the new object gets a RectTransform so that it takes part in UI
            // layout.
            var go = parent is RectTransform ? new GameObject(typeName, typeof(RectTransform)) : new GameObject(typeName);
            // With false the object keeps its local values, not its world position.
            if (parent != null) go.transform.SetParent(parent, false);
            go.AddComponent(type);
        }

        // The active objects under PATH (or every loaded scene) with their texts and values.
        public static string Show(string path)
        {
            var sb = new StringBuilder();
            if (path != null)
            {
                var go = Find(path);
                // An inactive target gets only this line, because ShowTree prints nothing for
                // inactive objects.
                if (!go.activeInHierarchy) sb.AppendLine(go.name + "  (inactive)");
                ShowTree(go, 0, sb);
            }
            else
            {
                // With no path, every loaded scene and then the persistent objects are printed,
                // each under its name in brackets, with roots at depth 1.
                foreach (var s in Engine.LoadedScenes.Concat(new[] { Engine.persistent }))
                {
                    sb.AppendLine("[" + s.name + "]");
                    foreach (var root in s.roots.ToArray()) ShowTree(root, 1, sb);
                }
                sb.AppendLine("ambient " + RenderSettings.ambientSkyColor);
            }
            return sb.ToString();
        }
        static void ShowTree(GameObject go, int depth, StringBuilder sb)
        {
            // An inactive object is skipped together with its whole subtree.
            if (!go.activeInHierarchy) return;
            // Two spaces of indent per depth. For example, depth 2 gives four spaces before the
            // name.
            sb.Append(new string(' ', depth * 2)).Append(go.name).Append(Describe(go)).AppendLine();
            for (int i = 0; i < go.transform.childCount; i++) ShowTree(go.transform.GetChild(i).gameObject, depth + 1, sb);
        }
        static string Describe(GameObject go)
        {
            var parts = new List<string>();
            foreach (var c in go.GetComponents<Component>())
            {
                // Each component adds at most one part, taken from the first type that matches.
                if (c is Text t) parts.Add("\"" + t.text + "\"");
                else if (c is TMP_Text tt) parts.Add("\"" + tt.text + "\"");
                else if (c is InputField f) parts.Add("input \"" + f.text + "\"");
                else if (c is Toggle tg) parts.Add(tg.isOn ? "on" : "off");
                else if (c is Slider sl) parts.Add("value " + sl.value.ToString(CultureInfo.InvariantCulture));
                else if (c is Dropdown d) parts.Add("select " + d.value + (d.value < d.options.Count ? " \"" + d.options[d.value].text + "\"" : ""));
                else if (c is Button b && !b.interactable) parts.Add("disabled");
                else if (c is Image im && im.sprite != null) parts.Add("image " + im.sprite.name);
                else if (c is RawImage ri && ri.texture != null) parts.Add("picture " + ri.texture.width + "x" + ri.texture.height);
                else if (c is AudioSource au) parts.Add("audio " + (au.clip != null ? au.clip.name : "none") + (au.isPlaying ? " playing" : " stopped") + (au.loop ? " loop" : "") + " volume " + au.volume.ToString(CultureInfo.InvariantCulture));
                else if (c is UnityEngine.Video.VideoPlayer vp) parts.Add("video " + vp.url + (vp.isPlaying ? " playing" : ""));
            }
            // Parts are separated and led by two spaces. An object with no matched parts prints
            // only its name.
            return parts.Count > 0 ? "  " + string.Join("  ", parts) : "";
        }
    }
}

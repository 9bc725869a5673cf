// Stand-in for the engine's player loop, scenes, time, input, settings, saved data and resources; Engine is the host's entry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    // The scripts name this namespace; scenes are loaded through Application.
    static class SceneManager
    {
    }
}

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<string> layers = new List<string>();
        internal static int frame;
        internal static string pendingScene;
        internal static AsyncOperation pendingOperation;
        static List<Component> heldBack;

        public static bool quit { get; internal set; }

        public static void Setup(string dataPath, string productName, int width, int height, string[] userLayers)
        {
            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = Path.GetFullPath(dataPath);
            Application.productName = productName;
            Screen.width = width;
            Screen.height = height;
            layers.Clear();
            layers.AddRange(userLayers);
            PlayerPrefs.Reload();
        }

        public static void RegisterScene(string name, Action builder)
        {
            scenes[name] = builder;
        }

        public static void Reset()
        {
            foreach (var go in objects.ToArray()) {
                if (go.transform.parent == null) {
                    go.DestroyNow();
                }
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            toDestroy.Clear();
            scenes.Clear();
            frame = 0;
            pendingScene = null;
            pendingOperation = null;
            quit = false;
            Time.time = 0;
            Time.deltaTime = 0;
            Time.timeScale = 1;
            Input.Clear();
            Input.SetMouse(Vector3.zero, false, false, false);
            Input.SetTouches(new Touch[0]);
            Application.loadedLevelName = "";
        }

        public static void LoadNow(string name)
        {
            foreach (var go in objects.ToArray()) {
                if (go.transform.parent == null && !go.kept) {
                    go.DestroyNow();
                }
            }
            Application.loadedLevelName = name;
            heldBack = new List<Component>();
            scenes[name]();
            var awake = heldBack;
            heldBack = null;
            foreach (var c in awake) {
                if (!c.destroyed && c.gameObject.activeInHierarchy) {
                    Activate(c);
                }
            }
            // What the scene's Awakes destroyed is gone before the next frame (no Start for it).
            foreach (var obj in toDestroy.ToArray()) {
                obj.DestroyNow();
            }
            toDestroy.Clear();
        }

        public static void Frame(float seconds)
        {
            frame++;
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;

            var pending = behaviours.Where(b => !b.started && b.awoken && b.isActiveAndEnabled).ToList();
            while (pending.Count > 0) {
                foreach (var b in pending) {
                    if (!b.started && !b.destroyed && b.isActiveAndEnabled) {
                        b.started = true;
                        var result = Send(b, "Start");
                        if (result is IEnumerator routine) {
                            b.StartCoroutine(routine);
                        }
                    }
                }
                pending = behaviours.Where(b => !b.started && b.awoken && b.isActiveAndEnabled).ToList();
            }
            // Only Start, Update and coroutines run in a frame in this stub; Unity also sends
            // FixedUpdate and LateUpdate, which no behaviour gets here.
            foreach (var b in behaviours.ToArray()) {
                if (b.started && !b.destroyed && b.isActiveAndEnabled) {
                    Send(b, "Update");
                }
            }
            foreach (var co in coroutines.ToArray()) {
                if (coroutines.Contains(co) && co.Ready()) {
                    try {
                        co.Step();
                    }
                    catch (Exception e) {
                        // The engine logs a coroutine's exception, ends that coroutine and goes on.
                        Console.WriteLine("[Exception] " + co.owner.GetType().Name + " coroutine: " + e);
                        co.done = true;
                        coroutines.Remove(co);
                    }
                }
            }
            foreach (var obj in toDestroy.ToArray()) {
                obj.DestroyNow();
            }
            toDestroy.Clear();
            Input.Clear();
            if (pendingScene != null) {
                var name = pendingScene;
                pendingScene = null;
                LoadNow(name);
                if (pendingOperation != null) {
                    pendingOperation.isDone = true;
                    pendingOperation.progress = 1f;
                    pendingOperation = null;
                }
            }
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (!messages.TryGetValue((type, name), out var method)) {
                for (var t = type; t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType) {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, name)] = method;
            }
            return method;
        }

        internal static object Send(MonoBehaviour b, string message)
        {
            var method = FindMessage(b.GetType(), message);
            if (method == null) {
                return null;
            }
            try {
                return method.Invoke(b, null);
            }
            catch (TargetInvocationException e) {
                // The engine logs a script's exception and goes on with the next one.
                Console.WriteLine("[Exception] " + b.GetType().Name + "." + message + ": " + e.InnerException);
                return null;
            }
        }

        // Awake (then OnEnable) for one component of an active object; held back while a scene is built.
        internal static void Activate(Component c)
        {
            if (heldBack != null) {
                heldBack.Add(c);
                return;
            }
            c.Activated();
            if (c is MonoBehaviour mb) {
                if (!mb.awoken) {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
                if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed) {
                    Send(mb, "OnEnable");
                }
            }
        }

        internal static void ActivateTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) {
                if (go.activeInHierarchy) {
                    Activate(c);
                }
            }
            foreach (Transform child in go.transform.children.ToArray()) {
                if (child.gameObject.activeSelf) {
                    ActivateTree(child.gameObject);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray()) {
                if (c is MonoBehaviour mb && mb.awoken) {
                    if (mb.enabled) {
                        Send(mb, "OnDisable");
                    }
                    coroutines.RemoveAll(co => co.owner == mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray()) {
                if (child.gameObject.activeSelf) {
                    Deactivate(child.gameObject);
                }
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale = 1f;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class LayerMask
    {
        public static int NameToLayer(string layerName)
        {
            int i = Engine.layers.IndexOf(layerName);
            // Only the names passed to Setup are found, numbered from 8 in their order, so a
            // built-in name such as Default gives -1 here, while Unity gives 0 for Default.
            return i < 0 ? -1 : 8 + i;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; } = ".";
        public static string productName { get; internal set; } = "";
        public static string loadedLevelName { get; internal set; } = "";
        /// <summary>
        /// Setting this changes nothing here, as Frame steps by the seconds it is given; Unity uses
        /// it to limit how often frames run.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        public static void LoadLevel(string name)
        {
            Engine.pendingScene = name;
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            Engine.pendingScene = name;
            Engine.pendingOperation = new AsyncOperation();
            return Engine.pendingOperation;
        }

        /// <summary>
        /// Only prints the URL here; Unity opens it with the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("[OpenURL] " + url);
        }

        public static void CaptureScreenshot(string filename)
        {
            var shot = new Texture2D(Screen.width, Screen.height);
            File.WriteAllBytes(Path.Combine(persistentDataPath, filename), shot.EncodeToPNG());
            Console.WriteLine("[Screenshot] " + filename);
        }

        public static void Quit()
        {
            Console.WriteLine("[Quit]");
            foreach (var b in Engine.behaviours.ToArray()) {
                Engine.Send(b, "OnApplicationQuit");
            }
            Engine.quit = true;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Does nothing here; Unity writes the message to the console and log as a warning.
        /// </summary>
        public static void LogWarning(object message)
        {
        }

        /// <summary>
        /// Draws nothing here; in Unity the line shows in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f)
        {
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values = new Dictionary<string, string>();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        internal static void Reload()
        {
            values = new Dictionary<string, string>();
            if (File.Exists(FilePath)) {
                foreach (var line in File.ReadAllLines(FilePath)) {
                    int tab = line.IndexOf('\t');
                    values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                }
            }
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value.ToString();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static void Save()
        {
            File.WriteAllLines(FilePath, values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }

        public TextAsset(string text)
        {
            this.text = text;
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            // Only .xml and .txt files in a Resources folder beside the program are found, always
            // as a TextAsset; Unity's Resources.Load also returns textures, prefabs, audio and
            // other asset types.
            foreach (var ext in new[] { ".xml", ".txt" }) {
                var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                if (File.Exists(file)) {
                    return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
                }
            }
            return null;
        }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
    }

    public static class Input
    {
        static bool buttonDown, button, buttonUp;
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }
        public static Touch[] touches { get; private set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }

        public static void SetMouse(Vector3 position, bool down, bool held, bool up)
        {
            mousePosition = position;
            buttonDown = down;
            button = down || held;
            buttonUp = up;
        }

        public static void SetKeyDown(KeyCode key)
        {
            keysDown.Add(key);
        }

        public static void SetTouches(Touch[] value)
        {
            touches = value;
        }

        internal static void Clear()
        {
            buttonDown = false;
            buttonUp = false;
            keysDown.Clear();
        }

        /// <summary>
        /// Only button 0 is reported; buttons 1 and 2 always read false here, while Unity reports
        /// the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int index)
        {
            return index == 0 && buttonDown;
        }

        public static bool GetMouseButton(int index)
        {
            return index == 0 && button;
        }

        public static bool GetMouseButtonUp(int index)
        {
            return index == 0 && buttonUp;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }
    }
}

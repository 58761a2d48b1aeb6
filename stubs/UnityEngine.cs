// Stand-in for the Unity engine's core (UnityEngine), which cannot run here: objects and their
// messages, coroutines, the frame loop, input, PlayerPrefs, Resources, values and the device.
using System.Collections;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {

public class Object {
    internal bool destroyed;
    public virtual string name { get; set; }
    public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

    /// Copies the object with its children and components; references inside the copy point at the copied parts.
    public static GameObject Instantiate(GameObject original, Transform parent = null) {
        var map = new Dictionary<Object, Object>();
        var copy = original.Copy(map);
        copy.name = original.name + "(Clone)";
        foreach (var part in map.Values.OfType<Component>())
            for (var type = part.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    var value = field.GetValue(part);
                    if (value is Object o && map.TryGetValue(o, out var mapped)) field.SetValue(part, mapped);
                    else if (value is Object[] array) {
                        array = (Object[])array.Clone();
                        for (int i = 0; i < array.Length; i++)
                            if (array[i] != null && map.TryGetValue(array[i], out mapped)) array[i] = mapped;
                        field.SetValue(part, array);
                    }
                }
        copy.transform.SetParent(parent);
        copy.Refresh();
        return copy;
    }

    /// <summary>
    /// Destroy takes effect at once here: the object is detached and tests false straight away,
    /// while Unity waits until the end of the frame. This stub also accepts only a GameObject,
    /// where Unity accepts any Object.
    /// </summary>
    public static void Destroy(GameObject obj) {
        obj.transform.SetParent(null);
        obj.Kill();
    }

    public static T[] FindObjectsOfType<T>() where T : Object =>
        GameObject.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.parts.OfType<T>()).ToArray();
}

public class GameObject : Object {
    internal static readonly List<GameObject> scene = new();
    internal readonly List<Component> parts = new();
    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name) {
        this.name = name;
        parts.Add(transform = new Transform { gameObject = this });
        scene.Add(this);
    }

    public void SetActive(bool value) {
        activeSelf = value;
        Refresh();
    }

    /// On an inactive object the component wakes when the object is activated.
    public T AddComponent<T>() where T : Component, new() {
        var part = new T { gameObject = this };
        parts.Add(part);
        (part as Behaviour)?.Refresh();
        return part;
    }

    public T GetComponent<T>() => parts.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => parts.OfType<T>().ToArray();
    public static GameObject Find(string name) => scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

    internal void Refresh() {
        foreach (var b in parts.OfType<Behaviour>().ToList()) b.Refresh();
        foreach (var child in transform.children.ToList()) child.gameObject.Refresh();
    }

    internal GameObject Copy(Dictionary<Object, Object> map) {
        var copy = new GameObject(name) { activeSelf = activeSelf };
        map[this] = copy;
        map[transform] = copy.transform;
        copy.transform.position = transform.position;
        foreach (var part in parts.Skip(1)) {
            var clone = part.Clone();
            copy.parts.Add(clone);
            map[part] = clone;
        }
        foreach (var child in transform.children) child.gameObject.Copy(map).transform.SetParent(copy.transform);
        return copy;
    }

    internal void Kill() {
        destroyed = true;
        scene.Remove(this);
        foreach (var part in parts) {
            part.destroyed = true;
            if (part is Behaviour b) b.live = false;
        }
        foreach (var child in transform.children) child.gameObject.Kill();
    }
}

public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal Component Clone() {
        // A plain memberwise copy, so lists and arrays that do not hold engine objects stay shared
        // with the original. Unity's Instantiate gives the copy its own serialized data.
        var clone = (Component)MemberwiseClone();
        if (clone is Behaviour b) b.awake = b.live = b.started = false;
        return clone;
    }
}

public class Transform : Component, IEnumerable {
    public Vector3 position;
    internal readonly List<Transform> children = new();
    public Transform parent { get; private set; }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    public void SetParent(Transform newParent) {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }
}

/// Awake, OnEnable, Start and Update are called by name, private ones too, as the engine does.
public class Behaviour : Component {
    bool on = true;
    internal bool awake, live, started;
    public bool enabled { get => on; set { on = value; if (awake) Refresh(); } }
    bool Active => gameObject.activeInHierarchy && !destroyed;

    /// <summary>
    /// Only Awake and OnEnable are sent. Disabling, deactivating or destroying sends no OnDisable
    /// or OnDestroy, as Unity would.
    /// </summary>
    internal void Refresh() {
        if (Active && !awake) {
            awake = true;
            Send("Awake");
        }
        bool was = live;
        live = on && Active;
        if (live && !was) Send("OnEnable");
    }

    internal void Send(string message) =>
        GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
}

public class MonoBehaviour : Behaviour {
    /// Runs the routine to its first yield.
    public Coroutine StartCoroutine(IEnumerator routine) {
        var coroutine = new Coroutine { routine = routine, owner = this };
        coroutine.Step();
        return coroutine;
    }

    public static void print(object message) => Debug.Log(message);
}

public class Coroutine {
    internal IEnumerator routine;
    internal MonoBehaviour owner;
    internal float at;
    internal int frame;

    internal void Step() {
        if (!routine.MoveNext()) return;
        at = EngineLoop.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0);
        frame = EngineLoop.frame;
        EngineLoop.routines.Add(this);
    }
}

public class WaitForSeconds {
    internal float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public class ScriptableObject : Object { }

public class SerializeField : Attribute { }

/// The stand-in's own frame loop, for the host: the part of the engine that runs frames and reads keys.
public static class EngineLoop {
    internal static float time;
    internal static int frame;
    internal static KeyCode? down;
    internal static readonly List<Coroutine> routines = new();
    static KeyCode? pressed;

    /// Input.GetKeyDown(key) is true during the next frame only.
    public static void Press(KeyCode key) => pressed = key;

    public static void Frame(float deltaTime) {
        down = pressed;
        pressed = null;
        frame++;
        time += deltaTime;
        Time.deltaTime = deltaTime;
        var behaviours = GameObject.scene.SelectMany(g => g.parts).OfType<MonoBehaviour>().Where(b => b.live).ToList();
        foreach (var b in behaviours.Where(b => !b.started)) {
            b.started = true;
            b.Send("Start");
        }
        foreach (var b in behaviours.Where(b => b.live)) b.Send("Update");
        foreach (var c in routines.ToList()) {
            if (!c.owner || !c.owner.gameObject.activeInHierarchy) routines.Remove(c);
            else if (frame > c.frame && time >= c.at) {
                routines.Remove(c);
                c.Step();
            }
        }
        down = null;
    }
}

public static class Time {
    public static float deltaTime { get; internal set; }
}

/// <summary>
/// Only T is defined, so the host's key command accepts no other name, while Unity's KeyCode covers
/// the whole keyboard.
/// </summary>
public enum KeyCode { T }

public static class Input {
    public static bool GetKeyDown(KeyCode key) => EngineLoop.down == key;
}

public static class Application {
    /// <summary>
    /// Returns the working directory, where Unity gives a per-application user data folder.
    /// </summary>
    public static string persistentDataPath => Directory.GetCurrentDirectory();
}

/// Kept as "key=value" lines in PlayerPrefs.txt, read on first use and written on each change.
public static class PlayerPrefs {
    static Dictionary<string, string> prefs;
    static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
    static Dictionary<string, string> Prefs => prefs ??= System.IO.File.Exists(File)
        ? System.IO.File.ReadAllLines(File).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1]) : new();

    public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue;
    public static string GetString(string key) => Prefs.GetValueOrDefault(key, "");
    public static bool HasKey(string key) => Prefs.ContainsKey(key);
    public static void SetInt(string key, int value) => Save(() => Prefs[key] = value.ToString());
    public static void DeleteKey(string key) => Save(() => Prefs.Remove(key));

    static void Save(Action change) {
        change();
        System.IO.File.WriteAllLines(File, Prefs.Select(p => p.Key + "=" + p.Value));
    }
}

/// Reads Resources/<path>.json beside the program: "m_Script" names the class, public fields come from the JSON.
public static class Resources {
    static readonly Dictionary<string, Object> loaded = new();

    public static Object Load(string path) {
        var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
        if (loaded.TryGetValue(path, out var done) || !File.Exists(file)) return done;
        var json = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
        var script = json.GetProperty("m_Script").GetString();
        var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(script)).First(t => t != null);
        return loaded[path] = (Object)Read(json, type);
    }

    /// A sprite is written as its name and becomes a blank placeholder sprite of that name.
    static object Read(JsonElement json, Type type) {
        if (type == typeof(Sprite)) return new Sprite { name = json.GetString() };
        if (type == typeof(string) || type.IsPrimitive) return json.Deserialize(type);
        if (type.IsArray) {
            var items = json.EnumerateArray().Select(e => Read(e, type.GetElementType())).ToArray();
            var array = Array.CreateInstance(type.GetElementType(), items.Length);
            Array.Copy(items, array, items.Length);
            return array;
        }
        var obj = Activator.CreateInstance(type);
        foreach (var field in type.GetFields())
            if (json.TryGetProperty(field.Name, out var value)) field.SetValue(obj, Read(value, field.FieldType));
        return obj;
    }
}

public static class Debug {
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
}

public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
}

public struct Rect {
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
}

public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 down => new(0, -1, 0);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
}

public struct Color {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
}

public static class Mathf {
    /// Halves round to the even number, as the engine's does.
    public static int RoundToInt(float f) => (int)Math.Round(f);
}

public static class Random {
    public static int Range(int minInclusive, int maxExclusive) => System.Random.Shared.Next(minInclusive, maxExclusive);
}

public struct Resolution { public int width, height; }

/// A 1920x1080 display.
public static class Screen {
    public static int width = 1920, height = 1080, sleepTimeout;
    public static bool fullScreen = true;
    public static Resolution currentResolution => new() { width = width, height = height };

    public static void SetResolution(int width, int height, bool fullscreen) {
        Screen.width = width;
        Screen.height = height;
        fullScreen = fullscreen;
    }
}

/// Levels 0..5; a new install starts at 2.
public static class QualitySettings {
    static int level = 2;
    public static int GetQualityLevel() => level;
    public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = Math.Clamp(index, 0, 5);
}

/// This machine's memory in MB, or SYSTEM_MEMORY_SIZE from the environment; a test may set it.
public static class SystemInfo {
    public static int systemMemorySize = int.TryParse(Environment.GetEnvironmentVariable("SYSTEM_MEMORY_SIZE"), out var mb)
        ? mb : (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
}

public enum CursorLockMode { None }

public class AudioSource : Behaviour {
    public void Play() => Debug.Log(name + ": AudioSource plays");
}

/// There is no renderer: the screenshot is a blank placeholder file.
public static class ScreenCapture {
    public static void CaptureScreenshot(string filename) => File.WriteAllBytes(filename, []);
}
}

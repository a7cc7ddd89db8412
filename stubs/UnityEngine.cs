// Stand-in for the Unity engine (UnityEngine), which can't run here: only the members the project
// calls. A frame loop that the host steps (EngineLoop.Step) runs Awake, Start, Update and coroutines;
// WWW fetches for real; PlayerPrefs keeps its values in a file; Input, Screen and Application hold
// state that the host sets. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine {
    /// <summary>The host's part: steps frames and clears the engine's state between runs.</summary>
    public static class EngineLoop {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<KeyValuePair<MonoBehaviour, IEnumerator>> coroutines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();

        public static void Reset() {
            objects.Clear();
            coroutines.Clear();
            Input.Reset();
        }

        /// <summary>One frame: Start for new components, Update, then the coroutines that were waiting, on active objects.</summary>
        public static void Step() {
            var started = coroutines.ToList();
            var behaviours = objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours.Where(b => !b.started)) {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in behaviours) {
                Send(b, "Update");
            }
            foreach (var c in started) {
                var wait = c.Value.Current as WWW;
                if (c.Key.gameObject.destroyed || (wait != null && !wait.isDone)) {
                    continue;
                }
                if (!Run(c.Value)) {
                    coroutines.Remove(c);
                }
            }
            coroutines.RemoveAll(c => c.Key.gameObject.destroyed);
            objects.RemoveAll(o => o.destroyed);
            Input.EndFrame();
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            if (Run(routine)) {
                coroutines.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(owner, routine));
            }
        }

        // As in the engine, an exception is logged and ends only the coroutine that threw it.
        static bool Run(IEnumerator routine) {
            try {
                return routine.MoveNext();
            } catch (Exception e) {
                Console.Error.WriteLine(e);
                return false;
            }
        }

        internal static void Send(Component c, string message) {
            if (c.gameObject.destroyed) {
                return;
            }
            try {
                c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(c, null);
            } catch (TargetInvocationException e) {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }

    public class Object {
        public string name;

        /// <summary>Sends OnDestroy, then takes the object out of the loop at the end of the frame; its coroutines stop.</summary>
        public static void Destroy(Object obj) {
            var gameObject = (GameObject)obj;
            foreach (var c in gameObject.components.ToList()) {
                EngineLoop.Send(c, "OnDestroy");
            }
            gameObject.destroyed = true;
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name) {
            this.name = name;
            AddComponent<Transform>();
            EngineLoop.objects.Add(this);
        }

        public bool activeSelf { get; private set; } = true;
        public Transform transform => GetComponent<Transform>();

        /// <summary>A Transform subclass such as RectTransform takes the place of the object's Transform.</summary>
        public T AddComponent<T>() where T : Component, new() {
            var component = new T();
            if (component is Transform) {
                components.RemoveAll(c => c is Transform);
            }
            component.gameObject = this;
            components.Add(component);
            EngineLoop.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : class {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value) {
            activeSelf = value;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component {
        internal bool started;

        /// <summary>Runs to the first yield now; the loop resumes it each frame, or when the WWW it waits on is done.</summary>
        public void StartCoroutine(IEnumerator routine) {
            EngineLoop.StartCoroutine(this, routine);
        }
    }

    public class Transform : Component {
        public Vector3 position;
        public Vector3 localEulerAngles;

        /// <summary>The engine's rotation order (z, then x, then y) applied to the z axis; z does not change it.</summary>
        public Vector3 forward {
            get {
                double x = localEulerAngles.x * Math.PI / 180, y = localEulerAngles.y * Math.PI / 180;
                return new Vector3((float)(Math.Cos(x) * Math.Sin(y)), (float)-Math.Sin(x), (float)(Math.Cos(x) * Math.Cos(y)));
            }
        }
    }

    /// <summary>Centred on position, in screen pixels counted from the bottom left.</summary>
    public class RectTransform : Transform {
        public Vector2 sizeDelta;
    }

    public class Texture2D : Object {
        public Texture2D(int width, int height) {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute {
    }

    public struct Vector2 {
        public float x, y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Ray {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct Rect {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin => x;
        public float xMax => x + width;
        public float yMin { get => y; set { height += y - value; y = value; } }
        public float yMax { get => y + height; set => height = value - y; }

        public bool Contains(Vector2 point) {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }
    }

    public static class Mathf {
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    }

    public static class Time {
        public static float deltaTime => 1f / 30f;
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }
    }

    public enum KeyCode {
        Escape = 27,
        Mouse0 = 323
    }

    /// <summary>The host sets keys and buttons; Down and Up hold in the one frame the state changed.</summary>
    public static class Input {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), heldLastFrame = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static void SetKey(KeyCode key, bool down) {
            if (down) held.Add(key); else held.Remove(key);
        }

        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldLastFrame.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => !held.Contains(KeyCode.Mouse0 + button) && heldLastFrame.Contains(KeyCode.Mouse0 + button);

        internal static void EndFrame() {
            heldLastFrame = new HashSet<KeyCode>(held);
        }

        internal static void Reset() {
            held.Clear();
            heldLastFrame.Clear();
            mousePosition = new Vector3();
        }
    }

    public enum ScreenOrientation {
        Portrait = 1,
        LandscapeLeft = 3
    }

    public static class Screen {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }

    public enum RuntimePlatform {
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application {
        public static string identifier { get; set; } = "";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        /// <summary>There is no browser here: the URL is printed.</summary>
        public static void OpenURL(string url) {
            Console.WriteLine("OpenURL: " + url);
        }
    }

    /// <summary>Kept in PlayerPrefs.json beside the program, so values survive a restart once saved.</summary>
    public static class PlayerPrefs {
        static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values => values ??= File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
            : new Dictionary<string, string>();

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key) => Values.TryGetValue(key, out var value) ? value : "";
        public static void SetString(string key, string value) => Values[key] = value;
        public static void Save() => File.WriteAllText(path, JsonSerializer.Serialize(Values));
    }

    /// <summary>Fetches its URL through HttpClient in the background; an HTTP error status sets error too.</summary>
    public class WWW {
        static readonly HttpClient client = new HttpClient();
        readonly Task fetch;

        public WWW(string url) {
            fetch = Fetch(url);
        }

        async Task Fetch(string url) {
            try {
                using (var response = await client.GetAsync(url)) {
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            } catch (Exception e) {
                error = e.Message;
            }
        }

        public bool isDone => fetch.IsCompleted;
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        /// <summary>Images are not decoded: a blank texture.</summary>
        public Texture2D texture => new Texture2D(2, 2);
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
    }
}

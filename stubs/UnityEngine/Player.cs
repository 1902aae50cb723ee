// Stand-in for the Unity engine: input, camera, 2D physics raycast, sprites and their visibility,
// Resources, audio, Animator, PlayerPrefs and the other player services that the game calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unity's input, camera, 2D physics, rendering, audio, animation and saved settings imitated
    /// without a screen or sound. Input comes from the host, and visibility, hits and audio timing
    /// are computed from positions and game time.
    /// </summary>
    public enum KeyCode { None, Escape }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>The host sets the touches, mouse and keys for the coming frame; they clear after it.</summary>
    public static class Input
    {
        public static readonly List<Touch> touches = new List<Touch>();
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        internal static void EndFrame()
        {
            touches.Clear();
            keysDown.Clear();
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect = 9f / 16f;
        /// <summary>
        /// Takes the first MainCamera-tagged camera on an active object, even a disabled one,
        /// unlike Unity, which skips disabled cameras.
        /// </summary>
        public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        /// <summary>Screen points are world points here.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }

        internal bool Sees(Vector3 p, Vector3 scale)
        {
            Vector3 c = transform.position;
            float halfHeight = orthographicSize + Math.Abs(scale.y) / 2, halfWidth = orthographicSize * aspect + Math.Abs(scale.x) / 2;
            return Math.Abs(p.x - c.x) <= halfWidth && Math.Abs(p.y - c.y) <= halfHeight;
        }
    }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        /// <summary>Finds the box collider whose box (size times scale, at its object's position) holds the point.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            BoxCollider2D hit = Object.FindObjectsOfType<BoxCollider2D>().Where(b => b.enabled).Where(b =>
            {
                Vector3 p = b.transform.position, s = b.transform.lossyScale;
                return Math.Abs(origin.x - p.x) <= b.size.x * Math.Abs(s.x) / 2 && Math.Abs(origin.y - p.y) <= b.size.y * Math.Abs(s.y) / 2;
            }).OrderBy(b => Math.Abs(origin.x - b.transform.position.x) + Math.Abs(origin.y - b.transform.position.y)).FirstOrDefault();
            return new RaycastHit2D { collider = hit };
        }
    }

    public class Sprite : Object { }

    public class Renderer : Behaviour
    {
        public int sortingOrder;
        internal bool wasVisible;

        /// <summary>A renderer that leaves the main camera's view gets OnBecameInvisible once.</summary>
        internal static void CheckVisibility()
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                return;
            }
            foreach (Renderer r in Object.FindObjectsOfType<Renderer>())
            {
                bool visible = cam.Sees(r.transform.position, r.transform.lossyScale);
                if (r.wasVisible && !visible)
                {
                    foreach (MonoBehaviour m in r.GetComponents<MonoBehaviour>())
                    {
                        Engine.Send(m, "OnBecameInvisible");
                    }
                }
                r.wasVisible = visible;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Sprite> loaded = new Dictionary<string, Sprite>();

        /// <summary>Loads Resources/PATH.png beside the game as a Sprite named after the file, or null.</summary>
        public static T Load<T>(string path) where T : Object
        {
            // Types other than Sprite give null, unlike Unity, which loads any asset type.
            if (typeof(T) != typeof(Sprite))
            {
                return null;
            }
            if (!loaded.TryGetValue(path, out Sprite sprite) && File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png")))
            {
                sprite = loaded[path] = new Sprite { name = Path.GetFileName(path) };
            }
            return sprite as T;
        }

        /// <summary>Every object of the type, active or not (prefabs too).</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            IEnumerable<GameObject> all = Engine.objects.Concat(Engine.prefabs);
            return all.Cast<Object>().Concat(all.SelectMany(g => g.components)).OfType<T>().ToArray();
        }
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// A fixed one second unless set, unlike Unity, where the length comes from the sound's
        /// data.
        /// </summary>
        public float length = 1f;
    }

    /// <summary>Plays nothing aloud: Play logs the clip and it counts as playing for its length in game time.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        [SerializeField] float level = 1f;
        public bool loop;
        bool playing;
        float startTime;

        public float volume { get { return level; } set { level = Mathf.Clamp01(value); } }
        public bool isPlaying { get { return playing && clip != null && (loop || Time.time - startTime < clip.length); } }
        public float time { get { return isPlaying ? (Time.time - startTime) % clip.length : 0f; } }

        public void Play()
        {
            Debug.Log("Audio: playing " + (clip == null ? "nothing" : clip.name) + " on " + name);
            playing = true;
            startTime = Time.time;
        }

        public void Stop() { playing = false; }
    }

    /// <summary>Keeps the triggers and bools that the scripts set.</summary>
    public class Animator : Behaviour
    {
        /// <summary>
        /// Triggers stay set until ResetTrigger, unlike Unity, where a transition that fires
        /// consumes its trigger.
        /// </summary>
        public readonly HashSet<string> triggers = new HashSet<string>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetTrigger(string name) { triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }
    }

    /// <summary>Kept in a JSON file that UNITY_PLAYERPREFS names (else PlayerPrefs.json beside the game).</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> prefs = new Dictionary<string, JsonElement>();
        static string file;

        static PlayerPrefs() { Load(); }

        internal static void Load()
        {
            file = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
            prefs = File.Exists(file) && new FileInfo(file).Length > 0 ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new Dictionary<string, JsonElement>();
        }

        static void Set(string key, object value)
        {
            prefs[key] = JsonSerializer.SerializeToElement(value);
            File.WriteAllText(file, JsonSerializer.Serialize(prefs));
        }

        public static int GetInt(string key, int defaultValue = 0) { return prefs.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return prefs.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static bool HasKey(string key) { return prefs.ContainsKey(key); }
        /// <summary>
        /// Does nothing, since every Set already writes the file, unlike Unity, where Save is what
        /// writes changes to disk.
        /// </summary>
        public static void Save() { }
    }

    public static class SystemInfo
    {
        /// <summary>Stable for the machine.</summary>
        public static string deviceUniqueIdentifier
        {
            get { return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant(); }
        }
    }

    public static class GUIUtility
    {
        /// <summary>The clipboard, which the host can read.</summary>
        public static string systemCopyBuffer = "";
    }

    public class TextEditor
    {
        public string text = "";
        bool selected;
        public void SelectAll() { selected = true; }
        public void Copy()
        {
            if (selected)
            {
                GUIUtility.systemCopyBuffer = text;
            }
        }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int sleepTimeout;
    }
}

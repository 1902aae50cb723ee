// Stand-in for the Unity engine: the player loop (life cycle, coroutines, frames, scenes, Instantiate
// and Destroy) and the small entry point that the host uses to step frames and reset everything.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> prefabs = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly HashSet<Object> toDestroy = new HashSet<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static bool building, endOfFrame;
        internal static Scene activeScene;
        /// <summary>Runs after every frame's end (the network stand-in sends and receives here).</summary>
        internal static event Action FrameEnded;
        /// <summary>Runs when the host resets the engine.</summary>
        internal static event Action Resetting;

        /// <summary>Registers the code that builds a scene, as the editor would have saved it.</summary>
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        /// <summary>Turns an object built by a scene builder into a prefab: it takes no part in the frames.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.asset = true;
            objects.Remove(go);
            prefabs.Add(go);
            return go;
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            // Only Start and Update are sent here; unlike Unity's player loop, this stub sends no
            // FixedUpdate or LateUpdate.
            List<Behaviour> live = objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Behaviour>().ToList();
            foreach (Behaviour b in live)
            {
                if (!b.started && b.awoken && b.isActiveAndEnabled && !toDestroy.Contains(b) && !toDestroy.Contains(b.gameObject))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (Behaviour b in live)
            {
                if (b.started && b.isActiveAndEnabled)
                {
                    Send(b, "Update");
                }
            }
            RunCoroutines();
            endOfFrame = true;
            RunCoroutines();
            endOfFrame = false;
            Renderer.CheckVisibility();
            foreach (Object o in toDestroy.ToList())
            {
                DestroyNow(o);
            }
            toDestroy.Clear();
            Input.EndFrame();
            FrameEnded?.Invoke();
            Debug.EndFrame();
        }

        /// <summary>Destroys every object and stops everything, for a fresh start.</summary>
        public static void Reset()
        {
            Resetting?.Invoke();
            foreach (GameObject go in objects.ToList())
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            prefabs.Clear();
            coroutines.Clear();
            toDestroy.Clear();
            Time.time = 0;
            Time.frameCount = 0;
            Input.EndFrame();
            SceneManager.sceneLoaded = null;
            PlayerPrefs.Load();
        }

        /// <summary>
        /// The stub builds the scene inside this call and sends Awake and OnEnable before
        /// returning. Unity's SceneManager.LoadScene finishes loading in the next frame instead.
        /// </summary>
        internal static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                // An unregistered name throws here; Unity logs an error instead.
                throw new ArgumentException("Scene '" + name + "' was not registered by the host");
            }
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.persistent).ToList())
            {
                DestroyNow(go);
            }
            int first = objects.Count;
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            objects.RemoveAll(g => g.transform.root.gameObject.asset);
            activeScene = new Scene(name);
            foreach (GameObject go in objects.Skip(first).Where(g => g.transform.parent == null).ToList())
            {
                Activate(go);
            }
            SceneManager.sceneLoaded?.Invoke(activeScene, LoadSceneMode.Single);
        }

        internal static Component Attach(GameObject go, Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            return c;
        }

        /// <summary>Awake then OnEnable for a component of an object that is active.</summary>
        internal static void Awaken(Component c)
        {
            if (building || !(c is Behaviour b) || b.awoken)
            {
                return;
            }
            b.awoken = true;
            Send(b, "Awake");
            if (b.isActiveAndEnabled && !b.destroyed && !b.live)
            {
                b.live = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            if (building || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToList())
            {
                if (!b.awoken)
                {
                    Awaken(b);
                }
                else if (b.enabled && go.activeInHierarchy && !b.live)
                {
                    b.live = true;
                    Send(b, "OnEnable");
                }
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                Activate(child.gameObject);
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToList())
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
            foreach (Behaviour b in go.components.OfType<Behaviour>().Where(b => b.awoken).ToList())
            {
                if (b.live)
                {
                    b.live = false;
                    Send(b, "OnDisable");
                }
                StopCoroutines(c => c.owner == b);
            }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (wasActive && !go.activeInHierarchy)
            {
                Deactivate(go);
            }
            else if (!wasActive && go.activeInHierarchy)
            {
                Activate(go);
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj)
            {
                toDestroy.Add(obj);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is Component c)
            {
                if (c is Behaviour b && b.awoken)
                {
                    if (b.live)
                    {
                        b.live = false;
                        Send(b, "OnDisable");
                    }
                    Send(b, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                StopCoroutines(r => r.owner == c);
                return;
            }
            GameObject go = (GameObject)obj;
            if (go.activeInHierarchy)
            {
                Deactivate(go);
            }
            go.destroyed = true;
            foreach (Transform child in go.transform.children.ToList())
            {
                DestroyNow(child.gameObject);
            }
            foreach (Behaviour b in go.components.OfType<Behaviour>().Where(b => b.awoken))
            {
                Send(b, "OnDestroy");
                StopCoroutines(r => r.owner == b);
            }
            foreach (Component comp in go.components)
            {
                comp.destroyed = true;
            }
            if (go.transform.parent != null)
            {
                go.transform.parent.children.Remove(go.transform);
            }
            objects.Remove(go);
        }

        /// <summary>Calls a message (Awake, Start, Update...) if the script has it; a throw is logged.</summary>
        internal static void Send(Component target, string message)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(Predicate<Coroutine> which)
        {
            foreach (Coroutine c in coroutines.Where(c => which(c)))
            {
                c.done = true;
            }
            coroutines.RemoveAll(which);
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && c.owner && Ready(c))
                {
                    Advance(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case WaitForEndOfFrame _:
                    return endOfFrame && Time.frameCount >= c.resumeFrame;
                case WaitForSeconds w:
                    return !endOfFrame && Time.time >= c.resumeTime;
                case AsyncOperation op:
                    return !endOfFrame && op.isDone;
                case CustomYieldInstruction y:
                    return !endOfFrame && !y.keepWaiting;
                // A yielded Coroutine falls through to this case and resumes on the next frame.
                // Unity waits until that nested coroutine has finished.
                default:
                    return !endOfFrame && Time.frameCount >= c.resumeFrame;
            }
        }

        static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    c.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                c.done = true;
                Debug.LogException(e);
                return;
            }
            c.wait = c.routine.Current;
            c.resumeFrame = Time.frameCount + (c.wait is WaitForEndOfFrame && !endOfFrame ? 0 : 1);
            if (c.wait is WaitForSeconds w)
            {
                c.resumeTime = Time.time + w.seconds - 0.0001f;
            }
        }

        /// <summary>Instantiate: copies the hierarchy, its components and their serialized fields, with
        /// references inside the copied hierarchy pointing at the copy.</summary>
        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            GameObject source = Object.GameObjectOf(original);
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool wasBuilding = building;
            building = true;
            GameObject copy = CloneTree(source, map);
            building = wasBuilding;
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component).ToList())
            {
                for (Type t = pair.Key.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        {
                            // Arrays are copied, but a List or another non-Object value stays
                            // shared between the original and the copy. Unity's Instantiate gives
                            // the copy its own serialized data.
                            f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
                        }
                    }
                }
            }
            copy.transform.SetParent(parent, false);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.tag = source.tag;
            go.layer = source.layer;
            go.selfActive = source.selfActive;
            // Only the position is copied, so a clone loses the source's rotation and scale,
            // unlike Unity's Instantiate.
            go.transform.position = source.transform.position;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                map[c] = go.AddComponent(c.GetType());
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(go.transform);
            }
            return go;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out Object mapped))
            {
                return mapped;
            }
            if (value is Array array && array.Rank == 1)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            return value;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int resumeFrame;
        internal float resumeTime;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool done;
        public bool isDone { get { return done; } internal set { done = value; } }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public static class Time
    {
        /// <summary>
        /// The stub uses a fixed 1/60 second per frame, not Unity's measured frame time, so after
        /// 60 Steps Time.time is 1.
        /// </summary>
        public static float deltaTime { get { return 1f / 60f; } }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        static HashSet<string> lastFrame = new HashSet<string>(), thisFrame = new HashSet<string>();
        static readonly Dictionary<string, int> repeats = new Dictionary<string, int>();
        static readonly object gate = new object();

        public static void Log(object message) { Write(message == null ? "Null" : message.ToString()); }
        public static void LogWarning(object message) { Write("Warning: " + message); }
        public static void LogError(object message) { Write("Error: " + message); }
        public static void LogException(Exception e) { Write(e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim()); }

        /// <summary>Prints a line; a line that the frame before printed too is counted instead, and the
        /// count is printed once it stops.</summary>
        static void Write(string line)
        {
            // A line printed in the frame before is only counted, whereas Unity logs each call.
            lock (gate)
            {
                thisFrame.Add(line);
                if (lastFrame.Contains(line))
                {
                    repeats[line] = repeats.GetValueOrDefault(line) + 1;
                    return;
                }
                Console.WriteLine(line);
            }
        }

        internal static void EndFrame()
        {
            lock (gate)
            {
                foreach (string line in repeats.Keys.Where(l => !thisFrame.Contains(l)).ToList())
                {
                    Console.WriteLine("(" + repeats[line] + " more times: " + line + ")");
                    repeats.Remove(line);
                }
                lastFrame = thisFrame;
                thisFrame = new HashSet<string>();
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public static class SceneManager
    {
        public static Action<Scene, LoadSceneMode> sceneLoaded;
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
        public static Scene GetActiveScene() { return Engine.activeScene; }
    }
}

// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform). Life cycle and frames are run by Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unity's object model imitated in memory. The comments below mark only where this differs
    /// from Unity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;
        string objName = "";

        public virtual string name { get { return objName; } set { objName = value; } }

        static bool IsNull(Object o) { return o is null || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return o is Object other ? this == other : o == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }
        /// <summary>
        /// The rotation argument is ignored here, unlike Unity, which gives the clone that
        /// rotation.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = Engine.Clone(original, null);
            GameObject go = GameObjectOf(clone);
            go.transform.position = position;
            Engine.Activate(go);
            return clone;
        }
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            T clone = Engine.Clone(original, parent);
            Engine.Activate(GameObjectOf(clone));
            return clone;
        }

        /// <summary>The object itself, or the one a component is on.</summary>
        internal static GameObject GameObjectOf(Object obj) { return obj as GameObject ?? (obj as Component).gameObject; }

        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        /// <summary>
        /// Marks the root of the object's hierarchy, so called on a child it keeps the whole tree,
        /// unlike Unity, where DontDestroyOnLoad only works for root objects.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObjectOf(obj).transform.root.gameObject.persistent = true;
        }
        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool persistent, asset, selfActive = true;
        public Transform transform { get; private set; }
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.objects.Add(this);
            foreach (Type t in types)
            {
                if (t != typeof(RectTransform))
                {
                    AddComponent(t);
                }
            }
        }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return selfActive; } }
        public bool activeInHierarchy { get { return !destroyed && selfActive && !asset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = Engine.Attach(this, type);
            if (activeInHierarchy)
            {
                Engine.Awaken(c);
            }
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                found.AddRange(GetComponents<T>());
                foreach (Transform child in transform.children)
                {
                    found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
                }
            }
            return found.ToArray();
        }

        public void SetActive(bool value)
        {
            if (value == selfActive)
            {
                return;
            }
            bool was = activeInHierarchy;
            selfActive = value;
            Engine.ActiveChanged(this, was);
        }

        /// <summary>
        /// Matches the exact name only, unlike Unity, where a name containing slashes is followed
        /// as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public bool CompareTag(string t) { return gameObject.tag == t; }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool isEnabled = true;
        internal bool awoken, started, live;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (value == isEnabled)
                {
                    return;
                }
                isEnabled = value;
                if (awoken && gameObject.activeInHierarchy && live != value)
                {
                    live = value;
                    Engine.Send(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }
        public bool isActiveAndEnabled { get { return isEnabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(c => c.routine == routine); }
        public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(c => c == routine); }
        public void StopAllCoroutines() { Engine.StopCoroutines(c => c.owner == this); }
        public static void print(object message) { Debug.Log(message); }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 worldPosition;
        Transform parentTransform;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public Vector3 position
        {
            get { return worldPosition; }
            set
            {
                Vector3 delta = value - worldPosition;
                worldPosition = value;
                foreach (Transform child in children)
                {
                    child.position += delta;
                }
            }
        }
        /// <summary>
        /// Local position is the plain offset from the parent's position here, unlike Unity, which
        /// also applies the parent's rotation and scale.
        /// </summary>
        public Vector3 localPosition
        {
            get { return parent == null ? position : position - parent.position; }
            set { position = parent == null ? value : parent.position + value; }
        }
        public Vector3 lossyScale
        {
            get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); }
        }
        /// <summary>
        /// Always the identity, and setting it does nothing, unlike Unity, where rotation is stored
        /// and drives eulerAngles.
        /// </summary>
        public Quaternion rotation { get { return Quaternion.identity; } set { } }
        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public Transform root { get { return parent == null ? this : parent.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
        /// <summary>
        /// Adds to a separate eulerAngles field that never changes rotation, unlike Unity, where
        /// Rotate turns the object's stored rotation.
        /// </summary>
        public void Rotate(float x, float y, float z) { eulerAngles += new Vector3(x, y, z); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 local = localPosition;
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = p;
            if (p != null)
            {
                p.children.Add(this);
            }
            if (!worldPositionStays)
            {
                localPosition = local;
            }
            Engine.ActiveChanged(gameObject, was);
        }

        /// <summary>
        /// Looks only among direct children by exact name, unlike Unity, which also accepts a
        /// slash-separated path.
        /// </summary>
        public Transform Find(string n) { return children.FirstOrDefault(c => c.name == n); }
    }

    public class RectTransform : Transform
    {
        public Vector2 offsetMin;
        public Vector2 offsetMax;
    }
}

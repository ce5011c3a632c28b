// Stand-in for part of the Unity engine (objects, game objects, components, behaviours), written for
// this project from what its scripts call. It is not the engine's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// The tooltip text and the range limits are dropped in this stub, while Unity's attributes
    /// keep them in readonly fields (tooltip, min, max).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The required types are ignored, and AddComponent never adds them; Unity stores them and
        /// adds any missing required component along with the one asked for.
        /// </summary>
        public RequireComponent(Type type) { }
        public RequireComponent(Type type, Type type2) { }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class Object
    {
        static int sNextId;
        readonly int mId = ++sNextId;
        string mName = "";
        internal bool IsDestroyed { get; set; }

        public string name
        {
            get { return this is Component c && c.mGameObject != null ? c.mGameObject.name : mName; }
            set { if (this is Component c && c.mGameObject != null) c.mGameObject.name = value; else mName = value; }
        }
        public int GetInstanceID() { return mId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.IsDestroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return mId; }

        public static void Destroy(Object obj) { Engine.Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { Engine.Destroy(obj, t); }
        /// <summary>
        /// This stub marks the root of the target's hierarchy, while Unity acts only on root
        /// objects and components on them and logs a warning for any other object.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.KeepOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Instantiate(original, null, null, null, false); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Instantiate(original, parent, null, null, false); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Engine.Instantiate(original, null, position, rotation, true); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Engine.Instantiate(original, parent, position, rotation, true); }
        public static Object Instantiate(Object original) { return Engine.Instantiate(original, null, null, null, false); }
        public static Object Instantiate(Object original, Transform parent) { return Engine.Instantiate(original, parent, null, null, false); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Instantiate(original, null, position, rotation, true); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Engine.Instantiate(original, parent, position, rotation, true); }

        public static T FindObjectOfType<T>() where T : Object { return Engine.ActiveComponents<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return Engine.ActiveComponents<T>().ToArray(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool IsPrefab;
        internal bool KeepOnLoad;
        bool mActiveSelf = true;
        Transform mTransform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            IsPrefab = Engine.BuildingPrefab;
            bool rect = components.Contains(typeof(RectTransform));
            mTransform = rect ? new RectTransform() : new Transform();
            Attach(mTransform);
            Engine.Register(this);
            foreach (var t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }
        internal GameObject(string name, bool prefab, bool rect)
        {
            this.name = name;
            IsPrefab = prefab;
            mTransform = rect ? new RectTransform() : new Transform();
            Attach(mTransform);
            Engine.Register(this);
        }

        void Attach(Component c) { c.mGameObject = this; Components.Add(c); }

        public Transform transform { get { return mTransform; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        /// <summary>
        /// Any string is taken as a tag here, while Unity throws when a tag that the project does
        /// not define is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return mActiveSelf; } }
        public bool activeInHierarchy
        {
            get { return mActiveSelf && !IsDestroyed && (mTransform.parent == null || mTransform.parent.gameObject.activeInHierarchy); }
        }
        internal bool InScene { get { return !IsPrefab && !IsDestroyed; } }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value) return;
            bool before = activeInHierarchy;
            mActiveSelf = value;
            bool after = activeInHierarchy;
            if (before != after) Engine.ActiveChanged(this, after);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            // RequireComponent and DisallowMultipleComponent are not consulted here, unlike Unity,
            // which adds the required components and refuses a second copy of a disallowed one.
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Serializer.FillNulls(c);
            Engine.Added(this, c);
            return c;
        }
        internal Component AddCopy(Component c)
        {
            Attach(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in Components) if (!c.IsDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            return Components.Where(c => !c.IsDestroyed && c is T).Cast<T>().ToArray();
        }
        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }
        public T[] GetComponentsInChildren<T>()
        {
            var result = new List<T>();
            Collect(this, result);
            return result.ToArray();
        }
        // Active objects only; a prefab's objects count by their own active flag.
        static void Collect<T>(GameObject go, List<T> result)
        {
            if (go.IsPrefab ? !go.activeSelf : !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.Children.ToArray()) Collect(child.gameObject, result);
        }

        /// <summary>
        /// Only the whole name is compared, while Unity also accepts a path of names joined by
        /// slashes.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// A tag that is not defined simply matches nothing and gives null here, unlike Unity,
        /// which throws for a tag the project does not define.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            return Engine.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject mGameObject;
        public GameObject gameObject { get { return mGameObject; } }
        public Transform transform { get { return mGameObject.transform; } }
        public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }
        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool mEnabled = true;
        internal bool Awoken, Started;
        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value) return;
                mEnabled = value;
                if (Awoken && !IsDestroyed && gameObject.activeInHierarchy)
                    Engine.Message(this, value ? "OnEnable" : "OnDisable", null);
            }
        }
        public bool isActiveAndEnabled { get { return mEnabled && gameObject.activeInHierarchy; } }
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal IEnumerator Root;
        internal MonoBehaviour Owner;
        internal float WaitUntil = -1f;
        internal Coroutine Awaited;
        internal bool Done;
        internal int StartFrame;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> Coroutines = new List<Coroutine>();

        /// <summary>
        /// Nothing checks that the object is active, while Unity refuses to start a coroutine on an
        /// inactive object and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { Root = routine, Owner = this };
            co.Stack.Push(routine);
            Coroutines.Add(co);
            Engine.Advance(co);
            return co;
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in Coroutines) if (co.Root == routine) co.Done = true;
        }
        public void StopAllCoroutines() { foreach (var co in Coroutines) co.Done = true; }
        public static void print(object message) { Debug.Log(message); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            // Awake and OnEnable are not sent to the new instance, unlike Unity's CreateInstance,
            // which calls both.
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.FillNulls(o);
            return o;
        }
    }
}

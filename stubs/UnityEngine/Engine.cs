// Stand-in for part of the Unity engine (the player loop, messages, instantiation, serialized fields,
// time, input, scenes, application, logging) and the host entry through which a program or a test
// does what the editor and the player do. Written for this project; it is not the engine's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    internal static class Engine
    {
        static List<GameObject> sScene = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> sPendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> sMessages = new Dictionary<(Type, string), MethodInfo>();
        internal static bool BuildingPrefab;
        internal static bool Deferring;
        internal static bool InFrame;
        internal static int FrameCount;
        internal static int PendingLoad = -1;

        internal static void Register(GameObject go) { if (!go.IsPrefab) sScene.Add(go); }
        internal static IEnumerable<GameObject> SceneObjects() { return sScene.Where(g => !g.IsDestroyed).ToList(); }

        internal static List<T> ActiveComponents<T>() where T : class
        {
            var result = new List<T>();
            foreach (var go in sScene.ToArray())
            {
                if (go.IsDestroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.Components)
                    if (!c.IsDestroyed && c is T t) result.Add(t);
            }
            return result;
        }

        static List<Behaviour> ActiveBehaviours() { return ActiveComponents<Behaviour>(); }

        // Messages
        static MethodInfo Find(Type type, string message)
        {
            if (sMessages.TryGetValue((type, message), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
            sMessages[(type, message)] = found;
            return found;
        }

        internal static object Message(Component c, string message, object arg)
        {
            var m = Find(c.GetType(), message);
            if (m == null) return null;
            try
            {
                var result = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                // An exception thrown by a message leaves the current Step and stops the rest of
                // the frame, unlike Unity, which logs exceptions from script callbacks and goes on
                // with the other scripts.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static void SendMessage(GameObject go, string message, object arg)
        {
            foreach (var c in go.Components.ToArray())
                if (c is Behaviour && !c.IsDestroyed && !go.IsDestroyed) Message(c, message, arg);
        }

        // Life cycle
        internal static void Added(GameObject go, Component c)
        {
            if (go.IsPrefab || Deferring || !go.activeInHierarchy) return;
            Wake(c as Behaviour);
        }

        static void Wake(Behaviour b)
        {
            if (b == null || b.IsDestroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.Awoken)
            {
                b.Awoken = true;
                Message(b, "Awake", null);
            }
            if (b.enabled && !b.IsDestroyed && b.gameObject.activeInHierarchy) Message(b, "OnEnable", null);
        }

        static void Hierarchy(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.Children.ToArray()) Hierarchy(child.gameObject, into);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (go.IsPrefab || Deferring) return;
            var all = new List<GameObject>();
            Hierarchy(go, all);
            foreach (var g in all)
            {
                if (g.activeInHierarchy != active) continue;
                foreach (var c in g.Components.ToArray())
                {
                    if (!(c is Behaviour b) || b.IsDestroyed) continue;
                    if (active) Wake(b);
                    else
                    {
                        if (b.Awoken && b.enabled) Message(b, "OnDisable", null);
                        if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                    }
                }
            }
        }

        internal static void WakeScene()
        {
            foreach (var go in SceneObjects())
                if (go.activeInHierarchy)
                    foreach (var c in go.Components.ToArray())
                        if (c is Behaviour b && !b.Awoken) Wake(b);
        }

        static void EnsureStarted(Behaviour b)
        {
            if (b.Started || !b.Awoken) return;
            b.Started = true;
            Message(b, "Start", null);
        }

        static bool Live(Behaviour b) { return !b.IsDestroyed && b.enabled && b.gameObject.activeInHierarchy; }

        static void Broadcast(string message)
        {
            foreach (var b in ActiveBehaviours())
            {
                if (!Live(b)) continue;
                EnsureStarted(b);
                if (Live(b)) Message(b, message, null);
            }
        }

        // Coroutines
        internal static void Advance(Coroutine co)
        {
            co.WaitUntil = -1f;
            co.Awaited = null;
            co.StartFrame = FrameCount;
            while (!co.Done && co.Stack.Count > 0)
            {
                var top = co.Stack.Peek();
                if (!top.MoveNext())
                {
                    co.Stack.Pop();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested) { co.Stack.Push(nested); continue; }
                if (current is WaitForSeconds wait) co.WaitUntil = Time.time + wait.Seconds;
                else if (current is Coroutine other) co.Awaited = other;
                return;
            }
            co.Done = true;
        }

        static void RunCoroutines()
        {
            foreach (var mb in ActiveComponents<MonoBehaviour>())
            {
                foreach (var co in mb.Coroutines.ToArray())
                {
                    if (co.Done || co.StartFrame >= FrameCount || mb.IsDestroyed || !mb.gameObject.activeInHierarchy) continue;
                    if (co.WaitUntil >= 0f && Time.time < co.WaitUntil - 1e-5f) continue;
                    if (co.Awaited != null && !co.Awaited.Done) continue;
                    Advance(co);
                }
                mb.Coroutines.RemoveAll(c => c.Done);
            }
        }

        // Destruction
        internal static void Destroy(Object obj, float delay)
        {
            if (obj == null) return;
            sPendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                Hierarchy(go, all);
                foreach (var g in all)
                {
                    bool active = g.activeInHierarchy;
                    foreach (var c in g.Components.ToArray()) Retire(c, active);
                }
                go.transform.SetParent(null, true);
                foreach (var g in all)
                {
                    g.IsDestroyed = true;
                    foreach (var c in g.Components) c.IsDestroyed = true;
                }
                sScene.RemoveAll(g => g.IsDestroyed);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform does nothing here and gives no message, whereas Unity
                // logs an error that a Transform can't be destroyed.
                if (c is Transform) return;
                Retire(c, c.gameObject.activeInHierarchy);
                c.IsDestroyed = true;
                c.gameObject.Components.Remove(c);
            }
            else obj.IsDestroyed = true;
        }

        static void Retire(Component c, bool active)
        {
            if (!(c is Behaviour b) || b.IsDestroyed) return;
            if (b is MonoBehaviour mb) mb.StopAllCoroutines();
            if (b.Awoken && b.enabled && active) Message(b, "OnDisable", null);
            if (b.Awoken) Message(b, "OnDestroy", null);
        }

        static void EndOfFrame()
        {
            while (true)
            {
                var due = sPendingDestroy.Where(p => p.Value <= Time.time + 1e-5f).ToList();
                if (due.Count == 0) break;
                foreach (var p in due) sPendingDestroy.Remove(p);
                foreach (var p in due) DestroyNow(p.Key);
            }
            if (PendingLoad >= 0)
            {
                int index = PendingLoad;
                PendingLoad = -1;
                SceneManager.Perform(index);
            }
        }

        internal static void Step(float dt)
        {
            InFrame = true;
            try
            {
                FrameCount++;
                // The frame's deltaTime is the scaled dt with no upper limit, unlike Unity, which
                // clamps it to Time.maximumDeltaTime.
                Time.deltaTime = dt * Time.timeScale;
                Time.time += Time.deltaTime;
                Time.realtimeSinceStartup += dt;
                Input.NextFrame();
                foreach (var b in ActiveBehaviours()) if (Live(b)) EnsureStarted(b);
                if (Time.deltaTime > 0f)
                {
                    // Each frame in which scaled time passes runs FixedUpdate and the physics step
                    // exactly once with the frame's deltaTime, whereas Unity runs them zero or
                    // more times per frame on the fixed timestep Time.fixedDeltaTime.
                    Broadcast("FixedUpdate");
                    Physics2D.Simulate(Time.deltaTime);
                }
                Broadcast("Update");
                RunCoroutines();
                Animator.UpdateAll(Time.deltaTime);
                Broadcast("LateUpdate");
                EndOfFrame();
            }
            finally
            {
                InFrame = false;
            }
        }

        internal static void Unload()
        {
            foreach (var go in sScene.ToArray())
                if (!go.IsDestroyed && go.transform.parent == null && !go.KeepOnLoad) DestroyNow(go);
        }

        internal static void Reset()
        {
            foreach (var go in sScene) { go.IsDestroyed = true; foreach (var c in go.Components) c.IsDestroyed = true; }
            sScene = new List<GameObject>();
            sPendingDestroy.Clear();
            BuildingPrefab = Deferring = InFrame = false;
            PendingLoad = -1;
        }

        // Instantiate
        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool world)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Serializer.CopyFields(original, copy, x => x);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            bool deferring = Deferring;
            Deferring = true;
            GameObject root;
            try
            {
                root = CopyHierarchy(source, map);
                foreach (var pair in map)
                    if (pair.Key is Component from && !(from is Transform))
                    {
                        Serializer.CopyFields(from, pair.Value, x => x is Object o && map.TryGetValue(o, out var to) ? to : x);
                        Serializer.FillNulls(pair.Value);
                    }
                root.name = source.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, world);
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
            }
            finally
            {
                Deferring = deferring;
            }
            if (!root.IsPrefab && !Deferring && root.activeInHierarchy) ActiveChanged(root, true);
            return map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, BuildingPrefab, source.transform is RectTransform);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.layer = source.layer;
            copy.tag = source.tag;
            if (!source.activeSelf) copy.SetActive(false);
            var t = copy.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            // Of a RectTransform's own values only sizeDelta is copied, while Unity's Instantiate
            // copies all of them, such as anchors and pivot.
            if (t is RectTransform rt) rt.sizeDelta = ((RectTransform)source.transform).sizeDelta;
            foreach (var c in source.Components)
                if (!(c is Transform) && !c.IsDestroyed)
                    map[c] = copy.AddCopy((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var child in source.transform.Children)
                CopyHierarchy(child.gameObject, map).transform.SetParent(t, false);
            return copy;
        }
    }

    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type type)
        {
            if (sFields.TryGetValue(type, out var found)) return found;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool marked = f.IsDefined(typeof(SerializeField), false);
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || marked)) continue;
                    if (!Serializable(f.FieldType, marked)) continue;
                    list.Add(f);
                }
            return sFields[type] = list.ToArray();
        }

        static Type Element(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return type.GetGenericArguments()[0];
            return null;
        }

        static bool Serializable(Type type, bool marked)
        {
            // A delegate field marked SerializeField is copied by reference here, whereas Unity's
            // serializer does not serialize delegates at all.
            if (typeof(Delegate).IsAssignableFrom(type)) return marked;
            var element = Element(type);
            if (element != null) return Serializable(element, marked);
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsInterface || type.IsAbstract || type.IsGenericType) return false;
            return type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static void CopyFields(object from, object to, Func<object, object> remap)
        {
            foreach (var f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), remap));
        }

        static object Copy(object value, Func<object, object> remap)
        {
            if (value == null || value is string || value is Delegate) return value;
            if (value is Object) return remap(value);
            var type = value.GetType();
            if (type.IsValueType) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), remap), i);
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(Copy(item, remap));
                return copy;
            }
            // A nested serializable object is copied as its runtime type here, while Unity's
            // serializer copies a field without SerializeReference as the field's declared type.
            var instance = Activator.CreateInstance(type, true);
            CopyFields(value, instance, remap);
            return instance;
        }

        internal static void FillNulls(object o) { FillNulls(o, 0); }
        static void FillNulls(object o, int depth)
        {
            if (depth > 7) return;
            foreach (var f in Fields(o.GetType()))
            {
                var type = f.FieldType;
                var value = f.GetValue(o);
                if (value == null)
                {
                    if (type == typeof(string)) value = "";
                    else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (Element(type) != null) value = Activator.CreateInstance(type);
                    else if (type.IsClass && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type))
                        value = Activator.CreateInstance(type, true);
                    f.SetValue(o, value);
                }
                if (value != null && type.IsClass && !(value is Object) && !(value is string) && !(value is Delegate) && !(value is IEnumerable))
                    FillNulls(value, depth + 1);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get; internal set; }
    }

    public static class Input
    {
        internal static readonly Dictionary<string, float> HeldAxes = new Dictionary<string, float>();
        internal static readonly HashSet<string> HeldButtons = new HashSet<string>();
        static Dictionary<string, float> sAxes = new Dictionary<string, float>();
        static HashSet<string> sNow = new HashSet<string>(), sBefore = new HashSet<string>();

        internal static void NextFrame()
        {
            sBefore = sNow;
            sNow = new HashSet<string>(HeldButtons);
            sAxes = new Dictionary<string, float>(HeldAxes);
        }
        internal static void Reset()
        {
            HeldAxes.Clear();
            HeldButtons.Clear();
            sAxes.Clear();
            sNow.Clear();
            sBefore.Clear();
        }

        /// <summary>
        /// An axis that was never held reads 0 here, whereas Unity throws an ArgumentException for
        /// an axis name not set up in the input settings.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return sAxes.TryGetValue(axisName, out var v) ? v : 0f; }
        /// <summary>
        /// An unknown button name simply reads false here, whereas Unity throws an
        /// ArgumentException for a button not set up in the input settings.
        /// </summary>
        public static bool GetButton(string buttonName) { return sNow.Contains(buttonName); }
        public static bool GetButtonDown(string buttonName) { return sNow.Contains(buttonName) && !sBefore.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return !sNow.Contains(buttonName) && sBefore.Contains(buttonName); }
        public static bool anyKey { get { return sNow.Count > 0 || sAxes.Values.Any(v => v != 0f); } }
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                var path = EngineHost.PersistentDataPath;
                Directory.CreateDirectory(path);
                return path;
            }
        }
        /// <summary>
        /// Only sets EngineHost.QuitRequested and returns, and the program keeps running; in a
        /// Unity player Quit closes the application.
        /// </summary>
        public static void Quit() { EngineHost.QuitRequested = true; }
        // There is no editor here: scripts always run in play.
        public static bool isPlaying { get { return true; } }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Debug
    {
        /// <summary>
        /// A null message prints only the level prefix here, whereas Unity's Debug.Log prints
        /// "Null" for it.
        /// </summary>
        static void Write(string level, object message) { Console.Error.WriteLine(level + message); }
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
    }

    /// The host entry: what the editor and the player loop do for the scripts (not a Unity API).
    public static class EngineHost
    {
        public static string PersistentDataPath { get; set; } =
            Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game");
        public static bool QuitRequested { get; internal set; }
        public static GameObject Selected { get { return Selectable.CurrentSelected; } }

        /// Starts over from an empty engine: no scenes, objects, time, input or pending work.
        public static void Reset()
        {
            Engine.Reset();
            SceneManager.Reset();
            Input.Reset();
            Physics2D.ResetState();
            Selectable.ResetState();
            Time.time = Time.deltaTime = Time.realtimeSinceStartup = 0f;
            Time.timeScale = 1f;
            QuitRequested = false;
        }

        /// Adds a scene to the build settings; build makes its objects.
        public static void RegisterScene(string name, Action build) { SceneManager.Register(name, build); }

        /// Loads a scene now (outside a frame) or at the end of the current frame.
        public static void LoadScene(string name) { SceneManager.LoadScene(name); }

        /// Makes a prefab: an asset GameObject in no scene, built by build (children included).
        public static GameObject MakePrefab(string name, Action<GameObject> build, params Type[] components)
        {
            bool before = Engine.BuildingPrefab;
            Engine.BuildingPrefab = true;
            try
            {
                var go = new GameObject(name, components);
                build?.Invoke(go);
                return go;
            }
            finally
            {
                Engine.BuildingPrefab = before;
            }
        }

        /// Holds the axes and buttons for the coming frames (what is not named is released).
        public static void Hold(float horizontal, float vertical, params string[] buttons)
        {
            Input.HeldAxes["Horizontal"] = horizontal;
            Input.HeldAxes["Vertical"] = vertical;
            Input.HeldButtons.Clear();
            foreach (var b in buttons) Input.HeldButtons.Add(b);
        }

        /// Steps one frame of dt real seconds.
        public static void Step(float dt = 1f / 60f) { Engine.Step(dt); }

        /// Steps frames of dt real seconds.
        public static void Step(int frames, float dt = 1f / 60f) { for (int i = 0; i < frames; i++) Engine.Step(dt); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Action>> sBuild = new List<KeyValuePair<string, Action>>();
        static int sActive = -1;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void Register(string name, Action build) { sBuild.Add(new KeyValuePair<string, Action>(name, build)); }
        internal static void Reset()
        {
            sBuild.Clear();
            sActive = -1;
            sceneLoaded = null;
        }

        public static int sceneCountInBuildSettings { get { return sBuild.Count; } }
        static Scene Make(int index) { return new Scene { name = index < 0 ? "" : sBuild[index].Key, buildIndex = index }; }
        public static Scene GetActiveScene() { return Make(sActive); }
        public static Scene GetSceneAt(int index)
        {
            if (index != 0 || sActive < 0) throw new ArgumentException("Index out of range");
            return Make(sActive);
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            int index = sBuild.FindIndex(p => p.Key == sceneName);
            if (index < 0) throw new ArgumentException("Scene '" + sceneName + "' is not in the build settings");
            LoadScene(index, mode);
        }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= sBuild.Count) throw new ArgumentException("Scene index out of range: " + sceneBuildIndex);
            // Outside a frame the scene loads at once, while Unity's LoadScene finishes in the
            // next frame; the mode is ignored, so Additive also unloads the current scene and
            // sceneLoaded always reports Single.
            if (Engine.InFrame) Engine.PendingLoad = sceneBuildIndex;
            else Perform(sceneBuildIndex);
        }

        internal static void Perform(int index)
        {
            Engine.Unload();
            sActive = index;
            Engine.Deferring = true;
            try
            {
                sBuild[index].Value();
            }
            finally
            {
                Engine.Deferring = false;
            }
            Engine.WakeScene();
            sceneLoaded?.Invoke(Make(index), LoadSceneMode.Single);
        }
    }
}

// Stand-in for part of the Unity engine (events and UI components), written for this project from
// what its scripts call. It is not the engine's code: nothing is drawn, the components only hold state.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // A persistent call is what the editor stores for a listener set up on a scene or prefab:
    // a target object and a method name. Being serialized data, an Instantiate copy gets it too, with
    // the target remapped to its copy when it lies inside the copied hierarchy.
    [Serializable]
    internal sealed class PersistentCall
    {
        public Object Target;
        public string Method;
        [NonSerialized] internal Delegate Bound;
        [NonSerialized] internal Object BoundTarget;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> mPersistentCalls = new List<PersistentCall>();
        [NonSerialized] List<Delegate> mCalls;

        List<Delegate> Calls { get { return mCalls ?? (mCalls = new List<Delegate>()); } }

        protected void AddCall(Delegate call) { if (call != null) Calls.Add(call); }

        protected void AddPersistentCall(Delegate call)
        {
            if (!(call?.Target is Object target))
                throw new ArgumentException("A persistent listener must be an instance method of a UnityEngine.Object.");
            if (mPersistentCalls == null) mPersistentCalls = new List<PersistentCall>();
            mPersistentCalls.Add(new PersistentCall { Target = target, Method = call.Method.Name });
        }


        // Persistent calls first, then runtime ones, as the editor's are; calls whose target object
        // has been destroyed are skipped. Listeners added during an Invoke run from the next one on.
        protected List<Delegate> Snapshot(Type delegateType)
        {
            var result = new List<Delegate>();
            if (mPersistentCalls != null)
                foreach (var p in mPersistentCalls)
                {
                    var d = Bind(p, delegateType);
                    if (d != null) result.Add(d);
                }
            if (mCalls != null)
                foreach (var d in mCalls)
                    if (!(d.Target is Object o) || o) result.Add(d);
            return result;
        }

        static Delegate Bind(PersistentCall p, Type delegateType)
        {
            if (p == null || !p.Target || string.IsNullOrEmpty(p.Method)) return null;
            if (p.Bound != null && ReferenceEquals(p.BoundTarget, p.Target)) return p.Bound;
            var parameters = new List<Type>();
            foreach (var pi in delegateType.GetMethod("Invoke").GetParameters()) parameters.Add(pi.ParameterType);
            for (var t = p.Target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(p.Method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, parameters.ToArray(), null);
                if (m == null || m.ReturnType != typeof(void)) continue;
                p.Bound = Delegate.CreateDelegate(delegateType, p.Target, m);
                p.BoundTarget = p.Target;
                return p.Bound;
            }
            throw new MissingMethodException(p.Target.GetType().FullName, p.Method);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        // Host-side: what the editor does when a listener is wired up in the inspector.
        public void AddPersistentListener(UnityAction call) { AddPersistentCall(call); }
        public void Invoke()
        {
            foreach (var d in Snapshot(typeof(UnityAction))) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void AddPersistentListener(UnityAction<T0, T1> call) { AddPersistentCall(call); }
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var d in Snapshot(typeof(UnityAction<T0, T1>))) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Selectable : MonoBehaviour
    {
        internal static GameObject CurrentSelected;
        internal static void ResetState() { CurrentSelected = null; }

        public virtual void Select() { CurrentSelected = gameObject; }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent mOnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return mOnClick; } set { mOnClick = value; } }
    }

    public class Graphic : MonoBehaviour
    {
        [SerializeField] Color mColor = Color.white;
        public virtual Color color { get { return mColor; } set { mColor = value; } }
    }

    public class Text : Graphic
    {
        [SerializeField] string mText = "";
        public virtual string text { get { return mText; } set { mText = value; } }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite mSprite;
        public Sprite sprite { get { return mSprite; } set { mSprite = value; } }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string mText;
            public OptionData() { }
            public OptionData(string text) { mText = text; }
            public string text { get { return mText; } set { mText = value; } }
        }

        [SerializeField] List<OptionData> mOptions = new List<OptionData>();
        [SerializeField] int mValue;

        public List<OptionData> options { get { return mOptions; } set { mOptions = value ?? new List<OptionData>(); this.value = mValue; } }

        // Kept within the options, as the dropdown does.
        public int value
        {
            get { return mValue; }
            set { mValue = mOptions.Count == 0 ? 0 : Math.Max(0, Math.Min(value, mOptions.Count - 1)); }
        }

        public void AddOptions(List<OptionData> options) { mOptions.AddRange(options); }
        public void AddOptions(List<string> options) { foreach (var s in options) mOptions.Add(new OptionData(s)); }
    }

    public class Slider : Selectable
    {
        [SerializeField] float mMinValue = 0f;
        [SerializeField] float mMaxValue = 1f;
        [SerializeField] float mValue = 0f;

        // The value is kept within [minValue, maxValue], also when the limits change.
        public float minValue { get { return mMinValue; } set { mMinValue = value; this.value = mValue; } }
        public float maxValue { get { return mMaxValue; } set { mMaxValue = value; this.value = mValue; } }
        public float value
        {
            get { return mValue; }
            set { mValue = value < mMinValue ? mMinValue : (value > mMaxValue ? mMaxValue : value); }
        }
    }
}

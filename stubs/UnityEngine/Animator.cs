// Stand-in for part of the Unity engine (Animator, animator controllers, state machine behaviours),
// written for this project from what its scripts call. It is not the engine's code.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// This stub holds only length, speed and normalizedTime. Unity's AnimatorStateInfo also
    /// carries state and tag hashes, IsName, IsTag and loop data.
    /// </summary>
    public struct AnimatorStateInfo
    {
        readonly float mLength, mSpeed, mNormalizedTime;

        internal AnimatorStateInfo(float length, float speed, float normalizedTime)
        {
            mLength = length;
            mSpeed = speed;
            mNormalizedTime = normalizedTime;
        }

        public float length { get { return mLength; } }
        public float speed { get { return mSpeed; } }
        public float normalizedTime { get { return mNormalizedTime; } }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        /// <summary>
        /// This stub has only the enter, update and exit callbacks. Unity's StateMachineBehaviour
        /// also offers OnStateMove, OnStateIK and the state-machine enter and exit callbacks.
        /// </summary>
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // A transition condition on one parameter, for controllers the host builds in code.
    public sealed class AnimatorCondition
    {
        internal enum Kind { If, IfNot, Trigger, Greater, Less, Equal }

        internal readonly Kind Mode;
        internal readonly string Parameter;
        internal readonly int Hash;
        internal readonly float Threshold;

        AnimatorCondition(Kind mode, string parameter, float threshold)
        {
            Mode = mode;
            Parameter = parameter;
            Hash = Animator.StringToHash(parameter);
            Threshold = threshold;
        }

        public static AnimatorCondition If(string boolParameter) { return new AnimatorCondition(Kind.If, boolParameter, 0f); }
        public static AnimatorCondition IfNot(string boolParameter) { return new AnimatorCondition(Kind.IfNot, boolParameter, 0f); }
        public static AnimatorCondition Trigger(string triggerParameter) { return new AnimatorCondition(Kind.Trigger, triggerParameter, 0f); }
        public static AnimatorCondition Greater(string numberParameter, float value) { return new AnimatorCondition(Kind.Greater, numberParameter, value); }
        public static AnimatorCondition Less(string numberParameter, float value) { return new AnimatorCondition(Kind.Less, numberParameter, value); }
        public static AnimatorCondition Equal(string numberParameter, float value) { return new AnimatorCondition(Kind.Equal, numberParameter, value); }

        public override string ToString() { return Mode + "(" + Parameter + (Mode >= Kind.Greater ? ", " + Threshold : "") + ")"; }
    }

    // Stands in for the controller asset: states, transitions and parameter defaults, built in code.
    public class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            internal int Index;
            internal string Name;
            internal float Length, Speed;
            internal StateMachineBehaviour[] Behaviours;
            internal readonly List<Transition> Transitions = new List<Transition>();
        }

        internal sealed class Transition
        {
            internal State To;
            internal float? ExitTime;
            internal bool CanTransitionToSelf = true;
            internal AnimatorCondition[] Conditions;
        }

        internal readonly List<State> States = new List<State>();
        internal readonly List<Transition> AnyStateTransitions = new List<Transition>();
        internal readonly Dictionary<int, float> NumberDefaults = new Dictionary<int, float>();
        internal readonly Dictionary<int, bool> BoolDefaults = new Dictionary<int, bool>();
        internal int Version;

        public RuntimeAnimatorController() { }
        public RuntimeAnimatorController(string name) { this.name = name; }

        // The first state added is the default state. length is in seconds (> 0); the state's time
        // advances by deltaTime * speed and normalizedTime = time / length.
        public RuntimeAnimatorController AddState(string name, float length = 1f, float speed = 1f, params StateMachineBehaviour[] behaviours)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A state needs a name.");
            if (Find(name) != null) throw new ArgumentException("State '" + name + "' already exists in " + this.name + ".");
            if (!(length > 0f)) throw new ArgumentException("State '" + name + "' needs a length > 0.");
            foreach (var b in behaviours ?? Array.Empty<StateMachineBehaviour>())
                if (ReferenceEquals(b, null)) throw new ArgumentException("State '" + name + "' has a null behaviour.");
            States.Add(new State
            {
                Index = States.Count, Name = name, Length = length, Speed = speed,
                Behaviours = (StateMachineBehaviour[])(behaviours ?? Array.Empty<StateMachineBehaviour>()).Clone()
            });
            Version++;
            return this;
        }

        // Fires as soon as all conditions hold (no conditions: at once).
        public RuntimeAnimatorController AddTransition(string from, string to, params AnimatorCondition[] conditions)
        {
            Require(from).Transitions.Add(MakeTransition(to, null, true, conditions));
            return this;
        }

        // Fires once the source state's normalizedTime has reached exitTime and all conditions hold.
        public RuntimeAnimatorController AddTransition(string from, string to, float exitTime, params AnimatorCondition[] conditions)
        {
            Require(from).Transitions.Add(MakeTransition(to, exitTime, true, conditions));
            return this;
        }

        // Checked before the current state's own transitions, from whatever state is current.
        public RuntimeAnimatorController AddAnyStateTransition(string to, params AnimatorCondition[] conditions)
        {
            AnyStateTransitions.Add(MakeTransition(to, null, false, conditions));
            return this;
        }

        public RuntimeAnimatorController AddAnyStateTransition(string to, bool canTransitionToSelf, params AnimatorCondition[] conditions)
        {
            AnyStateTransitions.Add(MakeTransition(to, null, canTransitionToSelf, conditions));
            return this;
        }

        // Default values that an animator's parameters have until set (and again after a reset);
        // parameters without one read false / 0.
        public RuntimeAnimatorController SetDefault(string parameter, float value)
        {
            NumberDefaults[Animator.StringToHash(parameter)] = value;
            return this;
        }

        public RuntimeAnimatorController SetDefault(string parameter, bool value)
        {
            BoolDefaults[Animator.StringToHash(parameter)] = value;
            return this;
        }

        Transition MakeTransition(string to, float? exitTime, bool canTransitionToSelf, AnimatorCondition[] conditions)
        {
            conditions = conditions ?? Array.Empty<AnimatorCondition>();
            foreach (var c in conditions)
                if (c == null) throw new ArgumentException("Null condition in a transition to '" + to + "'.");
            return new Transition
            {
                To = Require(to), ExitTime = exitTime, CanTransitionToSelf = canTransitionToSelf,
                Conditions = (AnimatorCondition[])conditions.Clone()
            };
        }

        State Find(string name)
        {
            foreach (var s in States) if (s.Name == name) return s;
            return null;
        }

        State Require(string name)
        {
            var s = Find(name);
            if (s == null) throw new ArgumentException("No state '" + name + "' in controller " + this.name + " (add states before transitions).");
            return s;
        }
    }

    public class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController mController;

        RuntimeAnimatorController mBuiltFor;
        int mBuiltVersion = -1;
        StateMachineBehaviour[][] mCopies = Array.Empty<StateMachineBehaviour[]>();
        Dictionary<int, bool> mBools = new Dictionary<int, bool>();
        Dictionary<int, float> mNumbers = new Dictionary<int, float>();
        HashSet<int> mTriggers = new HashSet<int>();
        RuntimeAnimatorController.State mState;
        float mTime;
        int mResets;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return mController; }
            set
            {
                if (ReferenceEquals(mController, value)) return;
                mController = value;
                Restart();
            }
        }

        // FNV-1a over the UTF-8 bytes: the same number for the same name in every run.
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                hash ^= b;
                hash *= 16777619;
            }
            return unchecked((int)hash);
        }

        /// <summary>
        /// An undeclared parameter here reads false or 0 with no message. Unity declares parameters
        /// in the controller and logs a warning when an undeclared one is read or set.
        /// </summary>
        public bool GetBool(int id)
        {
            bool v;
            if (mBools.TryGetValue(id, out v)) return v;
            return Controller != null && Controller.BoolDefaults.TryGetValue(id, out v) && v;
        }
        public void SetBool(int id, bool value) { mBools[id] = value; }

        public float GetFloat(int id)
        {
            float v;
            if (mNumbers.TryGetValue(id, out v)) return v;
            return Controller != null && Controller.NumberDefaults.TryGetValue(id, out v) ? v : 0f;
        }
        public void SetFloat(int id, float value) { mNumbers[id] = value; }

        /// <summary>
        /// In this stub, integer and float parameters share one store, so SetInteger(id, 3)
        /// followed by GetFloat(id) gives 3, and GetInteger truncates a float. Unity keeps each
        /// parameter at its declared type.
        /// </summary>
        public int GetInteger(int id) { return (int)GetFloat(id); }
        public void SetInteger(int id, int value) { mNumbers[id] = value; }

        public void SetTrigger(int id) { mTriggers.Add(id); }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            foreach (var state in Copies())
                foreach (var b in state)
                    if (b is T t) return t;
            return null;
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            var result = new List<T>();
            foreach (var state in Copies())
                foreach (var b in state)
                    if (b is T t) result.Add(t);
            return result.ToArray();
        }

        // Before the first animator phase (or after a reset): the default state at time 0.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // Only layer 0 exists in this stub, so any other index gives a default info. Unity
            // keeps a separate current state for each controller layer.
            if (layerIndex != 0 || Controller == null || Controller.States.Count == 0) return default(AnimatorStateInfo);
            var s = mState ?? Controller.States[0];
            return Info(s, mState == null ? 0f : mTime);
        }

        // The controller, or null when none is set or it was destroyed.
        RuntimeAnimatorController Controller { get { return mController ? mController : null; } }

        static AnimatorStateInfo Info(RuntimeAnimatorController.State s, float time)
        {
            return new AnimatorStateInfo(s.Length, s.Speed, time / s.Length);
        }

        // This animator's own copies of the controller's behaviours, one array per state, made
        // whenever the controller (or its states) differ from those they were made for.
        StateMachineBehaviour[][] Copies()
        {
            var controller = Controller;
            if (controller == null) return Array.Empty<StateMachineBehaviour[]>();
            if (ReferenceEquals(mBuiltFor, controller) && mBuiltVersion == controller.Version) return mCopies;
            var copies = new StateMachineBehaviour[controller.States.Count][];
            for (int i = 0; i < copies.Length; i++)
            {
                var originals = controller.States[i].Behaviours;
                copies[i] = new StateMachineBehaviour[originals.Length];
                for (int j = 0; j < originals.Length; j++)
                {
                    var copy = (StateMachineBehaviour)Activator.CreateInstance(originals[j].GetType(), nonPublic: true);
                    Serializer.CopyFields(originals[j], copy, x => x);
                    Serializer.FillNulls(copy);
                    copy.name = originals[j].name;
                    copies[i][j] = copy;
                }
            }
            mBuiltFor = controller;
            mBuiltVersion = controller.Version;
            mCopies = copies;
            if (mState != null && (mState.Index >= controller.States.Count || controller.States[mState.Index] != mState)) mState = null;
            return mCopies;
        }

        // Unity rebinds an animator whose object is deactivated: it starts again from the default
        // state with its parameters at their defaults. Plainly: any OnDisable resets it.
        void OnDisable() { Restart(); }

        void Restart()
        {
            mState = null;
            mTime = 0f;
            mBools.Clear();
            mNumbers.Clear();
            mTriggers.Clear();
            mResets++;
        }

        internal static void UpdateAll(float dt)
        {
            foreach (var animator in Engine.ActiveComponents<Animator>().ToArray())
            {
                if (!animator || !animator.isActiveAndEnabled || animator.Controller == null) continue;
                if (animator.Controller.States.Count == 0) continue;
                animator.Step(dt);
            }
        }

        // Still fit to go on after a callback: not destroyed, active, enabled, not reset meanwhile.
        bool Alive(int resets)
        {
            return this && isActiveAndEnabled && mResets == resets && Controller != null && ReferenceEquals(mBuiltFor, Controller);
        }

        void Step(float dt)
        {
            var copies = Copies();
            int resets = mResets;
            if (mState == null)
            {
                mState = Controller.States[0];
                mTime = 0f;
                if (!Call(copies, mState, 0, resets)) return;
            }

            var transition = Choose();
            if (transition != null)
            {
                foreach (var c in transition.Conditions)
                    if (c.Mode == AnimatorCondition.Kind.Trigger) mTriggers.Remove(c.Hash);
                var from = mState;
                if (!Call(copies, from, 2, resets)) return;
                // In this stub, a transition switches states at once within one step: the old
                // state exits and the new one enters before its update. In Unity a transition can
                // blend over a duration, during which both states run.
                mState = transition.To;
                mTime = 0f;
                if (!Call(copies, mState, 0, resets)) return;
            }

            if (!Call(copies, mState, 1, resets)) return;
            mTime += dt * mState.Speed;
        }

        RuntimeAnimatorController.Transition Choose()
        {
            foreach (var t in Controller.AnyStateTransitions)
                if ((t.CanTransitionToSelf || t.To != mState) && Holds(t)) return t;
            foreach (var t in mState.Transitions)
                if (Holds(t)) return t;
            return null;
        }

        bool Holds(RuntimeAnimatorController.Transition t)
        {
            if (t.ExitTime.HasValue && mTime / mState.Length < t.ExitTime.Value) return false;
            foreach (var c in t.Conditions)
            {
                switch (c.Mode)
                {
                    case AnimatorCondition.Kind.If: if (!GetBool(c.Hash)) return false; break;
                    case AnimatorCondition.Kind.IfNot: if (GetBool(c.Hash)) return false; break;
                    case AnimatorCondition.Kind.Trigger: if (!mTriggers.Contains(c.Hash)) return false; break;
                    case AnimatorCondition.Kind.Greater: if (!(GetFloat(c.Hash) > c.Threshold)) return false; break;
                    case AnimatorCondition.Kind.Less: if (!(GetFloat(c.Hash) < c.Threshold)) return false; break;
                    case AnimatorCondition.Kind.Equal: if (GetFloat(c.Hash) != c.Threshold) return false; break;
                }
            }
            return true;
        }

        // Calls OnStateEnter (0), OnStateUpdate (1) or OnStateExit (2) on the state's behaviours;
        // false when a callback destroyed, deactivated, disabled or reset this animator.
        bool Call(StateMachineBehaviour[][] copies, RuntimeAnimatorController.State state, int which, int resets)
        {
            foreach (var b in copies[state.Index])
            {
                var info = Info(state, mTime);
                if (which == 0) b.OnStateEnter(this, info, 0);
                else if (which == 1) b.OnStateUpdate(this, info, 0);
                else b.OnStateExit(this, info, 0);
                if (!Alive(resets)) return false;
            }
            return true;
        }
    }
}

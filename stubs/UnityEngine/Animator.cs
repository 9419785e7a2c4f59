// Stand-in for the Unity engine's Animator: parameters, triggers and states from a controller the host defines;
// a playing clip calls its events by SendMessage at their times, as Unity animation events do.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public enum AnimatorUpdateMode
    {
        Normal,
        AnimatePhysics,
        UnscaledTime
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public int nameHash => Animator.StringToHash(name);
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    [Serializable]
    public class AnimationEvent
    {
        public string functionName;
        public float time;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public bool isLooping { get; set; }
        public float frameRate { get; set; } = 60f;
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];

        public void AddEvent(AnimationEvent e) => events = events.Append(e).OrderBy(x => x.time).ToArray();
    }

    public class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            public string Name;
            public AnimationClip Clip;
            public string Trigger;
            public string BoolParameter;
            public bool BoolValue;
            public bool Linked;
            public readonly List<(State To, Func<Animator, bool> When)> Transitions = new List<(State To, Func<Animator, bool> When)>();
        }

        internal readonly List<AnimatorControllerParameter> Parameters = new List<AnimatorControllerParameter>();
        internal readonly List<State> States = new List<State>();

        public AnimationClip[] animationClips => States.Where(s => s.Clip != null).Select(s => s.Clip).Distinct().ToArray();

        internal void AddParameter(string parameterName, AnimatorControllerParameterType type)
        {
            if (Parameters.All(p => p.name != parameterName)) Parameters.Add(new AnimatorControllerParameter { name = parameterName, type = type });
        }

        /// <summary>The first state added is the entry state. A trigger state plays once when its trigger is set;
        /// a bool state plays while its bool has the given value; both fall back to the entry state.</summary>
        internal State AddState(string stateName, AnimationClip clip, string trigger = null, string boolParameter = null, bool boolValue = true)
        {
            if (trigger != null) AddParameter(trigger, AnimatorControllerParameterType.Trigger);
            if (boolParameter != null) AddParameter(boolParameter, AnimatorControllerParameterType.Bool);
            State s = new State { Name = stateName, Clip = clip, Trigger = trigger, BoolParameter = boolParameter, BoolValue = boolValue };
            States.Add(s);
            return s;
        }

        /// <summary>A transition to a state that only transitions reach: taken when the condition holds, or
        /// (with none) when the from-state's clip ends, as Unity's exit time.</summary>
        internal void AddTransition(string from, string to, AnimationClip clip, Func<Animator, bool> when)
        {
            State target = States.FirstOrDefault(x => x.Name == to) ?? AddState(to, clip);
            target.Linked = true;
            States.First(x => x.Name == from).Transitions.Add((target, when));
        }
    }

    public struct AnimatorStateInfo
    {
        internal string Name;

        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool loop { get; internal set; }
        /// <summary>
        /// Always 1 here, whatever Animator.speed is; Unity reports the speed set on the state.
        /// </summary>
        public float speed => 1f;
        public int shortNameHash => Animator.StringToHash(Name ?? "");
        public int fullPathHash => Animator.StringToHash("Base Layer." + Name);

        public bool IsName(string stateName) => Name != null && (stateName == Name || stateName == "Base Layer." + Name);
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> _hashNames = new Dictionary<int, string>();

        [SerializeField]
        private RuntimeAnimatorController _controller;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly HashSet<string> _triggers = new HashSet<string>();
        private RuntimeAnimatorController.State _state;
        private float _time;
        private int _lastTickFrame = -10;

        public float speed { get; set; } = 1f;
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public bool applyRootMotion { get; set; }
        [field: SerializeField]
        public AnimatorUpdateMode updateMode { get; set; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => _controller;
            set
            {
                _controller = value;
                _state = null;
            }
        }

        public AnimatorControllerParameter[] parameters => _controller?.Parameters.ToArray() ?? new AnimatorControllerParameter[0];
        public int parameterCount => _controller?.Parameters.Count ?? 0;
        public bool isInitialized => _controller != null;

        /// <summary>
        /// The hash values here differ from Unity's. Each name passed in is remembered so that the
        /// int overloads can map the id back to it.
        /// </summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                _hashNames[h] = name;
                return h;
            }
        }

        /// <summary>
        /// An id that never came out of StringToHash gives null here. The int overloads then do
        /// nothing or return the fallback, while Unity accepts the id of any defined parameter or
        /// state.
        /// </summary>
        private static string NameOf(int hash) => _hashNames.TryGetValue(hash, out string n) ? n : null;

        private AnimatorControllerParameter Find(string name, AnimatorControllerParameterType type) => _controller?.Parameters.FirstOrDefault(p => p.name == name && p.type == type);

        public void SetTrigger(string name)
        {
            if (Find(name, AnimatorControllerParameterType.Trigger) != null) _triggers.Add(name);
        }

        public void SetTrigger(int id) => SetTrigger(NameOf(id) ?? "");
        public void ResetTrigger(string name) => _triggers.Remove(name);
        public void ResetTrigger(int id) => _triggers.Remove(NameOf(id) ?? "");

        public void SetBool(string name, bool value) => Set(name, AnimatorControllerParameterType.Bool, value);
        public void SetBool(int id, bool value) => SetBool(NameOf(id) ?? "", value);
        public bool GetBool(string name) => Get(name, AnimatorControllerParameterType.Bool, false);
        public bool GetBool(int id) => GetBool(NameOf(id) ?? "");

        public void SetInteger(string name, int value) => Set(name, AnimatorControllerParameterType.Int, value);
        public void SetInteger(int id, int value) => SetInteger(NameOf(id) ?? "", value);
        public int GetInteger(string name) => Get(name, AnimatorControllerParameterType.Int, 0);
        public int GetInteger(int id) => GetInteger(NameOf(id) ?? "");

        public void SetFloat(string name, float value) => Set(name, AnimatorControllerParameterType.Float, value);
        public void SetFloat(int id, float value) => SetFloat(NameOf(id) ?? "", value);
        public float GetFloat(string name) => Get(name, AnimatorControllerParameterType.Float, 0f);
        public float GetFloat(int id) => GetFloat(NameOf(id) ?? "");

        /// <summary>
        /// Unity logs a warning when a parameter does not exist or has another type; this stub
        /// ignores the call without a message.
        /// </summary>
        private void Set(string name, AnimatorControllerParameterType type, object value)
        {
            if (Find(name, type) != null) _values[name] = value;
        }

        private T Get<T>(string name, AnimatorControllerParameterType type, T fallback)
        {
            // A parameter that was never set gives the type's zero here, also after Rebind. Unity
            // gives the parameter's default value.
            return Find(name, type) != null && _values.TryGetValue(name, out object v) ? (T)v : fallback;
        }

        public void Play(string stateName) => Play(stateName, -1, 0f);

        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);

        public void Play(string stateName, int layer, float normalizedTime)
        {
            // The layer argument is ignored. An unknown state name is dropped without the warning
            // Unity logs.
            RuntimeAnimatorController.State s = _controller?.States.FirstOrDefault(x => x.Name == stateName);
            if (s == null) return;
            // The state changes at once, so GetCurrentAnimatorStateInfo reports it right away;
            // Unity applies Play at the animator's next update.
            Enter(s);
            _time = normalizedTime * (s.Clip?.length ?? 0f);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) => Play(NameOf(stateNameHash) ?? "", layer, normalizedTime);

        public void Rebind()
        {
            _values.Clear();
            _triggers.Clear();
            _state = null;
        }

        public void Update(float deltaTime) => Tick(deltaTime);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float len = _state?.Clip?.length ?? 0f;
            // For a looping clip, normalizedTime stays below 1 here because Tick subtracts the
            // length at each wrap, while Unity keeps the count of loops in its integer part.
            return new AnimatorStateInfo { Name = _state?.Name, length = len, loop = _state?.Clip?.isLooping ?? false, normalizedTime = len > 0f ? _time / len : 1f };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return _state?.Clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = _state.Clip, weight = 1f } };
        }

        private RuntimeAnimatorController.State Resting()
        {
            foreach (RuntimeAnimatorController.State s in _controller.States)
            {
                if (s.BoolParameter != null && GetBool(s.BoolParameter) == s.BoolValue) return s;
            }
            return _controller.States.FirstOrDefault(s => s.Trigger == null && s.BoolParameter == null) ?? _controller.States.FirstOrDefault();
        }

        private bool IsResting(RuntimeAnimatorController.State s) => s.Trigger == null && !s.Linked;

        private void Enter(RuntimeAnimatorController.State s)
        {
            _state = s;
            _time = -1E-06f;
        }

        /// <summary>One animator update: take a set trigger, follow the bools, advance the clip and call its events.</summary>
        internal void Tick(float dt)
        {
            if (_controller == null || _controller.States.Count == 0) return;
            bool resumed = _lastTickFrame < Time.frameCount - 1;
            _lastTickFrame = Time.frameCount;
            if (_state == null || (resumed && !keepAnimatorControllerStateOnDisable)) Enter(Resting());

            RuntimeAnimatorController.State triggered = _controller.States.FirstOrDefault(s => s.Trigger != null && _triggers.Contains(s.Trigger));
            RuntimeAnimatorController.State conditioned = _state.Transitions.FirstOrDefault(t => t.When != null && t.When(this)).To;
            if (triggered != null)
            {
                _triggers.Remove(triggered.Trigger);
                Enter(triggered);
            }
            else if (conditioned != null)
            {
                Enter(conditioned);
            }
            else if (IsResting(_state))
            {
                RuntimeAnimatorController.State resting = Resting();
                if (resting != _state) Enter(resting);
            }

            RuntimeAnimatorController.State current = _state;
            AnimationClip clip = current.Clip;
            float length = clip?.length ?? 0f;
            float from = _time;
            _time += dt * speed;
            if (clip != null) FireEvents(clip, from, Mathf.Min(_time, length));
            if (_state != current || _time < length) return;
            RuntimeAnimatorController.State exit = current.Transitions.FirstOrDefault(t => t.When == null).To;
            if (exit != null)
            {
                Enter(exit);
            }
            else if (clip != null && clip.isLooping && length > 0f)
            {
                _time -= length;
                FireEvents(clip, -1E-06f, _time);
            }
            else if (!IsResting(current))
            {
                Enter(Resting());
            }
        }

        private void FireEvents(AnimationClip clip, float from, float to)
        {
            foreach (AnimationEvent e in clip.events)
            {
                if (e.time > from && e.time <= to && !_destroyed && gameObject.activeInHierarchy) Fire(e);
            }
        }

        private void Fire(AnimationEvent e)
        {
            bool received = false;
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
            {
                System.Reflection.MethodInfo m = Runtime.FindMethod(mb.GetType(), e.functionName);
                if (m == null) continue;
                received = true;
                System.Reflection.ParameterInfo[] ps = m.GetParameters();
                object arg = null;
                if (ps.Length == 1)
                {
                    Type t = ps[0].ParameterType;
                    arg = t == typeof(AnimationEvent) ? e : t == typeof(string) ? e.stringParameter : t == typeof(int) ? e.intParameter : t == typeof(float) ? e.floatParameter : (object)e.objectReferenceParameter;
                }
                Runtime.Invoke(mb, e.functionName, arg);
            }
            if (!received) Debug.LogError($"'{gameObject.name}' AnimationEvent '{e.functionName}' has no receiver!");
        }
    }
}

// Stand-in for the Unity engine's UnityEngine.Events: UnityEvent with listeners added in code and the
// persistent calls an editor wires (kept through Instantiate, their targets pointing at the copies).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public string stringArgument;
        public float floatArgument;
        public int intArgument;
        public bool boolArgument;
        public Object objectArgument;
        public PersistentArgument argumentType;

        /// <summary>Calls the target's public method by name, with the wired argument or the event's own.</summary>
        internal void Invoke(object dynamicArgument)
        {
            if (Object.IsNull(target) || string.IsNullOrEmpty(methodName)) return;
            object arg = argumentType switch
            {
                PersistentArgument.String => stringArgument,
                PersistentArgument.Float => floatArgument,
                PersistentArgument.Int => intArgument,
                PersistentArgument.Bool => boolArgument,
                PersistentArgument.Object => objectArgument,
                PersistentArgument.Dynamic => dynamicArgument,
                _ => null
            };
            if (!Runtime.Invoke(target, methodName, arg))
            {
                Debug.LogError($"Persistent call {methodName} has no receiver on {target}");
            }
        }
    }

    public enum PersistentArgument
    {
        Void,
        String,
        Float,
        Int,
        Bool,
        Object,
        Dynamic
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField]
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        public string GetPersistentMethodName(int index) => m_PersistentCalls[index].methodName;

        public Object GetPersistentTarget(int index) => m_PersistentCalls[index].target;

        /// <summary>What the editor wires: a call to a method of an object of the scene or prefab.</summary>
        internal void AddPersistentCall(PersistentCall call) => m_PersistentCalls.Add(call);

        protected void InvokePersistent(object dynamicArgument)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray()) call.Invoke(dynamicArgument);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            InvokePersistent(null);
            foreach (UnityAction a in _listeners.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _listeners.Remove(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> a in _listeners.ToArray()) a(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        private readonly List<UnityAction<T0, T1>> _listeners = new List<UnityAction<T0, T1>>();

        public void AddListener(UnityAction<T0, T1> call) => _listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => _listeners.Remove(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke(T0 arg0, T1 arg1)
        {
            // Only the first argument reaches persistent calls as the dynamic argument, unlike
            // Unity, where dynamic calls of a two-argument event receive both arguments.
            InvokePersistent(arg0);
            foreach (UnityAction<T0, T1> a in _listeners.ToArray()) a(arg0, arg1);
        }
    }
}

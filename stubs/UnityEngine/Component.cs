// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour, with coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;

        public override string name
        {
            get => _gameObject != null ? _gameObject.name : base.name;
            set
            {
                if (_gameObject != null) _gameObject.name = value;
            }
        }

        public string tag
        {
            get => _gameObject.tag;
            set => _gameObject.tag = value;
        }

        public bool CompareTag(string t) => _gameObject.CompareTag(t);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => _gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => _gameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => _gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => _gameObject.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => _gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => _gameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => _gameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => _gameObject.SendMessage(methodName, options);
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => _gameObject.BroadcastMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Runtime.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && _gameObject != null && _gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _enabledState;
        internal bool _started;
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (_gameObject == null || !_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            _coroutines.Add(c);
            c.Step();
            return c;
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            object result = Runtime.InvokeWithResult(this, methodName, value);
            return result is IEnumerator e ? StartCoroutine(e) : null;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (c.Root == routine) c.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in _coroutines.ToArray()) c.Stop();
        }

        /// <summary>
        /// Invoke and InvokeRepeating run as coroutines here. With a time of 0 or less the method
        /// is called at once, inside this call. StopCoroutine, StopAllCoroutines and an inactive
        /// object also affect them. This differs from Unity, where Invoke never calls synchronously
        /// and stopping coroutines leaves pending invokes alone.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            StartCoroutine(InvokeRoutine(methodName, time, -1f));
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            StartCoroutine(InvokeRoutine(methodName, time, repeatRate));
        }

        public void CancelInvoke()
        {
            foreach (Coroutine c in _coroutines.Where(c => c.InvokeName != null).ToArray()) c.Stop();
        }

        public void CancelInvoke(string methodName)
        {
            foreach (Coroutine c in _coroutines.Where(c => c.InvokeName == methodName).ToArray()) c.Stop();
        }

        public bool IsInvoking(string methodName) => _coroutines.Any(c => c.InvokeName == methodName && !c.Finished);

        private IEnumerator InvokeRoutine(string methodName, float time, float repeatRate)
        {
            _coroutines[_coroutines.Count - 1].InvokeName = methodName;
            if (time > 0f) yield return new WaitForSeconds(time);
            do
            {
                Runtime.Invoke(this, methodName, null);
                if (repeatRate < 0f) yield break;
                yield return new WaitForSeconds(repeatRate);
            }
            while (true);
        }
    }
}

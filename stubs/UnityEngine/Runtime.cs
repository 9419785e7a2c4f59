// Stand-in for the Unity engine's player loop: object registry, message dispatch by name, lifecycle order,
// coroutines, deferred destruction and scene loading. The host drives it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Runtime
    {
        private static readonly List<GameObject> _all = new List<GameObject>();
        private static readonly List<MonoBehaviour> _pendingStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly List<(Object obj, float time)> _destroyLater = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        private static int _assetDepth;
        private static float _fixedAccumulator;
        internal static SceneData LoadingScene;

        /// <summary>Called after Update and the coroutines, with the scaled and unscaled frame time (tweens hook in here).</summary>
        internal static event Action<float, float> AfterUpdate;
        /// <summary>Called after each fixed step (physics).</summary>
        internal static event Action<float> FixedStep;
        /// <summary>Called last in each frame, after LateUpdate (input rolls over here).</summary>
        internal static event Action EndOfFrame;

        // ----- registry -----

        internal static IDisposable Assets()
        {
            _assetDepth++;
            return new Scope(() => _assetDepth--);
        }

        internal static void RegisterNew(GameObject go)
        {
            if (_assetDepth > 0) return;
            go._isAsset = false;
            go._scene = SceneManager.ActiveSceneData;
            go._scene.Roots.Add(go);
            _all.Add(go);
        }

        internal static void RegisterClone(GameObject root, Transform parent)
        {
            foreach (GameObject go in root.transform.SelfAndDescendants(true))
            {
                go._isAsset = false;
                _all.Add(go);
            }
            if (parent == null)
            {
                root._scene = SceneManager.ActiveSceneData;
                root._scene.Roots.Add(root);
            }
            else
            {
                root.transform._parent = parent;
                parent._children.Add(root.transform);
            }
        }

        internal static bool IsSuspended(GameObject go) => LoadingScene != null && go.transform.root.gameObject._scene == LoadingScene;

        internal static IEnumerable<GameObject> LiveGameObjects(bool includeInactive)
        {
            foreach (GameObject go in _all.ToArray())
            {
                if (go._destroyed || go._isAsset) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                yield return go;
            }
        }

        internal static IEnumerable<GameObject> LiveRoots() => LiveGameObjects(true).Where(g => g.transform.parent == null);

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
            {
                foreach (GameObject go in LiveGameObjects(includeInactive)) yield return go;
                yield break;
            }
            foreach (GameObject go in LiveGameObjects(includeInactive))
            {
                foreach (Component c in go._components.ToArray())
                {
                    if (!c._destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
        }

        internal static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in LiveGameObjects(false))
            {
                if (!go.IsLive) continue;
                foreach (Component c in go._components)
                {
                    if (c is MonoBehaviour mb && mb.enabled && !mb._destroyed) list.Add(mb);
                }
            }
            return list;
        }

        internal static IEnumerable<T> LiveComponents<T>() where T : Component
        {
            foreach (GameObject go in LiveGameObjects(false))
            {
                if (!go.IsLive) continue;
                foreach (Component c in go._components.ToArray())
                {
                    if (c is T t && !c._destroyed) yield return t;
                }
            }
        }

        // ----- lifecycle -----

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.gameObject.IsLive && c.gameObject.activeInHierarchy) Wake(mb);
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb._awoken)
            {
                mb._awoken = true;
                SendLifecycle(mb, "Awake");
            }
            // An object that destroyed itself in Awake gets no OnEnable or Start, as in Unity.
            if (mb.enabled && !mb._enabledState && !mb._destroyed && !mb.gameObject._destroyPending && mb.gameObject.activeInHierarchy)
            {
                mb._enabledState = true;
                SendLifecycle(mb, "OnEnable");
                if (!mb._started) _pendingStart.Add(mb);
            }
        }

        internal static void Activate(GameObject root)
        {
            foreach (GameObject go in root.transform.SelfAndDescendants(false).ToArray())
            {
                foreach (MonoBehaviour mb in go._components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!mb._destroyed && go.activeInHierarchy) Wake(mb);
                }
            }
        }

        internal static void Deactivate(GameObject root)
        {
            foreach (GameObject go in ActiveBranch(root).ToArray())
            {
                foreach (MonoBehaviour mb in go._components.OfType<MonoBehaviour>().ToArray())
                {
                    mb.StopAllCoroutines();
                    if (mb._enabledState)
                    {
                        mb._enabledState = false;
                        SendLifecycle(mb, "OnDisable");
                    }
                }
            }
        }

        private static IEnumerable<GameObject> ActiveBranch(GameObject root)
        {
            yield return root;
            foreach (Transform c in root.transform._children.ToArray())
            {
                if (!c.gameObject._activeSelf) continue;
                foreach (GameObject g in ActiveBranch(c.gameObject)) yield return g;
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !b.gameObject.IsLive || !b.gameObject.activeInHierarchy) return;
            if (mb.enabled) Wake(mb);
            else if (mb._enabledState)
            {
                mb._enabledState = false;
                SendLifecycle(mb, "OnDisable");
            }
        }

        internal static void OnParentChanged(GameObject go, Transform oldRoot, bool wasActive, bool wasLive)
        {
            SceneData scene = oldRoot.gameObject._scene;
            if (go.transform._parent == null)
            {
                go._scene = scene ?? SceneManager.ActiveSceneData;
                if (!go._isAsset && !go._scene.Roots.Contains(go)) go._scene.Roots.Add(go);
            }
            else if (oldRoot == go.transform)
            {
                scene?.Roots.Remove(go);
            }
            bool nowActive = go.activeInHierarchy;
            if (wasLive && go.IsLive && wasActive != nowActive)
            {
                if (nowActive) Activate(go);
                else Deactivate(go);
            }
        }

        // ----- messages -----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    .OrderBy(m => m.GetParameters().Length)
                    .FirstOrDefault();
                if (found != null) break;
            }
            _methods[(type, name)] = found;
            return found;
        }

        internal static bool HasMessage(Object target, string name) => FindMethod(target.GetType(), name) != null;

        internal static void SendLifecycle(Object target, string name) => Invoke(target, name, null);

        internal static bool Invoke(Object target, string name, object value)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return false;
            object result = Call(target, m, value);
            if (result is IEnumerator e && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            return true;
        }

        internal static object InvokeWithResult(Object target, string name, object value)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            return m == null ? null : Call(target, m, value);
        }

        private static object Call(Object target, MethodInfo m, object value)
        {
            ParameterInfo[] ps = m.GetParameters();
            object[] args = null;
            if (ps.Length == 1)
            {
                Type pt = ps[0].ParameterType;
                if (value == null && pt.IsValueType) value = Activator.CreateInstance(pt);
                else if (value != null && !pt.IsInstanceOfType(value)) value = Convert.ChangeType(value, pt);
                args = new[] { value };
            }
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // ----- destruction -----

        internal static void QueueDestroy(Object obj)
        {
            if (obj._destroyPending) return;
            obj._destroyPending = true;
            _destroyQueue.Add(obj);
        }

        internal static void DestroyLater(Object obj, float delay) => _destroyLater.Add((obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (GameObject g in go.transform.SelfAndDescendants(true).ToArray())
                    {
                        foreach (Component c in g._components.ToArray()) DestroyComponent(c);
                        g._destroyed = true;
                        _all.Remove(g);
                    }
                    Transform p = go.transform._parent;
                    if (p != null) p._children.Remove(go.transform);
                    else go._scene?.Roots.Remove(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObject._components.Remove(c);
                    break;
                default:
                    // Any other object, a ScriptableObject included, is only flagged as destroyed
                    // in this stub and gets no OnDisable or OnDestroy, whereas Unity sends both
                    // messages to a ScriptableObject it destroys.
                    obj._destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (mb._enabledState)
                {
                    mb._enabledState = false;
                    SendLifecycle(mb, "OnDisable");
                }
                if (mb._awoken) SendLifecycle(mb, "OnDestroy");
            }
            c._destroyed = true;
        }

        private static void ProcessDestroyQueue()
        {
            for (int i = _destroyLater.Count - 1; i >= 0; i--)
            {
                if (_destroyLater[i].time <= Time.time)
                {
                    QueueDestroy(_destroyLater[i].obj);
                    _destroyLater.RemoveAt(i);
                }
            }
            while (_destroyQueue.Count > 0)
            {
                Object[] batch = _destroyQueue.ToArray();
                _destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        // ----- the frame -----

        private static void RunPendingStarts()
        {
            for (int guard = 0; guard < 100 && _pendingStart.Count > 0; guard++)
            {
                MonoBehaviour[] batch = _pendingStart.ToArray();
                _pendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb._started || mb._destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy || !mb.gameObject.IsLive) continue;
                    mb._started = true;
                    SendLifecycle(mb, "Start");
                }
            }
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                if (mb._started && !mb._destroyed && mb.isActiveAndEnabled && HasMessage(mb, message)) SendLifecycle(mb, message);
            }
        }

        private static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (c.Finished) continue;
                if (!c.Owner.gameObject.activeInHierarchy || !c.Owner.gameObject.IsLive) continue;
                if (ready(c)) c.Step();
            }
            Coroutines.RemoveAll(c => c.Finished);
        }

        /// <summary>Runs one frame of the given unscaled length.</summary>
        internal static void Frame(float dt)
        {
            Time.BeginFrame(dt);
            RunPendingStarts();
            _fixedAccumulator += Time.deltaTime;
            while (_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.InFixedStep = true;
                CallAll("FixedUpdate");
                if (Physics2D.autoSimulation) Physics2D.Step(Time.fixedDeltaTime, null);
                FixedStep?.Invoke(Time.fixedDeltaTime);
                Time.InFixedStep = false;
                ResumeCoroutines(c => c.Wait is WaitForFixedUpdate);
            }
            RunPendingStarts();
            CallAll("Update");
            ResumeCoroutines(c => c.ReadyAfterUpdate());
            AfterUpdate?.Invoke(Time.deltaTime, Time.unscaledDeltaTime);
            foreach (Animator a in LiveComponents<Animator>().ToArray())
            {
                // Only UnscaledTime gets its own delta here. Every other update mode, the physics
                // mode included, ticks once per frame with the scaled delta after Update, whereas
                // Unity steps a physics-mode animator inside the fixed-step loop.
                if (a.isActiveAndEnabled) a.Tick(a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            }
            CallAll("LateUpdate");
            ResumeCoroutines(c => c.Wait is WaitForEndOfFrame);
            ProcessDestroyQueue();
            SceneManager.ProcessPendingLoads();
            Input.EndFrame();
            EndOfFrame?.Invoke();
        }

        /// <summary>Sends a message to every live behaviour (OnApplicationFocus, OnApplicationQuit...).</summary>
        internal static void Broadcast(string message, object value)
        {
            foreach (MonoBehaviour mb in LiveBehaviours()) Invoke(mb, message, value);
        }

        /// <summary>Forgets every object and pending call (tests start each case from here).</summary>
        internal static void Reset()
        {
            // Play stops as in Unity: live objects get OnDisable and OnDestroy, so static events drop their handlers.
            foreach (GameObject root in LiveRoots().ToArray()) DestroyNow(root);
            foreach (GameObject go in _all.ToArray()) go._destroyed = true;
            _all.Clear();
            _pendingStart.Clear();
            Coroutines.Clear();
            _destroyQueue.Clear();
            _destroyLater.Clear();
            _fixedAccumulator = 0f;
            LoadingScene = null;
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            Application.isFocused = true;
            AudioSource.Requested.Clear();
        }

        private sealed class Scope : IDisposable
        {
            private readonly Action _onDispose;

            public Scope(Action onDispose)
            {
                _onDispose = onDispose;
            }

            public void Dispose() => _onDispose();
        }
    }
}

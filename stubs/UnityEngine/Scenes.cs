// Stand-in for the Unity engine's UnityEngine.SceneManagement: scenes built by the host's registered builders, in build order.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        private static int _nextHandle;

        public SceneData(string name, int buildIndex)
        {
            Name = name;
            BuildIndex = buildIndex;
            Handle = ++_nextHandle;
        }

        public string Name { get; }
        public int BuildIndex { get; }
        public int Handle { get; }
        public bool IsLoaded { get; set; } = true;
        public List<GameObject> Roots { get; } = new List<GameObject>();
        public PhysicsScene2D Physics;
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData Data;

        internal Scene(SceneData data)
        {
            Data = data;
        }

        public string name => Data?.Name;
        public int buildIndex => Data?.BuildIndex ?? -1;
        public bool isLoaded => Data != null && Data.IsLoaded;
        public int handle => Data?.Handle ?? 0;
        public int rootCount => Data?.Roots.Count ?? 0;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects() => Data?.Roots.Where(g => !Object.IsNull(g)).ToArray() ?? new GameObject[0];

        public static bool operator ==(Scene a, Scene b) => a.Data == b.Data;
        public static bool operator !=(Scene a, Scene b) => a.Data != b.Data;
        public bool Equals(Scene other) => Data == other.Data;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public enum LocalPhysicsMode
    {
        None = 0,
        Physics2D = 1,
        Physics3D = 2
    }

    public struct CreateSceneParameters
    {
        public LocalPhysicsMode localPhysicsMode;

        public CreateSceneParameters(LocalPhysicsMode physicsMode)
        {
            localPhysicsMode = physicsMode;
        }
    }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;

        public LoadSceneParameters(LoadSceneMode mode)
        {
            loadSceneMode = mode;
        }
    }

    public static class SceneManager
    {
        private static readonly List<(string name, Action build)> _buildScenes = new List<(string, Action)>();
        private static readonly List<SceneData> _loaded = new List<SceneData>();
        private static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> _pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        private static SceneData _active;
        private static SceneData _dontDestroy;
        private static readonly List<GameObject> _keptWhileBuilding = new List<GameObject>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static SceneData ActiveSceneData
        {
            get
            {
                if (_active == null)
                {
                    _active = new SceneData("Untitled", -1);
                    _loaded.Add(_active);
                }
                return _active;
            }
        }

        internal static IReadOnlyList<string> BuildSceneNames => _buildScenes.Select(s => s.name).ToList();

        /// <summary>The host registers each scene's builder; the order of registration is the build order.</summary>
        internal static void Register(string name, Action build)
        {
            int i = _buildScenes.FindIndex(s => s.name == name);
            if (i >= 0) _buildScenes[i] = (name, build);
            else _buildScenes.Add((name, build));
        }

        public static int sceneCount => _loaded.Count;
        public static int sceneCountInBuildSettings => _buildScenes.Count;

        public static Scene GetActiveScene() => new Scene(ActiveSceneData);

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.Data == null || !_loaded.Contains(scene.Data)) return false;
            Scene old = GetActiveScene();
            _active = scene.Data;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static Scene GetSceneAt(int index) => new Scene(_loaded[index]);

        public static Scene GetSceneByName(string name) => new Scene(_loaded.FirstOrDefault(s => s.Name == name));

        public static Scene GetSceneByBuildIndex(int index) => new Scene(_loaded.FirstOrDefault(s => s.BuildIndex == index));

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(sceneName, mode);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Request(NameOf(sceneBuildIndex), mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => Request(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Request(NameOf(sceneBuildIndex), LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Request(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Request(NameOf(sceneBuildIndex), mode);

        public static Scene CreateScene(string sceneName) => CreateScene(sceneName, new CreateSceneParameters(LocalPhysicsMode.None));

        public static Scene CreateScene(string sceneName, CreateSceneParameters parameters)
        {
            SceneData data = new SceneData(sceneName, -1);
            // Only LocalPhysicsMode.Physics2D gets its own physics scene in this stub. Physics3D
            // is ignored, whereas Unity gives such a scene a local 3D physics scene.
            if (parameters.localPhysicsMode == LocalPhysicsMode.Physics2D) data.Physics = new PhysicsScene2D(data);
            _loaded.Add(data);
            return new Scene(data);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // The scene is torn down at once and the operation is returned already complete,
            // whereas Unity unloads over later frames. The last loaded scene is also unloaded
            // here, which Unity refuses to do.
            Unload(scene.Data);
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // A child object is ignored here without any message, whereas Unity reports an error
            // for an object that is not a scene root.
            if (go.transform.parent != null || scene.Data == null) return;
            go._scene?.Roots.Remove(go);
            go._scene = scene.Data;
            scene.Data.Roots.Add(go);
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            // Kept by the scene being built: it wakes with the scene's objects, then moves (see Load).
            if (Runtime.LoadingScene != null && root._scene == Runtime.LoadingScene)
            {
                _keptWhileBuilding.Add(root);
                return;
            }
            if (_dontDestroy == null) _dontDestroy = new SceneData("DontDestroyOnLoad", -1);
            root._scene?.Roots.Remove(root);
            root._scene = _dontDestroy;
            _dontDestroy.Roots.Add(root);
        }

        private static string NameOf(int buildIndex)
        {
            if (buildIndex < 0 || buildIndex >= _buildScenes.Count)
            {
                Debug.LogError($"Scene with build index {buildIndex} couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            return _buildScenes[buildIndex].name;
        }

        private static AsyncOperation Request(string name, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            // A failed request still returns an operation here, one that never completes, whereas
            // Unity's LoadSceneAsync gives null for a scene it cannot load.
            if (name == null) return op;
            if (!_buildScenes.Any(s => s.name == name))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return op;
            }
            _pending.Add((name, mode, op));
            return op;
        }

        private static void Unload(SceneData data)
        {
            if (data == null || !_loaded.Contains(data)) return;
            foreach (GameObject root in data.Roots.ToArray()) Runtime.DestroyNow(root);
            data.IsLoaded = false;
            _loaded.Remove(data);
            if (_active == data) _active = _loaded.FirstOrDefault();
            sceneUnloaded?.Invoke(new Scene(data));
        }

        /// <summary>Loads the scenes requested during the frame, at its end, as Unity does.</summary>
        internal static void ProcessPendingLoads()
        {
            while (_pending.Count > 0)
            {
                (string name, LoadSceneMode mode, AsyncOperation op) = _pending[0];
                if (!op.allowSceneActivation) return;
                _pending.RemoveAt(0);
                // Each request is built whole within this one call at the end of the frame, so an
                // async load never spans frames here, unlike Unity, which spreads LoadSceneAsync
                // over several frames.
                Load(name, mode, op);
            }
        }

        /// <summary>Loads a scene at once (the host's first scene, and tests).</summary>
        internal static void LoadNow(string name)
        {
            Load(name, LoadSceneMode.Single, new AsyncOperation());
        }

        private static void Load(string name, LoadSceneMode mode, AsyncOperation op)
        {
            int index = _buildScenes.FindIndex(s => s.name == name);
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in _loaded.ToArray()) Unload(s);
            }
            SceneData data = new SceneData(name, index);
            _loaded.Add(data);
            Scene old = new Scene(_active);
            if (mode == LoadSceneMode.Single || _active == null) _active = data;
            Runtime.LoadingScene = data;
            try
            {
                _buildScenes[index].build();
            }
            finally
            {
                Runtime.LoadingScene = null;
            }
            foreach (GameObject root in data.Roots.ToArray())
            {
                if (!Object.IsNull(root) && root.activeSelf) Runtime.Activate(root);
            }
            foreach (GameObject root in _keptWhileBuilding) MoveToDontDestroyOnLoad(root);
            _keptWhileBuilding.Clear();
            Time.OnSceneLoaded();
            op.Complete();
            if (_active == data) activeSceneChanged?.Invoke(old, new Scene(data));
            sceneLoaded?.Invoke(new Scene(data), mode);
        }

        internal static void Reset()
        {
            _loaded.Clear();
            _pending.Clear();
            _active = null;
            _dontDestroy = null;
            _keptWhileBuilding.Clear();
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}

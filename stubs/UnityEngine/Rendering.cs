// Stand-in for the Unity engine's rendering types: renderers, sprites, materials, cameras and canvases keep
// their state (what is set can be read back); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; } = 32;
        public int height { get; set; } = 32;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; } = new Rect(0f, 0f, 32f, 32f);
        public float pixelsPerUnit { get; private set; } = 32f;
        public Texture2D texture { get; private set; }
        public Vector2 pivot => new Vector2(rect.width / 2f, rect.height / 2f);

        /// <summary>Local bounds, centred on the pivot.</summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        /// <summary>
        /// The pivot argument is ignored, so pivot always reports the rect centre. Unity keeps the
        /// pivot that was passed in.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, whereas Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name) => Animator.StringToHash(name);
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>
        /// mainTextureScale and renderQueue are not copied, unlike Unity, whose copy keeps every
        /// property of the source.
        /// </summary>
        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            foreach (KeyValuePair<string, object> kv in source._properties) _properties[kv.Key] = kv.Value;
            name = source.name;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public int renderQueue { get; set; }

        public void SetFloat(string name, float value) => _properties[name] = value;
        public void SetFloat(int id, float value) => _properties[id.ToString()] = value;
        public float GetFloat(string name) => _properties.TryGetValue(name, out object v) ? (float)v : 0f;
        public void SetInt(string name, int value) => _properties[name] = value;
        public void SetColor(string name, Color value)
        {
            if (name == "_Color") color = value;
            _properties[name] = value;
        }
        public Color GetColor(string name) => name == "_Color" ? color : _properties.TryGetValue(name, out object v) ? (Color)v : Color.white;
        public void SetVector(string name, Vector4 value) => _properties[name] = value;
        /// <summary>
        /// Only _Color and names already set count here, whereas Unity answers from the properties
        /// the shader declares.
        /// </summary>
        public bool HasProperty(string name) => name == "_Color" || _properties.ContainsKey(name);
        public void EnableKeyword(string keyword) => _properties[keyword] = true;
        public void DisableKeyword(string keyword) => _properties.Remove(keyword);
    }

    public class Renderer : Component
    {
        [SerializeField]
        private bool _enabled = true;
        [SerializeField]
        private Material _sharedMaterial;
        private Material _instance;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public bool isVisible => _enabled && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => _sharedMaterial;
            set
            {
                _sharedMaterial = value;
                _instance = null;
            }
        }

        /// <summary>Like Unity, the first read makes this renderer's own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (_instance == null && _sharedMaterial != null) _instance = new Material(_sharedMaterial);
                return _instance ?? _sharedMaterial;
            }
            set
            {
                _sharedMaterial = value;
                _instance = value;
            }
        }

        public Material[] materials
        {
            // This stub holds at most one material: the getter returns one element and the setter
            // keeps only the first, unlike Unity's full array.
            get => material == null ? new Material[0] : new[] { material };
            set => material = value.FirstOrDefault();
        }

        public Material[] sharedMaterials
        {
            get => _sharedMaterial == null ? new Material[0] : new[] { _sharedMaterial };
            set => sharedMaterial = value.FirstOrDefault();
        }

        [field: SerializeField]
        public string sortingLayerName { get; set; } = "Default";
        [field: SerializeField]
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public enum SpriteDrawMode
    {
        Simple,
        Sliced,
        Tiled
    }

    public enum SpriteMaskInteraction
    {
        None,
        VisibleInsideMask,
        VisibleOutsideMask
    }

    public class SpriteRenderer : Renderer
    {
        [field: SerializeField]
        public Sprite sprite { get; set; }
        [field: SerializeField]
        public Color color { get; set; } = Color.white;
        [field: SerializeField]
        public bool flipX { get; set; }
        [field: SerializeField]
        public bool flipY { get; set; }
        [field: SerializeField]
        public SpriteDrawMode drawMode { get; set; }
        [field: SerializeField]
        public Vector2 size { get; set; } = Vector2.one;
        [field: SerializeField]
        public SpriteMaskInteraction maskInteraction { get; set; }

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector3 local = drawMode != SpriteDrawMode.Simple ? (Vector3)size : sprite != null ? sprite.bounds.size : Vector3.zero;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(local.x * s.x), Mathf.Abs(local.y * s.y), 0f));
            }
        }
    }

    public sealed class SpriteMask : Renderer
    {
        [field: SerializeField]
        public Sprite sprite { get; set; }
    }

    public sealed class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null || mesh.vertices.Length == 0) return base.bounds;
                Bounds b = new Bounds(transform.TransformPoint(mesh.vertices[0]), Vector3.zero);
                foreach (Vector3 v in mesh.vertices) b.Encapsulate(transform.TransformPoint(v));
                return b;
            }
        }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int vertexCount => vertices.Length;
        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds();
                Bounds b = new Bounds(vertices[0], Vector3.zero);
                foreach (Vector3 v in vertices) b.Encapsulate(v);
                return b;
            }
        }

        public void RecalculateBounds()
        {
        }

        public void RecalculateNormals()
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField]
        private Mesh _sharedMesh;
        private Mesh _instance;

        public Mesh sharedMesh
        {
            get => _sharedMesh;
            set
            {
                _sharedMesh = value;
                _instance = null;
            }
        }

        public Mesh mesh
        {
            get
            {
                if (_instance == null && _sharedMesh != null)
                {
                    _instance = new Mesh { vertices = _sharedMesh.vertices.ToArray(), triangles = _sharedMesh.triangles.ToArray(), uv = _sharedMesh.uv.ToArray(), colors = _sharedMesh.colors.ToArray() };
                }
                return _instance;
            }
            set => _sharedMesh = _instance = value;
        }
    }

    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// Always white, whereas Unity evaluates the gradient's keys at the given time.
        /// </summary>
        public Color Evaluate(float time) => Color.white;
    }

    public class LineRenderer : Renderer
    {
        [SerializeField]
        private Vector3[] _positions = new Vector3[2];

        public int positionCount
        {
            get => _positions.Length;
            set
            {
                Vector3[] p = _positions;
                Array.Resize(ref p, Math.Max(0, value));
                _positions = p;
            }
        }

        [field: SerializeField]
        public float startWidth { get; set; } = 1f;
        [field: SerializeField]
        public float endWidth { get; set; } = 1f;
        [field: SerializeField]
        public float widthMultiplier { get; set; } = 1f;
        [field: SerializeField]
        public Color startColor { get; set; } = Color.white;
        [field: SerializeField]
        public Color endColor { get; set; } = Color.white;
        [field: SerializeField]
        public bool useWorldSpace { get; set; } = true;
        [field: SerializeField]
        public bool loop { get; set; }
        public Gradient colorGradient { get; set; } = new Gradient();

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];

        public void SetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, _positions.Length);
            Array.Copy(positions, _positions, n);
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, _positions.Length);
            Array.Copy(_positions, positions, n);
            return n;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        [field: SerializeField]
        public float time { get; set; } = 5f;
        [field: SerializeField]
        public bool emitting { get; set; } = true;
        [field: SerializeField]
        public float startWidth { get; set; } = 1f;
        [field: SerializeField]
        public float endWidth { get; set; }
        [field: SerializeField]
        public Color startColor { get; set; } = Color.white;
        [field: SerializeField]
        public Color endColor { get; set; } = Color.white;

        public void Clear()
        {
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    /// <summary>An orthographic camera looking down z; screen points are in pixels of Screen.width x Screen.height.</summary>
    public sealed class Camera : Behaviour
    {
        [field: SerializeField]
        public float orthographicSize { get; set; } = 5f;
        [field: SerializeField]
        public bool orthographic { get; set; } = true;
        [field: SerializeField]
        public Color backgroundColor { get; set; } = Color.black;
        [field: SerializeField]
        public int cullingMask { get; set; } = -1;
        [field: SerializeField]
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.SolidColor;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        public static Camera main => Runtime.LiveComponents<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));

        public static Camera[] allCameras => Runtime.LiveComponents<Camera>().Where(c => c.enabled).ToArray();

        public float aspect => (float)Screen.width / Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public int scaledPixelWidth => Screen.width;
        public int scaledPixelHeight => Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);

        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * Screen.width, p.y * Screen.height, p.z);

        /// <summary>
        /// The camera's rotation and the orthographic flag are ignored, so even a perspective
        /// camera maps points as an orthographic one would, unlike Unity.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (v.x - 0.5f) * 2f * orthographicSize * aspect, c.y + (v.y - 0.5f) * 2f * orthographicSize, c.z + v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / (2f * orthographicSize * aspect) + 0.5f, (p.y - c.y) / (2f * orthographicSize) + 0.5f, p.z - c.z);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
        public static void DrawSphere(Vector3 center, float radius)
        {
        }
        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public sealed class Canvas : Behaviour
    {
        [field: SerializeField]
        public RenderMode renderMode { get; set; }
        [field: SerializeField]
        public Camera worldCamera { get; set; }
        [field: SerializeField]
        public int sortingOrder { get; set; }
        [field: SerializeField]
        public string sortingLayerName { get; set; } = "Default";
        [field: SerializeField]
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas
        {
            get
            {
                Canvas c = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas p = t.GetComponent<Canvas>();
                    if (p != null) c = p;
                }
                return c;
            }
        }

        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [field: SerializeField]
        public float alpha { get; set; } = 1f;
        [field: SerializeField]
        public bool interactable { get; set; } = true;
        [field: SerializeField]
        public bool blocksRaycasts { get; set; } = true;
        [field: SerializeField]
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        /// <summary>
        /// Alpha is fixed at 1 and SetAlpha has no effect, whereas Unity stores the alpha that is
        /// set and returns it.
        /// </summary>
        public float GetAlpha() => 1f;
        public void SetAlpha(float alpha)
        {
        }
    }
}

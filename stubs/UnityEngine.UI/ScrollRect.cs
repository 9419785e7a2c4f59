// Stand-in for Unity UI's ScrollRect: the normalized scroll position moves the content inside the viewport and follows the vertical scrollbar.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField]
        private RectTransform m_Content;
        [SerializeField]
        private RectTransform m_Viewport;
        [SerializeField]
        private Scrollbar m_VerticalScrollbar;
        // The position last set, reported while there is nothing to scroll (no content, or content not larger than the view).
        private Vector2 _position = new Vector2(0f, 1f);

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        /// <summary>The visible area; this object's own rect when unset.</summary>
        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set
            {
                if (isActiveAndEnabled) Listen(false);
                m_VerticalScrollbar = value;
                if (isActiveAndEnabled) Listen(true);
            }
        }

        /// <summary>0 = left/bottom, 1 = right/top of the scrollable range.</summary>
        public Vector2 normalizedPosition
        {
            get => new Vector2(GetNormalized(0), GetNormalized(1));
            set
            {
                SetNormalized(0, value.x);
                SetNormalized(1, value.y);
            }
        }

        public float verticalNormalizedPosition
        {
            get => GetNormalized(1);
            set => SetNormalized(1, value);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Listen(true);
        }

        protected override void OnDisable()
        {
            Listen(false);
            base.OnDisable();
        }

        // The scrollbar shows where the content is, also after the game moved the content itself.
        private void LateUpdate()
        {
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.SetWithoutNotify(verticalNormalizedPosition);
        }

        private void Listen(bool on)
        {
            if (m_VerticalScrollbar == null) return;
            if (on) m_VerticalScrollbar.onValueChanged.AddListener(OnVerticalScrollbar);
            else m_VerticalScrollbar.onValueChanged.RemoveListener(OnVerticalScrollbar);
        }

        private void OnVerticalScrollbar(float value) => SetNormalized(1, value);

        private float GetNormalized(int axis)
        {
            if (!Measure(axis, out float contentMin, out float hidden)) return _position[axis];
            return (0f - contentMin) / hidden;
        }

        private void SetNormalized(int axis, float value)
        {
            _position[axis] = value;
            if (Measure(axis, out float contentMin, out float hidden))
            {
                // Content's lower edge goes value * hidden below the view's lower edge.
                Vector2 p = m_Content.anchoredPosition;
                p[axis] += -value * hidden - contentMin;
                m_Content.anchoredPosition = p;
            }
            if (axis == 1 && m_VerticalScrollbar != null) m_VerticalScrollbar.SetWithoutNotify(value);
        }

        /// <summary>The content's lower edge relative to the view's, and how much of the content does not fit, in view space.</summary>
        private bool Measure(int axis, out float contentMin, out float hidden)
        {
            contentMin = hidden = 0f;
            RectTransform view = m_Viewport != null ? m_Viewport : transform as RectTransform;
            if (m_Content == null || view == null) return false;
            Vector3[] corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            float a = view.InverseTransformPoint(corners[0])[axis];
            float b = view.InverseTransformPoint(corners[2])[axis];
            Rect r = view.rect;
            contentMin = Mathf.Min(a, b) - (axis == 0 ? r.xMin : r.yMin);
            hidden = Mathf.Abs(b - a) - (axis == 0 ? r.width : r.height);
            return hidden > 0f;
        }
    }
}

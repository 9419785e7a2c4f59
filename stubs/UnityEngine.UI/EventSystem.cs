// Stand-in for Unity UI's UIBehaviour and EventSystem: the selected object, with select/deselect events sent to it.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components: the lifecycle messages as overridable methods.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }

    public class EventSystem : UIBehaviour
    {
        // Enabled event systems, in the order they were enabled.
        private static readonly List<EventSystem> _systems = new List<EventSystem>();

        [SerializeField]
        private GameObject m_FirstSelected;
        [SerializeField]
        private bool m_sendNavigationEvents = true;
        private GameObject _currentSelected;
        private bool _selecting;
        private bool _activated;

        /// <summary>The most recently enabled live event system.</summary>
        public static EventSystem current
        {
            get
            {
                for (int i = _systems.Count - 1; i >= 0; i--)
                {
                    if (_systems[i] != null) return _systems[i];
                }
                return null;
            }
        }

        public GameObject currentSelectedGameObject => _currentSelected;

        public GameObject firstSelectedGameObject
        {
            get => m_FirstSelected;
            set => m_FirstSelected = value;
        }

        public bool sendNavigationEvents
        {
            get => m_sendNavigationEvents;
            set => m_sendNavigationEvents = value;
        }

        public bool alreadySelecting => _selecting;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Sends OnDeselect to the old selection and OnSelect to the new one.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            _selecting = true;
            try
            {
                if (selected == _currentSelected) return;
                ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.deselectHandler);
                _currentSelected = selected;
                ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                _selecting = false;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _systems.Remove(this);
            _systems.Add(this);
        }

        protected override void OnDisable()
        {
            _systems.Remove(this);
            // Like the input module shutting down: the selection is dropped, and restored on the next activation.
            if (_activated)
            {
                _activated = false;
                SetSelectedGameObject(null);
            }
            base.OnDisable();
        }

        /// <summary>The first update of the current event system selects firstSelectedGameObject if nothing is selected.</summary>
        protected virtual void Update()
        {
            if (current != this || _activated) return;
            _activated = true;
            if (_currentSelected == null && m_FirstSelected != null) SetSelectedGameObject(m_FirstSelected);
        }
    }
}

using System.Linq;
using Rewired;
using Rewired.Integration.UnityUI;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Shows one tab at a time, changed by clicking its button or by shoulder buttons in
    /// non-pointer modes.
    /// </summary>
    public class TabManager : MonoBehaviour
    {
        public Tab[] tabs;
        public Color enabledColor;
        public Color disabledColor;

        private int _selectedTabIndex = 0; // Track the index of the selected tab

        private Player _player;
        private RewiredEventSystem _rewiredEventSystem;

        public GameObject leftBumperIcon;
        public GameObject rightBumperIcon;

        void Awake()
        {
            // Obviously, we could do this in the inspector, but I prefer the code-side for this and fewer steps to make the system
            _player = ReInput.players.GetPlayer(0);
            
            foreach (Tab t in tabs)
            {
                // Each lambda captures its own loop variable, since foreach makes a new variable
                // each pass.
                t.TabButton.onClick.AddListener(() => SwapTab(t));
            }
            
            _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();

            InputTypeChanged();
            // Starts on the first tab, so tabs must not be empty.
            SwapTab(tabs[0]);
        }

        void OnEnable()
        {
            ControllerInputManager.OnInputTypeChanged += InputTypeChanged;
        }

        void OnDisable()
        {
            ControllerInputManager.OnInputTypeChanged -= InputTypeChanged;
        }

        void Update()
        {
            // Only use the left bumper / right bumper if in controller mode.
            if (ControllerInputManager.IsPointerBased) return;

            if (_player.GetButtonDown("MenuTabRight"))
            {
                // Wraps around: with 3 tabs, index 2 goes back to 0.
                _selectedTabIndex = (_selectedTabIndex + 1) >= tabs.Length ? 0 : _selectedTabIndex + 1;
                SwapTab(tabs[_selectedTabIndex]);
                
            }
            else if (_player.GetButtonDown("MenuTabLeft"))
            {
                // With 3 tabs, index 0 goes to 2.
                _selectedTabIndex = (_selectedTabIndex - 1) < 0 ? tabs.Length - 1 : _selectedTabIndex - 1;
                SwapTab(tabs[_selectedTabIndex]);
            }
        }

        void SwapTab(Tab targetTab)
        {
            // Show the tab we're hovering over, swap the visuals for all buttons
            for (int i = 0; i < tabs.Length; i++)
            {
                var tab = tabs[i];
                if (tab == targetTab)
                {
                    tab.TabContent.SetActive(true);
                    // Activates the content first, because GetComponentsInChildren skips inactive
                    // objects by default.
                    _rewiredEventSystem.SetSelectedGameObject(FindFirstSelectableInChildren(tab.TabContent));
                    tab.TabContentBackground.enabled = true;
                    tab.TabBackground.color = enabledColor;
                    // Keeps the index right after a click, so bumper movement continues from the
                    // clicked tab.
                    _selectedTabIndex = i; // Update the selected tab index
                }
                else
                {
                    tab.TabContent.SetActive(false);
                    tab.TabContentBackground.enabled = false;
                    tab.TabBackground.color = disabledColor;
                }
            }
        }
        
        void InputTypeChanged()
        {
            if (leftBumperIcon != null) leftBumperIcon.SetActive(!ControllerInputManager.IsPointerBased);
            if (rightBumperIcon != null) rightBumperIcon.SetActive(!ControllerInputManager.IsPointerBased);
        }
        
        
        /// <summary>
        /// Returns null, after a warning, when the tab holds no Selectable besides itself.
        /// </summary>
        private static GameObject FindFirstSelectableInChildren(GameObject parent)
        {
            // Find all Selectable components (e.g., Button, Slider, InputField, etc.) in the children of the parent
            var selectable = parent.GetComponentsInChildren<Selectable>();

            // Filter out the parent itself if it's also a Selectable
            var ret = selectable.FirstOrDefault(s => s.gameObject != parent);
            if (ret != null)
            {
                return ret.gameObject;
            }

            Debug.LogWarning("Did not find a selectable in the tab children");
            return null;
        }
    }
}

/*
 * Controls the cruciball difficulty wheel on the character select screen for whichever class is
 * selected. Each class's highest completed level is read from PersistentPlayerData; the selectable
 * range is 1 up to one above that, capped at AVAILABLE_CRUCIBALL_LEVELS. The choice is written
 * both to _selectedCruciballLevel and to cruciballManager.currentCruciballLevel, and hiding the
 * wheel sets the manager's level to 0 while keeping the local selection so it can be restored.
 * Class changes from CharacterSelectController re-clamp the selection and show or hide the toggle
 * button, and every level change rotates the wheel and refreshes the description text.
 */
using Cruciball;
using I2.Loc;
using Peglin.ClassSystem;
using TMPro;
using UnityEngine;
using DG.Tweening;
using Saving;
using UnityEngine.UI;
using PeglinUI.MainMenu;

namespace PeglinUI.MainMenu.Cruciball
{
    public class CruciballLevelSelector : MonoBehaviour
    {
        [Header("References")]
        public CruciballManager cruciballManager;
        public CharacterSelectController characterSelectController;

        public Button cruciballToggleButton;
        TMP_Text _cruciballToggleText;
        RectTransform _cruciballToggleButtonRect;
        public TMP_Text currentLevelDescText;
        public Button lowerLevelButton;
        public Button raiseLevelButton;

        public GameObject cruciballSliceContainer;
        public Image[] cruciballCompletedSlices;
        CanvasGroup _wheelCanvas;

        public Image cruciballCompleteOverlay;
        
        [Header("Params")]
        public Color cruciballActiveTextColor = Color.white;
        public Color cruciballInactiveTextColor = Color.gray;

        /// <summary>
        /// Time in seconds for the wheel to turn to a newly chosen slice.
        /// </summary>
        private float _cruciballRotateDuration = 0.45f;
        
        /// <summary>
        /// Indexed by level minus one, so it needs an entry for every selectable level.
        /// </summary>
        public string[] cruciballDescriptionKeys;

        public float fadeTime = 0.35f;
        /// <summary>
        /// Anchored y the toggle button moves to when shown; its hidden y is captured from the
        /// scene layout in Awake.
        /// </summary>
        const float CRUCIBALL_BUTTON_SHOWN_HEIGHT = -5f;
        public float cruciballButtonMoveTime = 0.35f;
        float _cruciballButtonHiddenHeight;

        public float slicePositionOffset = -2f;
        /// <summary>
        /// Degrees per wheel slice; Start replaces this default with 18.
        /// </summary>
        float _sliceWidth = 5f;

        /// <summary>
        /// Starts true, so the wheel shows as soon as a class with a completed level is selected.
        /// </summary>
        private bool cruciballActive = true;
        /// <summary>
        /// -1 means the current class has never completed a cruciball level.
        /// </summary>
        private int currentClassCompletedCruciballLevel = -1;

        /// <summary>
        /// Kept so a new rotation can kill the one still running.
        /// </summary>
        Tween currentWheelTween;
        int _selectedCruciballLevel;

        void Awake()
        {
            _wheelCanvas = GetComponentInParent<CanvasGroup>();
            _cruciballToggleButtonRect = cruciballToggleButton.GetComponent<RectTransform>();
            // The button's starting y in the scene is treated as its hidden position.
            _cruciballButtonHiddenHeight = cruciballToggleButton.transform.localPosition.y;

            _cruciballToggleText = cruciballToggleButton.GetComponentInChildren<TMP_Text>();
            _cruciballToggleText.color = cruciballInactiveTextColor;
        }

        void OnEnable()
        {
            characterSelectController.OnSelectedClassChanged += ClassChanged;
        }

        void OnDisable()
        {
            characterSelectController.OnSelectedClassChanged -= ClassChanged;
        }
        
        void Start()
        {
            _sliceWidth = 18f;

            // Begins one above the completed level, capped at the maximum: completed 3 gives 4
            // unless the cap is lower.
            _selectedCruciballLevel = cruciballManager.currentCruciballLevel = Mathf.Min(PersistentPlayerData.Instance.CruciballLevels[characterSelectController.currentlySelectedClass] + 1, CruciballManager.AVAILABLE_CRUCIBALL_LEVELS);
            ClassChanged(characterSelectController.currentlySelectedClass);
        }

        /// <summary>
        /// Re-clamps the selection to the new class: selected 5 and completed 1 gives 2; completed
        /// -1 gives 0 and takes the hide branch.
        /// </summary>
        void ClassChanged(Class newClass)
        {
            currentClassCompletedCruciballLevel = PersistentPlayerData.Instance.CruciballLevels[newClass];
            _selectedCruciballLevel = Mathf.Min(_selectedCruciballLevel, currentClassCompletedCruciballLevel + 1);
            // Passes the clamped level and class to the manager before the visibility decision.
            cruciballManager.SetRunCruciballLevelAndClass(_selectedCruciballLevel, newClass);
            if (currentClassCompletedCruciballLevel < 0)
            {
                //current player has never gotten past level zero
                HideCruciballSelect();
                // Disabling the button stops ToggleCruciballActive from being triggered through it
                // for this class.
                cruciballToggleButton.enabled = false;
                _cruciballToggleButtonRect.DOAnchorPosY(_cruciballButtonHiddenHeight, cruciballButtonMoveTime);
                return;
            }

            //if set to true... reapply & reshow selector
            if (cruciballActive) ShowCruciballSelect();
            cruciballToggleButton.enabled = true;
            _cruciballToggleButtonRect.DOAnchorPosY(CRUCIBALL_BUTTON_SHOWN_HEIGHT, cruciballButtonMoveTime);
        }

        /// <summary>
        /// Hiding sets the run level to 0; showing is refused for a class with no completed level.
        /// </summary>
        public void ToggleCruciballActive()
        {
            if (cruciballActive)
            {
                HideCruciballSelect();
            }
            else
            {
                if (currentClassCompletedCruciballLevel < 0) return;
                ShowCruciballSelect();
            }
        }

        void HideCruciballSelect()
        {
            cruciballActive = false;
            // Level 0 in the manager means no cruciball for the run; _selectedCruciballLevel is
            // untouched so re-showing restores it.
            cruciballManager.currentCruciballLevel = 0;
            _wheelCanvas.DOFade(0f, fadeTime);

            _cruciballToggleText.color = cruciballInactiveTextColor;
        }

        void ShowCruciballSelect()
        {
            // Only restores when hidden; a nonzero level set by Lower or Raise is left as is.
            if (cruciballManager.currentCruciballLevel == 0)
            {
                //starting
                cruciballManager.currentCruciballLevel = Mathf.Max(_selectedCruciballLevel, 1); 
            }

            cruciballActive = true;
            _wheelCanvas.DOFade(1f, fadeTime);

            _cruciballToggleText.color = cruciballActiveTextColor;

            //set slice opacity based on last completed cruciball level
            for (int i = 0; i < cruciballCompletedSlices.Length; i++)
            {
                bool inCompletedRange = i < currentClassCompletedCruciballLevel;
                bool maxCruciball = i >= CruciballManager.AVAILABLE_CRUCIBALL_LEVELS;
                
                // Slice i is opaque when completed or beyond the last real level; with completed
                // 2, slices 0 and 1 show, later playable slices fade out.
                float opacity = (inCompletedRange || maxCruciball) ? 1f : 0f;
                cruciballCompletedSlices[i].DOFade(opacity, fadeTime);
            }

            // With completed 0 only level 1 is selectable, so the buttons would have nothing to
            // cycle.
            if (currentClassCompletedCruciballLevel <= 0)
            {
                //hide level +/- buttons until enough cruciball levels have been unlocked
                lowerLevelButton.gameObject.SetActive(false);
                raiseLevelButton.gameObject.SetActive(false);
            }
            else
            {
                lowerLevelButton.gameObject.SetActive(true);
                raiseLevelButton.gameObject.SetActive(true);
            }

            UpdateCruciballSelection();
        }

        /// <summary>
        /// Steps down and wraps to the highest available level below 1; with completed 2, going
        /// down from 1 lands on 3.
        /// </summary>
        public void LowerCruciballLevel()
        {
            int prev = _selectedCruciballLevel;
            int newLevel = prev - 1;

            //wrap - available cruciball level is always one above currentClassCompletedCruciballLevel, up to the max level
            if (newLevel <= 0) newLevel = Mathf.Min(currentClassCompletedCruciballLevel + 1, CruciballManager.AVAILABLE_CRUCIBALL_LEVELS);

            _selectedCruciballLevel = newLevel;
            cruciballManager.currentCruciballLevel = newLevel;

            // With only one selectable level, wrapping returns the same value and the refresh is
            // skipped.
            if (prev != newLevel) UpdateCruciballSelection();
        }

        /// <summary>
        /// Steps up and wraps back to 1 past the highest available level; with completed 2, going
        /// up from 3 lands on 1.
        /// </summary>
        public void RaiseCruciballLevel()
        {
            int prev = _selectedCruciballLevel;
            int newLevel = prev + 1;

            //wrap
            int maxAvailableCruciball = Mathf.Min(currentClassCompletedCruciballLevel + 1, CruciballManager.AVAILABLE_CRUCIBALL_LEVELS);
            if (newLevel > maxAvailableCruciball) newLevel = 1;

            _selectedCruciballLevel = newLevel;
            cruciballManager.currentCruciballLevel = newLevel;

            if (prev != newLevel) UpdateCruciballSelection();
        }

        void UpdateCruciballSelection()
        {
            int currentCruciballLevel = _selectedCruciballLevel;
            // Level 0 means nothing to show, so the text and wheel keep their previous state.
            if (currentCruciballLevel > 0)
            {
                //set text
                currentLevelDescText.text = string.Concat(currentCruciballLevel, ". ", LocalizationManager.GetTranslation("Cruciball/" + cruciballDescriptionKeys[currentCruciballLevel - 1], applyParameters: true));

                // Centres the wheel on the level's slice: with offset -2 and width 18, level 1
                // gives 7 degrees and level 3 gives 43.
                float tgtCruciballSliceAngle = slicePositionOffset + _sliceWidth * 0.5f + (currentCruciballLevel - 1) * _sliceWidth;

                // Killing the running tween lets fast clicks retarget the wheel instead of two
                // rotations competing.
                if (currentWheelTween != null) currentWheelTween.Kill();
                currentWheelTween = transform.DORotate(Vector3.forward * tgtCruciballSliceAngle, _cruciballRotateDuration);
            }
        }
    }
}

/*
 * Runs the main menu's play flow from the first button press to the scene load. Awake finds or
 * creates the modal panel and reports a corrupted save once, and OnEnable loads the saved map
 * state if one exists. A press with saved state asks whether to continue, which loads the saved
 * scene; declining asks whether to start fresh, and confirming or having no save fades into the
 * character select screen while the camera pans. Starting a run there requests save deletion,
 * marks LoadMap as a new game and loads. Every load fades the screen, kills every tween and loads
 * the next scene in build order.
 */
using I2.Loc;
using UI.ControllerSupport;
using Rewired.Integration.UnityUI;
using Saving;
using UnityEngine;
using DG.Tweening;
using ToolBox.Serialization;

using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PeglinUI.MainMenu
{
    public class PlayButton : MonoBehaviour
    {
        [Header("Save system")]
        public LoadMapData LoadMap;
        /// <summary>
        /// Non-null only when a save exists and its "MapController" entry is MapControllerSaveData;
        /// it decides which path ButtonClicked takes.
        /// </summary>
        Worldmap.MapControllerSaveData _mapControllerSaveData;
        /// <summary>
        /// When true the next scene is added on top of the current one instead of replacing it.
        /// </summary>
        public bool additive;
        public bool fade;
        public Image fadePanel;

        [Header("Prefab references")]
        [SerializeField]
        GameObject _modalPanelPrefab;

        public float screenFadeTime = 0.65f;

        private ModalPanel _modalPanel;
        private RewiredEventSystem _rewiredEventSystem;

        public CanvasGroup _mainCanvasGroup;
        public CanvasGroup _characterSelectGroup;

        public float characterSelectCameraY = 2f;
        /// <summary>
        /// Camera height recorded in Awake, used to return from character select.
        /// </summary>
        private float _mainCanvasCameraY;

        public float canvasFadeTime = 0.65f;
        public float characterSelectFadeTime = 0.35f;
        public float cameraMoveTime = 1.65f;

        Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
            // Expects an object tagged "InputSystem" with a RewiredEventSystem; it is used to move
            // controller focus between screens.
            _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            _mainCanvasCameraY = Camera.main.transform.position.y;

            //find existing modal panel in scene (dev build)
            if (_modalPanel == null)
            {
                // Reuses a panel already present in the scene before creating one from the prefab.
                _modalPanel = FindObjectOfType<ModalPanel>();
            }

            if (_modalPanel == null)
            {
                var canvas = GetComponentInParent<Canvas>();
                // Placed under this button's parent canvas so it draws with the menu.
                _modalPanel = Instantiate(_modalPanelPrefab, canvas.transform).GetComponent<ModalPanel>();
            }

            //check if save data was corrupted
            if (SaveManager.SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted)
            {
                // Cleared first so the notice appears only once.
                SaveManager.SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted = false;
                
                if (_modalPanel != null)
                {
                    _modalPanel.Notify(LocalizationManager.GetTranslation("Menu/save_data_corrupted"));
                }
                else
                {
                    Debug.LogWarning("Save data was corrupted. The previous save data was backed up and a new save file will be created.");
                }
            }
        }

        private void OnEnable()
        {
            if (SaveManager.Instance.HasSaveData())
            {
                // The "as" cast leaves the field null if the stored object is another type, and
                // the press then goes straight to character select.
                _mapControllerSaveData = DataSerializer.Load<SaveObjectData>("MapController") as Worldmap.MapControllerSaveData;
            }
        }

        public void ButtonClicked()
        {
            //if there's save data handle the save continuation
            if (_mapControllerSaveData != null)
            {
                // Yes continues the saved run; No goes on to the delete-and-start-new prompt.
                _modalPanel.Choice(I2.Loc.LocalizationManager.GetTranslation("Menu/continue_game"), ContinueClicked, ContinueCanceled);
            }
            else
            {
                MovetoCharacterSelect();
            }
        }

        void MovetoCharacterSelect()
        {
            // Appends run in order: the menu fades out, the canvases swap, then the camera pans
            // up.
            Sequence sequence = DOTween.Sequence();
            sequence.Append(_mainCanvasGroup.DOFade(0f, canvasFadeTime)).AppendCallback(SwitchToRunConfigCanvas);
            sequence.Append(Camera.main.transform.DOMoveY(characterSelectCameraY, cameraMoveTime));
            sequence.Play();
        }

        /// <summary>
        /// Mirror of MovetoCharacterSelect, panning back to the height recorded in Awake.
        /// </summary>
        public void ReturnFromCharacterSelect()
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Append(_characterSelectGroup.DOFade(0f, characterSelectFadeTime)).AppendCallback(SwitchToMainCanvas);
            sequence.Append(Camera.main.transform.DOMoveY(_mainCanvasCameraY, cameraMoveTime));
            sequence.Play();
        }

        void SwitchToRunConfigCanvas()
        {
            _mainCanvasGroup.gameObject.SetActive(false);
            _characterSelectGroup.gameObject.SetActive(true);
            _characterSelectGroup.GetComponent<CanvasGroup>().DOFade(1f, canvasFadeTime).From(0f);
            // Clears focus so controller input does not stay on a control in the hidden menu.
            _rewiredEventSystem.SetSelectedGameObject(null);
        }

        void SwitchToMainCanvas()
        {
            _mainCanvasGroup.gameObject.SetActive(true);
            _mainCanvasGroup.GetComponent<CanvasGroup>().DOFade(1f, canvasFadeTime).From(0f);
            _characterSelectGroup.gameObject.SetActive(false);
            // Puts controller focus back on this button.
            _rewiredEventSystem.SetSelectedGameObject(gameObject);
        }

        public void LoadNextScene()
        {
            Load();
        }
        
        public void ConfirmRunConfigAndStartGame()
        {
            // The old save is only deleted here, once the new run is confirmed; declining to
            // continue does not delete it.
            SaveManager.RequestDelete();

            SetUpNewGameOnLoadMapData();
            Load();
        }

        /// <summary>
        /// Points LoadMap at the saved scene and marks the load as a continuation.
        /// </summary>
        void ContinueClicked()
        {
            LoadMap.SceneToLoad = _mapControllerSaveData.SceneName;
            LoadMap.NewGame = false;
            LoadMap.ContinueGame = true;
            Load();
        }

        void ContinueCanceled()
        {
            _modalPanel.Choice(I2.Loc.LocalizationManager.GetTranslation("Menu/start_new_game_delete_old_data"),
                DeleteSaveDataConfirmed, SaveModalCanceled);
        }

        /// <summary>
        /// Both prompts were declined: focus returns to this button and ControllerMenuHookup
        /// remembers it as last selected.
        /// </summary>
        void SaveModalCanceled()
        {
            var controllerMenuHookup = _rewiredEventSystem.GetComponent<ControllerMenuHookup>();
            controllerMenuHookup.LastSelected = gameObject;
            _rewiredEventSystem.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Only opens character select; deletion waits for ConfirmRunConfigAndStartGame.
        /// </summary>
        private void DeleteSaveDataConfirmed()
        {
            MovetoCharacterSelect();
        }

        void SetUpNewGameOnLoadMapData()
        {
            LoadMap.NewGame = true;
            LoadMap.ContinueGame = false;
            LoadMap.SceneToLoad = LoadMap.NewGameScene;
        }

        public void Load()
        {
            if (fade)
            {
                fadePanel.gameObject.SetActive(true);
                fadePanel.enabled = true;
                // Fades the panel from clear to opaque, then loads.
                fadePanel.DOFade(1f, screenFadeTime).From(0f).onComplete += () =>
                {
                    // Kills every running tween, this one included, before the scene changes.
                    DOTween.KillAll();
                    DoLoad();
                };
            }
            else
            {
                DoLoad();
            }
        }

        void DoLoad()
        {
            LoadSceneMode mode = additive ? LoadSceneMode.Additive : LoadSceneMode.Single;
            // Always loads the scene one after the active scene in build order;
            // LoadMap.SceneToLoad does not choose it here.
            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex + 1, mode);
        }
    }
}

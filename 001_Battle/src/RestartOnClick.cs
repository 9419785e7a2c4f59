/*
 * Drives the start-game button and the end-of-run restart buttons. It fills the shared LoadMap
 * data with the scene to open and whether the run is new or continued, then loads a scene,
 * optionally after fading a panel in. On Awake it finds or creates a modal panel and reports a
 * flagged save corruption once. OnEnable reads the map-controller save entry so that ButtonClicked
 * can offer to continue. Declining that offer opens a second prompt, which either deletes the save
 * and starts fresh or returns controller focus to this button.
 */
using DG.Tweening;
using I2.Loc;
using NaughtyAttributes;
using Rewired;
using Rewired.Integration.UnityUI;
using static SaveManager;
using ToolBox.Serialization;
using UI.ControllerSupport;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

// ReSharper disable once CheckNamespace
// ReSharper disable once RedundantUsingDirective.Global
using UnityEngine;
using UnityEngine.UI;

public class RestartOnClick : MonoBehaviour
{
    [SceneAttribute]
    [FormerlySerializedAs("DebugScene")]
    public string directScene = "DemoScene";

    [FormerlySerializedAs("LoadDebug")] 
    public bool LoadSceneDirect;

    public bool additive;

    public bool fade;
    public float fadeTime = 0.6f;
    public Image fadePanel;

    [Header("Save system")] 
    public LoadMapData LoadMap;
    private Worldmap.MapControllerSaveData _mapControllerSaveData;

    [Header("Prefab references")] 
    [SerializeField] private GameObject _modalPanelPrefab;

    private ModalPanel _modalPanel;
    private RewiredEventSystem _rewiredEventSystem;

    private void Awake()
    {
        // Expects an object tagged "InputSystem" with a RewiredEventSystem component; if there is
        // none, Awake throws here.
        _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();

        if (_modalPanel == null)
        {
            _modalPanel = FindObjectOfType<ModalPanel>();
        }

        // If the scene has no ModalPanel, one is created from the prefab under the nearest parent
        // Canvas, so the prompts below have somewhere to appear.
        if (_modalPanel == null)
        {
            var canvas = GetComponentInParent<Canvas>();
            _modalPanel = Instantiate(_modalPanelPrefab, canvas.transform).GetComponent<ModalPanel>();
        }

        if (SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted)
        {
            // The flag is cleared before notifying, so the corruption warning is shown only once
            // rather than by every instance that wakes afterwards.
            SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted = false;

            if (_modalPanel != null)
            {
                // No negative callbacks as this is just a warning that files were corrupted and that the save was
                // wiped out.
                _modalPanel.Notify(LocalizationManager.GetTranslation("Menu/save_data_corrupted"));
            }
            else
            {
                Debug.LogWarning(
                    "Save data was corrupted. The previous save data was backed up and a new save file will be created.");
            }
        }
    }

    private void OnEnable()
    {
        if (SaveManager.Instance.HasSaveData())
        {
            // Stays null when there is no save data or the loaded entry is not a
            // MapControllerSaveData, and null is what makes ButtonClicked skip the continue
            // prompt.
            _mapControllerSaveData = DataSerializer.Load<SaveObjectData>("MapController") as Worldmap.MapControllerSaveData;
        }
    }

    public void ButtonClicked()
    {
        if (LoadSceneDirect)
        {
            // Direct mode always starts a new game in directScene and ignores any existing save.
            LoadMap.SceneToLoad = directScene;
            LoadMap.NewGame = true;
            LoadMap.ContinueGame = false;
            Load();
        }
        else
        {
            if (_mapControllerSaveData != null)
            {
                // Yes continues the saved run; no goes to ContinueCanceled, which asks whether to
                // wipe the save.
                _modalPanel.Choice(LocalizationManager.GetTranslation("Menu/continue_game"), ContinueClicked, ContinueCanceled);
            }
            else
            {
                SetUpNewGameOnLoadMapData();
                Load();
            }
        }
    }

    public void LoadNextScene()
    {
        Load();
    }

    private void ContinueClicked()
    {
        // Resumes in the scene name stored in the save.
        LoadMap.SceneToLoad = _mapControllerSaveData.SceneName;
        LoadMap.NewGame = false;
        LoadMap.ContinueGame = true;
        Load();
    }

    private void ContinueCanceled()
    {
        _modalPanel.Choice(LocalizationManager.GetTranslation("Menu/start_new_game_delete_old_data"), StartNewGame, SaveModalCanceled);
    }

    /// <summary>
    /// User canceled the modal panel, set the currently selected item to the new button.
    /// </summary>
    private void SaveModalCanceled()
    {
        // Focus is restored both in the controller hookup's remembered selection and in the event
        // system, so gamepad navigation continues from this button after the modal closes.
        _rewiredEventSystem.GetComponent<ControllerMenuHookup>().LastSelected = gameObject;
        _rewiredEventSystem.SetSelectedGameObject(gameObject);
    }

    private void StartNewGame()
    {
        // Deletion is requested before the new-game flags are set and the scene load begins.
        SaveManager.RequestDelete();
        SetUpNewGameOnLoadMapData();
        Load();
    }

    /// <summary>
    /// Since the load map data is static we need to set it up for a new game.
    /// </summary>
    private void SetUpNewGameOnLoadMapData()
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

            // Fades the panel from transparent to opaque over fadeTime, and the scene load starts
            // only when the fade completes.
            fadePanel.DOFade(1f, fadeTime).From(0f).onComplete += () =>
            {
                // just in case, we want to make sure none of the method has leftover tweens of any type at this point.
                DOTween.KillAll();
                
                DoLoad();
            };
        }
        else
        {
            DoLoad();
        }
    }
    
    /// <summary>
    /// Uses the same fade-then-load flow as Load, but with new-game flags always set and
    /// DoLoadGameInit as the final step.
    /// </summary>
    public void StartNewGameFromGameOverScreen()
    {
        SetUpNewGameOnLoadMapData();
        
        if (fade)
        {
            fadePanel.gameObject.SetActive(true);
            fadePanel.enabled = true;

            fadePanel.DOFade(1f, fadeTime).From(0f).onComplete += () =>
            {
                // just in case, we want to make sure none of the method has leftover tweens of any type at this point.
                DOTween.KillAll();
                
                DoLoadGameInit();
            };
        }
        else
        {
            DoLoadGameInit();
        }
    }
    
    public void StartNewGameFromWinScreen()
    {
       StartNewGameFromGameOverScreen();
    }

    private void DoLoad()
    {
        var sceneLoadMode = additive ? LoadSceneMode.Additive : LoadSceneMode.Single;
        if (LoadSceneDirect)
        {
            SceneManager.LoadScene(directScene, sceneLoadMode);
        }
        else
        {
            // Non-direct mode depends on build order; for example, from build index 3 it loads
            // index 4.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1, sceneLoadMode);
        }
    }
    
    private void DoLoadGameInit()
    {
        var sceneLoadMode = additive ? LoadSceneMode.Additive : LoadSceneMode.Single;
        if (LoadSceneDirect)
        {
            SceneManager.LoadScene(directScene, sceneLoadMode);
        }
        else
        {
            // Loads "PostMainMenu" by name in single mode and ignores the additive setting.
            SceneManager.LoadScene("PostMainMenu");
        }
    }

    delegate void LoadMethod();
}

/*
 * Runs the in-battle pause menu. Player 0's "Pause" button toggles a shared static pause flag,
 * which also freezes Time.timeScale, shows the panel and, unless this is a submenu, moves UI
 * selection to the music slider and later back again. Every pause change goes through SetPaused,
 * so PauseBlock can stop pausing while resuming always goes through. Panel callbacks set volumes,
 * focus-loss pausing and click-to-aim, storing them in PlayerPrefs or SettingsManager. The restart
 * and quit callbacks unpause before loading a scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired.Integration.UnityUI;
using Rewired;

public class PauseMenu : MonoBehaviour
{
    /// <summary>
    /// When set, the pause button is ignored here and selection is neither moved nor restored, so
    /// another menu must call Pause and Resume.
    /// </summary>
    [Tooltip("Are we controlling this from another menu? It does not play nicely with submenu")]
    [SerializeField] 
    private bool _isSubMenu;
    [SerializeField]
    private GameObject _pausePanel;
    [SerializeField]
    private Slider _bgmSlider;
    [SerializeField]
    private Slider _sfxSlider;
    [SerializeField]
    private Toggle _clickToAimToggle;
    
    [SerializeField] public string mainMenuScene = "MainMenu";

    /// <summary>
    /// Static, so any script can read it and it survives scene loads; SetPaused is its only writer
    /// here.
    /// </summary>
    public static bool Paused = false;
    /// <summary>
    /// Copied from Paused in LateUpdate, so scripts reading it during the next frame's Update see
    /// the state from before any pause toggle made in that frame.
    /// </summary>
    public static bool WasPausedAtStartOfFrame = false;

    /// <summary>
    /// While true, SetPaused refuses to pause but still allows resuming.
    /// </summary>
    public static bool PauseBlock = false;

    private bool pauseOnFocusLost = true;

    private Player _player;
    private RewiredEventSystem _rewiredEventSystem;

    private GameObject _previouslySelected;
    private void Awake()
    {
        // Cleared on every load because the static flag would otherwise carry a block over from an
        // earlier scene.
        PauseBlock = false;
        _player = ReInput.players.GetPlayer(0);
        _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
        // A missing key reads as 1, so pausing on focus loss starts enabled.
        pauseOnFocusLost = PlayerPrefs.GetInt("PauseOnFocusLost", 1) == 1;
        
        // Setting without notify keeps ToggleClickToFire from running and saving back the value
        // just read.
        _clickToAimToggle?.SetIsOnWithoutNotify(UI.ControllerInputManager.RequireConfirmationToFireSetting);
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // Losing focus only pauses; regaining focus does not resume.
        if(!hasFocus && pauseOnFocusLost)
        {
            SetPaused(true);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (_isSubMenu == false && _player.GetButtonDown("Pause"))
        {
            SetPaused(!Paused);
        }
    }

    void LateUpdate()
    {
        WasPausedAtStartOfFrame = Paused;
    }

    private void SetPaused(bool paused)
    {
        // A blocked pause request returns before anything changes, including the panel and time
        // scale.
        if (paused && PauseBlock)
        {
            return;
        }
        Paused = paused;
        // Scale 0 halts scaled time and fixed-step updates; resuming sets 1, not whatever scale
        // was in use before.
        Time.timeScale = Paused ? 0 : 1;

        if (paused && SettingsManager.Instance)
        {
            // Sliders are refreshed without notify so UpdateBGMVol and UpdateSFXVol don't fire and
            // save the values back.
            _bgmSlider.SetValueWithoutNotify(SettingsManager.Instance.BgmVol);
            _sfxSlider.SetValueWithoutNotify(SettingsManager.Instance.SfxVol);
        }

        if (Paused)
        {
            SettingsManager.Instance?.InitializePreviousSettings();
        }

        _pausePanel.SetActive(Paused);
        if (_isSubMenu == false)
        {
            if (Paused)
            {
                // Stored so that resuming returns focus to the earlier selection; if none was
                // selected, focus stays where it is.
                _previouslySelected = _rewiredEventSystem.currentSelectedGameObject;
                _rewiredEventSystem.SetSelectedGameObject(_bgmSlider.gameObject);
            }
            else
            {
                if (_previouslySelected != null)
                {
                    _rewiredEventSystem.SetSelectedGameObject(_previouslySelected);
                }
            }
        }
    }

    public void Pause()
    {
        SetPaused(true);
    }

    public void Resume()
    {
        SetPaused(false);
    }

    public void ToggleFocusPause(bool value)
    {
        pauseOnFocusLost = value;
        PlayerPrefs.SetInt("PauseOnFocusLost", value == true ? 1 : 0);
    }
    
    public void ToggleClickToFire(bool value)
    {
        UI.ControllerInputManager.RequireConfirmationToFireSetting = value;
        SettingsManager.Instance.ClickToAim = value;
        PlayerPrefs.SetInt(SettingsManager.KEY_CLICK_TO_AIM, value ? 1 : 0);
    }

    public void Restart()
    {
        // Unpause first, since the static flag and Time.timeScale outlive the load and the new
        // scene would start frozen.
        SetPaused(false);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void AbandonRun()
    {
        
        // Giving up before the boss resets the boss streak in PlayerPrefs; the save is then
        // deleted before returning to the menu.
        if (StaticGameData.hasReachedBoss == false) { PlayerPrefs.SetInt(GameInit.BOSS_STREAK_PREF_STRING, 0); }

        SetPaused(false);
        SaveManager.RequestDelete();
        SceneManager.LoadScene(mainMenuScene);
    }

    public void QuitToMenu()
    {
        SetPaused(false);
        SceneManager.LoadScene(mainMenuScene);
    }

    public void QuitToDesktop()
    {
        Application.Quit();
    }

    private void OnApplicationQuit()
    {
        // Quitting the application before reaching the boss resets the streak just as abandoning
        // does.
        if (StaticGameData.hasReachedBoss == false){ PlayerPrefs.SetInt(GameInit.BOSS_STREAK_PREF_STRING, 0); }
    }

    public void UpdateBGMVol(float val)
    {
        // Without a SettingsManager, slider changes are dropped and nothing is saved.
        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.BgmVol = val;
            SettingsManager.Instance.SaveSoundSettings();
        }
    }

    public void UpdateSFXVol(float val)
    {
        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.SfxVol = val;
            SettingsManager.Instance.SaveSoundSettings();
        }
    }
}

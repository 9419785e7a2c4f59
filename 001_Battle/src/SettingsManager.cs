/*
 * Keeps display, audio, input, language, screen-effect and speed-up settings in one singleton that
 * persists across scenes and is backed by PlayerPrefs. Awake reads the stored display values and
 * sets resolution, frame cap and vsync. Start loads the volumes, snapshots every value as the last
 * used one, and saves. A menu edits the properties, which only store values except the volume
 * setters. ApplySettings then pushes the values to the engine, saves them and takes a new
 * snapshot. RevertSettings restores that snapshot and runs ApplySettings.
 */
using I2.Loc;
using UI;
using UnityEngine;

public class SettingsManager : MonoBehaviour
{
    /// <summary>
    /// These are PlayerPrefs key names; renaming one loses the value saved under the old name.
    /// </summary>
    public const string KEY_CLICK_TO_AIM = "ClickToAim";
    public const string KEY_SFX_VOL = "SFXVol";
    public const string KEY_BGM_VOL = "BGMVol";

    private const string KEY_RES_X = "ResolutionX";
    private const string KEY_RES_Y = "ResolutionY";
    private const string KEY_SCREEN_MODE = "ScreenMode";
    private const string KEY_VSYNC = "VSync";
    private const string KEY_SCREENSHAKE_INTENSITY = "ScreenshakeIntensity";
    private const string KEY_VIGNETTE_INTENSITY = "VignetteIntensity";
    private const string KEY_SPEEDUP_LEVEL = "SpeedupLevel";
    private const string KEY_SPEEDUP_TOGGLE = "SpeedupToggle";
    private const string KEY_TARGET_FRAMERATE = "TargetFramerate";
    private static SettingsManager _instance;
    private Resolution _resolution;
    private FullScreenMode _screenMode;
    private int _targetFramerate;
    private bool _vsync;
    private bool _clickToAim;
    private string _language;
    private float _sfxVol;
    private float _bgmVol;
    private float _screenshakeIntensity;
    private IntensityLevel _vignetteLevel;

    /// <summary>
    /// Snapshot of the last applied values, filled by InitializePreviousSettings and restored by
    /// RevertSettings.
    /// </summary>
    private Resolution _lastResolutionUsed;
    private FullScreenMode _lastScreenModeUsed = FullScreenMode.FullScreenWindow;
    private int _lastTargetFramerateUsed;
    private bool _lastVsyncUsed;
    private bool _lastClickToAimUsed;
    private string _lastLanguageUsed;
    private float _lastSFXVol;
    private float _lastBGMVol;
    private float _lastScreenshakeIntensity;
    private bool _lastSpeedupToggle;
    private float _lastSpeedupLevel;
    private IntensityLevel _lastVignetteIntensity;

    public static SettingsManager Instance
    {
        get { return _instance; }
    }

    public Resolution Resolution { get => _resolution; set => _resolution = value; }
    public FullScreenMode ScreenMode { get => _screenMode; set => _screenMode =  value; }
    public int TargetFramerate { get => _targetFramerate; set => _targetFramerate =  value; }
    public bool Vsync { get => _vsync; set => _vsync = value; }
    public bool ClickToAim { get => _clickToAim; set => _clickToAim = value; }
    public string Language { get => _language; set => _language = value; }
    public float SfxVol
    {
        get => _sfxVol;
        set
        {
            _sfxVol = value;
            // Pushes the volume to BGMController at once, so BGMController.instance must exist
            // whenever this setter runs.
            BGMController.instance.sfxVol = _sfxVol;
        }
    }
    public float BgmVol
    {
        get => _bgmVol;
        set
        {
            _bgmVol = value;
            BGMController.instance.bgmVol = _bgmVol;
        }
    }
    
    public float ScreenshakeInstensity { get => _screenshakeIntensity; set => _screenshakeIntensity = value; }
    public IntensityLevel VignetteIntensity { get => _vignetteLevel; set => _vignetteLevel = value; }
    public float SpeedupLevel { get; set; }
    public bool SpeedupToggle { get; set; }

    void Awake()
    {
        // A second copy destroys its whole GameObject and returns, so only the first instance
        // loads and applies settings.
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        // A stored width and height of both zero mean no resolution has been saved, which selects
        // the max-resolution branch below.
        int x = PlayerPrefs.GetInt(KEY_RES_X, 0);
        int y = PlayerPrefs.GetInt(KEY_RES_Y, 0);
        int screenMode = PlayerPrefs.GetInt(KEY_SCREEN_MODE, 0);
        int vsync = PlayerPrefs.GetInt(KEY_VSYNC, 1);
        float screenshakeIntensity = PlayerPrefs.GetFloat(KEY_SCREENSHAKE_INTENSITY, 0.8f);
        // Clamps the stored vignette level into the enum range, so a stored 5 becomes HIGH and -1
        // becomes OFF.
        int vignetteIntensity = Mathf.Clamp(PlayerPrefs.GetInt(KEY_VIGNETTE_INTENSITY, (int)IntensityLevel.HIGH), (int)IntensityLevel.OFF, (int)IntensityLevel.HIGH);
        float speedupLevel = PlayerPrefs.GetFloat(KEY_SPEEDUP_LEVEL, 1.5f);
        float speedupToggle = PlayerPrefs.GetInt(KEY_SPEEDUP_TOGGLE, 1);

        if (x == 0 && y == 0)
        {
            //Set to max resolution
            _resolution = Screen.resolutions[(Screen.resolutions.Length - 1)];
            _screenMode = FullScreenMode.FullScreenWindow;
        }
        else
        {
            _resolution.width = x;
            _resolution.height = y;
            _screenMode = (FullScreenMode)screenMode;
            // Borderless full screen takes the highest listed refresh rate for the saved size,
            // made even (for example 143 becomes 144). Other modes take the current screen rate.
            // If the saved size is missing from Screen.resolutions, the result is -1.
            int refreshRate = _screenMode == FullScreenMode.FullScreenWindow ? GetMaxRefreshRateForResolution(_resolution, true)
                                                                    : Screen.currentResolution.refreshRate;
            _resolution.refreshRate = refreshRate;
        }

        SetResolutionIfNeeded();
        ClickToAim = PlayerPrefs.GetInt(KEY_CLICK_TO_AIM, 0) == 1;
        // Without a stored cap, the default is the current refresh rate made even, so 59 Hz gives
        // 60.
        TargetFramerate = PlayerPrefs.GetInt(KEY_TARGET_FRAMERATE, GetReportedRefreshRate(Screen.currentResolution));
        // With vsync on, -1 leaves pacing to vSyncCount. The stored 0 or 1 is passed straight into
        // vSyncCount.
        Application.targetFrameRate = vsync == 1 ? -1 : TargetFramerate;
        Vsync = vsync == 1;
        QualitySettings.vSyncCount = vsync;
        ScreenshakeInstensity = screenshakeIntensity;
        VignetteIntensity = (IntensityLevel)vignetteIntensity;
        Language = LocalizationManager.CurrentLanguage;
        SpeedupLevel = speedupLevel;
        SpeedupToggle = speedupToggle == 1;
    }

    private void Start()
    {
        // Volumes load in Start, and their setters write to BGMController.instance, which must
        // exist by this point.
        float bgmVol = PlayerPrefs.GetFloat(KEY_BGM_VOL, 1.0f);
        float sfxVol = PlayerPrefs.GetFloat(KEY_SFX_VOL, 1.0f);
        BgmVol = bgmVol;
        SfxVol = sfxVol;
        // The snapshot is taken before saving, so a menu opened later can revert to the startup
        // values.
        InitializePreviousSettings();
        SaveSettings(); //I think its fine to save every time we launch in case any of the settings were changed/out of bounds (to fix it w/o affecting all users)
    }

    /// <summary>
    /// Scans every listed mode with the same width and height and returns the highest refresh rate,
    /// made even when reported is true. It returns -1 if no mode has that size. Example: 1920x1080
    /// listed at 59 and 143 gives 144 when reported and 143 otherwise.
    /// </summary>
    public static int GetMaxRefreshRateForResolution(Resolution res, bool reported)
    {
        int maxRefreshRate = -1;
        foreach (Resolution r in Screen.resolutions)
        {
            if (r.width == res.width && r.height == res.height)
            {
                if (reported)
                {
                    int adjustedRate = GetReportedRefreshRate(r);
                    if (adjustedRate >= maxRefreshRate)
                    {
                        maxRefreshRate = adjustedRate;
                    }
                }
                else if (r.refreshRate >= maxRefreshRate) 
                {
                    maxRefreshRate = r.refreshRate;
                }
            }
        }
        return maxRefreshRate;
    }
    /// <summary>
    /// Odd rates are raised by one, so 59 becomes 60; even rates pass through unchanged.
    /// </summary>
    public static int GetReportedRefreshRate(Resolution r)
    {
        int rate = r.refreshRate;
        if (rate % 2 != 0)
        {
            rate++;
        }
        return rate;
    }

    /// <summary>
    /// Calls Screen.SetResolution only when width, height or refresh rate differ from the live
    /// values. In windowed mode it compares the window size, because Screen.currentResolution
    /// reports the desktop mode there.
    /// </summary>
    private void SetResolutionIfNeeded()
    {
        var currentRes = new Resolution();

        if (_screenMode == FullScreenMode.Windowed)
        {
            currentRes.width = Screen.width;
            currentRes.height = Screen.height;
            currentRes.refreshRate = Screen.currentResolution.refreshRate;
        }
        else
        {
            currentRes = Screen.currentResolution;
        }

        bool settingsDifferent = DisplayManager.AreResolutionsDifferent(currentRes, _resolution);

        if (settingsDifferent)
            Screen.SetResolution(_resolution.width, _resolution.height, _screenMode);
    }

    /// <summary>
    /// Pushes screen mode, vsync, frame cap, aim input and language to their systems, then the
    /// resolution. Saving and re-snapshotting afterwards make these values the new revert point.
    /// </summary>
    public void ApplySettings()
    {
        _screenMode = ScreenMode;
        Screen.fullScreenMode = ScreenMode;
        QualitySettings.vSyncCount = this.Vsync? 1 : 0;
        Application.targetFrameRate = Vsync ? -1 : TargetFramerate;
        ControllerInputManager.RequireConfirmationToFireSetting = ClickToAim;
        LocalizationManager.SetLanguageAndCode(this.Language, LocalizationManager.GetLanguageCode(this.Language), true);
        SetResolutionIfNeeded();
        SaveSettings();
        InitializePreviousSettings();
    }

    /// <summary>
    /// Writes every setting as an int or float, with booleans as 1 or 0, then flushes with
    /// PlayerPrefs.Save.
    /// </summary>
    public void SaveSettings()
    {
        PlayerPrefs.SetInt(KEY_RES_X, this.Resolution.width);
        PlayerPrefs.SetInt(KEY_RES_Y, this.Resolution.height);
        PlayerPrefs.SetInt(KEY_SCREEN_MODE, (int)_screenMode);
        PlayerPrefs.SetInt(KEY_VSYNC, this.Vsync? 1 : 0 );
        PlayerPrefs.SetInt(KEY_TARGET_FRAMERATE, TargetFramerate);
        PlayerPrefs.SetInt(KEY_CLICK_TO_AIM, _clickToAim? 1 : 0);
        PlayerPrefs.SetFloat(KEY_SFX_VOL, _sfxVol);
        PlayerPrefs.SetFloat(KEY_BGM_VOL, _bgmVol);
        PlayerPrefs.SetFloat(KEY_SCREENSHAKE_INTENSITY, ScreenshakeInstensity);
        PlayerPrefs.SetInt(KEY_VIGNETTE_INTENSITY, (int)VignetteIntensity);
        PlayerPrefs.SetFloat(KEY_SPEEDUP_LEVEL, SpeedupLevel);
        PlayerPrefs.SetInt(KEY_SPEEDUP_TOGGLE, SpeedupToggle ? 1 : 0);
        
        PlayerPrefs.Save();
        
    }
    
    /// <summary>
    /// Writes only the two volumes, so other pending menu changes stay unsaved.
    /// </summary>
    public void SaveSoundSettings()
    {
        PlayerPrefs.SetFloat(KEY_SFX_VOL, _sfxVol);
        PlayerPrefs.SetFloat(KEY_BGM_VOL, _bgmVol);
        PlayerPrefs.Save();
    }

    public void InitializePreviousSettings()
    {
        _lastResolutionUsed = Resolution;
        // Records the mode the engine reports, which can differ from the ScreenMode property until
        // ApplySettings runs.
        _lastScreenModeUsed = Screen.fullScreenMode;
        _lastClickToAimUsed = ClickToAim;
        _lastTargetFramerateUsed = TargetFramerate;
        _lastLanguageUsed = Language;
        _lastBGMVol = BgmVol;
        _lastSFXVol = SfxVol;
        _lastVsyncUsed = Vsync;
        _lastScreenshakeIntensity = ScreenshakeInstensity;
        _lastVignetteIntensity = VignetteIntensity;
        _lastSpeedupLevel = SpeedupLevel;
        _lastSpeedupToggle = SpeedupToggle;
    }

    //To be used when the user tries to cancel out of the settings menu 
    public void RevertSettings()
    {
        // A zero width or height means no snapshot was ever taken, so the current resolution is
        // kept.
        if(_lastResolutionUsed.width != 0 && _lastResolutionUsed.height != 0)
            Resolution = _lastResolutionUsed;
        if(ScreenMode != _lastScreenModeUsed)
            ScreenMode = _lastScreenModeUsed;
        TargetFramerate = _lastTargetFramerateUsed;

        Vsync = _lastVsyncUsed;
        ClickToAim = _lastClickToAimUsed;
        Language = _lastLanguageUsed;
        LocalizationManager.SetLanguageAndCode(Language, LocalizationManager.GetLanguageCode(Language), true);
        BgmVol = _lastBGMVol;
        SfxVol = _lastSFXVol;
        VignetteIntensity = _lastVignetteIntensity;
        ScreenshakeInstensity = _lastScreenshakeIntensity;
        SpeedupToggle = _lastSpeedupToggle;
        SpeedupLevel = _lastSpeedupLevel;
        // Applying the restored values also saves them and takes a fresh snapshot.
        ApplySettings();
        ClearLastUsedValues();
    }

    /// <summary>
    /// Refreshes only the resolution, click-to-aim and, outside windowed and maximized modes, the
    /// screen mode. Other last-used values stay as they were.
    /// </summary>
    public void ClearLastUsedValues()
    {
        _lastResolutionUsed = Resolution;
        if (ScreenMode != FullScreenMode.Windowed && ScreenMode != FullScreenMode.MaximizedWindow)
        {
            _lastScreenModeUsed = ScreenMode;
        } 
        _lastClickToAimUsed = ClickToAim;
    }

    /// <summary>
    /// Maps a level to a strength factor; any value outside the enum falls back to 0.75.
    /// </summary>
    public static float VignetteLevelToIntensity(IntensityLevel vignetteLevel)
    {
        return vignetteLevel switch
        {
            IntensityLevel.HIGH => 1.0f,
            IntensityLevel.LOW => 0.75f,
            IntensityLevel.OFF => 0f,
            _ => 0.75f,
        };
    }
    
    
    /// <summary>
    /// Stored in PlayerPrefs as its integer, from OFF 0 to HIGH 2, so reordering the members
    /// changes what saved values mean.
    /// </summary>
    public enum IntensityLevel
    {
        OFF, LOW, HIGH
    }
}

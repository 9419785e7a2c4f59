/*
 * Keeps one music controller alive across scenes, with separate map and battle AudioSources. A
 * later copy loaded with a new scene passes its track, or a music override from saved game data,
 * to the surviving instance as map or battle music, then destroys itself. The volume properties
 * turn linear settings into decibels on audio mixers.
 */
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class BGMController : MonoBehaviour
{
    [Tooltip("This was an experiment that didn't work out too well. Maybe it just needs some work but hiding behind flag for now.")]
    public bool pauseAndResumeMapTracks = true;
    public bool pauseAndResumeBattleTracks = false;
    public bool forceOverride = false;
    public static BGMController instance;
    public AudioClip track;
    public bool isBattleMusic = false;

    // battle audio source is active in the battle scene. reset when back to map scene.
    public AudioSource mapAudioSource;
    public AudioSource battleAudioSource;

    [SerializeField] private AudioMixer _bgmMixer;
    [SerializeField] private AudioMixer _sfxMixer;
    private float _bgmVol = 0.4f;
    // 0-2 (amplification)
    public float bgmVol {
        get { return _bgmVol; }
        set {
            _bgmVol = value;
            // The mixer expects decibels: 24·log10 maps 1 to 0 dB and the default 0.4 to about
            // -9.5 dB, and a value of 0 gives negative infinity.
            _bgmMixer.SetFloat("BGMVolume", Mathf.Log10(_bgmVol) * 24);
        }
    }

    private float _sfxVol = 0.4f;
    public float sfxVol {
        get { return _sfxVol; }
        set {
            _sfxVol = value;
            // This uses the same conversion with a factor of 20, so 0.4 gives about -8 dB.
            _sfxMixer.SetFloat("SFXVolume", Mathf.Log10(_sfxVol) * 20);
        }
    }

    private void Awake() {
        if (instance != null && instance != this) {
            // Let Peglin set the track to play
            AudioClip ac = StaticGameData.dataToLoad?.GetMusicOverride();
            // forceOverride lets this object's own track beat the saved override, and a null
            // override also falls back to track.
            if(ac == null || forceOverride) {
                ac = track;
            }
            if (isBattleMusic) {
                instance.SetBattleAudio(ac);
            }
            else {
                instance.SetMapAudio(ac);
            }

            Destroy(this.gameObject);
            return;
        }
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
    }

    void Start()
    {
        // If no PlayerPrefs value is stored, the current defaults are used, and assigning through
        // the properties pushes the values to the mixers.
        bgmVol = PlayerPrefs.GetFloat("BGMVol", _bgmVol);
        sfxVol = PlayerPrefs.GetFloat("SFXVol", _sfxVol);
        mapAudioSource.clip = track;
        mapAudioSource.Play();
    }

    public void SetMapAudio(AudioClip newTrack) {
        isBattleMusic = false;
        battleAudioSource.Pause();
        if (pauseAndResumeMapTracks) {
            // When resuming is enabled, a null or unchanged clip resumes the paused map track
            // where it stopped instead of restarting it.
            if (newTrack == null || newTrack == mapAudioSource.clip) {
                mapAudioSource.UnPause();
                return;
                // else play the new track
            }
        }
        battleAudioSource.Stop();
        mapAudioSource.clip = newTrack;
        mapAudioSource.Play();
    }

    public void SetBattleAudio(AudioClip newTrack) {
        isBattleMusic = true;
        mapAudioSource.Pause();
        if (pauseAndResumeBattleTracks) {
            if (newTrack == null || newTrack == battleAudioSource.clip) {
                battleAudioSource.UnPause();
                return;
                // else play the new track
            }
        }
        battleAudioSource.Stop();
        battleAudioSource.clip = newTrack;
        battleAudioSource.Play();
    }
}

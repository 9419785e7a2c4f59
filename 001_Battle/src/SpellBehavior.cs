/*
 * Plays a spell's sounds and passes on animation-event calls. AnimationHit plays the hit clip and
 * raises OnSpellHit, and AnimationEnd raises OnSpellEnded and then destroys the object.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class SpellBehavior : MonoBehaviour
{
    public delegate void SpellEnded();
    public SpellHit OnSpellEnded;
    public delegate void SpellHit();
    public SpellHit OnSpellHit;

    AudioSource _sfxAudioSource;
    
    [Header("Audio")]
    [SerializeField] public AttackSfx AttackSfx;

    /// <summary>
    /// The startup clip only plays if Initialize set an audio source before this object was
    /// enabled.
    /// </summary>
    private void OnEnable() {
        _sfxAudioSource?.PlayOneShot(AttackSfx.SlowAttackClip);
    }

    public void Initialize(AudioSource sfxAudioSource)
    {
        _sfxAudioSource = sfxAudioSource;
    }

    public void AnimationHit() {
        _sfxAudioSource?.PlayOneShot(AttackSfx.OnHitClip);
        OnSpellHit?.Invoke();
    }

    public void AnimationEnd() {
        OnSpellEnded?.Invoke();
        this.gameObject.SetActive(false);
        Destroy(this.gameObject);
    }
}

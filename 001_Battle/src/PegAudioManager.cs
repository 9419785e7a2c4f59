/*
 * Plays sound effects for peg destruction, ball wall bounces and bomb explosions by subscribing to
 * static events while enabled. Regular and delayed-death peg sounds rise in pitch with the number
 * of pegs hit, read from a BattleController on the same object when one is present or from a local
 * counter otherwise.
 */
using Battle.Attacks;
using UnityEngine;

public class PegAudioManager : MonoBehaviour
{
    [SerializeField] private float _pegAudioPitchUpAmount = 0.1f;
    [SerializeField] private float _pitchMax = 2.5f;
    [SerializeField] private PegSfx _pegSfx;
    [SerializeField] private AudioClip _wallbounceSfx;
    [SerializeField] private AudioClip _bombExplosionSfx;
    [SerializeField] private AudioSource _pegAudioSource;
    [SerializeField] private AudioSource _sfxAudioSource;
    private BattleController _battleController;
    private int localPegCount = 0;

    void OnEnable()
    {
        if(_battleController == null) {
            _battleController = GetComponent<BattleController>();
        }
        Peg.OnPegDestroyedMutable += OnPegDestroyed;
        PachinkoBall.OnPachinkoWallBounceAudio += PlayWallBounce;
        BombLob.OnBombExplosionPoint += PlayBombExplosion;
    }

    void OnDisable()
    {
        // Unsubscribing matters because the events are static and would keep calling this object
        // after it is disabled or destroyed.
        Peg.OnPegDestroyedMutable -= OnPegDestroyed;
        PachinkoBall.OnPachinkoWallBounceAudio -= PlayWallBounce;
        BombLob.OnBombExplosionPoint -= PlayBombExplosion;
    }

    private void OnPegDestroyed(Peg.PegType pegType) {
        if (_battleController == null) {
            // The counter increases before the pitch is worked out, so without a BattleController
            // even the first peg plays at 1 + step, which is 1.1 by default.
            localPegCount++;
        }
        switch (pegType) {
            case Peg.PegType.REGULAR:
                _pegAudioSource.pitch = CalculatePitch();
                _pegAudioSource.PlayOneShot(_pegSfx.GetAudioClip(pegType));
                break;
            case Peg.PegType.DELAYED_DEATH:
                _pegAudioSource.pitch = CalculatePitch();
                _pegAudioSource.PlayOneShot(_pegSfx.GetAudioClip(pegType));
                break;
            // Crit and reset pegs play through the separate SFX source at its own pitch, so they
            // are not raised, and any other peg type plays nothing.
            case Peg.PegType.CRIT:
                _sfxAudioSource.PlayOneShot(_pegSfx.GetAudioClip(pegType));
                break;
            case Peg.PegType.RESET:
                _sfxAudioSource.PlayOneShot(_pegSfx.GetAudioClip(pegType));
                break;
        }
    }

    // Only used when PachinkoBall bounces off the walls
    private void PlayWallBounce(float vol) {
        _sfxAudioSource.PlayOneShot(_wallbounceSfx, vol);
    }

    private void PlayBombExplosion() {
        _sfxAudioSource.PlayOneShot(_bombExplosionSfx);
    }

    private float CalculatePitch() {
        if (_battleController != null) {
            // For example, a step of 0.1 with 7 pegs hit gives 1.7, while 20 hits would give 3.0
            // but clamps to the _pitchMax of 2.5.
            return Mathf.Clamp(1f + _pegAudioPitchUpAmount * _battleController.NumPegsHit, 1f, _pitchMax);
        } else {
            return Mathf.Clamp(1f + _pegAudioPitchUpAmount * localPegCount, 1f, _pitchMax);
        }
    }
}

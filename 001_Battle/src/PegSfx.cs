/*
 * Peg sound clips, with a lookup from peg type to the clip to play.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Audio/Peg Sfx")]
public class PegSfx : ScriptableObject
{
    public AudioClip RegularPegSfx;
    public AudioClip CritPegSfx;
    public AudioClip ResetPegSfx;
    public AudioClip BombBeforeExplosionSfx;
    public AudioClip BombExplosionSfx;

    public AudioClip GetAudioClip(Peg.PegType type)
    {
        switch (type)
        {
            case Peg.PegType.REGULAR:
                return RegularPegSfx;
            case Peg.PegType.CRIT:
                return CritPegSfx;
            case Peg.PegType.RESET:
                return ResetPegSfx;
            // Any other peg type falls back to the regular clip; the two bomb clips are never
            // returned here.
            default:
                return RegularPegSfx;
        }
    }
}

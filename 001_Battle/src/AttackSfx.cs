/*
 * Groups attack, hit and miss audio clips with a shared force threshold variable in one asset.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Audio/Attack Sfx")]
public class AttackSfx : ScriptableObject
{
    public AudioClip SlowAttackClip;
    public AudioClip FastAttackClip;
    public AudioClip OnHitClip;
    public AudioClip OnWhiffClip;
    public FloatVariable ForceSfxThreshold;
}

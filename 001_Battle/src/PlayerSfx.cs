/*
 * Groups the player's hit, dodge, armour block and armour break clips in one asset.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Audio/Player Sfx")]
public class PlayerSfx : ScriptableObject
{
    public AudioClip PlayerHitSfx;
    public AudioClip PlayerDodgeSfx;
    public AudioClip ArmourBlockSfx;
    public AudioClip ArmourBreakSfx;
}

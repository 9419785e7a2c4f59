/*
 * Enemy sound clips, with helpers that each pick one clip at random from their array.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Audio/Enemy Sfx")]
public class EnemySfx : ScriptableObject
{
    public AudioClip[] DamagedClip;
    public AudioClip[] DeadClips;
    public AudioClip MeleeAttackClip;
    public AudioClip RangedAttackClip;
    public AudioClip[] SpecialClips;

    public AudioClip GetRandomEnemyDamagedClip()
    {
        // Integer Random.Range excludes its upper bound, so with three clips the index is 0, 1 or
        // 2.
        return DamagedClip[Random.Range(0, DamagedClip.Length)];
    }
    public AudioClip GetRandomEnemyDeadClip()
    {
        return DeadClips[Random.Range(0, DeadClips.Length)];
    }
    public AudioClip GetRandomEnemySpecialClip()
    {
        return SpecialClips[Random.Range(0, SpecialClips.Length)];
    }
}

/*
 * Listens to the forward and back teleport events of the TeleportEnemy on the same object. At the
 * end of that frame, it spawns a new enemy into the reported ground slot if the slot is valid and
 * clear. The new enemy is set up with the teleporter's status effect data, enemy manager and relic
 * manager, then added to the manager at that slot. Subscriptions follow enable and disable, so a
 * disabled component spawns nothing.
 */
using System.Collections;
using UnityEngine;

namespace Battle.Enemies
{
    /// <summary>
    /// When telepoting, spawns up an enemy if it's in a slot to do so
    /// </summary>
    [RequireComponent(typeof(TeleportEnemy))]
    public class SpawnEnemyAfterTeleport : MonoBehaviour
    {
        public Enemy enemyToSpawn;
        private TeleportEnemy _teleportEnemy;

        private void Awake()
        {
            // Cached in Awake so that the reference exists before OnEnable subscribes to its
            // events.
            _teleportEnemy = GetComponent<TeleportEnemy>();
        }

        private void OnEnable()
        {
            _teleportEnemy.TeleportingForward += EnemyTeleported;
            _teleportEnemy.TeleportingBack += EnemyTeleported;
        }

        private void OnDisable()
        {
            _teleportEnemy.TeleportingForward -= EnemyTeleported;
            _teleportEnemy.TeleportingBack -= EnemyTeleported;
        }

        private void EnemyTeleported(int slot)
        {
            StartCoroutine(InstantiateEnemy(slot));
        }

        private IEnumerator InstantiateEnemy(int slot)
        {
            // The slot check runs at the end of the frame, after that frame's other updates, not
            // at the moment the event fires.
            yield return new WaitForEndOfFrame();

            // Spawn back enemy, if there's one spawn and the back slot is clear
            if (slot > -1 &&
                _teleportEnemy.enemyManager.IsGroundSlotClear(slot))
            {
                Vector3 targetPos = _teleportEnemy.enemyManager.GetSpawnPointForGroundSlot(slot);
                var enemy = Instantiate(enemyToSpawn, targetPos, Quaternion.identity).GetComponent<Enemy>();
                enemy.Initialize(
                    _teleportEnemy.GetComponentInChildren<Battle.StatusEffects.StatusEffectIconManager>().EffectData,
                    _teleportEnemy.enemyManager,
                    _teleportEnemy.relicManager
                );
                
                // Spawn enemy into back slot
                _teleportEnemy.enemyManager.AddEnemy(enemy, slot);
            }
        }
    }
}

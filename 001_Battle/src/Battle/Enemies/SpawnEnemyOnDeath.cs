using UnityEngine;

namespace Battle.Enemies
{
    /// <summary>
    /// When an enemy dies, spawn another enemy in its place
    /// </summary>
    [RequireComponent(typeof(Enemy))]
    public class SpawnEnemyOnDeath : MonoBehaviour
    {
        /// <summary>
        /// Holds the prefab only; this component has no spawning logic of its own.
        /// </summary>
        public GameObject enemyPrefabToSpawn;
    }
}

/*
 * Holds the per-class cruciball levels, stored under PersistentPlayerData's save key, with each
 * array index being a Class enum value.
 */
using UnityEngine;

namespace Saving
{
    /// <summary>
    /// Save data that persists between sessions.
    /// </summary>
    public class PersistentSaveData : SaveObjectData
    {
        [SerializeField] private int[] _cruciballLevels;

        public override string Name => PersistentPlayerData.SAVE_KEY;

        public int[] CruciballLevels => _cruciballLevels;

        /// <summary>
        /// Keeps the array reference it is given rather than a copy.
        /// </summary>
        public PersistentSaveData(int[] cruciballLevels) : base(false)
        {
            _cruciballLevels = cruciballLevels;
        }
	}
}

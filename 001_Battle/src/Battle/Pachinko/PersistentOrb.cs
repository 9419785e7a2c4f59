/*
 * Tracks how many more times an orb may persist. ResetPersistenceLevel loads the count from the
 * base level, plus one while the relic manager reports ALL_ORBS_PERSIST. DecreasePersistenceLevel
 * lowers the count, and shouldPersist is true while it stays above zero. Reset also writes a
 * persist value into a localization parameter when that component exists.
 */
using UnityEngine;
using NaughtyAttributes;
using I2.Loc;
using Relics;

namespace Battle.Pachinko
{
    public class PersistentOrb : MonoBehaviour
    {
        [SerializeField]
        private RelicManager _relicManager;

        public int basePersistLevel = 1;

        [ReadOnly]
        public int remainingPersistence;

        LocalizationParamsManager _paramsMan;

        public int modifiedPersistLevel
        {
            get
            {
                // Base 1 with the relic active gives 2; this needs _relicManager assigned in the
                // inspector.
                return basePersistLevel + (_relicManager.RelicEffectActive(RelicEffect.ALL_ORBS_PERSIST) ? 1 : 0);
            }
        }

        public bool shouldPersist { get { return remainingPersistence > 0; } }


        private void Awake()
        {
            _paramsMan = GetComponent<LocalizationParamsManager>();
        }

        public void ResetPersistenceLevel()
        {
            remainingPersistence = modifiedPersistLevel;
            SetPersistParam(remainingPersistence);
        }

        public void DecreasePersistenceLevel()
        {
            // There is no lower bound, so repeated calls go below zero, which still reads as not
            // persisting.
            remainingPersistence--;
        }

        private void SetPersistParam(int paramLevel)
        {
            if (_paramsMan != null)
            {
                // Writes the base level plus one, not the argument and not the relic-adjusted
                // count.
                _paramsMan.SetParameterValue("PERSIST_LEVEL", (basePersistLevel + 1).ToString(), true);
            }
        }
    }
}

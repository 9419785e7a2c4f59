/*
 * Tracks how much damage an attack does to its user and, each time the attack fires, raises that
 * amount by a fixed step. It then writes both numbers into the localization parameters so the
 * attack's text shows the current values.
 */
using Battle.Attacks.Interfaces;
using UnityEngine;

namespace Battle.Attacks
{
    public class AttackDamagesSelf : MonoBehaviour, IModifiesBattleStats
    {
        public float selfDamage = 3f;
        public float selfDamageIncrease = 0f;

        private I2.Loc.LocalizationParamsManager _paramsMan;

        private void SetDamageParam()
        {
            // The localization component is found on first use and cached; if the object has none,
            // the text update is skipped without error.
            if (_paramsMan == null) _paramsMan = GetComponent<I2.Loc.LocalizationParamsManager>();

            if (_paramsMan != null)
            {
                _paramsMan.SetParameterValue("SELF_DAMAGE", selfDamage.ToString(), true);
                _paramsMan.SetParameterValue("SELF_DAMAGE_INC", selfDamageIncrease.ToString(), true);
            }
        }
        
        public void IncreaseSelfDamage()
        {
            // A zero step leaves the damage as it is and skips the text refresh; with selfDamage 3
            // and step 0.5, the next fire makes it 3.5.
            if (selfDamageIncrease != 0)
            {
                selfDamage += selfDamageIncrease;
                SetDamageParam();
            }
        }

        // IModifiesBattleStats
        public void ModifyStatsOnFire()
        {
            IncreaseSelfDamage();
        }
    }
}

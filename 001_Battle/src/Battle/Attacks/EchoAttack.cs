/*
 * A fireball attack that adds part of the previous attack's damage. GetDamage adds this floored
 * echo share to the base result, and the battle-parameter methods show or clear the bonus in
 * localized text.
 */
using I2.Loc;
using UnityEngine;

namespace Battle.Attacks
{
    public class EchoAttack : FireballAttack
    {
        [Header("Echo Specific")]
        public float prevAttackDmgMod = 0.5f;
        
        private LocalizationParamsManager _paramsManager;
        /// <summary>
        /// Looks up the parameters manager on first access and caches it.
        /// </summary>
        private LocalizationParamsManager paramsManager
        {
            get
            {
                if (_paramsManager == null)
                    _paramsManager = GetComponent<LocalizationParamsManager>();
                return _paramsManager;
            }
        }

        public override void UpdateBattleParameters()
        {
            base.UpdateBattleParameters();
            var bonusText = "";
            // The shown bonus leaves out dmgMult, and any value below 1 is shown as empty text.
            var echoDamage = Mathf.FloorToInt(AttackManager.PreviousAttackDamage * prevAttackDmgMod);
            if (echoDamage >= 1)
            {
                bonusText = "(<style=dmg_bonus>+" + echoDamage.ToString() + "</style>)";
            }

            paramsManager.SetParameterValue("ECHO_DMG", bonusText, true);
        }

        public override void ClearBattleParameters()
        {
            base.ClearBattleParameters();
            paramsManager.SetParameterValue("ECHO_DMG", "", true);
        }
        
        public override float GetDamage(AttackManager attackManager, float[] dmgValues, float dmgMult, int bonus, int critCount = 0,
            bool displayNegative = false)
        {
            // Example: previous damage 7, mod 0.5 and multiplier 1 give floor(3.5) = 3, which is
            // added to the base damage.
            return Mathf.FloorToInt(AttackManager.PreviousAttackDamage * prevAttackDmgMod * dmgMult) + base.GetDamage(attackManager, dmgValues, dmgMult, bonus, critCount, displayNegative);
        }
    }
}

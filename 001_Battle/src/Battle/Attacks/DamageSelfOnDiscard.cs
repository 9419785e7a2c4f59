/*
 * Holds a selfDamage value and writes it into localized text. SetDamageParam fetches the
 * parameters manager on first use and does nothing if none is attached.
 */
using I2.Loc;
using UnityEngine;

namespace Battle.Attacks
{
    public class DamageSelfOnDiscard : MonoBehaviour
    {
        private void SetDamageParam()
        {
            if (_paramsMan == null)
            {
                _paramsMan = GetComponent<LocalizationParamsManager>();
            }

            if (_paramsMan != null)
            {
                _paramsMan.SetParameterValue("DISCARD_DAMAGE", selfDamage.ToString(), true);
                // The increment parameter gets the same selfDamage value as the base one.
                _paramsMan.SetParameterValue("DISCARD_DAMAGE_INC", selfDamage.ToString(), true);
            }
        }

        public float selfDamage = 4f;

        private LocalizationParamsManager _paramsMan;
    }
}

/*
 * Holds a buff amount and copies it unchanged into the BUFF_AMOUNT localization parameter when the
 * inspector validates.
 */
using UnityEngine;
using I2.Loc;

namespace Battle.Pachinko
{
    public class PachinkoBuff : MonoBehaviour
    {
        public int buffAmount = 1;

        private void OnValidate()
        {
            var locParams = this.GetComponent<LocalizationParamsManager>();
            locParams.SetParameterValue(LocParamKeys.BUFF_AMOUNT, buffAmount.ToString(), true);
        }
    }
}

/*
 * Holds a ball's multihit level and writes it into a localization parameter whenever the inspector
 * validates.
 */
using UnityEngine;
using I2.Loc;

namespace Battle.Pachinko
{
    public class Multihit : MonoBehaviour
    {
        public int multihitLevel = 2;

        private void OnValidate()
        {
            var locParams = this.GetComponent<LocalizationParamsManager>();
            // The shown value is one above the stored level, so 2 displays as 3.
            locParams.SetParameterValue(LocParamKeys.MULTIHIT_LEVEL, (multihitLevel + 1).ToString(), true);
        }
    }
}

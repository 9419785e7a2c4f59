// A damage row of the upgrade details: an attack or crit icon in place of the title, then the before and after values.
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.PostBattle
{
    public class UpgradeDetailsDamageIcon : UpgradeDetails
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Sprite _attackIcon;
        [SerializeField] private Sprite _critIcon;

        public void InitWithIcon(bool isCrit, string before, string after, float beforeModToBaseRatio = 1f, float afterModToBaseRatio = 1f)
        {
            if (_icon != null)
            {
                _icon.sprite = isCrit ? _critIcon : _attackIcon;
            }
            Initialize("", before, after, beforeModToBaseRatio, afterModToBaseRatio);
        }
    }
}

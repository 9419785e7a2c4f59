/*
 * Fills the post-battle confirmation panel for one orb or relic with its picture, level tally,
 * details from UpgradeDetailsManager and a confirmation button. Each PopulateDataFor method sets
 * the button label from a localization key and sets the UpgradeOption's type. For upgrade, remove
 * and duplicate it also sets the orb the choice applies to, and inspect hides the button. The orb
 * paths share PopulateSingleOrbDetails and PopulateOrbLevelDisplay. A reward is routed to the orb
 * or relic path by its runtime type.
 */
using I2.Loc;
using Peglin.PegMinigame;
using Relics;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PostBattle
{
    public class UpgradeConfirmationPanel : MonoBehaviour
    {
        [SerializeField]
        private Image _orbImage;

        [SerializeField]
        private Image _levelTextHolder;

        [SerializeField]
        private GameObject _confirmationButton;

        [SerializeField]
        private TextMeshProUGUI _confirmationText;

        [SerializeField]
        private UpgradeDetailsManager _upgradeDetailsManager;

        private TMP_Text _levelText;

        private void Awake()
        {
            // The level text is a child of the holder, so _levelTextHolder must be assigned before
            // Awake.
            _levelText = _levelTextHolder.GetComponentInChildren<TMP_Text>();
        }

        public void PopulateDataForOrbUpgrade(GameObject orb)
        {
            Attack currentAttack = orb.GetComponent<Attack>();
            // An orb with no next level cannot be upgraded, so the button is hidden, but the
            // picture and details are still filled in.
            if (currentAttack.NextLevelPrefab == null)
            {
                _confirmationButton.SetActive(false);
            }
            else
            {
                _confirmationButton.SetActive(true);
                // "Menu/Upgrade" is an I2 Localization term, translated into the current language.
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Upgrade");
                UpgradeOption upgradeOption = _confirmationButton.GetComponent<UpgradeOption>();
                upgradeOption.upgradeType = UpgradeOption.UpgradeType.UPGRADE_CONFIRMED;
                upgradeOption.SpecifiedOrb = orb;
            }
            PachinkoBall ball = orb.GetComponent<PachinkoBall>();
            _orbImage.sprite = ball.sprite;
            _orbImage.color = ball.color;
            PopulateOrbLevelDisplay(currentAttack);
            Attack orbAttack = orb.GetComponent<Attack>();
            Attack nextOrbAttack = orb.GetComponent<Attack>();
            // Stays null for an orb with no next level, and that null is what
            // UpgradeDetailsManager receives as the next level.
            Attack nextLevelAttack = null;
            if (nextOrbAttack.NextLevelPrefab != null)
            {
                nextLevelAttack = nextOrbAttack.NextLevelPrefab.GetComponent<Attack>();
            }
            _upgradeDetailsManager.PopulateUpgradeDetails(orbAttack, nextLevelAttack);
        }

        public void PopulateDataForNewOrb(GameObject orb)
        {
            // Unlike the upgrade path, these methods allow a missing confirmation button and still
            // fill in the picture and details.
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(true);
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Add");
                // Only the type is set here; SpecifiedOrb keeps whatever value it already held.
                _confirmationButton.GetComponent<UpgradeOption>().upgradeType = UpgradeOption.UpgradeType.NEW_ORB_CONFIRMED;
            }
            PopulateSingleOrbDetails(orb);
        }

        public void PopulateDataForRemoveOrb(GameObject orb)
        {
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(true);
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Remove");
                UpgradeOption upgradeOption = _confirmationButton.GetComponent<UpgradeOption>();
                upgradeOption.upgradeType = UpgradeOption.UpgradeType.REMOVE_ORB_CONFIRMED;
                upgradeOption.SpecifiedOrb = orb;
            }
            PopulateSingleOrbDetails(orb);
        }

        public void PopulateDataForDuplication(GameObject orb)
        {
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(true);
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Duplicate");
                UpgradeOption upgradeOption = _confirmationButton.GetComponent<UpgradeOption>();
                upgradeOption.upgradeType = UpgradeOption.UpgradeType.DUPLICATE_ORB_CONFIRMED;
                upgradeOption.SpecifiedOrb = orb;
            }
            PopulateSingleOrbDetails(orb);
        }

        public void PopulateDataForInspectOrb(GameObject orb)
        {
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(false);
            }
            PopulateSingleOrbDetails(orb);
        }

        public void PopulateDataForRelic(Relic relic)
        {
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(true);
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Add");
                _confirmationButton.GetComponent<UpgradeOption>().upgradeType = UpgradeOption.UpgradeType.ACCEPT_RELIC;
            }
            // Relics are drawn untinted, so a tint left by an earlier orb is cleared.
            _orbImage.sprite = relic.sprite;
            _orbImage.color = Color.white;
            // The tally is hidden for relics; the next orb shown turns it back on through
            // PopulateOrbLevelDisplay when needed.
            _levelTextHolder.gameObject.SetActive(false);
            _upgradeDetailsManager.PopulateRelicDetails(relic);
        }

        public void PopulateDataForReward(Reward reward)
        {
            // A reward that is neither an orb nor a relic leaves the panel unchanged.
            if (reward is OrbReward)
            {
                PopulateDataForNewOrb(((OrbReward)reward).Orb);
            }
            else if (reward is RelicReward)
            {
                PopulateDataForRelic(((RelicReward)reward).Relic);
            }
        }

        private void PopulateSingleOrbDetails(GameObject orb)
        {
            // A null orb leaves the previous picture, tally and details in place.
            if (orb != null)
            {
                PachinkoBall ball = orb.GetComponent<PachinkoBall>();
                _orbImage.sprite = ball.sprite;
                _orbImage.color = ball.color;
                Attack attack = orb.GetComponent<Attack>();
                if (attack != null)
                {
                    PopulateOrbLevelDisplay(attack);
                }
                // Runs even when the orb has no Attack, in which case null is passed on.
                _upgradeDetailsManager.PopulateSingleOrbDetails(attack);
            }
        }

        private void PopulateOrbLevelDisplay(Attack attack)
        {
            // The tally appears for orbs above level 1 or orbs that can still be upgraded; a
            // level-1 orb with no next level hides it.
            if (attack != null && (attack.Level > 1 || attack.NextLevelPrefab != null))
            {
                _levelTextHolder.gameObject.SetActive(true);
                string tally = "";
                // One "I" per level, so level 3 reads "III".
                for (int i = 0; i < attack.Level; i++)
                {
                    tally += "I";
                }
                _levelText.text = tally;
            }
            else
            {
                _levelTextHolder?.gameObject.SetActive(false);
            }
        }
    }
}

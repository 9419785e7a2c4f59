/*
 * Runs the relic-reward panel of a text scenario. While it is enabled, it hides the main text,
 * sets the static isOpen flag and listens for UpgradeOption clicks. The Offer methods fill the
 * panel's RelicIcon slots, hide the unused ones and move controller focus to the first slot.
 * Accepting a relic adds it through the RelicManager. Accepting or skipping ends the interaction:
 * it raises OnInteractionComplete, disables this object and shows the main text again.
 */
using System.Collections;
using Rewired.Integration.UnityUI;
using Relics;
using UnityEngine;
using UnityEngine.UI;

namespace Scenarios
{
    public class TextScenarioInteractions : MonoBehaviour
    {
        /// <summary>
        /// Starts as an empty action, so it is not null until something assigns it.
        /// </summary>
        public static System.Action OnInteractionComplete = () => {};

        public RelicManager relicManager;
        public GameObject mainText;
        public GameObject relicPanel;
        public GameObject orbListPanel;
        public Button skipRelicButton;

        public static bool isOpen = false;

        private RewiredEventSystem _eventSystem;

        void Awake()
        {
	        // Needs an object tagged InputSystem that carries a RewiredEventSystem, used to give
	        // controller focus to offered buttons.
	        _eventSystem =
		        GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
		}

        void OnEnable()
        {
            UpgradeOption.OnUpgradeOptionClicked += HandleUpgradeOptionClicked;
            mainText.SetActive(false);
            isOpen = true;
        }

        void OnDisable()
        {
            UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
            // The isOpen check restores the main text only once. A destroyed mainText compares
            // equal to null under Unity's overloaded ==.
            if(mainText != null && isOpen)
            {
                mainText.SetActive(true);
                isOpen = false;
            } 
        }

        public void OfferRelic(RelicRarity rarity, int numChoices = 1)
        {
            relicPanel.SetActive(true);
            // Passing true includes inactive icons, so slots hidden by an earlier offer can be
            // shown again.
            RelicIcon[] relicIcons = relicPanel.GetComponentsInChildren<RelicIcon>(true);

            // Slots beyond the returned relics are hidden by deactivating each icon's parent;
            // three slots with two relics hides the third.
            Relic[] relics = relicManager.GetMultipleRelicsOfRarity(numChoices, rarity, true);

            int i = 0;
            Button firstOption = null;
            foreach(RelicIcon icon in relicIcons)
            {
                if (i < relics.Length)
                {
                    icon.transform.parent.gameObject.SetActive(true);
                    icon.SetRelic(relics[i]);
                }
                else
                {
                    relicIcons[i].transform.parent.gameObject.SetActive(false);
                }

                i++;
            }

			// Focus always goes to the first slot's parent Button. SetSelectedButton applies it
			// one frame later.
			firstOption = relicIcons[0].GetComponentInParent<Button>();
			StartCoroutine(SetSelectedButton(firstOption.gameObject));

			skipRelicButton.gameObject.SetActive(true);
        }

        public void OfferSpecificRelic(Relic relic)
        {
            relicPanel.SetActive(true);
            // Without the inactive flag, only active icons are found, so slots hidden by an
            // earlier offer stay hidden and are not touched.
            RelicIcon[] relicIcons = relicPanel.GetComponentsInChildren<RelicIcon>();

            int i = 0;
            Button firstOption = null;
            foreach (RelicIcon icon in relicIcons)
            {
	            // Only the first icon found gets the relic and the focus; every other icon's
	            // parent is deactivated.
	            if (i == 0)
	            {
		            icon.SetRelic(relic);
		            firstOption = icon.GetComponentInParent<Button>();
		            StartCoroutine(SetSelectedButton(firstOption.gameObject));
	            }
	            else
	            {
		            relicIcons[i].transform.parent.gameObject.SetActive(false);
	            }

				i++;
            }

			skipRelicButton.gameObject.SetActive(true);
        }

        public void OfferSpecificRelicNonSkippable(Relic relic)
        {
            // Hides the skip button after OfferSpecificRelic has turned it on, so accepting the
            // relic is the only click here that ends the interaction.
            mainText.gameObject.SetActive(false);
            OfferSpecificRelic(relic);
			skipRelicButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Waits one frame, then gives the button focus in the Rewired event system.
        /// </summary>
        public IEnumerator SetSelectedButton(GameObject button)
        {
	        yield return null;

	        _eventSystem.SetSelectedGameObject(button);
		}

        void HandleUpgradeOptionClicked(
            UpgradeOption.UpgradeType type,
            GameObject clickedButton = null,
            GameObject chosen = null
        )
        {
            // Clicks are ignored while the pause menu or the inventory view is open.
            if (PauseMenu.Paused || PeglinUI.InventoryViewController.isOpen)
            {
                return;
            }

            switch (type)
            {
                case UpgradeOption.UpgradeType.REMOVE_ORB_CONFIRMED:
                {
                    Debug.Log("Remove orb confirmed!! " + chosen);
                    // On complete will keep the window open with the new view
                }
                    break;
                case UpgradeOption.UpgradeType.UPGRADE_CONFIRMED:
                {
                    Debug.Log("Upgrade orb confirmed!! " + chosen);
                    // On complete will keep the window open with the new view
                }
                    break;
                case UpgradeOption.UpgradeType.ACCEPT_RELIC:
                {
	                // Hides any relic tooltip, then adds the relic held by the clicked button's
	                // RelicIcon, so clickedButton must be given for this type.
	                RelicIcon.HideTooltip?.Invoke(false);
					relicManager.AddRelic(clickedButton.GetComponentInChildren<RelicIcon>().relic);
                    EndInteraction();
                }
                    break;
                case UpgradeOption.UpgradeType.SKIP:
                    EndInteraction();
                    break;
                case UpgradeOption.UpgradeType.INSPECT_NEW_ORB:
                case UpgradeOption.UpgradeType.NEW_ORB_CONFIRMED:
                    break;
                default:
                    break;
            }
        }

        private void EndInteraction()
        {
            // Listeners are told first. Disabling then runs OnDisable, which unsubscribes and,
            // while isOpen is true, already reactivates mainText. The last line shows mainText in
            // every case.
            OnInteractionComplete?.Invoke();
            gameObject.SetActive(false);
            mainText.SetActive(true);
        }
    }
}

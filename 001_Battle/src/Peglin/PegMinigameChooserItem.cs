/*
 * Chooser variant whose slot count is an inspector-set field defaulting to 2; triggering a slot
 * does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using Relics;
using DG.Tweening;
using TMPro;

namespace Peglin {
    public class PegMinigameChooserItem : PegMinigameChooser {
        [Header("Parameters")]
        public int NumberOfSlots = 2;

        public override int GetNumberOfSlots() {
            return NumberOfSlots;
        }

        public override void HandleSlotTriggerActivated(int index) {
        }
    }
}

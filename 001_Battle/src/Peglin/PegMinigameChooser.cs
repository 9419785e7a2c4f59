/*
 * Base for components that expose a slot count and react to a triggered slot index.
 */
using UnityEngine;

namespace Peglin {
    public abstract class PegMinigameChooser : MonoBehaviour {
        public abstract void HandleSlotTriggerActivated(int index);
        public abstract int GetNumberOfSlots();
    }
}

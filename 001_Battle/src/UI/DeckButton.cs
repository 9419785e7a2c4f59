/*
 * Mirrors the inventory view's open state into the InventoryOpen bool of a child Animator. It
 * listens to InventoryViewController.onInventoryViewToggled only while enabled.
 */
using PeglinUI;
using UnityEngine;

namespace UI
{
    public class DeckButton : MonoBehaviour
    {
        /// <summary>
        /// Hashed once so SetBool does not look up the parameter name on each toggle.
        /// </summary>
        private static readonly int InventoryOpen = Animator.StringToHash("InventoryOpen");

        private Animator _anim;

        private void Awake()
        {
            _anim = GetComponentInChildren<Animator>();
        }

        private void OnEnable()
        {
            InventoryViewController.onInventoryViewToggled += InventoryViewToggled;
        }

        private void OnDisable()
        {
            InventoryViewController.onInventoryViewToggled -= InventoryViewToggled;
        }

        void InventoryViewToggled(bool open)
        {
            _anim.SetBool(InventoryOpen, open);
        }
    }
}

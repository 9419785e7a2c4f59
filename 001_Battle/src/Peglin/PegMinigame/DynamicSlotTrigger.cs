// A slot of the peg minigame board: reports its index when an orb drops in, and shows its reward, with the reward's tooltip on hover.
using System;
using UnityEngine;

namespace Peglin.PegMinigame
{
    public class DynamicSlotTrigger : MonoBehaviour
    {
        private const string TOOLTIP_CANVAS_TAG = "TooltipCanvas";

        [SerializeField] private SpriteRenderer _rewardRenderer;
        [Tooltip("Sized to the slot's width; defaults to the BoxCollider2D on this object.")]
        [SerializeField] private BoxCollider2D _trigger;
        [SerializeField] private Vector3 _tooltipOffset = new Vector3(0f, 1.5f, 0f);

        /// <summary>
        /// Stays -1 until Initialize sets it. Until then _onActivated is null as well, so a hit
        /// reports nothing.
        /// </summary>
        private int _index = -1;
        private Action<int> _onActivated;
        private Reward _reward;
        /// <summary>
        /// Set by the first ball that lands and cleared only by Initialize, so a reused slot can
        /// report again.
        /// </summary>
        private bool _activated;
        private bool _tooltipsDisabled;
        /// <summary>
        /// Tracks whether this slot drew its reward's tooltip, so HideTooltip only asks the reward
        /// to clear a tooltip this slot drew.
        /// </summary>
        private bool _tooltipShown;

        /// <summary>
        /// A null reward leaves the sprite to SetSprite (navigation slots).
        /// </summary>
        public void Initialize(int index, Action<int> onActivated, float halfWidth, Reward reward)
        {
            _index = index;
            _onActivated = onActivated;
            _reward = reward;
            _activated = false;
            _tooltipsDisabled = false;

            if (_trigger == null)
            {
                _trigger = GetComponent<BoxCollider2D>();
            }
            if (_trigger != null)
            {
                // The trigger spans the full slot and keeps its height; halfWidth 0.75 gives a
                // width of 1.5.
                _trigger.size = new Vector2(halfWidth * 2f, _trigger.size.y);
            }

            if (reward != null)
            {
                // Reward slots take the reward's sprite, colour and scale at once.
                SetSprite(reward.GetSprite(), reward.GetSpriteColor(), reward.GetSpriteLocalScale());
            }
        }

        public void SetSprite(Sprite sprite, Color color, Vector3 localScale)
        {
            if (_rewardRenderer == null)
            {
                return;
            }
            _rewardRenderer.sprite = sprite;
            _rewardRenderer.color = color;
            _rewardRenderer.transform.localScale = localScale;
            // A null sprite hides the renderer rather than drawing an empty one.
            _rewardRenderer.enabled = sprite != null;
        }

        public void DisableTooltips()
        {
            // Stays set until the next Initialize clears it; a tooltip already open is closed now.
            _tooltipsDisabled = true;
            HideTooltip();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // One report per slot, even when several balls of a multiball land in it.
            if (_activated || collision.GetComponent<PachinkoBall>() == null)
            {
                return;
            }
            _activated = true;
            HideTooltip();
            _onActivated?.Invoke(_index);
        }

        private void OnMouseEnter()
        {
            if (_tooltipsDisabled || _tooltipShown || _reward == null)
            {
                return;
            }
            // Prefers the canvas tagged TooltipCanvas and falls back to any Canvas; with neither,
            // no tooltip is drawn.
            Canvas canvas = GameObject.FindWithTag(TOOLTIP_CANVAS_TAG)?.GetComponent<Canvas>();
            if (canvas == null)
            {
                canvas = FindObjectOfType<Canvas>();
            }
            if (canvas == null)
            {
                return;
            }
            // The tooltip sits at the reward sprite plus _tooltipOffset, or at the slot itself
            // when there is no renderer.
            Vector3 anchor = _rewardRenderer != null ? _rewardRenderer.transform.position : transform.position;
            _reward.DrawTooltip(canvas, anchor + _tooltipOffset);
            _tooltipShown = true;
        }

        private void OnMouseExit()
        {
            HideTooltip();
        }

        private void OnDisable()
        {
            // Closes an open tooltip when the slot is disabled, since OnMouseExit may never come
            // then.
            HideTooltip();
        }

        private void HideTooltip()
        {
            if (!_tooltipShown)
            {
                return;
            }
            _tooltipShown = false;
            _reward?.DisableTooltip();
        }
    }
}

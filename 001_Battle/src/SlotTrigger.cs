/*
 * Represents a scoring slot. When a PachinkoBall enters its 2D trigger, it broadcasts its index
 * through the static onSlotTriggerActivated delegate, and while a shot is in progress it flashes
 * its label if the multiplier is not 1. The multiplier setter also writes the label text, so a
 * value of 2 shows "x2".
 */
using TMPro;
using UnityEngine;

using System;
using DG.Tweening;

public class SlotTrigger: MonoBehaviour
{
    public delegate void SlotTriggerActivated(int index);
    
    public Color goodColor = Color.yellow;
    public Color badColor = Color.red;

    private Color _originalColor = Color.white;
    public int index = -1;
    
    private float _multiplier = 1f;
    private TMP_Text _slotText;

    public float multiplier { 
        set {
            _multiplier = value;
            if (_slotText != null) {
                _slotText.text = $"x{_multiplier}";
            }
        }
    }

    void Awake() {
        _slotText = GetComponentInChildren<TMP_Text>(true);
        // The label's starting colour is the colour the flash fades back to.
        _originalColor = _slotText.color;
    }

    /// <summary>
    /// Starts as an empty lambda so the call in OnTriggerEnter2D does not hit a null delegate when
    /// no listener has subscribed.
    /// </summary>
    public static SlotTriggerActivated onSlotTriggerActivated = (int a) => {};

    void OnTriggerEnter2D(Collider2D collision) {
        if (collision.GetComponent<PachinkoBall>() != null) {
            onSlotTriggerActivated(index);

            // Flashes only when the multiplier differs from 1 by more than 0.05. For example, 1.02
            // gives no flash, 0.5 holds badColor for 0.45s, and 1.5 holds goodColor for 0.25s.
            if (BattleController.AwaitingShotCompletion() && _slotText != null && _slotText.isActiveAndEnabled && Math.Abs(_multiplier - 1f) > 0.05f) {
                var targetColor = _multiplier > 1f ? goodColor : badColor;
                var stayDuration = _multiplier > 1f ? .25f : .45f;
                var flickerSequence = DOTween.Sequence();
                flickerSequence.Append(_slotText.DOColor(targetColor, 0.1f));
                flickerSequence.AppendInterval(stayDuration);
                flickerSequence.Append(_slotText.DOColor(_originalColor, 0.1f));
                flickerSequence.Play();
            }
        }
    }
}

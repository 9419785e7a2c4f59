// One navigation pad at the bottom of the board after a battle (left, centre or right): shows the room its slots lead to, in that room's colour, tweened in.
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class SlotManager : MonoBehaviour
{
    [SerializeField] private SpriteRenderer _iconRenderer;
    [Tooltip("Pads tinted with the room colour, besides the sprites of the covered SlotTriggers.")]
    [SerializeField] private SpriteRenderer[] _padRenderers = new SpriteRenderer[0];
    [Tooltip("Indices of the board's SlotTriggers under this pad (left 0-1, centre 2, right 3-4).")]
    [SerializeField] private int[] _slotIndices = new int[0];
    [SerializeField] private Sprite _dudIcon;
    [SerializeField] private Color _dudColor = Color.gray;

    private Vector3 _iconScale = Vector3.one;
    private bool _iconScaleKnown;

    /// <summary>
    /// A full pad: the room icon and colour.
    /// </summary>
    public void ConfigureForNavigation(Sprite icon, Color color, float tweenDelay, float tweenDuration)
    {
        ShowIcon(icon, tweenDelay, tweenDuration);
        Tint(color, tweenDelay, tweenDuration);
    }

    /// <summary>
    /// A side half of the only room's slots: its colour without an icon.
    /// </summary>
    public void ConfigureHalfNavigation(Color color, float tweenDelay, float tweenDuration)
    {
        ShowIcon(null, tweenDelay, tweenDuration);
        Tint(color, tweenDelay, tweenDuration);
    }

    /// <summary>
    /// The centre between two rooms leads nowhere: shown at once in the dud look.
    /// </summary>
    public void ConfigureDudNavigation()
    {
        ShowIcon(_dudIcon, 0f, 0f);
        Tint(_dudColor, 0f, 0f);
    }

    private void ShowIcon(Sprite icon, float tweenDelay, float tweenDuration)
    {
        if (_iconRenderer == null)
        {
            return;
        }
        Transform iconTransform = _iconRenderer.transform;
        if (!_iconScaleKnown)
        {
            _iconScale = iconTransform.localScale;
            _iconScaleKnown = true;
        }
        iconTransform.DOKill();
        iconTransform.localScale = _iconScale;
        _iconRenderer.sprite = icon;
        _iconRenderer.enabled = icon != null;
        if (icon != null && tweenDuration > 0f)
        {
            iconTransform.DOScale(_iconScale, tweenDuration).From(0f).SetDelay(tweenDelay).SetEase(Ease.OutElastic);
        }
    }

    private void Tint(Color color, float tweenDelay, float tweenDuration)
    {
        foreach (SpriteRenderer pad in PadRenderers())
        {
            pad.DOKill();
            if (tweenDuration > 0f)
            {
                pad.color = new Color(color.r, color.g, color.b, 0f);
                pad.DOFade(color.a, tweenDuration).SetDelay(tweenDelay);
            }
            else
            {
                pad.color = color;
            }
        }
    }

    /// <summary>
    /// The board (and its SlotTriggers) is built at battle start, so the covered triggers are found
    /// when the pad is configured.
    /// </summary>
    private List<SpriteRenderer> PadRenderers()
    {
        List<SpriteRenderer> pads = _padRenderers.Where(p => p != null).ToList();
        foreach (SlotTrigger trigger in FindObjectsOfType<SlotTrigger>())
        {
            if (_slotIndices.Contains(trigger.index))
            {
                pads.AddRange(trigger.GetComponentsInChildren<SpriteRenderer>());
            }
        }
        return pads;
    }
}

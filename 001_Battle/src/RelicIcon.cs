/*
 * Shows one relic's sprite and optional countdown in the UI, and displays its tooltip after the
 * pointer hovers for hoverWaitTime, or at once when alwaysShowTooltip is set. All icons share the
 * static ShowTooltip and HideTooltip delegates: when any icon shows a tooltip, every enabled icon
 * for a different relic fades out, and hiding the tooltip restores their colors. Flashes,
 * grayscale and removal are driven through DOTween and a UIEffect component.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Relics;
using UnityEngine.EventSystems;
using Coffee.UIEffects;
using TMPro;

public class RelicIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Tooltip("Where should the tooltip be anchored? (0,0) is top left, (1,1) is bottom right.")]
    public Vector2 tooltipAnchor = new Vector2(0.5f, 0.5f);
    public float flashTime = 0.2f;
    public float fadeTime = 0.6f;
    public float hoverWaitTime = 0.2f;
    public Color fadeColor = Color.white;
    public bool alwaysShowTooltip = false;
    protected Image _image;
    private TMP_Text _countdownText;
    private RectTransform _rectTransform;

    public Relic relic;
    private Coffee.UIEffects.UIEffect _uiEffect;
    public bool grayScaleActive = false;
    private float _hoverTime = 0f;
    private bool _isMouseOver = false;
    private bool _isShowingTooltip = false;

    private Color origColor = Color.white;
    private Color _textFadeColor = Color.white;
    private Color _textOrigColor = Color.white;

    public delegate void RelicTooltip(Relic relic, RectTransform icon, Vector2 anchoredPos);
    /// <summary>
    /// Both delegates start as empty lambdas, so Invoke never hits null even when nothing has
    /// subscribed.
    /// </summary>
    public static RelicTooltip ShowTooltip = (a, b, c) => { };
    public delegate void HideRelicTooltip(bool onDisable = false);
    public static HideRelicTooltip HideTooltip = (a) => { };

    private void Awake() {
        _image = GetComponent<Image>();
        _uiEffect = GetComponent<UIEffect>();
        _countdownText = GetComponentInChildren<TMP_Text>();
        // The starting image color is kept so RestoreColor can return to it after a fade.
        origColor = _image.color;
        
        if (_countdownText != null) {
            _textFadeColor = _textOrigColor = _countdownText.color;
            // The countdown text keeps its own RGB and only borrows fadeColor's alpha, so it fades
            // along with the image without changing hue.
            _textFadeColor.a = fadeColor.a;
        }
        _rectTransform = GetComponent<RectTransform>();
    }

    protected virtual void OnEnable() {
        ShowTooltip += CheckDuplicateTooltip;
        HideTooltip += RestoreColor;
    }

    private void OnDisable() {
        // This is removed before invoking, so this icon's own RestoreColor is skipped, and true
        // tells the remaining icons to snap back to their colors instead of tweening.
        HideTooltip -= RestoreColor;
        HideTooltip.Invoke(true);
        ShowTooltip -= CheckDuplicateTooltip;
    }

    public void SetRelic(Relic r) {
        relic = r;
        _image.sprite = r.sprite;

        if(_countdownText == null) {
            return; 
        }
        // Only effects with an entry in RelicManager.relicCountdownValues show a number, and the
        // rest hide the text.
        if (RelicManager.relicCountdownValues.ContainsKey(r.effect)) {
            int countdown = RelicManager.relicCountdownValues[r.effect];
            SetCountdownText(countdown.ToString());
        }
        else {
            _countdownText.enabled = false;
        }
    }

    public void Remove() {
        this.transform.DOScale(Vector3.zero, fadeTime).onComplete += Delete;
    }

    private void Delete() {
        Destroy(this.gameObject);
    }

    public virtual void Flash() {
        // Tweens the UIEffect color factor from 1 back to 0 over flashTime, which gives a brief
        // tint.
        DG.Tweening.DOTween.To(() => {
            return _uiEffect.colorFactor;
            }, x => {
                _uiEffect.colorFactor = x;
            }, 0f, flashTime)
            .From(1);
    }

    public void ApplyGrayscale() {
        _uiEffect.effectFactor = 1f;
        grayScaleActive = true;
    }

    public void RemoveGrayscale() {
        _uiEffect.effectFactor = 0f;
        grayScaleActive = false;
    }

    public void HideCountdownText() {
        _countdownText.enabled = false;
    }
    public void SetCountdownText(string countdown) {
        _countdownText.enabled = true;
        _countdownText.text = countdown;
    }

    public void ResetCountdownText() {
        // Indexing throws KeyNotFoundException when the relic's effect has no countdown entry.
        SetCountdownText(RelicManager.relicCountdownValues[relic.effect].ToString());
    }

    public void Update() {
        // Once a tooltip is showing, timing stops until the pointer leaves or another icon's
        // tooltip resets this one.
        if (relic != null && !_isShowingTooltip) {
            if (alwaysShowTooltip || _isMouseOver) {
                _hoverTime += Time.deltaTime;
                if (_hoverTime >= hoverWaitTime || alwaysShowTooltip) {
                    _isShowingTooltip = true;
                    RelicIcon.ShowTooltip.Invoke(relic, _rectTransform, tooltipAnchor);
                }
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        _isMouseOver = true;
    }

    public void OnPointerExit(PointerEventData eventData) {
        _hoverTime = 0;
        _isMouseOver = false;
        if (_isShowingTooltip && !alwaysShowTooltip) {
            _isShowingTooltip = false;
            RelicIcon.HideTooltip.Invoke();
        }
    }

    private void CheckDuplicateTooltip(Relic displayRelic, RectTransform rect, Vector2 anchoredPos) {
        // Every subscribed icon receives this, including the one that raised it, but only icons
        // showing a different relic reset their hover state and fade, so icons for the same relic
        // stay bright.
        if (this.relic != displayRelic) {
            _hoverTime = 0f;
            _isMouseOver = false;
            _isShowingTooltip = false;
            alwaysShowTooltip = false;
            _image.DOColor(fadeColor, 0.35f);
            if (_countdownText != null) {
                _countdownText.DOColor(_textFadeColor, 0.35f);
            }
        }
    }

    // Restore icon and text back to original color
    private void RestoreColor(bool onDisable = false) {
        // Killing running tweens first stops a fade started by CheckDuplicateTooltip from
        // finishing after the restore.
        _image.DOKill();
        if (_countdownText != null) {
            _countdownText.DOKill();
        }
        if (_image.color != origColor) {
            if (onDisable) {
                _image.color = origColor;
                if (_countdownText != null) {
                    _countdownText.color = _textOrigColor;
                }
            } else {
                _image.DOColor(origColor, 0.35f);
                if (_countdownText != null) {
                    _countdownText.DOColor(_textOrigColor, 0.35f);
                }
            }
        }
    }
}

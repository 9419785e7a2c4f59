/*
 * Drives one upgrade choice button. A click raises the static OnUpgradeOptionClicked event with
 * the option type, this GameObject and the assigned orb, unless the game is paused. Assigning
 * SpecifiedOrb copies the orb's sprite, colour, scale, level label and animator into the display.
 * Mouse hover, or selection when an orb is set, starts a 0.3 second timer in Update that shows an
 * orb info tooltip. The tooltip comes from a pool created on enable and destroyed on disable;
 * pointer exit, deselect and disable hide it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using PeglinUI.OrbDisplay;
using UI;

[RequireComponent(typeof(Button))]
public class UpgradeOption : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    private const float HOVER_MOUSE_TIME = .3f;
    
    /// <summary>
    /// chosen is null when no orb has been assigned, since OnClick passes SpecifiedOrb as it
    /// stands.
    /// </summary>
    public delegate void UpgradeOptionClicked(UpgradeType type, GameObject clickedButton, GameObject chosen = null);
    public static UpgradeOptionClicked OnUpgradeOptionClicked;

    [SerializeField] private GameObject _infoWidgetPrefab;

    public enum UpgradeType
    {
        HEALTH_HEAL, RANDOM_ORB, INSPECT_ORB, UPGRADE_CONFIRMED, INSPECT_NEW_ORB, NEW_ORB_CONFIRMED, ACCEPT_RELIC, SKIP, REMOVE_ORB_CONFIRMED, DUPLICATE_ORB_CONFIRMED
    }

    public UpgradeType upgradeType;

    [SerializeField] private Image orbDisplayImage;
    [SerializeField] private Animator orbDisplayAnimator;

    [SerializeField] private Image levelTextHolder;
    [SerializeField] private Vector3 _widgetOffset = new Vector3(0f, 1f, 0f);
    private TMP_Text _levelText;
    
    private GameObject _specifiedOrb;

    public GameObject SpecifiedOrb
    {
        get => _specifiedOrb;
        set
        {
            _specifiedOrb = value;
            // The assigned object must carry Attack. With an image set, it also needs PachinkoBall
            // and a child SpriteRenderer, whose x scale is used for both image axes.
            _attack = _specifiedOrb.GetComponent<Attack>();
            if (orbDisplayImage != null)
            {
                var ball = _specifiedOrb.GetComponent<PachinkoBall>();
                orbDisplayImage.sprite = ball.sprite;
                orbDisplayImage.color = ball.color;
                float scale = _specifiedOrb.GetComponentInChildren<SpriteRenderer>().transform.localScale.x;
                orbDisplayImage.transform.localScale = new Vector3(scale, scale, 1.0f);
            }

            if (levelTextHolder != null)
            {
                // The label shows for orbs above level 1 or with a next level to reach, so a
                // first-level orb with no upgrade shows none.
                if (_attack.Level > 1 || _attack.NextLevelPrefab != null)
                {
                    levelTextHolder.gameObject.SetActive(true);
                    _levelText.text = _attack.LevelAsRomanNumeral;
                }
                else
                {
                    levelTextHolder.gameObject.SetActive(false);
                }
            }

            if (orbDisplayAnimator != null)
            {
                var animator = _specifiedOrb.GetComponentInChildren<Animator>();
                // Reusing the orb's controller makes the display animate the same way; if the orb
                // has none, the display animator is switched off.
                if (animator != null && animator.runtimeAnimatorController != null)
                {
                    orbDisplayAnimator.enabled = true;
                    orbDisplayAnimator.runtimeAnimatorController = animator.runtimeAnimatorController;
                }
                else
                {
                    orbDisplayAnimator.enabled = false;
                }
            }
        }
    }

    public Attack attack => _attack;

    private Attack _attack;
    private Button _button;

    //tooltip canvas should be an overlay canvas, so anything displayed in it will appear above all elements in front of this orb
    //i.e. in front of the attack menu when it gets opened
    private Canvas _tooltipCanvas;
    
    private bool _isTooltipDisplaying = false;
    private bool _isMouseOver = false;
    
    private float _mouseOverTime = 0f;

    private ObjectPoolerDict _orbInfoWidgetPool;
    private GameObject _infoWidgetGameObject;
    
    private void Awake()
    {
        // _levelText stays null without a holder, and the SpecifiedOrb setter uses it only inside
        // the holder check.
        _levelText = levelTextHolder?.GetComponentInChildren<TMP_Text>();
    }

    private void OnEnable()
    {
        // A new pool object is created each time the component is enabled after being disabled.
        if (_orbInfoWidgetPool == null)
        {
            GameObject poolObject = new GameObject();
            _orbInfoWidgetPool = poolObject.AddComponent<ObjectPoolerDict>();
        }
        
    }

    private void OnDisable()
    {
        _isMouseOver = false;
        if (_isTooltipDisplaying)
        {
            HideTooltip();
        }
        
        // Destroying the pool object here pairs with its creation in OnEnable.
        if (_orbInfoWidgetPool != null)
        {
            Destroy(_orbInfoWidgetPool.gameObject);
            _orbInfoWidgetPool = null;
        }
    }

    void Start()
    {
        _button = GetComponent<Button>();

        _button.onClick.AddListener(() =>
        {
            OnClick();
        });
    }

    public void OnClick()
    {
        if (!PauseMenu.Paused)
        {
            OnUpgradeOptionClicked?.Invoke(upgradeType, this.gameObject, SpecifiedOrb);
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Keyboard or controller selection counts as hover for orb options, so the same timer
        // opens the tooltip.
        if (_attack != null)
        {
            if (!_isMouseOver)
                _isMouseOver = true;
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (_attack != null)
        {
            _isMouseOver = false;
            HideTooltip();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        //dont want this triggering if you are selecting using keyboard and just hovering the mouse nearby
        if (ControllerInputManager.IsPointerBased)
            _isMouseOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving resets the timer, so the full delay applies again on the next hover.
        _mouseOverTime = 0f;
        _isMouseOver = false;
        HideTooltip();
    }

    private void Update()
    {
        if (_infoWidgetPrefab != null && !_isTooltipDisplaying && _isMouseOver)
        {
            // Time accumulates only while hovering with no tooltip shown; at 60 frames per second,
            // about 18 frames reach 0.3 seconds.
            _mouseOverTime += Time.deltaTime;
            if (_mouseOverTime >= HOVER_MOUSE_TIME)
            {
                ShowTooltip();
            }
        }
    }

    private void ShowTooltip()
    {
        _isTooltipDisplaying = true;

        if (_tooltipCanvas == null)
        {
            // The tooltip canvas is found by tag on first use and then cached.
            _tooltipCanvas = GameObject.FindWithTag("TooltipCanvas")?.GetComponent<Canvas>();
        }
        
        _infoWidgetGameObject = _orbInfoWidgetPool.InstantiateObject(_infoWidgetPrefab);
        _infoWidgetGameObject.SetActive(true);
        
        _infoWidgetGameObject.transform.SetParent(_tooltipCanvas.transform);
        // Scale is reset after reparenting, because SetParent keeps the world scale by default.
        _infoWidgetGameObject.transform.localScale = Vector3.one;
        
        OrbInfoWidget orbInfo = _infoWidgetGameObject.GetComponent<OrbInfoWidget>();

        // Battle parameters are cleared before the damage figures are read. The int casts drop any
        // fractional part.
        _attack.ClearBattleParameters();
            
        orbInfo.Initialize(_attack.Name, (int)_attack.DamagePerPeg, (int)_attack.GetModifiedDamagePerPeg(0), 
            (int)_attack.CritDamagePerPeg, (int)_attack.GetModifiedDamagePerPeg(1), _attack.Description, _attack.EnglishDescription);
        orbInfo.MoveToPosition(transform.position, _widgetOffset);
        _mouseOverTime = 0f;
    }

    private void HideTooltip()
    {
        // The flag check makes repeat calls harmless. The widget is only deactivated, not
        // destroyed, and the reference is dropped.
        if (_isTooltipDisplaying)
        {
            _isTooltipDisplaying = false;
            _mouseOverTime = 0f;
            if (_infoWidgetGameObject != null)
            {
                _infoWidgetGameObject.SetActive(false);
            }

            _infoWidgetGameObject = null;
        }
    }
}

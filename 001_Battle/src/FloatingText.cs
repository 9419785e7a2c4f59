/*
 * Shows a text label that slides by _velocity over timeToFade seconds. It then either destroys
 * itself or hides and snaps back to where it started. Awake hides the text and disables the
 * component. Activate shows the text and starts the DOTween move, and the tween's completion calls
 * DieOrDeactivate. The disable path goes through OnDisable, which resets the position and
 * deactivates the object.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;


public class FloatingText : MonoBehaviour
{

    [SerializeField] 
    private Vector3 _velocity = new Vector2(0, 1);
    public float timeToFade = 1f;
    
    protected TextMeshProUGUI _text;
    protected Localize _localize;

    private bool _shouldDie;
    private Vector2 _startingPosition = Vector2.zero;


    void Awake()
    {
        _text = GetComponent<TextMeshProUGUI>();
        _localize = GetComponent<Localize>();
        _text.enabled = false;
        enabled = false;
    }

    void OnEnable()
    {
        // Activate enables the component before Move runs, so the position recorded here is where
        // each slide starts.
        _startingPosition = transform.localPosition;
    }

    public void Activate(bool shouldDie = false)
    {
        _text.enabled = true;
        gameObject.SetActive(true);
        enabled = true;
        _shouldDie = shouldDie;
        Move();
    }

    public void Activate(string text, bool shouldDie = false)
    {
        if (_text != null)
        {
            Activate(shouldDie);
            _text.text = text;
        }
    }

    public void ActivateLocalized(string locKey, bool shouldDie = false)
    {
        if (_localize != null && _text != null)
        {
            // The term is set before Activate, so the localized text is in place when the label
            // appears.
            _localize.Term = locKey;
            Activate(shouldDie);
        }
    }

    public void SetColor(Color color)
    {
        if (_text != null)
        {
            _text.color = color;
        }
    }

    protected virtual void Move()
    {
        // The target is relative to the current position; for example, a velocity of (0,1,0) from
        // (10,5) ends at (10,6).
        var tween = transform.DOLocalMove(transform.localPosition + _velocity, timeToFade);
        tween.onComplete += DieOrDeactivate;
    }

    protected void DieOrDeactivate()
    {
        if (_shouldDie)
        {
            Destroy(gameObject);
        }
        else
        {
            enabled = false;
        }
    }

    void OnDisable()
    {
        _text.enabled = false;
        // The label returns to the same spot on each reuse, so repeated slides do not drift
        // upward.
        transform.localPosition = _startingPosition; // reset
        gameObject.SetActive(false);
    }

}

// A bar fill (health bars): scales along x to the fraction it is given, smoothly, with a short white flash.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UpdateSlider : MonoBehaviour
{
    [SerializeField] private float _lerpTime = 0.5f;
    [SerializeField] private float _flashTime = 0.2f;

    private bool _initialised;
    private float _fullScale = 1f;
    private float _targetScale = 1f;
    private float _scaleVelocity;
    private SpriteRenderer _sprite;
    private Image _image;
    private Color _initialColour = Color.white;
    private Coroutine _flash;

    private void Awake()
    {
        Initialise();
    }

    /// <summary>
    /// The x scale the fill has when first seen is its 100% width.
    /// </summary>
    private void Initialise()
    {
        if (_initialised)
        {
            return;
        }

        _initialised = true;
        _fullScale = transform.localScale.x;
        _targetScale = _fullScale;
        _sprite = GetComponent<SpriteRenderer>();
        _image = GetComponent<Image>();
        if (_sprite != null)
        {
            _initialColour = _sprite.color;
        }
        else if (_image != null)
        {
            _initialColour = _image.color;
        }
    }

    private void OnDisable()
    {
        // A flash cut short by deactivation must not leave the bar white.
        if (_flash != null)
        {
            StopCoroutine(_flash);
            SetColour(_initialColour);
            _flash = null;
        }
    }

    private void Update()
    {
        Vector3 scale = transform.localScale;
        if (scale.x == _targetScale)
        {
            return;
        }

        scale.x = Mathf.SmoothDamp(scale.x, _targetScale, ref _scaleVelocity, _lerpTime);
        if (Mathf.Abs(scale.x - _targetScale) < 0.001f)
        {
            scale.x = _targetScale;
            _scaleVelocity = 0f;
        }

        transform.localScale = scale;
    }

    public void UpdateSize(float fraction)
    {
        Initialise();
        _targetScale = _fullScale * Mathf.Clamp01(fraction);

        // An inactive bar cannot animate, so it takes the new size at once.
        if (!isActiveAndEnabled)
        {
            Vector3 scale = transform.localScale;
            scale.x = _targetScale;
            transform.localScale = scale;
            return;
        }

        if (_flash != null)
        {
            StopCoroutine(_flash);
        }

        _flash = StartCoroutine(FlashWhite());
    }

    private IEnumerator FlashWhite()
    {
        SetColour(Color.white);
        yield return new WaitForSeconds(_flashTime);
        SetColour(_initialColour);
        _flash = null;
    }

    private void SetColour(Color colour)
    {
        if (_sprite != null)
        {
            _sprite.color = colour;
        }
        else if (_image != null)
        {
            _image.color = colour;
        }
    }
}

using System.Collections;
using UnityEngine;

public class UpdateBar : MonoBehaviour
{
    public float BarLerpTime = 0.5f;
    public float BarFlashTime = 0.2f;

    private float _scaleMoveVel = 0;
    private float _initialScale = 1f;
    private float _targetScale = 1f;
    private float _currentScale = 1f;

    private Color _initialColour = Color.red;

    private SpriteRenderer _renderer;

    void OnEnable()
    {
        // The scale at enable time is the 100% width; UpdateSize percentages are relative to it.
        _initialScale = this.transform.localScale.x;
        _renderer = this.GetComponent<SpriteRenderer>();
        _initialColour = _renderer.color;
    }

    // Update is called once per frame
    void Update()
    {
        if (_currentScale != _targetScale)
        {
            // Smoothdamp the current scale
            _currentScale = Mathf.SmoothDamp(_currentScale, _targetScale, ref _scaleMoveVel, BarLerpTime);

            // Update the scale of the bar
            Vector3 newBarSize = this.transform.localScale;
            newBarSize.x = _currentScale;
            this.transform.localScale = newBarSize;
        }
    }

    public void UpdateSize(float percent)
    {
        // percent is a fraction, e.g. 0.5 of an initial 2 targets a scale of 1. The bar moves
        // from the width it has now.
        _currentScale = this.transform.localScale.x;
        _targetScale = _initialScale * percent;
        // Every call starts its own flash, so overlapping calls can restore the colour early.
        StartCoroutine(FlashWhite());
    }

    private IEnumerator FlashWhite()
    {
        _renderer.color = Color.white;
        yield return new WaitForSeconds(BarFlashTime);
        _renderer.color = _initialColour;
    }

}

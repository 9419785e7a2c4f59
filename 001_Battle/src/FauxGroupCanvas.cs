// Makes a UI group (a boss health bar) appear with a fade-in and a swell of its scale.
using System.Collections;
using UnityEngine;

public class FauxGroupCanvas : MonoBehaviour
{
    [SerializeField] private float _appearDuration = 0.5f;
    [Tooltip("Extra scale at the middle of the appearance, e.g. 0.25 swells to 125%.")]
    [SerializeField] private float _swell = 0.25f;

    private bool _hasBaseScale;
    private Vector3 _baseScale = Vector3.one;
    private CanvasGroup _group;

    /// <summary>
    /// Activates this object and its parents up to the enclosing CanvasGroup at once, so the bar's
    /// parts can be found right after, then fades the group in while the object swells and settles.
    /// </summary>
    public void ViscerallyAppear()
    {
        _group = GetComponentInParent<CanvasGroup>(true);
        Transform top = _group != null ? _group.transform : transform;
        for (Transform t = transform; t != null; t = t.parent)
        {
            t.gameObject.SetActive(true);
            if (t == top)
            {
                break;
            }
        }

        if (!_hasBaseScale)
        {
            _hasBaseScale = true;
            _baseScale = transform.localScale;
        }

        if (!gameObject.activeInHierarchy)
        {
            Finish();
            return;
        }

        StopAllCoroutines();
        StartCoroutine(Appear());
    }

    private IEnumerator Appear()
    {
        for (float t = 0f; t < _appearDuration; t += Time.unscaledDeltaTime)
        {
            float k = t / _appearDuration;
            if (_group != null)
            {
                _group.alpha = k;
            }

            transform.localScale = _baseScale * (1f + _swell * Mathf.Sin(k * Mathf.PI));
            yield return null;
        }

        Finish();
    }

    private void Finish()
    {
        if (_group != null)
        {
            _group.alpha = 1f;
        }

        transform.localScale = _baseScale;
    }
}

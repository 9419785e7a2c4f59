// Plays its Animator's clip once from the start and raises OnAnimationEnded at its end.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The end comes from an animation event calling AnimationEnded on the clip's last frame, or, if
/// no event arrives, from a timer of the clip's length, so whoever waits on it never hangs.
/// </summary>
public class OneShotAnimation : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [Tooltip("State played from the start; the Animator's entry state when empty.")]
    [SerializeField] private string _stateName;
    [Tooltip("Used when the Animator reports no clip.")]
    [SerializeField] private float _fallbackDuration = 1f;

    public event Action OnAnimationEnded;

    private bool _playing;
    private Coroutine _timer;

    public void Play()
    {
        if (_animator == null)
        {
            _animator = GetComponentInChildren<Animator>(true);
        }

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        _playing = true;
        if (_timer != null)
        {
            StopCoroutine(_timer);
            _timer = null;
        }

        if (!gameObject.activeInHierarchy)
        {
            // Nothing can play under an inactive parent; end at once rather than leave the caller waiting.
            AnimationEnded();
            return;
        }

        if (_animator != null)
        {
            if (string.IsNullOrEmpty(_stateName))
            {
                _animator.Rebind();
            }
            else
            {
                _animator.Play(_stateName, 0, 0f);
            }
        }

        _timer = StartCoroutine(EndAfterClip());
    }

    /// <summary>
    /// Animation event at the end of the clip.
    /// </summary>
    public void AnimationEnded()
    {
        if (!_playing)
        {
            return;
        }

        _playing = false;
        if (_timer != null)
        {
            StopCoroutine(_timer);
            _timer = null;
        }

        OnAnimationEnded?.Invoke();
    }

    private IEnumerator EndAfterClip()
    {
        // A one-shot controller holds the clip played; its longest clip bounds the wait.
        float length = 0f;
        if (_animator != null && _animator.runtimeAnimatorController != null)
        {
            foreach (AnimationClip clip in _animator.runtimeAnimatorController.animationClips)
            {
                length = Mathf.Max(length, clip.length);
            }

            length /= Mathf.Max(_animator.speed, 0.01f);
        }

        yield return new WaitForSeconds(length > 0f ? length : _fallbackDuration);
        _timer = null;
        AnimationEnded();
    }
}

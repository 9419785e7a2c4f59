// A speech-bubble emote ("!" or "?") over a character, shown for a time or until hidden.
using System.Collections;
using TMPro;
using UnityEngine;

public class Emoter : MonoBehaviour
{
    public enum Emote
    {
        EXCLAMATION,
        QUESTION
    }

    [Tooltip("The bubble shown and hidden; the text's own object when empty.")]
    [SerializeField] private GameObject _emoteBubble;
    public TMP_Text _emoteText;

    private Coroutine _hideRoutine;

    private GameObject Bubble => _emoteBubble != null ? _emoteBubble : _emoteText != null ? _emoteText.gameObject : null;

    /// <summary>
    /// A duration of zero or less keeps the emote up until HideEmote.
    /// </summary>
    public void ShowEmote(Emote emote, float duration = 0f)
    {
        if (_emoteText != null)
        {
            // Any emote other than QUESTION shows "!".
            _emoteText.text = emote == Emote.QUESTION ? "?" : "!";
        }

        if (Bubble != null)
        {
            Bubble.SetActive(true);
        }

        // A new show cancels the earlier timer, so an older, shorter duration cannot hide the new
        // emote early.
        if (_hideRoutine != null)
        {
            StopCoroutine(_hideRoutine);
            _hideRoutine = null;
        }

        // On an inactive object no timer starts, so the emote stays up until HideEmote.
        if (duration > 0f && isActiveAndEnabled)
        {
            _hideRoutine = StartCoroutine(HideAfter(duration));
        }
    }

    public void HideEmote()
    {
        if (_hideRoutine != null)
        {
            StopCoroutine(_hideRoutine);
            _hideRoutine = null;
        }

        if (Bubble != null)
        {
            Bubble.SetActive(false);
        }
    }

    private IEnumerator HideAfter(float duration)
    {
        yield return new WaitForSeconds(duration);
        // Cleared first so that HideEmote does not stop the coroutine that is calling it.
        _hideRoutine = null;
        HideEmote();
    }
}

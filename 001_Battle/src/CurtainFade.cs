// The full-screen curtain of the room scenes, faded in on leaving and out on arriving.
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public static class CurtainFade
{
    /// <summary>
    /// Fades the curtain (tagged "Curtain") from one alpha to another while pausing is blocked;
    /// without a curtain the callback runs at once.
    /// </summary>
    public static void Fade(float from, float to, float time, TweenCallback onComplete)
    {
        Image curtain = GameObject.FindGameObjectWithTag("Curtain")?.GetComponent<Image>();
        if (curtain == null)
        {
            onComplete?.Invoke();
            return;
        }
        curtain.enabled = true;
        curtain.DOKill();
        PauseMenu.PauseBlock = true;
        curtain.DOFade(to, time).From(from).onComplete += () =>
        {
            PauseMenu.PauseBlock = false;
            curtain.enabled = to > 0f;
            onComplete?.Invoke();
        };
    }
}

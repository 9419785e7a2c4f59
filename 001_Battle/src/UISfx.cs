/*
 * Groups interface sounds for button clicks, hover and window open and close in one asset.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Audio/UI Sfx")]
public class UISfx : ScriptableObject
{
    public AudioClip ButtonClickSound;
    public AudioClip HoverSound;
    public AudioClip ConfirmButtonClickSound;
    public AudioClip BackButtonClickSound;
    public AudioClip WindowOpenSound;
    public AudioClip WindowCloseSound;
}

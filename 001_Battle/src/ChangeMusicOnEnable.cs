/*
 * Sets the background music clip each time this object is enabled.
 */
using UnityEngine;

public class ChangeMusicOnEnable : MonoBehaviour
{
    public AudioClip gameOverTrack;
    private void OnEnable()
    {
        BGMController.instance.SetMapAudio(gameOverTrack);
    }
}

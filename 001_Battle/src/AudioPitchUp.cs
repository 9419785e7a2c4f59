/*
 * Raises or lowers the AudioSource pitch by PitchUpAmount on each Up or Down arrow press and
 * replays the clip, so the changes build up over repeated presses.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioPitchUp : MonoBehaviour
{
    public float PitchUpAmount = 0.25f;
    private AudioSource _audioSource;

    void OnEnable() {
        if(_audioSource == null) {
            _audioSource = GetComponent<AudioSource>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.UpArrow)) {
            _audioSource.pitch += PitchUpAmount;
            _audioSource.Play();
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow)) {
            _audioSource.pitch -= PitchUpAmount;
            _audioSource.Play();
        }
    }
}

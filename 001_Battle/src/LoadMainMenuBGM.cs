using UnityEngine;

public class LoadMainMenuBGM : MonoBehaviour
{
    public AudioClip MainMenuBGM;

    // Start is called before the first frame update
    void Start()
    {
        // Music is only set when a BGM controller already exists.
        if(BGMController.instance != null)
        {
            BGMController.instance.SetMapAudio(MainMenuBGM);
        }
    }
}

using UnityEngine;
using UnityEngine.SceneManagement;

// this script will load the first scene ideally as a "initialize" mechanism 
public class MainMenuInit : MonoBehaviour
{
    void Start()
    {
        // Loads the main menu asynchronously as soon as this starting scene runs.
        SceneManager.LoadSceneAsync("MainMenu");
    }
}

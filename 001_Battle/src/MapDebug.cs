/*
 * Reloads the active scene by name when F5 is pressed. The key is checked every frame, and
 * Application.isEditor limits it to the editor, so builds ignore it.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;

// This is purely for debugging purpose
public class MapDebug : MonoBehaviour
{
    void Update()
    {
        if (Application.isEditor)
        {
            if(Input.GetKeyDown(KeyCode.F5))
            {
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            }
        }
    }
}

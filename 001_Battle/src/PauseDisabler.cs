/*
 * Sets the static PauseMenu.PauseBlock flag each time this object is enabled, and never clears it.
 */
using UnityEngine;

public class PauseDisabler : MonoBehaviour
{
    void OnEnable()
    {
        PauseMenu.PauseBlock = true;
    }
}

/*
 * Polls the screen resolution every frame and raises the static OnDisplayChanged event when width,
 * height or refresh rate change. Enabling the component also raises it once.
 */
using UnityEngine;

public class DisplayManager : MonoBehaviour
{
    public delegate void DisplayChanged();

    /// <summary>
    /// The empty default delegate lets the event be invoked when nothing has subscribed.
    /// </summary>
    public static DisplayChanged OnDisplayChanged = delegate { };

    private Resolution _currentResolution;
    
    void OnEnable()
    {
        _currentResolution = Screen.currentResolution;
        OnDisplayChanged();
    }
    
    // Update is called once per frame
    void Update()
    {
        if (AreResolutionsDifferent(_currentResolution, Screen.currentResolution))
        {
            _currentResolution = Screen.currentResolution;
            OnDisplayChanged();
        }
    }

    public static bool AreResolutionsDifferent(Resolution r1, Resolution r2)
    {
        return r1.width != r2.width || r1.height != r2.height || r1.refreshRate != r2.refreshRate;
    }
}

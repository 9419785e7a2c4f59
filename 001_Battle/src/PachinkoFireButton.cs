// The on-screen fire button: raises OnFireButtonPressed when its Button is clicked.
using System;
using UnityEngine;
using UnityEngine.UI;

public class PachinkoFireButton : MonoBehaviour
{
    /// <summary>
    /// Static, so every subscriber hears presses from every fire button in the scene, and any code
    /// may assign or clear it.
    /// </summary>
    public static Action OnFireButtonPressed;

    [SerializeField] private Button _button;

    private void Awake()
    {
        if (_button == null)
        {
            _button = GetComponent<Button>();
        }

        if (_button != null)
        {
            _button.onClick.AddListener(Press);
        }
        else
        {
            Debug.LogWarning("PachinkoFireButton needs a Button: " + name);
        }
    }

    private void OnDestroy()
    {
        if (_button != null)
        {
            // Removes the listener added in Awake, so the Button no longer calls into this
            // destroyed component.
            _button.onClick.RemoveListener(Press);
        }
    }

    /// <summary>
    /// Also callable directly; with no subscribers nothing happens.
    /// </summary>
    public void Press()
    {
        OnFireButtonPressed?.Invoke();
    }
}

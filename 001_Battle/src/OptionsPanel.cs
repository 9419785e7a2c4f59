using UnityEngine;
using UnityEngine.UI;

public class OptionsPanel : MonoBehaviour
{
    public Button ApplyButton;
    public Button CancelButton;
    public Button AcceptButton;

    /// <summary>
    /// Listeners are added once, so reopening the panel does not stack extra calls.
    /// </summary>
    void Awake()
    {
        ApplyButton.onClick.AddListener(() =>
        {
            Apply();
        });
        AcceptButton.onClick.AddListener(() =>
        {
            Apply();
        });
        CancelButton.onClick.AddListener(() =>
        {
            Revert();
        });
    }

    void Apply()
    {
        SettingsManager.Instance.ApplySettings();
    }
    void Revert()
    {
        SettingsManager.Instance.RevertSettings();
    }
}

using UnityEngine;
using UnityEngine.UI;

public class OptionsPanel : MonoBehaviour
{
    public Button ApplyButton;
    public Button CancelButton;
    public Button AcceptButton;

    /// <summary>
    /// Listeners are added on every enable and never removed, so reopening the panel stacks extra
    /// calls.
    /// </summary>
    void OnEnable()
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

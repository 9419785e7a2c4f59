// A modal message box: an OK notice or a yes/no question, hidden again once answered.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The buttons are wired in code on each call. A button first hides the panel and then runs its
/// callback, so a callback may open the next question on the same panel.
/// </summary>
public class ModalPanel : MonoBehaviour
{
    [Tooltip("The object shown and hidden; this object when empty.")]
    [SerializeField] private GameObject _panelObject;
    [SerializeField] private TMP_Text _messageText;
    [SerializeField] private Button _yesButton;
    [SerializeField] private Button _noButton;
    [Tooltip("The notice's button; the yes button is used when empty.")]
    [SerializeField] private Button _okButton;

    private bool _showing;

    private GameObject Panel => _panelObject != null ? _panelObject : gameObject;

    private void Awake()
    {
        // The panel starts hidden unless a caller already opened it.
        if (!_showing)
        {
            Hide();
        }
    }

    public void Notify(string message)
    {
        Button ok = _okButton != null ? _okButton : _yesButton;
        Show(message);
        SetButton(_yesButton, null, false);
        SetButton(_noButton, null, false);
        SetButton(ok, null, true);
        Select(ok);
    }

    public void Choice(string question, UnityAction onYes, UnityAction onNo)
    {
        Show(question);
        if (_okButton != null && _okButton != _yesButton)
        {
            SetButton(_okButton, null, false);
        }

        SetButton(_yesButton, onYes, true);
        SetButton(_noButton, onNo, true);
        Select(_yesButton);
    }

    private void Show(string text)
    {
        _showing = true;
        if (_messageText != null)
        {
            _messageText.text = text;
        }

        Panel.SetActive(true);
    }

    private void Hide()
    {
        _showing = false;
        Panel.SetActive(false);
    }

    private void SetButton(Button button, UnityAction callback, bool shown)
    {
        if (button == null)
        {
            return;
        }

        button.onClick.RemoveAllListeners();
        button.gameObject.SetActive(shown);
        if (!shown)
        {
            return;
        }

        button.onClick.AddListener(Hide);
        if (callback != null)
        {
            button.onClick.AddListener(callback);
        }
    }

    // Gives the first button focus so a controller can answer at once.
    private void Select(Button button)
    {
        if (button != null && EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(button.gameObject);
        }
    }
}

// The class picker of the character select: a left/right chooser over the selectable characters, driven by
// its arrow buttons or, while its event system has it selected, by the UIHorizontal action.
using System;
using PeglinUI.MainMenu;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ArrowSelection : MonoBehaviour
{
    [SerializeField] private CharacterSelectController _characterSelectController;
    [SerializeField] private Button _leftArrow;
    [SerializeField] private Button _rightArrow;
    [Tooltip("Shows the selected class; optional.")]
    [SerializeField] private TMP_Text _selectionText;

    /// <summary>
    /// Set by RewiredEventFinder; axis input counts only while this object is its selected object.
    /// </summary>
    public EventSystem EventSystem { get; set; }

    private Player _player;
    private bool _inputLock;

    private void Awake()
    {
        if (_characterSelectController == null)
        {
            _characterSelectController = FindObjectOfType<CharacterSelectController>(true);
        }

        if (_leftArrow != null)
        {
            _leftArrow.onClick.AddListener(SelectPrevious);
        }

        if (_rightArrow != null)
        {
            _rightArrow.onClick.AddListener(SelectNext);
        }
    }

    private void OnEnable()
    {
        if (_characterSelectController != null)
        {
            _characterSelectController.OnSelectedClassChanged += ShowSelection;
        }
    }

    private void OnDisable()
    {
        if (_characterSelectController != null)
        {
            _characterSelectController.OnSelectedClassChanged -= ShowSelection;
        }
    }

    private void Update()
    {
        if (EventSystem == null || EventSystem.currentSelectedGameObject != gameObject)
        {
            _inputLock = false;
            return;
        }

        if (_player == null)
        {
            _player = ReInput.players.GetPlayer(0);
        }

        // One step per push, as in the language picker: the lock clears when the axis returns.
        float h = _player.GetAxis("UIHorizontal");
        if (Mathf.Abs(h) <= 0.05f)
        {
            _inputLock = false;
        }
        else if (!_inputLock)
        {
            _inputLock = true;
            Step(h > 0f ? 1 : -1);
        }
    }

    public void SelectNext()
    {
        Step(1);
    }

    public void SelectPrevious()
    {
        Step(-1);
    }

    /// <summary>
    /// Moves the selected class one character along, wrapping, and announces it.
    /// </summary>
    private void Step(int direction)
    {
        CharacterSelectPeglin[] characters = _characterSelectController != null ? _characterSelectController.characterSelectPrefabs : null;
        if (characters == null || characters.Length == 0)
        {
            return;
        }

        int index = Array.FindIndex(characters, c => c.characterClass == _characterSelectController.currentlySelectedClass);
        index = index < 0 ? 0 : (index + direction + characters.Length) % characters.Length;
        _characterSelectController.currentlySelectedClass = characters[index].characterClass;
        _characterSelectController.OnSelectedClassChanged?.Invoke(_characterSelectController.currentlySelectedClass);
    }

    private void ShowSelection(Peglin.ClassSystem.Class selected)
    {
        if (_selectionText != null)
        {
            _selectionText.text = selected.ToString();
        }
    }
}

/*
 * Pages through one TutorialElement's translated text, showing the page number and only the
 * buttons that apply: previous after the first page, next before the last, finish on the last.
 * SetData must be called before paging, because it loads the text and resets to page zero. The
 * static isOpen and wasOpenThisFrame flags are set when data is shown and cleared when the window
 * is disabled. FinishTutorial invokes OnFinishedTutorial before hiding the window.
 */
using System.Collections;
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial
{
    public class TutorialWindow : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI _mainText;
        [SerializeField] TextMeshProUGUI _pagesText;
        [SerializeField] Button _nextPageButton;
        [SerializeField] Button _previousPageButton;
        [SerializeField] Button _finishTutorialButton;

        public static bool isOpen, wasOpenThisFrame;

        private TutorialElement _tutorialData;
        private string[] _tutorialText;
        private int _currentPage;
        private int _maxPage;
        

        public void SetData(TutorialElement element)
        {
            _tutorialData = element;
            _currentPage = 0;
            _tutorialText = element.TutorialText;
            // _maxPage is the last index, so three strings give 2. A single string gives 0, which
            // shows only the finish button.
            _maxPage = _tutorialText.Length - 1;

            SetMainText();
            SetPagesText();
            SetButtonsStatus();

            // Needs an object tagged InputSystem carrying a RewiredEventSystem, which gives
            // controller focus to the window: next, or finish when there is only one page.
            GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>().SetSelectedGameObject((_maxPage > 0 ? _nextPageButton : _finishTutorialButton).gameObject);
            isOpen = true;
            wasOpenThisFrame = true;
        }

        public delegate void TutorialFinished();

        public TutorialFinished OnFinishedTutorial;

        /// <summary>
        /// Indexes by _currentPage, which NextPage and PreviousPage keep within 0.._maxPage.
        /// </summary>
        private void SetMainText() => _mainText.text = _tutorialText[_currentPage];

        private void SetPagesText()
        {
            if(_pagesText != null)
                _pagesText.text = (_currentPage + 1) + "/" + (_maxPage + 1);
        }

        public void NextPage()
        {
            if (_currentPage >= _maxPage)
                return;

            _currentPage += 1;
            SetMainText();
            SetPagesText();
            SetButtonsStatus();

        }

        public void PreviousPage()
        {  
            if (_currentPage <= 0)
                return;

            _currentPage -= 1;
            SetMainText();
            SetPagesText();
            SetButtonsStatus();

        }

        public void FinishTutorial()
        {
            // isOpen is cleared before listeners run, and the window is hidden after them.
            isOpen = false;
            StartCoroutine(MarkClosedAtEndOfFrame());
            OnFinishedTutorial?.Invoke();

            gameObject.SetActive(false);
        }

        private IEnumerator MarkClosedAtEndOfFrame()
        {
            yield return new WaitForEndOfFrame();
            wasOpenThisFrame = false;
        }

        private void OnDisable()
        {
            isOpen = false;
            wasOpenThisFrame = false;
        }

        private void SetButtonsStatus()
        {
            // For any page in range, exactly one of next and finish is visible.
            _nextPageButton.gameObject.SetActive(_currentPage < _maxPage);
            _previousPageButton.gameObject.SetActive(_currentPage > 0);
            _finishTutorialButton.gameObject.SetActive(_currentPage == _maxPage);

            // A controller's focus on a button hidden here moves to next, or to finish on the last
            // page.
            RewiredEventSystem eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            if (eventSystem.currentSelectedGameObject != null && !eventSystem.currentSelectedGameObject.activeSelf)
                eventSystem.SetSelectedGameObject((_currentPage < _maxPage ? _nextPageButton : _finishTutorialButton).gameObject);
        }
    }
}

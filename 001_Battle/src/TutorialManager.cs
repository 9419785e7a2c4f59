/*
 * Shows each TutorialElement carried by a drawn ball at most once per PlayerPrefs key, creating
 * the window from a prefab on first use. A ball's tutorial stops time, shows the fade panel and
 * sets _paused. The window's finish callback undoes all three.
 */
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    [SerializeField] Canvas _tutorialCanvas;
    [SerializeField] GameObject _tutorialWindowPrefab;
    [SerializeField] GameObject _fadePanel;

    private Tutorial.TutorialWindow _tutorialWindow;
    private bool _paused = false;
    
    /// <summary>
    /// LateUpdate copies _paused into this each frame, so readers during the next frame see the
    /// state from the end of the last one.
    /// </summary>
    public static bool WasPausedAtStartOfFrame { get; protected set; }
    
    private void OnEnable()
    {
        DeckManager.onBallDrawn += HandleBallDrawn;
    }

    //Resets the "paused at start of frame" at the end of the frame to override from peg hits
    private void LateUpdate()
    {
        WasPausedAtStartOfFrame = _paused;
    }

    public bool ShouldPopupTutorial(Tutorial.TutorialElement element)
    {
        // A tutorial that has already been shown returns false with no side effects.
        if (PlayerPrefs.HasKey(element.prefSaveKey)) return false;

        if (_tutorialWindow == null)
            _tutorialWindow = Instantiate(_tutorialWindowPrefab, _tutorialCanvas.transform)
                .GetComponent<Tutorial.TutorialWindow>();

        _tutorialWindow.SetData(element);
        _tutorialCanvas.gameObject.SetActive(true);
        _tutorialWindow.gameObject.SetActive(true);
        // HandleTutorialFinished removes this handler again, so repeated popups do not stack
        // subscriptions on the reused window.
        _tutorialWindow.OnFinishedTutorial += HandleTutorialFinished;

        // The key is written when the tutorial opens, so it counts as seen even if it is never
        // finished.
        PlayerPrefs.SetInt(element.prefSaveKey, 1);
        return true;
    }

    private void HandleBallDrawn(GameObject ball)
    {
        Tutorial.TutorialElement el = ball.GetComponent<Tutorial.TutorialElement>();
        if(el != null && ShouldPopupTutorial(el))
        {
            Time.timeScale = 0;
            _paused = true;
            _fadePanel.SetActive(true);
        }
    }

    private void HandleTutorialFinished()
    {
        Time.timeScale = 1;
        _paused = false;
        _fadePanel.SetActive(false);

        _tutorialWindow.OnFinishedTutorial -= HandleTutorialFinished;
    }

    private void OnDisable()
    {
        DeckManager.onBallDrawn -= HandleBallDrawn;
    }
}

/*
 * Leaves a battle: each method first kills all running DOTween tweens, then a win hands off to the
 * scene's MapController and a loss loads the scene named by LoseScene.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Worldmap;

public class LoadEndScenes : MonoBehaviour
{
    public string WinScene = "WinScene";
    public string LoseScene = "LoseScene";

    public void LoadWinScene()
    {
        DOTween.Clear(false);
        FindObjectOfType<MapController>().ProceedAfterBattle();
    }
    
    public void LoadLoseScene()
    {
        DOTween.Clear(false);
        SceneManager.LoadScene(LoseScene);
    }
}

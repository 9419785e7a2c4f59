/*
 * When enabled, decides whether the current scene ends the demo or leads into a full-game map. It
 * looks up the build scene after the active one in BuildScenes.Records. If that scene is in
 * _mapNames, the release canvas is shown. Otherwise, or when no scene follows, the demo canvas is
 * shown and a save deletion is requested.
 */
using System;
using System.Collections.Generic;
using RuntimeBuildscenes;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DemoEndingManager : MonoBehaviour
{
    public GameObject DemoCanvas;
    public GameObject ReleaseCanvas;

    /// <summary>
    /// Matched by exact, case-sensitive name through List.Contains.
    /// </summary>
    private static readonly List<string> _mapNames = new List<string>
    {
        "ForestMap",
        "CastleMap",
        "MinesMap"
    };

    void OnEnable()
    {
        int currentIndex = SceneManager.GetActiveScene().buildIndex;
        // No build scene after this one: the demo ends.
        if (currentIndex + 1 >= SceneManager.sceneCountInBuildSettings)
        {
            SetUpDemo();
        }
        else
        {
            string nextScene = BuildScenes.Records[currentIndex + 1].Name;
            if (_mapNames.Contains(nextScene))
            {
                SetUpRelease();
            }
            else
            {
                SetUpDemo();
            }
        }
    }

    void SetUpDemo()
    {
        DemoCanvas.SetActive(true);
        ReleaseCanvas.SetActive(false);
        SaveManager.RequestDelete();
    }

    void SetUpRelease()
    {
        if (DemoCanvas != null)
        {
            DemoCanvas.SetActive(false);
        }
        if (ReleaseCanvas != null)
        {
            ReleaseCanvas.SetActive(true);
        }
    }
}

/*
 * Serializable group of one tab's button, background images and content object.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Tab
{
    public Button TabButton;
    public Image TabBackground;
    public Image TabContentBackground;
    public GameObject TabContent;
}

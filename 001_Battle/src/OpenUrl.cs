/*
 * Opens url in the Steam overlay browser and falls back to the system browser if the Steam call
 * throws any exception.
 */
using Steamworks;
using UnityEngine;

public class OpenUrl : MonoBehaviour
{

    public string url;
    public void Open()
    {
        try
        {
            SteamFriends.ActivateGameOverlayToWebPage(url);
        }
        catch (System.Exception)
        {
            Application.OpenURL(url);
        }
    }
}

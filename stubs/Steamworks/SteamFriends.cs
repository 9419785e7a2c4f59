// Stand-in for Steamworks.NET's SteamFriends: no Steam client runs here, so overlay calls fail as they do without one.
using System;

namespace Steamworks
{
    public static class SteamFriends
    {
        public static void ActivateGameOverlayToWebPage(string pchURL)
        {
            throw new InvalidOperationException("Steam is not running");
        }
    }
}

// The debug helpers: a debug build starts a battle without a run from the debug deck; the debug menu and the peg boundaries switch themselves off when the game runs.
using Host;
using PeglinDebug;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class DebugTests : GameTest
    {
        [Fact]
        public void ADebugBuildFightsWithTheDebugDeck()
        {
            Debug.isDebugBuild = true;
            try
            {
                Start();
                Session.Wait(0.5f);
                Assert.Null(Session.Find("DebugMenu"));
                SceneManager.LoadNow("Battle");
                Session.Wait(3f);
                Assert.True(Object.FindObjectOfType<BattleController>().pachinkoBall.GetComponent<PachinkoBall>().IsAiming());
                Assert.False(Object.FindObjectOfType<DebugDisplayPegBoundaries>().enabled);
                Assert.Empty(Debug.Errors);
            }
            finally
            {
                Debug.isDebugBuild = false;
            }
        }
    }
}

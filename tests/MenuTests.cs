// The boot scene and the main menu: the persistent managers, play (new run, or continue / start over when a
// save exists), class and Cruciball level, how to play, the orb drop and quit.
using System.Linq;
using Cruciball;
using Host;
using Peglin.Achievements;
using Rewired.Integration.UnityUI;
using Peglin.ClassSystem;
using Saving;
using TMPro;
using ToolBox.Serialization;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Worldmap;
using Xunit;

namespace Tests
{
    public class MenuTests : GameTest
    {
        /// <summary>
        /// Starts the game and waits for the boot scene to hand over, failing early if the menu is
        /// not active.
        /// </summary>
        private void StartAtMenu()
        {
            Start();
            Session.Wait(0.1f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Throws if no such object is shown, since Find then returns null, so it doubles as a
        /// check that the label exists.
        /// </summary>
        private static string Text(string name) => Session.Find(name).GetComponent<TMP_Text>().text;

        /// <summary>A saved run, with the save version that the menu's SaveManager checks first.</summary>
        private void SaveRun()
        {
            Assert.NotNull(SaveManager.Instance);
            new MapControllerSaveData("ForestMap", MapControllerSaveData.STARTING_NODE, 0, 0, 0, 0, 0).Save();
            // SaveFile writes the pending data out, so the menu started next finds the saved run.
            DataSerializer.SaveFile();
        }

        [Fact]
        public void BootManagersComeUpOnceAndStayAcrossLoads()
        {
            StartAtMenu();
            System.Type[] types = { typeof(SettingsManager), typeof(BGMController), typeof(TimescaleManager), typeof(AchievementManager),
                typeof(ControllerInputManager), typeof(RewiredEventSystem) };
            // Single fails if a type has none or more than one instance, so this checks that each
            // manager exists exactly once.
            Object[] managers = types.Select(t => Object.FindObjectsOfType(t).Single()).ToArray();
            // Menu music is expected to be playing on the map audio source.
            Assert.Equal(GameAssets.Current.MenuMusic, BGMController.instance.mapAudioSource.clip);

            // Reloading the menu scene must not create second copies.
            SceneManager.LoadScene("MainMenu");
            Session.Wait(0.1f);

            // Compared in type order against the first instances, so the same objects, not
            // replacements, have to survive the load.
            Assert.Equal(managers, types.Select(t => Object.FindObjectsOfType(t).Single()));
            // The event system is expected on the object tagged InputSystem.
            Assert.Same(managers[5], GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>());
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void PlayPicksAClassAndStartsANewRun()
        {
            StartAtMenu();
            Session.Click("PlayButton");
            // Waits out the panel change before looking for panels.
            Session.Wait(0.7f);
            Assert.Null(Session.Find("MainPanel"));
            Assert.NotNull(Session.Find("CharacterSelectPanel"));

            Session.Click("NextClass");
            // From the default class one step right is Balladin, and the class is set on the
            // Cruciball manager at once.
            Assert.Equal("Balladin", Text("ClassName"));
            Assert.Equal(Class.Balladin, GameAssets.Current.Cruciball.currentClass);
            Session.Click("StartRunButton");
            Session.Wait(0.1f);

            Assert.Equal("PostMainMenu", SceneManager.GetActiveScene().name);
            // Starting the run leaves the menu for PostMainMenu with the new-game flag set.
            Assert.True(GameAssets.Current.LoadMap.NewGame);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void ASavedRunCanBeDeletedToStartOver()
        {
            SaveRun();
            StartAtMenu();
            Session.Click("PlayButton");
            // With a save, Play first asks to continue; declining asks whether to start over.
            Assert.Equal("Continue your saved run?", Text("ModalMessage"));
            Session.Click("ModalNo");
            Assert.Equal("Start a new run? The saved run will be deleted.", Text("ModalMessage"));
            Session.Click("ModalYes");
            Session.Wait(0.7f);
            // Agreeing opens class selection but leaves the save in place.
            Assert.True(DataSerializer.HasKey("MapController"));

            Session.Click("StartRunButton");
            Session.Wait(0.1f);

            // The save is deleted only when the new run is actually started.
            Assert.False(DataSerializer.HasKey("MapController"));
            Assert.Equal("PostMainMenu", SceneManager.GetActiveScene().name);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void ASavedRunIsContinuedOrKept()
        {
            SaveRun();
            StartAtMenu();
            Session.Click("PlayButton");
            Session.Click("ModalNo");
            // Declining both questions returns to the main panel and removes the modal.
            Session.Click("ModalNo");
            Session.Wait(1f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.NotNull(Session.Find("MainPanel"));
            Assert.Null(Session.Find("ModalPanel(Clone)"));

            Session.Click("PlayButton");
            // Accepting to continue loads straight away, with no wait, and points the loader at
            // the saved map.
            Session.Click("ModalYes");

            LoadMapData loadMap = GameAssets.Current.LoadMap;
            Assert.True(loadMap.ContinueGame && !loadMap.NewGame);
            Assert.Equal("ForestMap", loadMap.SceneToLoad);
            Assert.Equal("PostMainMenu", SceneManager.GetActiveScene().name);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void RestartOnClickOffersTheSameFlow()
        {
            SaveRun();
            StartAtMenu();
            // Built inactive, as a scene is: the fields are set before Awake.
            GameObject canvas = Ui.Canvas("EndScreen");
            canvas.SetActive(false);
            Button restart = Ui.Button("RestartButton", canvas.transform, "Restart");
            // The click is routed to the component's ButtonClicked, given the same loader and
            // modal prefab that the menu uses.
            Ui.OnClick(restart, Make.Add<RestartOnClick>(restart.gameObject, "LoadMap", GameAssets.Current.LoadMap,
                "_modalPanelPrefab", GameAssets.Current.ModalPanelPrefab), "ButtonClicked");
            canvas.SetActive(true);

            Session.Click("RestartButton");
            Session.Click("ModalNo");
            // The same No then Yes as the menu's start-over path, but here the new run starts
            // directly, with no class selection.
            Session.Click("ModalYes");
            Session.Wait(0.1f);

            Assert.False(DataSerializer.HasKey("MapController"));
            Assert.True(GameAssets.Current.LoadMap.NewGame);
            Assert.Equal("PostMainMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void CruciballLevelsFollowTheClassesUnlocks()
        {
            // Written when Peglin was the only class.
            Start();
            // The first session is only there to write this save; the second start boots the menu
            // that reads it.
            new PersistentSaveData(new[] { 2 }).Save();
            DataSerializer.SaveFile();
            Start();
            try
            {
                Session.Wait(0.1f);
                Session.Click("PlayButton");
                Session.Wait(0.7f);
                CruciballManager cruciball = GameAssets.Current.Cruciball;
                Assert.Equal("3. Enemies have more health.", Text("CruciballLevel"));
                Session.Click("RaiseCruciball");
                Assert.Equal(1, cruciball.currentCruciballLevel);
                Session.Click("LowerCruciball");
                Assert.Equal(3, cruciball.currentCruciballLevel);

                Session.Click("NextClass");
                // After switching class the level is 0 and the toggle's button is disabled; coming
                // back to Peglin keeps 0 until the toggle is clicked.
                Assert.Equal(0, cruciball.currentCruciballLevel);
                Assert.False(Session.Find("CruciballToggle").GetComponent<Button>().enabled);
                Session.Click("PreviousClass");
                Assert.Equal(0, cruciball.currentCruciballLevel);
                Session.Click("CruciballToggle");
                Assert.Equal(1, cruciball.currentCruciballLevel);
                Assert.Equal(Class.Peglin, cruciball.currentClass);
                Assert.Empty(Debug.Errors);
            }
            finally
            {
                // Peglin's entry is reset on the shared PersistentPlayerData instance, so this
                // test's unlock does not reach later tests.
                PersistentPlayerData.Instance.CruciballLevels[Class.Peglin] = -1;
            }
        }

        [Fact]
        public void CharactersDropRealOrbsOntoThePegField()
        {
            StartAtMenu();
            Session.Wait(1f);
            PachinkoBall orb = Object.FindObjectOfType<PachinkoBall>();
            // The falling orb is a clone of one of the game's orbs, moving downwards.
            Assert.Contains(GameAssets.Current.Orbs, o => orb.name == o.name + "(Clone)");
            Assert.True(orb.GetComponent<Rigidbody2D>().velocity.y < 0f);
            Assert.Equal(2, Object.FindObjectsOfType<Peg>().Count(p => p.pegType == Peg.PegType.RESET));
            // The field spaces its pegs at least its spawn radius (1) apart.
            Vector2[] pegs = Object.FindObjectsOfType<Peg>().Select(p => (Vector2)p.transform.position).ToArray();
            Assert.DoesNotContain(pegs, p => pegs.Any(q => q != p && Vector2.Distance(p, q) < 1f));

            // After the orb reaches the kill zone, two orbs are expected 1.5 seconds later.
            Session.Run("hit KillZone");
            Session.Wait(1.5f);

            Assert.Equal(2, Object.FindObjectsOfType<PachinkoBall>().Length);

            // A walk asked for mid-drop follows the drop once; a later drop does not repeat it.
            PeglinUI.MainMenu.CharacterSelectPeglin peglin = Object.FindObjectsOfType<PeglinUI.MainMenu.CharacterSelectPeglin>()[0];
            peglin.PlayDropOrbAnim();
            peglin.MoveToPoint(new Vector2(-8f, 0f));
            Session.Wait(4f);
            peglin.MoveToPoint(new Vector2(8f, 0f));
            Session.Wait(5f);
            float x = peglin.transform.position.x;
            peglin.PlayDropOrbAnim();
            Session.Wait(1f);
            // The orb drop requested after the walks does not move the character, so x stays where
            // the second walk left it.
            Assert.Equal(x, peglin.transform.position.x);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void HowToPlayPagesAndQuit()
        {
            StartAtMenu();
            Session.Click("HowToPlayButton");
            Assert.Equal("1/4", Text("PageNumber"));
            Assert.Null(Session.Find("PreviousPage"));
            Session.Click("NextPage");
            Session.Click("NextPage");
            // Two Next clicks from page 1 give 3/4, and Previous then steps back to 2/4.
            Assert.Equal("3/4", Text("PageNumber"));
            Assert.NotNull(Session.Find("HowToPlayPage3"));
            Session.Click("PreviousPage");
            Assert.Equal("2/4", Text("PageNumber"));
            Session.Click("CloseHowToPlay");
            Assert.Null(Session.Find("HowToPlay"));

            Session.Click("QuitButton");
            Assert.True(Application.QuitRequested);
            Assert.Empty(Debug.Errors);
        }
    }
}

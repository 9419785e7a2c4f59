// The boot scene and the main menu.
using Battle.PegBehaviour;
using Peglin.Achievements;
using PeglinUI;
using PeglinUI.MainMenu;
using PeglinUI.MainMenu.Cruciball;
using PeglinUtils;
using Rewired.Integration.UnityUI;
using TMPro;
using UI;
using UI.ControllerSupport;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    internal static partial class Scenes
    {
        /// <summary>Build index 0: the initialise scene. Its MainMenuInit loads the main menu; the managers here keep
        /// themselves (or, for the input object, Rewired's input manager keeps it) across every later load.</summary>
        private static void Boot()
        {
            GameAssets assets = GameAssets.Current;
            // One tagged object holds the whole input stack: Rewired's InputManager, its event
            // system and both controller components all sit on it.
            GameObject input = Make.Go("InputSystem", tag: "InputSystem");
            Make.Add<Rewired.InputManager>(input);
            Make.Add<RewiredEventSystem>(input);
            Make.Add<ControllerMenuHookup>(input);
            Make.Add<ControllerInputManager>(input);
            Make.Add<SettingsManager>(Make.Go("SettingsManager"));
            GameObject music = Make.Go("BGMController");
            // The music controller gets two separate AudioSources, one for the map and one for
            // battle, plus both mixers, and starts with the menu track.
            Make.Add<BGMController>(music, "track", assets.MenuMusic, "mapAudioSource", Make.Add<AudioSource>(music),
                "battleAudioSource", music.AddComponent<AudioSource>(), "_bgmMixer", assets.BgmMixer, "_sfxMixer", assets.SfxMixer);
            // The UI sound player is parented under the music object rather than made a root
            // object, so it shares that object's lifetime.
            UiAudio(music.transform);
            Make.Add<AchievementManager>(Make.Go("AchievementManager"));
            Make.Add<TimescaleManager>(Make.Go("TimescaleManager"));
            Make.Add<MainMenuInit>(Make.Go("MainMenuInit"));
        }

        /// <summary>
        /// Builds the main menu: camera, menu music, removal of objects left from a run, the
        /// character parade, the canvas with its main and class-select panels, and the world-space
        /// orb drop.
        /// </summary>
        private static void MainMenu()
        {
            GameAssets assets = GameAssets.Current;
            GameObject camera = Make.Go("Main Camera", tag: "MainCamera");
            // The camera sits at z -10, in front of the menu's objects at z 0; orthographic size 7
            // is half the view height, so 14 world units.
            camera.transform.position = new Vector3(0f, 0f, -10f);
            Make.Add<Camera>(camera, "orthographicSize", 7f);
            Make.Add<LoadMainMenuBGM>(Make.Go("MainMenuBGM"), "MainMenuBGM", assets.MenuMusic);
            // Leftovers from an earlier run are cleared here: the map controller, and every object
            // tagged PersistentUI.
            Make.Add<DestroyMapController>(Make.Go("DestroyMapController"));
            Make.Add<DestroyObjectsWithTag>(Make.Go("DestroyPersistentUI"), "tagToDestroy", "PersistentUI");
            Make.Add<DisplayManager>(Make.Go("DisplayManager"));

            // The characters stroll above the peg field and drop orbs into it; one of them is the class picked.
            CharacterSelectController characters = Make.Add<CharacterSelectController>(Make.Go("Characters", null, new Vector3(-3f, 4.5f, 0f)),
                "characterSelectPrefabs", assets.CharacterSelectPrefabs);

            GameObject canvas = Ui.Canvas("MainMenuCanvas");
            Make.Add<RewiredEventFinder>(canvas);
            // Quit is the pause menu's, serving here as a sub-menu (its panel shows when the game loses focus).
            PauseMenu quit = PauseMenu(canvas.transform, true);
            Ui.Panel("DebugMenu", canvas.transform).AddComponent<Peglin.Demo.DebugMenu>();

            // Both panels get a CanvasGroup because PlayButton takes the two groups. The select
            // panel starts inactive (the third argument false).
            GameObject main = Ui.Panel("MainPanel", canvas.transform, canvasGroup: true);
            GameObject select = Ui.Panel("CharacterSelectPanel", canvas.transform, false, true);
            Button play = Ui.Button("PlayButton", main.transform, "Play");
            PlayButton playButton = Make.Add<PlayButton>(play.gameObject, "LoadMap", assets.LoadMap, "_modalPanelPrefab", assets.ModalPanelPrefab,
                "_mainCanvasGroup", main.GetComponent<CanvasGroup>(), "_characterSelectGroup", select.GetComponent<CanvasGroup>());
            // PlayButton lives on the Play button itself, and the click is wired to its
            // ButtonClicked.
            Ui.OnClick(play, playButton, "ButtonClicked");
            play.gameObject.AddComponent<EnsureButtonSelectable>();
            GameObject options = Options(canvas.transform);
            Ui.Button("OptionsButton", main.transform, "Options", options, "SetActive", true);
            HowToPlayController howToPlay = HowToPlay(canvas.transform);
            Ui.Button("HowToPlayButton", main.transform, "How to Play", howToPlay, "ShowModal");
            Ui.Button("QuitButton", main.transform, "Quit", quit, "QuitToDesktop");
            // This runs after the four main buttons exist, so Play, Options, How to Play and Quit
            // get click and hover sounds. The class-select buttons are made later under another
            // panel and get none.
            foreach (Button b in main.GetComponentsInChildren<Button>()) Sounds(b);

            // ClassSelect needs the characters for the arrows and the wheel, and playButton for
            // Start and Back.
            ClassSelect(select.transform, characters, playButton);

            MainMenuOrbDrop();
        }

        /// <summary>The class picker, the Cruciball level wheel for the picked class, start and back.</summary>
        private static void ClassSelect(Transform panel, CharacterSelectController characters, PlayButton playButton)
        {
            GameObject picker = Ui.Panel("ClassPicker", panel);
            // A plain Selectable lets the picker panel be selected as one item, with its arrow
            // buttons inside it.
            picker.AddComponent<Selectable>();
            picker.AddComponent<EnsureButtonSelectable>();
            Make.Add<ArrowSelection>(picker, "_characterSelectController", characters,
                "_leftArrow", Ui.Button("PreviousClass", picker.transform, "<"), "_rightArrow", Ui.Button("NextClass", picker.transform, ">"),
                "_selectionText", Ui.Text("ClassName", picker.transform, characters.characterSelectPrefabs[0].characterClass.ToString()));

            GameObject wheel = Ui.Panel("CruciballWheel", panel, canvasGroup: true);
            // Seven slice images, named Slice1 to Slice7 (i + 1 so the names start at 1), are
            // handed to the selector as one array.
            Image[] slices = new Image[7];
            for (int i = 0; i < slices.Length; i++) slices[i] = Ui.Image("Slice" + (i + 1), wheel.transform);
            CruciballLevelSelector selector = Make.Add<CruciballLevelSelector>(wheel, "cruciballManager", GameAssets.Current.Cruciball,
                "characterSelectController", characters, "cruciballToggleButton", Ui.Button("CruciballToggle", panel, "Cruciball"),
                "currentLevelDescText", Ui.Text("CruciballLevel", wheel.transform), "lowerLevelButton", Ui.Button("LowerCruciball", wheel.transform, "-"),
                "raiseLevelButton", Ui.Button("RaiseCruciball", wheel.transform, "+"), "cruciballCompletedSlices", slices,
                "cruciballDescriptionKeys", GameAssets.CruciballKeys);
            // The button fields are read back from the selector after Make.Add has set them, then
            // wired to its methods.
            Ui.OnClick(selector.cruciballToggleButton, selector, "ToggleCruciballActive");
            Ui.OnClick(selector.lowerLevelButton, selector, "LowerCruciballLevel");
            Ui.OnClick(selector.raiseLevelButton, selector, "RaiseCruciballLevel");
            // At start only the Cruciball toggle shows; it is parented to the panel, not the
            // wheel, while the lower and raise buttons start hidden.
            selector.lowerLevelButton.gameObject.SetActive(false);
            selector.raiseLevelButton.gameObject.SetActive(false);

            // Start and Back both call into the same PlayButton that opened this panel.
            Ui.Button("StartRunButton", panel, "Start", playButton, "ConfirmRunConfigAndStartGame");
            Ui.Button("BackButton", panel, "Back", playButton, "ReturnFromCharacterSelect");
        }

        /// <summary>
        /// Builds the hidden How to Play modal: one text page per line of texts, a page number,
        /// previous, next and close buttons; the main menu's button calls ShowModal on the returned
        /// controller.
        /// </summary>
        private static HowToPlayController HowToPlay(Transform canvas)
        {
            GameObject container = Ui.Panel("HowToPlay", canvas, false);
            string[] texts =
            {
                "Aim and fire your orb into the pegs.", "Every peg it hits adds to its damage.",
                "Crit pegs multiply the damage; refresh pegs restore the board.", "Beat the enemies before they reach you."
            };
            // The pages array follows texts, so adding a line adds a page, named HowToPlayPage1,
            // HowToPlayPage2 and so on.
            GameObject[] pages = new GameObject[texts.Length];
            for (int i = 0; i < pages.Length; i++) pages[i] = Ui.Text("HowToPlayPage" + (i + 1), container.transform, texts[i]).gameObject;
            HowToPlayController controller = Make.Add<HowToPlayController>(container, "howToPlayContainer", container, "pages", pages,
                "pageText", Ui.Text("PageNumber", container.transform));
            // The previous and next buttons are set after Make.Add because their click target is
            // the controller, which has to exist first.
            controller.prevButton = Ui.Button("PreviousPage", container.transform, "<", controller, "PrevButtonClicked").gameObject;
            controller.nextButton = Ui.Button("NextPage", container.transform, ">", controller, "NextButtonClicked").gameObject;
            Ui.Button("CloseHowToPlay", container.transform, "Close", controller, "CloseModal");
            return controller;
        }

        /// <summary>The options: each control is wired to its settings component; Accept and Cancel also close the panel.</summary>
        private static GameObject Options(Transform canvas)
        {
            // The panel starts inactive; callers show it by wiring a button to SetActive(true) on
            // the returned object.
            GameObject panel = Ui.Panel("OptionsPanel", canvas, false);

            // The frame-rate slider comes first: enabling it sets the v-sync toggle, whose change it handles.
            Slider fps = Ui.Slider("FPSSlider", panel.transform, 30f, 60f, 60f, true);
            Toggle vsync = Ui.Toggle("VsyncToggle", panel.transform, "V-Sync");
            Make.Add<VsyncToggle>(vsync.gameObject);
            // FPSSlider keeps a reference to the v-sync toggle, and the next two wires send both
            // controls' changes to it.
            FPSSlider fpsSlider = Make.Add<FPSSlider>(fps.gameObject, "MaxFPSText", Ui.Text("MaxFPS", fps.transform), "CurrentFPSText", Ui.Text("CurrentFPS", fps.transform),
                "VsyncToggle", vsync);
            Make.Wire(vsync.onValueChanged, fpsSlider, "ToggleVsync");
            Make.Wire(fps.onValueChanged, fpsSlider, "UpdateTargetFramerate");

            // Screenshake runs from 0 to 1 and starts at 0.8.
            Slider shake = Ui.Slider("ScreenshakeSlider", panel.transform, 0f, 1f, 0.8f);
            Make.Add<ScreenshakeSlider>(shake.gameObject, "CurrentValueText", Ui.Text("ScreenshakeValue", shake.transform));

            GameObject resolution = Ui.Panel("Resolution", panel.transform);
            ResolutionModeEnumerator resolutions = Make.Add<ResolutionModeEnumerator>(resolution, "_label", Ui.Text("ResolutionLabel", resolution.transform),
                "_previousButton", Ui.Button("PreviousResolution", resolution.transform, "<"), "_nextButton", Ui.Button("NextResolution", resolution.transform, ">"));
            GameObject screenMode = Ui.Panel("ScreenMode", panel.transform);
            // One ToggleGroup holds both mode toggles, so at most one of Fullscreen and Windowed
            // is on at a time. Each toggle carries its FullScreenMode and the shared resolution
            // enumerator.
            ToggleGroup modes = screenMode.AddComponent<ToggleGroup>();
            Make.Add<ScreenModeToggle>(Make.Set(Ui.Toggle("FullscreenToggle", screenMode.transform, "Fullscreen"), "group", modes).gameObject,
                "ScreenMode", FullScreenMode.FullScreenWindow, "ResolutionModeEnumerator", resolutions);
            Make.Add<ScreenModeToggle>(Make.Set(Ui.Toggle("WindowedToggle", screenMode.transform, "Windowed"), "group", modes).gameObject,
                "ScreenMode", FullScreenMode.Windowed, "ResolutionModeEnumerator", resolutions);

            GameObject language = Ui.Panel("Language", panel.transform);
            // As with the class picker, a plain Selectable makes the language row selectable as a
            // whole.
            language.AddComponent<Selectable>();
            LanguageSelect languageSelect = Make.Add<LanguageSelect>(language, "languageText", Ui.Text("LanguageName", language.transform),
                "warningText", Ui.Text("LanguageWarning", language.transform, "This translation is not complete yet."));
            Ui.Button("PreviousLanguage", language.transform, "<", languageSelect, "PrevLanguage");
            Ui.Button("NextLanguage", language.transform, ">", languageSelect, "NextLanguage");

            Toggle clickToAim = Ui.Toggle("ClickToAimToggle", panel.transform, "Click to aim");
            // The ClickToAimToggle component is added in the same call that wires the toggle's
            // change to it.
            Ui.OnChanged(clickToAim.onValueChanged, Make.Add<ClickToAimToggle>(clickToAim.gameObject), "ToggleClickToAim");

            // A controller's selection of the first or last option scrolls the list to its top or bottom.
            Make.Add<ScrollOnSelect>(fps.gameObject, "ScrollValue", 1);
            Make.Add<ScrollOnSelect>(clickToAim.gameObject, "ScrollValue", 0);
            // The ScrollRect gets only a vertical scrollbar, built from a panel made here.
            Make.Add<ScrollRect>(panel, "m_VerticalScrollbar", Ui.Panel("OptionsScrollbar", panel.transform).AddComponent<Scrollbar>());
            // Accept and Cancel both deactivate the panel on click; Apply is handed to
            // OptionsPanel with no click target set here.
            Make.Add<OptionsPanel>(panel, "ApplyButton", Ui.Button("ApplyButton", panel.transform, "Apply"),
                "AcceptButton", Ui.Button("AcceptButton", panel.transform, "Accept", panel, "SetActive", false),
                "CancelButton", Ui.Button("CancelButton", panel.transform, "Cancel", panel, "SetActive", false));
            return panel;
        }

        /// <summary>The decorative orb drop: a random peg field under the characters, real orbs from the menu's pool, a kill zone below.</summary>
        private static void MainMenuOrbDrop()
        {
            GameAssets assets = GameAssets.Current;
            // The peg field sits at y -1 under a MenuPegBoard root, below the characters at y 4.5.
            GameObject field = Make.Go("RandomPegField", Make.Go("MenuPegBoard").transform, new Vector3(0f, -1f, 0f));
            Make.Add<SpriteRenderer>(field, "sprite", Art.Sprite("peg_field", 10f, 4f));
            // A single prefab with ratio 1 means every spawned peg is the regular peg.
            RandomPegField pegs = Make.Add<RandomPegField>(field, "pegPrefabs", new[] { assets.RegularPeg.GetComponent<Peg>() }, "pegTypeSpawnRatio", new[] { 1f },
                "spawnObjectRadius", 1f);
            // The orb dropper is given the menu's own orb pool and the one peg field just made.
            Make.Add<MainMenuRandomOrbDrop>(Make.Go("MainMenuOrbDrop", null, new Vector3(0f, -6f, 0f)), "availableOrbs", assets.MenuOrbPool,
                "_pegFields", new[] { pegs });
            // The kill zone is a 20 by 1 trigger at y -6, the same height as the dropper object,
            // and carries a Destroyer.
            GameObject killZone = Make.Go("KillZone", null, new Vector3(0f, -6f, 0f));
            Make.Add<BoxCollider2D>(killZone, "isTrigger", true, "size", new Vector2(20f, 1f));
            killZone.AddComponent<Destroyer>();
        }
    }
}

// The run's scenes: the new-run scene, the world maps, the act transitions and the end screens.
using System.Collections.Generic;
using LORVENEX.Scenarios;
using Map.MinimapView;
using PeglinUI;
using UI.ControllerSupport;
using UnityEngine;
using UnityEngine.UI;
using Worldmap;

namespace Host
{
    internal static partial class Scenes
    {
        /// <summary>GameInit starts the run: the three-relic choice (or skip) on the run HUD, then the map.</summary>
        private static void PostMainMenu()
        {
            GameAssets a = GameAssets.Current;
            Make.Go("Main Camera", null, "MainCamera").AddComponent<Camera>();
            GameObject hud = Ui.Canvas("PersistentUI", null, "PersistentUI");
            hud.AddComponent<CanvasGroup>();
            // The relic tooltip and relic bar are built under the run HUD, so they live and die
            // with it.
            RelicBar(hud.transform);
            // The run HUD stays for the whole run; the menu and end screens destroy it by its tag.
            Object.DontDestroyOnLoad(hud);

            // The relic-choice canvas starts at alpha 0. Session.Show's visibility check hides all
            // of its controls until something raises that alpha. GameInit receives this canvas
            // below as _chooseRelicCanvas.
            GameObject choose = Ui.Canvas("ChooseRelicCanvas");
            choose.AddComponent<CanvasGroup>().alpha = 0f;
            Ui.Text("Title", choose.transform, "Choose a relic");
            // GameInit is created before the relic buttons because each button's onClick is wired
            // to it.
            GameInit init = Make.Add<GameInit>(Make.Go("GameInit"));
            RelicIcon[] icons = new RelicIcon[3];
            // The icons array has three entries, so three choice buttons are built (Relic0 to
            // Relic2). Each calls init.ChooseRelic with its own index: clicking Relic1 calls
            // ChooseRelic(1). The same array reaches GameInit as _chooseRelicIcons.
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i] = Ui.Button("Relic" + i, choose.transform, null, init, "ChooseRelic", i).gameObject.AddComponent<RelicIcon>();
                icons[i].gameObject.AddComponent<UI.RelicButtonHandleInput>();
            }
            // The Skip button calls init.SkipRelic with no argument.
            Ui.Button("SkipRelic", choose.transform, "Skip", init, "SkipRelic");
            icons[0].gameObject.AddComponent<EnsureButtonSelectable>();
            // Make.Set takes field-name and value pairs. LoadData gets the same a.LoadMap object
            // that the maps' MapController and every RestartOnClick receive.
            Make.Set(init, "playerHealth", a.PlayerHealth, "maxPlayerHealth", a.PlayerMaxHealth, "_cruciballManager", a.Cruciball,
                "_initialDeck", a.StartingDeck, "_deckManager", a.Deck, "_relicManager", a.Relics,
                "_chooseRelicCanvas", choose, "_chooseRelicIcons", icons, "LoadData", a.LoadMap);
        }

        /// <summary>The relic bar of the run HUD, with the tooltip its icons (and the relic choice) show.</summary>
        private static void RelicBar(Transform parent)
        {
            // The tooltip panel is built inactive. It gets a plain header text and a localized
            // description whose term starts empty.
            RelicTooltip tooltip = Ui.Panel("RelicTooltip", parent, false).AddComponent<RelicTooltip>();
            tooltip.headerText = Ui.Text("Header", tooltip.transform);
            tooltip.descriptionText = Ui.Term("Description", tooltip.transform, "");
            GameAssets.Current.Keywords(tooltip.transform);
            GameObject bar = Ui.Panel("RelicBar", parent);
            bar.AddComponent<AudioSource>();
            // The relic bar's RelicUI gets the icon prefabs and the tooltip built just above.
            RelicUI relics = Make.Add<RelicUI>(bar, "relicIconPrefab", GameAssets.Current.RelicIcon, "clockIconPrefab", GameAssets.Current.ClockIcon, "relicTooltip", tooltip);
            // A scene's own bar (for starting the scene alone) gives way to the run HUD's.
            Make.Add<PeglinUtils.DestroyObjectIfDuplicateBehaviorExists>(bar, "TargetType", relics);
        }

        /// <summary>
        /// The act index is 0 for the forest, 1 for the castle and 2 for the mines. It selects
        /// a.Backgrounds and a.BossBattles entries, and MapController.Act stores it plus one.
        /// </summary>
        private static void ForestMap() => Map("ForestMap", 0);

        private static void CastleMap() => Map("CastleMap", 1);

        private static void MinesMap() => Map("MinesMap", 2);

        /// <summary>
        /// An act's map: the persistent MapController with the map player (child 0), the nodes from the root
        /// at the top down to the boss, and the map preview; the scene's camera, curtain, music and map button.
        /// </summary>
        private static void Map(string scene, int act)
        {
            GameAssets a = GameAssets.Current;
            GameObject root = Make.Go("MapController", null, "MapController");
            // The map player is created before any node so it is child 0 of the root. It starts at
            // y 2, just above the root node at y 0.
            GameObject player = Make.Go("MapPlayer", root.transform, new Vector3(0f, 2f, 0f));
            player.tag = "Player";
            player.AddComponent<SpriteRenderer>().sprite = Art.Sprite("map_player");
            // The player's animator has a bool state named "moving".
            player.AddComponent<Animator>().runtimeAnimatorController = Art.Controller("MapPlayer").BoolState("moving");

            // Room type, children (left, [middle,] right) and place of each node.
            (RoomType type, int[] children, float x, float y)[] layout =
            {
                (RoomType.BATTLE, new[] { 1, 2, 3 }, 0f, 0f),
                (RoomType.UNKNOWN, new[] { 4 }, -3f, -3f),
                (RoomType.SCENARIO, new[] { 4, 5 }, 0f, -3f),
                (RoomType.TREASURE, new[] { 5 }, 3f, -3f),
                (RoomType.MINI_BOSS, new[] { 6 }, -1.5f, -6f),
                (RoomType.PEG_MINIGAME, new[] { 6 }, 1.5f, -6f),
                (RoomType.BOSS, new int[0], 0f, -9f)
            };
            // One seven-colour array is built once and passed to every node as _stateColours.
            Color[] stateColours = { Color.clear, Color.grey, Color.white, Color.yellow, Color.white, new Color(0.8f, 0.8f, 0.8f), Color.grey };
            MapNode[] nodes = new MapNode[layout.Length];
            for (int i = 0; i < layout.Length; i++)
            {
                // Node names carry the scene as a prefix, such as "ForestMap-Node_3". This keeps
                // node names distinct when Session.Find looks objects up by name.
                GameObject go = Make.Go(scene + "-Node_" + i, root.transform, new Vector3(layout[i].x, layout[i].y, 0f));
                go.AddComponent<SpriteRenderer>().sprite = Art.Sprite("node_frame");
                List<GameObject> icons = new List<GameObject>();
                // The loop steps the enum by one from BATTLE to PEG_MINIGAME, giving each node one
                // hidden icon per value in that range. Each icon's sprite is the lowercased enum
                // name, such as "treasure".
                for (RoomType t = RoomType.BATTLE; t <= RoomType.PEG_MINIGAME; t++)
                {
                    GameObject icon = Make.Go(t.ToString(), go.transform, active: false);
                    icon.AddComponent<SpriteRenderer>().sprite = Art.Sprite(t.ToString().ToLowerInvariant());
                    icons.Add(icon);
                }
                // Each call creates a new inactive child with a LineRenderer. A node gets three of
                // them: left, middle and right.
                LineRenderer Line(string name) => Make.Go(name, go.transform, active: false).AddComponent<LineRenderer>();
                bool boss = layout[i].type == RoomType.BOSS;
                // Only node 0, the root, has _canBeMiniboss false. Only the BOSS node is final.
                // The boss node gets the act's boss battle only if a.BossBattles has an entry at
                // that index; otherwise, and for every other node, _potentialMapData is empty. For
                // example, act 2 with two boss battles gets none.
                nodes[i] = Make.Add<MapNode>(go, "RoomType", layout[i].type, "_canBeMiniboss", i > 0, "_stateColours", stateColours, "_icons", icons.ToArray(),
                    "_leftRenderer", Line("LeftLine"), "_middleRenderer", Line("MiddleLine"), "_rightRenderer", Line("RightLine"), "isFinalNode", boss,
                    "_potentialMapData", boss && act < a.BossBattles.Count ? new MapData[] { a.BossBattles[act] } : new MapData[0]);
            }
            // Children are linked in a second pass because a node refers to later indices, such as
            // node 2 to nodes 4 and 5, which must already exist. The boss node's empty list gives
            // it no children.
            for (int i = 0; i < layout.Length; i++)
            {
                Make.Set(nodes[i], "_childNodes", System.Array.ConvertAll(layout[i].children, c => nodes[c]));
            }

            // The preview canvas is parented to the MapController root, so it goes wherever the
            // root goes.
            GameObject parchment = Ui.Canvas("MapCanvas", root.transform);
            // The preview background and the map contents both start inactive; MapPreviewOpenClose
            // is handed both of them.
            GameObject background = Ui.Image("MapPreviewBackground", parchment.transform).gameObject;
            background.SetActive(false);
            GameObject contents = Ui.Panel("MapContents", parchment.transform, false);
            Ui.Text("Title", contents.transform, "Map");
            Button close = Ui.Button("CloseMapButton", contents.transform, "Close");
            MapPreviewOpenClose preview = Make.Add<MapPreviewOpenClose>(root, "mapContents", contents, "mapPreviewBackground", background, "closeButton", close.gameObject);
            Ui.OnClick(close, preview, "CloseButtonPressed");
            // The camera follow targets the map player, and its boss icon is the last node, index
            // 6 (the BOSS).
            Make.Add<CameraFollowPoint>(root, "_targetTransform", player.transform, "_bossIconTransform", nodes[nodes.Length - 1].transform);
            // Act is stored 1-based, so ForestMap is Act 1. Each battle and scenario pool is a new
            // List copied from the asset lists, so removals in one map leave GameAssets' lists as
            // they were. _visitedScenarios starts empty, and the walk curve is linear from (0,0)
            // to (1,1).
            Make.Add<MapController>(root, "Act", act + 1, "_cruciballManager", a.Cruciball, "_deckManager", a.Deck, "_relicManager", a.Relics,
                "_treasureMapData", a.Treasure, "_loadMapData", a.LoadMap, "_playerHealth", a.PlayerHealth, "_playerMaxHealth", a.PlayerMaxHealth,
                "walkCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f), "backgroundData", a.Backgrounds[act],
                "battlePegboardFrame", new[] { a.BattleFrame }, "scenarioPegboardFrame", new[] { a.ScenarioFrame }, "pegMinigamePegboardFrame", new[] { a.PegMinigameFrame },
                "rootNode", nodes[0], "_potentialEasyBattles", new List<MapDataBattle>(a.EasyBattles), "_potentialRandomBattles", new List<MapDataBattle>(a.RandomBattles),
                "_potentialEliteBattles", new List<MapDataBattle>(a.EliteBattles), "_potentialRandomScenarios", new List<MapDataScenario>(a.Scenarios),
                "_visitedScenarios", new List<MapDataScenario>(), "_potentialPegMinigameScenarios", new List<MapDataPegMinigame>(a.PegMinigames));

            // The camera starts at the top of the map; the preview scrolls from there down to the boss.
            GameObject cam = Make.Go("Main Camera", null, "MainCamera");
            // A z of -10 puts the camera in front of the nodes and the player, which sit at z 0.
            cam.transform.position = new Vector3(0f, 5f, -10f);
            cam.AddComponent<Camera>();
            cam.AddComponent<ReturnCameraToDefaultPos>();
            // With gravityScale 0 the camera body does not fall. Drag 5 slows any velocity the
            // camera is given.
            Rigidbody2D body = cam.AddComponent<Rigidbody2D>();
            body.gravityScale = 0f;
            body.drag = 5f;

            // The map HUD is a plain scene canvas; it is not kept across loads like PersistentUI.
            GameObject hud = Ui.Canvas("MapHud");
            Button mapButton = Ui.Button("MapButton", hud.transform, "Map");
            // The map button's icon animates through a bool state named "MapOpen".
            Make.Go("MapButtonIcon", mapButton.transform).AddComponent<Animator>().runtimeAnimatorController = Art.Controller("MapButton").BoolState("MapOpen");
            Make.Add<UI.MapButton>(mapButton.gameObject);
            // The map button's click goes to MapButtonCloseAction.MapButtonPressed on the button
            // itself.
            Ui.OnClick(mapButton, Make.Add<UI.MapButtonCloseAction>(mapButton.gameObject), "MapButtonPressed");
            // MapPreviewCameraMovement on the camera is given the map button.
            Make.Add<MapPreviewCameraMovement>(cam, "mapButton", mapButton);
            DeckButton(hud.transform);
            Ui.Canvas("TooltipCanvas", null, "TooltipCanvas");

            // The curtain is a black image tagged "Curtain" on its own canvas.
            Image curtain = Ui.Image("Curtain", Ui.Canvas("CurtainCanvas").transform);
            curtain.tag = "Curtain";
            curtain.color = Color.black;
            // The map passes no battle flag, so its track is treated as map music.
            Music(a.MapMusic);
            PauseMenu(hud.transform);
            root.AddComponent<MapDebug>();
        }

        /// <summary>The scene's copy of the music player, which hands its track to the persistent one.</summary>
        private static void Music(AudioClip track, bool battle = false)
        {
            // One object carries two AudioSources: the map source first, then the battle source.
            // Session.Show reads both of them through BGMController.instance.
            GameAssets a = GameAssets.Current;
            GameObject go = Make.Go("BGM");
            AudioSource map = go.AddComponent<AudioSource>();
            AudioSource battleSource = go.AddComponent<AudioSource>();
            Make.Add<BGMController>(go, "track", track, "isBattleMusic", battle, "mapAudioSource", map, "battleAudioSource", battleSource, "_bgmMixer", a.BgmMixer, "_sfxMixer", a.SfxMixer);
        }

        /// <summary>The end screens' canvas. Their RestartOnClick buttons wake before the modal panel that
        /// LastModalPanel builds, so they find it before it hides itself.</summary>
        private static Transform EndScreen(string title)
        {
            GameObject canvas = Ui.Canvas("Canvas");
            Ui.Text("Title", canvas.transform, title);
            return canvas.transform;
        }

        /// <summary>
        /// Each end-screen builder calls this as its final step, so the modal panel is created
        /// after its buttons.
        /// </summary>
        private static void LastModalPanel()
        {
            Make.Add<ModalPanel>(Ui.Canvas("ModalPanel"));
        }

        /// <summary>
        /// The extra fields are applied after LoadMap, as name and value pairs. The Main menu
        /// button, for example, passes LoadSceneDirect true and directScene "MainMenu". The method
        /// argument names the RestartOnClick method the click calls.
        /// </summary>
        private static Button Restart(string name, Transform parent, string label, string method, params object[] fields)
        {
            Button b = Ui.Button(name, parent, label);
            RestartOnClick r = Make.Add<RestartOnClick>(b.gameObject, "LoadMap", GameAssets.Current.LoadMap);
            Make.Set(r, fields);
            Ui.OnClick(b, r, method);
            return b;
        }

        /// <summary>The act transition: the next build scene is a map, so DemoEndingManager shows the release canvas.</summary>
        private static void ActEnd()
        {
            Transform canvas = EndScreen("The act is over");
            // The demo and release panels are both built inactive, and DemoEndingManager receives
            // both of them.
            GameObject demo = Ui.Panel("DemoCanvas", canvas, false);
            Ui.Text("DemoText", demo.transform, "Thank you for playing the demo!");
            // The demo's Restart starts a new game the same way the win screen does.
            Restart("RestartDemo", demo.transform, "Restart", "StartNewGameFromWinScreen");
            GameObject release = Ui.Panel("ReleaseCanvas", canvas, false);
            // The release panel's Continue calls LoadNextScene.
            Restart("NextAct", release.transform, "Continue", "LoadNextScene");
            Make.Add<DemoEndingManager>(Make.Go("DemoEndingManager"), "DemoCanvas", demo, "ReleaseCanvas", release);
            LastModalPanel();
        }

        /// <summary>
        /// The forest and castle ends share the same act-transition screen.
        /// </summary>
        private static void ForestEnd() => ActEnd();

        private static void CastleEnd() => ActEnd();

        private static void FinalWinScene()
        {
            Transform canvas = EndScreen("Victory! The run is won.");
            // Winning removes the MapController and every object tagged PersistentUI, including
            // the run HUD.
            Make.Add<DestroyMapController>(Make.Go("DestroyMapController"));
            Make.Add<DestroyObjectsWithTag>(Make.Go("DestroyPersistentUI"), "tagToDestroy", "PersistentUI");
            // The restart button is kept so it can be handed to CruciballWinText below.
            Button restart = Restart("Restart", canvas, "Start a new run", "StartNewGameFromWinScreen");
            Restart("MainMenu", canvas, "Main menu", "ButtonClicked", "LoadSceneDirect", true, "directScene", "MainMenu");
            // The cruciball text is localized from the term "Menu/cruciball_unlocked" and carries
            // a LocalizationParamsManager.
            GameObject text = Ui.Term("CruciballWinText", canvas, "Menu/cruciball_unlocked").gameObject;
            text.AddComponent<I2.Loc.LocalizationParamsManager>();
            Make.Add<CruciballWinText>(text, "cruciballManager", GameAssets.Current.Cruciball, "restartButton", restart);
            LastModalPanel();
        }

        /// <summary>
        /// Losing tears down the run the same way winning does, switches to the game-over track,
        /// and offers only a restart.
        /// </summary>
        private static void LoseScene()
        {
            Transform canvas = EndScreen("Game over");
            Make.Add<DestroyMapController>(Make.Go("DestroyMapController"));
            Make.Add<DestroyObjectsWithTag>(Make.Go("DestroyPersistentUI"), "tagToDestroy", "PersistentUI");
            Make.Add<ChangeMusicOnEnable>(Make.Go("GameOverMusic"), "gameOverTrack", GameAssets.Current.GameOverMusic);
            Restart("Restart", canvas, "Try again", "StartNewGameFromGameOverScreen");
            LastModalPanel();
        }
    }
}

// The battle scene: the player on the left of the battle strip, the enemies' slots towards the spawn point on
// the right, the peg board below with the deck's plunger beside it, the HUD, and the managers.
using System.Collections.Generic;
using System.Linq;
using Battle;
using Battle.Attacks;
using Battle.Enemies;
using Battle.StatusEffects;
using I2.Loc;
using PeglinUtils.Locators;
using UI.OrbDisplay;
using UI.PostBattle;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

namespace Host
{
    internal static partial class Scenes
    {
        /// <summary>
        /// Builds the scene in dependency order. The end sequences come before the player and the
        /// reward window that hold them, and the player, post-battle controller, enemy info and
        /// prediction all come before the BattleController that takes them as fields.
        /// </summary>
        private static void Battle()
        {
            GameAssets a = GameAssets.Current;
            // With orthographicSize 8 as the half-height, the view spans 16 units around y 2, that
            // is from y -6 to y 10.
            GameObject camera = Make.Go("Main Camera", null, "MainCamera");
            camera.transform.position = new Vector3(0f, 2f, -10f);
            Make.Add<Camera>(camera, "orthographicSize", 8f);
            camera.AddComponent<ScreenShaker>();
            camera.AddComponent<ReturnCameraToDefaultPos>();
            PostProcessProfile profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            profile.settings.Add(ScriptableObject.CreateInstance<Vignette>());
            // The profile carries one Vignette setting and is shared with the volume, not copied
            // per volume.
            Make.Add<PostProcessVolume>(camera, "sharedProfile", profile);
            // Contact detection runs on the camera, so it exists for as long as the scene does.
            camera.AddComponent<ProjectileContacts>();

            // The ground that thrown bombs and missed shots land on.
            GameObject ground = Make.Go("Ground", null, new Vector3(2f, GameAssets.GroundY - 0.7f, 0f));
            // The collider is 20 units wide at x 2, so it covers x -8 to 12. ProjectileContacts
            // looks for this object by the name "Ground", so renaming it stops thrown objects from
            // ever reaching the ground.
            ground.tag = "Wall";
            Make.Add<BoxCollider2D>(ground, "size", new Vector2(20f, 0.2f));

            Canvas hud = Ui.Canvas("BattleHUD").GetComponent<Canvas>();
            GameObject relicBar = Ui.Panel("RelicBar", hud.transform);
            relicBar.AddComponent<AudioSource>();
            GameObject tooltip = Ui.Panel("RelicTooltip", hud.transform, false);
            TMPro.TextMeshProUGUI description = Ui.Text("RelicDescription", tooltip.transform);
            // Localize on the description lets the tooltip's text come from a localization term.
            description.gameObject.AddComponent<Localize>();
            Make.Add<RelicTooltip>(tooltip, "headerText", Ui.Text("RelicName", tooltip.transform), "descriptionText", description);
            // The parameters manager is created while the arguments are evaluated, so it is on the
            // bar before RelicUI is added.
            Make.Add<RelicUI>(relicBar, "relicIconPrefab", a.RelicIcon, "clockIconPrefab", a.ClockIcon, "relicTooltip", tooltip.GetComponent<RelicTooltip>(),
                "relicDescParams", relicBar.AddComponent<LocalizationParamsManager>());
            // The duplicate guard is pointed at this bar's own RelicUI.
            Make.Add<PeglinUtils.DestroyObjectIfDuplicateBehaviorExists>(relicBar, "TargetType", relicBar.GetComponent<RelicUI>());
            GameObject bossBars = Ui.Canvas("BossBars", null, "BossHealthBar");
            Ui.Image("BossPortrait", bossBars.transform).gameObject.AddComponent<BossImage>();
            // Each of the two boss bars gets a text, a fill slider and a skull icon, indexed 0 and
            // 1 in their names.
            for (int i = 0; i < 2; i++)
            {
                GameObject bar = Ui.Panel("BossBar" + i, bossBars.transform, false, true);
                bar.AddComponent<FauxGroupCanvas>();
                Ui.Text("BossHealth" + i, bar.transform);
                Ui.Image("Fill", bar.transform).gameObject.AddComponent<UpdateSlider>();
                Ui.Image("Skull", bar.transform).gameObject.AddComponent<BossHealthBarIconLocator>();
            }
            // The tutorial canvas starts inactive, and the tutorial manager holds it together with
            // the fade panel.
            GameObject tutorialCanvas = Ui.Canvas("TutorialCanvas");
            tutorialCanvas.SetActive(false);
            GameObject fade = Ui.Panel("TutorialFade", hud.transform, false);
            Make.Add<TutorialManager>(Make.Go("TutorialManager"), "_tutorialCanvas", tutorialCanvas.GetComponent<Canvas>(), "_tutorialWindowPrefab", a.TutorialWindow, "_fadePanel", fade);

            PauseMenu(hud.transform);
            Ui.Button("FireButton", hud.transform, "Fire").gameObject.AddComponent<PachinkoFireButton>();
            Music(a.BattleMusic, true);
            // Built before the player because the player's health controller holds it as
            // GameOverObj.
            GameObject gameOver = EndSequence("GameOver", "Defeated...", "LoadLoseScene");
            Transform player = Player(a, gameOver);

            // A 15 by 11 box at y -1, covering x -7.5 to 7.5 and y -6.5 to 4.5, where the mouse
            // counts as over the board.
            GameObject playfield = Make.Go("Playfield", null, new Vector3(0f, -1f, 0f));
            Make.Add<BoxCollider2D>(playfield, "size", new Vector2(15f, 11f));
            playfield.AddComponent<PlayfieldMouseDetector>();
            DeckButton(hud.transform, playfield);

            GameObject prediction = Make.Go("Prediction");
            // The line's material has a null shader and an 8 by 8 texture, named aim_line.
            Make.Add<LineRenderer>(prediction, "sharedMaterial", new Material((Shader)null) { name = "aim_line", mainTexture = new Texture2D(8, 8) });
            Make.Add<PredictionManager>(prediction, "BounceIndicatorPrefab", a.BounceIndicator);

            EnemyInfoManager enemyInfo = Make.Go("EnemyInfo").AddComponent<EnemyInfoManager>();
            Deck(a);

            // Orb info widgets, for the deck view in battle and the reward window after it.
            Ui.Canvas("TooltipCanvas", null, "TooltipCanvas");
            // Built before PostBattle, which hands it to the post-battle controller.
            GameObject winTimeline = EndSequence("WinTimeline", "Victory!", "LoadWinScene");
            PostBattleController postBattle = PostBattle(a, winTimeline, player);
            GameObject lastSlot = Make.Go("LastSlotSpawnLocation", null, new Vector3(GameAssets.SpawnX, GameAssets.GroundY, 0f));

            // The first easy battle supplies the controller's waves, starter spawns and peg
            // layout, so the list must not be empty.
            MapDataBattle debugBattle = a.EasyBattles[0];
            GameObject controller = Make.Go("BattleController", null, "GameController");
            // One sound source is shared by AttackManager and PegAudioManager, while peg sounds
            // get a second source of their own.
            AudioSource sfx = controller.AddComponent<AudioSource>();
            // This pool of floating texts also serves DamageCountDisplay as its label pool.
            ObjectPool labels = Make.Add<ObjectPool>(controller, "_prefab", a.FloatingText);
            BattleController battle = Make.Add<BattleController>(controller, "_cruciballManager", a.Cruciball, "_deckManager", a.Deck, "_relicManager", a.Relics,
                "_navigationOrb", a.NavigationOrb, "_playerTransform", player, "_postBattleController", postBattle, "_lastSlotSpawnLocation", lastSlot.transform,
                "_statusEffectData", a.StatusEffects, "_tossableBombPrefab", a.TossableBomb, "_tossableRiggedBombPrefab", a.TossableRiggedBomb,
                "_discardOrbClip", Art.Sound("discard"), "_enemyInfoManager", enemyInfo, "_predictionManager", prediction.GetComponent<PredictionManager>(),
                "_debugPegBoards", new[] { a.PegboardFrame }, "_waveGroups", debugBattle.waveGroups, "_starterSpawns", debugBattle.starterSpawns, "_pegLayout", debugBattle.pegLayout);
            Make.Add<AttackManager>(controller, "_sfxAudioSource", sfx);
            // Ground and flying enemies stand at these two fixed heights.
            Make.Add<EnemyManager>(controller, "_groundEnemiesHeight", GameAssets.GroundY, "_flyingEnemiesHeight", GameAssets.FlyingY);
            controller.AddComponent<TargetingManager>();
            Make.Add<DamageCountDisplay>(controller, "_uiCanvas", Ui.Canvas("DamageNumbers").GetComponent<Canvas>(), "_damageLabelPool", labels);
            Make.Add<PegAudioManager>(controller, "_pegSfx", a.PegSfx, "_wallbounceSfx", Art.Sound("wall_bounce"), "_bombExplosionSfx", a.PegSfx.BombExplosionSfx,
                "_pegAudioSource", controller.AddComponent<AudioSource>(), "_sfxAudioSource", sfx);

            GameObject discard = Make.Go("DiscardButton", null, new Vector3(-9.5f, -4f, 0f));
            // The animator has a Hovering bool and a 0.3 s OrbDiscarded state. The default
            // collider lets the button take pointer hits.
            Make.Add<Animator>(discard, "runtimeAnimatorController", Art.Controller("discard_button").BoolState("Hovering").State("OrbDiscarded", 0.3f));
            discard.AddComponent<BoxCollider2D>();
            Ui.Text("DiscardCount", Ui.Canvas("DiscardLabel", discard.transform).transform);
            Make.Add<OrbDiscardButton>(discard, "_battleController", battle, "gamepadPrompt", Prompt("DiscardPrompt", discard.transform, "discard").gameObject);
        }

        /// <summary>The player: its health, status effects and the attack and lob clips that raise the fire and lob points.</summary>
        private static Transform Player(GameAssets a, GameObject gameOver)
        {
            // The player stands at x -6 on the ground line, tagged Player.
            GameObject player = Make.Go("Peglin", null, "Player");
            player.transform.position = new Vector3(-6f, GameAssets.GroundY, 0f);
            player.AddComponent<SpriteRenderer>().sprite = Art.Sprite("peglin");
            Make.Add<BoxCollider2D>(player, "isTrigger", true);
            // The attack clip lasts 0.4 s and raises FirePointReached at 0.2 s. The lob clip lasts
            // 0.5 s and raises LobPointReached at 0.3 s.
            Make.Add<Animator>(player, "runtimeAnimatorController", Art.Controller("peglin")
                .State("attack", 0.4f, (0.2f, "FirePointReached"))
                .State(PeglinBattleAnimationController.BOMB_LOB_TRIGGER, 0.5f, (0.3f, "LobPointReached"))
                .BoolState("dead").BoolState("moving").BoolState("celebrate").BoolState("eaten"));
            player.AddComponent<PeglinBattleAnimationController>();
            GameObject canvas = Ui.Canvas("PlayerCanvas", player.transform);
            GameObject bar = Ui.Panel("PlayerHealthBar", canvas.transform);
            // The fill slider is handed to the health controller as its bar script.
            UpdateSlider fill = Ui.Image("Fill", bar.transform).gameObject.AddComponent<UpdateSlider>();
            // Heal particles start as an inactive child of the player, and the damage text starts
            // from a panel on the player's canvas.
            Make.Add<PlayerHealthController>(player, "_playerHealth", a.PlayerHealth, "_maxPlayerHealth", a.PlayerMaxHealth, "GameOverObj", gameOver,
                "_cruciballManager", a.Cruciball, "_relicManager", a.Relics, "_damageFloatingTextPrefab", a.FloatingText,
                "_damageFloatingTextStartPos", Ui.Panel("DamageTextStart", canvas.transform).GetComponent<RectTransform>(),
                "_healthText", Ui.Text("PlayerHealth", bar.transform), "_barScript", fill, "_sfxSource", player.AddComponent<AudioSource>(),
                "HealParticleAnim", Make.Go("HealParticles", player.transform, active: false), "_playerSfx", a.PlayerSfx);
            Make.Add<StatusEffectIconManager>(Ui.Panel("PlayerStatusIcons", canvas.transform), "_statusEffectIconPrefab", a.StatusEffectIcon);
            player.AddComponent<PlayerStatusEffectController>();
            // The emote bubble starts inactive, and its text sits on a canvas inside the bubble,
            // so the text hides along with it.
            GameObject bubble = Make.Go("EmoteBubble", player.transform, active: false);
            Make.Add<Emoter>(player, "_emoteBubble", bubble, "_emoteText", Ui.Text("Emote", Ui.Canvas("EmoteCanvas", bubble.transform).transform));
            return player.transform;
        }

        /// <summary>The deck's plunger: the upcoming orbs stack under it, and the drawn orb moves to the current-orb spot.</summary>
        private static void Deck(GameAssets a)
        {
            // The deck sits at (-10, 0), so the plunger parent and the deck top are both at world
            // (-10, 3), and the current-orb spot is at (-8.5, 5).
            GameObject deck = Make.Go("Deck", null, new Vector3(-10f, 0f, 0f));
            GameObject plungerParent = Make.Go("PlungerParent", deck.transform, new Vector3(0f, 3f, 0f));
            GameObject plunger = Make.Go("Plunger", plungerParent.transform);
            // The plunger and its graphic are siblings, so each transform can be moved without
            // carrying the other.
            GameObject graphic = Make.Go("PlungerGraphic", plungerParent.transform);
            graphic.AddComponent<SpriteRenderer>().sprite = Art.Sprite("plunger");
            Make.Add<DeckInfoManager>(deck, "_displayObjectPrefab", a.OrbDisplay, "_topTransform", Make.Go("DeckTop", deck.transform, new Vector3(0f, 3f, 0f)).transform,
                "_plungerTransform", plunger.transform, "_plungerGraphic", graphic.transform,
                "_currentOrbDisplayPos", Make.Go("CurrentOrb", deck.transform, new Vector3(1.5f, 5f, 0f)).transform,
                "_ballInfoCanvas", Ui.Canvas("OrbInfoCanvas", deck.transform).GetComponent<Canvas>(), "_deckManager", a.Deck);
        }

        /// <summary>
        /// After a victory: the reward window and the navigation pads over the slots. The window offers three new
        /// orbs (or, when the roll says upgrade, the button to the list of upgradable orbs), the heal or skip; a chosen
        /// orb shows in the inspection panel, whose button confirms it; a battle that grants a relic then offers relics.
        /// </summary>
        private static PostBattleController PostBattle(GameAssets a, GameObject winTimeline, Transform player)
        {
            // The whole post-battle tree starts inactive.
            GameObject post = Make.Go("PostBattle", null, active: false);
            GameObject window = Ui.Canvas("UpgradeWindow", post.transform);
            window.AddComponent<CanvasGroup>();
            GameObject options = Ui.Panel("UpgradeOptions", window.transform);
            TMPro.TextMeshProUGUI header = Ui.Text("NewOrbHeader", options.transform);
            GameObject newOrbs = Ui.Panel("NewOrbs", options.transform);
            GameObject[] orbImages = new GameObject[3];
            // Each of the three options keeps its image, and those images are handed to
            // PopulateSuggestionOrbs as its UI objects.
            for (int i = 0; i < orbImages.Length; i++)
            {
                Button option = Ui.Button("NewOrb" + i, newOrbs.transform);
                Image image = Ui.Image("Orb", option.transform);
                Make.Add<UpgradeOption>(option.gameObject, "orbDisplayImage", image, "_infoWidgetPrefab", a.OrbInfoWidget);
                orbImages[i] = image.gameObject;
            }
            // The list of upgradable orbs: the view-all button shows its panel first, as the canvas looks for the grid in it.
            GameObject inventory = Ui.Panel("UpgradeInventory", window.transform, false);
            // With onlyShowUpgrades set, the grid lists only orbs that can be upgraded.
            Make.Add<InventoryGridPopulator>(Ui.Panel("UpgradeGrid", inventory.transform), "cruciballManager", a.Cruciball, "deckManager", a.Deck,
                "relicManager", a.Relics, "upgradeOptionPrefab", a.OrbOption, "onlyShowUpgrades", true);
            Button viewAll = Ui.Button("ViewAllButton", options.transform, "Upgrade an orb", inventory, "SetActive", true);
            // The heal label's term is filled through a parameters manager.
            Button heal = Ui.Button("HealButton", options.transform);
            Make.Add<UpgradeOption>(heal.gameObject, "upgradeType", UpgradeOption.UpgradeType.HEALTH_HEAL);
            Ui.Term("HealLabel", heal.transform, "Menu/post_battle_heal").gameObject.AddComponent<LocalizationParamsManager>();
            Button skip = Ui.Button("SkipButton", options.transform, "Skip");
            Make.Add<UpgradeOption>(skip.gameObject, "upgradeType", UpgradeOption.UpgradeType.SKIP);
            // Heal and skip are the buttons below the suggested orbs.
            Make.Add<PopulateSuggestionOrbs>(newOrbs, "_orbPool", a.OrbPool, "uiObjects", orbImages, "potentialDownButtons", new[] { heal, skip },
                "cruciballManager", a.Cruciball, "deckManager", a.Deck, "relicManager", a.Relics, "_headerText", header, "_viewAllButton", viewAll.gameObject);
            GameObject relics = Ui.Panel("RelicChoices", window.transform, false);
            // Each of the three relic slots is an accept button with an icon whose tooltip always
            // shows.
            for (int i = 0; i < 3; i++)
            {
                Button accept = Ui.Button("RewardRelic" + i, relics.transform);
                Make.Add<UpgradeOption>(accept.gameObject, "upgradeType", UpgradeOption.UpgradeType.ACCEPT_RELIC);
                Make.Add<RelicIcon>(Ui.Image("Icon", accept.transform).gameObject, "alwaysShowTooltip", true);
            }
            Make.Add<UpgradeOption>(Ui.Button("SkipRelic", relics.transform, "Skip").gameObject, "upgradeType", UpgradeOption.UpgradeType.SKIP);
            UpgradeConfirmationPanel inspection = ConfirmationPanel(window.transform, "OrbInspection");
            // Back hides the inspection panel.
            Ui.Button("InspectionBack", inspection.transform, "Back", inspection.gameObject, "SetActive", false);
            BattleUpgradeCanvas upgrade = Make.Add<BattleUpgradeCanvas>(window, "_window", window, "_upgradeOptionsPanel", options, "_relicManager", a.Relics,
                "_upgradeHealthButton", heal, "_healOrText", Ui.Text("Or", options.transform, "or"), "_skipButton", skip, "_ballInventoryPanel", inventory,
                "_relicPanel", relics, "_orbInspectionPanel", inspection.gameObject);
            // Added after the SetActive call that the button got when it was made, so the
            // inventory panel is already active when ShowInventory runs.
            Ui.OnClick(viewAll, upgrade, "ShowInventory");
            Ui.Button("InventoryBack", inventory.transform, "Back", upgrade, "BackFromInventory");
            // The window is deactivated only after all of it is built and wired.
            window.SetActive(false);
            // There are five pads: indices 0 and 1 on the left, 2 in the center, and 3 and 4 on
            // the right. Each group starts inactive.
            SlotManager Pads(string name, params int[] slots) => Make.Add<SlotManager>(Make.Go(name, post.transform, active: false), "_slotIndices", slots);
            return Make.Add<PostBattleController>(post, "_upgradeOptionsCanvas", upgrade, "_cruciballManager", a.Cruciball, "_deckManager", a.Deck,
                "_relicManager", a.Relics, "_leftSlotManager", Pads("LeftPads", 0, 1), "_centerSlotManager", Pads("CenterPads", 2),
                "_rightSlotManager", Pads("RightPads", 3, 4), "_winTimeline", winTimeline, "_playerHealthController", player.GetComponent<PlayerHealthController>());
        }

        /// <summary>The victory and game-over sequences: shown when activated, their clip ends by calling LoadEndScenes.</summary>
        private static GameObject EndSequence(string name, string text, string loadMethod)
        {
            // The sequence starts inactive. It holds its text on its own canvas and a controller
            // with a single state.
            GameObject sequence = Make.Go(name, null, active: false);
            Ui.Text(name + "Text", Ui.Canvas(name + "Canvas", sequence.transform).transform, text);
            RuntimeAnimatorController clip = new RuntimeAnimatorController { name = name };
            // The clip runs 2 s, and its event fires at 2 s, the clip's last moment, naming the
            // method loadMethod gives.
            clip.AddState("play", Art.Clip(name, 2f, false, (2f, loadMethod)));
            Make.Add<Animator>(sequence, "runtimeAnimatorController", clip);
            sequence.AddComponent<LoadEndScenes>();
            return sequence;
        }

        /// <summary>The contacts Unity's physics reports and the stand-in leaves to the host: a flying shot
        /// reaching an enemy, and a thrown bomb reaching an enemy or the ground. The player's ball is not
        /// here: its hits are the player's `hit` command.</summary>
        private sealed class ProjectileContacts : MonoBehaviour
        {
            /// <summary>
            /// Holds the pairs that overlapped on the previous step, so a contact is raised once
            /// when it begins and not on every step while it lasts.
            /// </summary>
            private readonly HashSet<(Collider2D, Collider2D)> _touching = new HashSet<(Collider2D, Collider2D)>();

            private void FixedUpdate()
            {
                // Only shots and lobbed bombs whose colliders exist and are enabled count as
                // flying bodies.
                List<Collider2D> flying = FindObjectsOfType<ShotBehavior>().Select(s => s.GetComponent<Collider2D>())
                    .Concat(FindObjectsOfType<BombLob>().Select(b => b.GetComponent<Collider2D>())).Where(c => c != null && c.enabled).ToList();
                List<Collider2D> targets = FindObjectsOfType<Enemy>().Select(e => e.GetComponent<Collider2D>()).Where(c => c != null && c.enabled).ToList();
                GameObject ground = GameObject.Find("Ground");
                // The ground is found by name and joins the enemies as a target.
                if (ground != null) targets.Add(ground.GetComponent<Collider2D>());
                HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
                foreach (Collider2D body in flying)
                {
                    Bounds b = body.bounds;
                    foreach (Collider2D target in targets)
                    {
                        // A body is tested as a circle at its bounds' center with a radius of half
                        // its width, so a body 0.5 wide tests a circle of radius 0.25.
                        if (!Physics2D.Overlaps(target, b.center, b.extents.x)) continue;
                        now.Add((body, target));
                        // The pair is recorded even when no contact is raised. enabled is checked
                        // again so that a body disabled earlier in this pass raises nothing more.
                        if (!_touching.Contains((body, target)) && body.enabled) Physics2D.Collide(body, target);
                    }
                }
                // Replacing the set with this step's pairs means a pair that separates and meets
                // again raises a new contact.
                _touching.Clear();
                _touching.UnionWith(now);
            }
        }
    }
}

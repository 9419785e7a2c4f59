// The project's assets, built once per start in their plainest working form: the ScriptableObjects and
// prefabs that the scenes reference (Unity keeps them alive across scene loads, and run state is written
// into them). Each kind of asset is made in its own part of this partial class.
using System.Collections.Generic;
using Battle.StatusEffects;
using Cruciball;
using Data.Deck;
using I2.Loc;
using Relics;
using UnityEngine;
using UnityEngine.Audio;

namespace Host
{
    internal sealed partial class GameAssets
    {
        /// <summary>
        /// Set by Create and replaced on every later call, so it holds the most recently built set.
        /// </summary>
        public static GameAssets Current { get; private set; }

        public FloatVariable PlayerHealth;
        public FloatVariable PlayerMaxHealth;
        public DeckManager Deck;
        public DeckData StartingDeck;
        public OrbPool OrbPool;
        public RelicManager Relics;
        /// <summary>
        /// Filled by CreateRelics; a repeated effect would overwrite the earlier relic in the
        /// lookup.
        /// </summary>
        public readonly Dictionary<RelicEffect, Relic> RelicsByEffect = new Dictionary<RelicEffect, Relic>();
        public CruciballManager Cruciball;
        public LoadMapData LoadMap;
        public StatusEffectData StatusEffects;
        public UISfx UiSfx;
        public PegSfx PegSfx;
        public PlayerSfx PlayerSfx;
        public AttackSfx AttackSfx;
        public EnemySfx EnemySfx;
        public AudioMixer BgmMixer;
        public AudioMixer SfxMixer;
        public AudioClip MenuMusic;
        public AudioClip MapMusic;
        public AudioClip BattleMusic;
        public AudioClip GameOverMusic;
        public LanguageSourceData Language;

        // Filled by the parts that make them (orbs, pegs, enemies and battles), read by every scene.
        public readonly List<GameObject> Orbs = new List<GameObject>();
        /// <summary>
        /// The peg prefabs are assigned by the part that builds the pegs.
        /// </summary>
        public GameObject RegularPeg;
        public GameObject LongPeg;
        public GameObject SlimeOnlyPeg;
        public GameObject BombPeg;
        /// <summary>
        /// The map reads the battles from these four lists by difficulty; CreateEnemies fills them,
        /// with the boss list holding one battle per act.
        /// </summary>
        public readonly List<MapDataBattle> EasyBattles = new List<MapDataBattle>();
        public readonly List<MapDataBattle> RandomBattles = new List<MapDataBattle>();
        public readonly List<MapDataBattle> EliteBattles = new List<MapDataBattle>();
        public readonly List<MapDataBattle> BossBattles = new List<MapDataBattle>();

        /// <summary>
        /// Current is assigned before Build runs, so code reached during Build can already see the
        /// new instance through Current.
        /// </summary>
        public static GameAssets Create()
        {
            Current = new GameAssets();
            Current.Build();
            return Current;
        }

        /// <summary>
        /// The order carries dependencies: CreateRelics reads Deck and both health variables from
        /// CreateCore, and CreateEnemies reads Cruciball and EnemySfx from CreateCore.
        /// </summary>
        private void Build()
        {
            CreateLayers();
            CreateLocalization();
            CreateCore();
            CreateRelics();
            CreateOrbs();
            CreatePegs();
            CreateEnemies();
            CreateMapData();
            CreateMenuPrefabs();
            CreateBattlePrefabs();
            CreateRewards();
            CreateRoomPrefabs();
        }

        partial void CreateOrbs();
        partial void CreatePegs();
        partial void CreateEnemies();
        partial void CreateMapData();
        partial void CreateMenuPrefabs();
        partial void CreateBattlePrefabs();
        partial void CreateRewards();
        partial void CreateRoomPrefabs();

        /// <summary>The project's layer names (Tags and Layers settings).</summary>
        private static void CreateLayers()
        {
            // Names only the layer indices the project uses; index 13 is the one NavigationOrb is
            // put on.
            LayerMask.Names[8] = "Obstacles";
            LayerMask.Names[9] = "Bombs";
            LayerMask.Names[13] = "PachinkoBall";
            LayerMask.Names[15] = "PegCollider";
            LayerMask.Names[17] = "PegNoCollision";
            LayerMask.Names[18] = "PachinkoBallTrigger(Ball)";
            LayerMask.Names[21] = "SpecialCollision";
        }

        private void CreateCore()
        {
            // Health names the max variable as its _maxVariable, and both are reset right away,
            // the max first, starting at 100.
            PlayerMaxHealth = Make.Asset<FloatVariable>("PlayerMaxHealth", "_initialValue", 100f);
            PlayerHealth = Make.Asset<FloatVariable>("PlayerHealth", "_initialValue", 100f, "_maxVariable", PlayerMaxHealth);
            PlayerMaxHealth.Reset();
            PlayerHealth.Reset();
            // The pool and the starting deck start empty; the orb list is filled by another step.
            OrbPool = Make.Asset<OrbPool>("OrbPool", "AvailableOrbs", new GameObject[0]);
            StartingDeck = Make.Asset<DeckData>("StartingDeck", "Balls", new List<GameObject>());
            // Each container prefab is built inactive through DeckContainer, and DeckManager is
            // given its component; the empty StartingDeck is also passed as the manager's debug
            // deck.
            Deck = Make.Asset<DeckManager>("DeckManager",
                "completeDeckOrbContainerPrefab", Make.Prefab("CompleteDeck", DeckContainer<CompleteDeckOrbContainer>).GetComponent<CompleteDeckOrbContainer>(),
                "battleDeckOrbContainerPrefab", Make.Prefab("BattleDeck", DeckContainer<BattleDeckOrbContainer>).GetComponent<BattleDeckOrbContainer>(),
                "OrbPool", OrbPool,
                "_debugDeck", StartingDeck);
            Cruciball = Make.Asset<CruciballManager>("CruciballManager");
            LoadMap = Make.Asset<LoadMapData>("LoadMapData");
            StatusEffects = Make.Asset<StatusEffectData>("StatusEffectData",
                "ThornedStatusIcon", Art.Sprite("thorned"), "StunnedStatusIcon", Art.Sprite("stunned"), "BlindStatusIcon", Art.Sprite("blind"),
                "ReflectStatusIcon", Art.Sprite("reflect"), "ConfusionStatusIcon", Art.Sprite("confusion"), "BalanceIcon", Art.Sprite("balance"),
                "DmgBuffIcon", Art.Sprite("dmg_buff"));
            UiSfx = Make.Asset<UISfx>("UISfx", "ButtonClickSound", Art.Sound("click"), "HoverSound", Art.Sound("hover"),
                "ConfirmButtonClickSound", Art.Sound("confirm"), "BackButtonClickSound", Art.Sound("back"),
                "WindowOpenSound", Art.Sound("window_open"), "WindowCloseSound", Art.Sound("window_close"));
            PegSfx = Make.Asset<PegSfx>("PegSfx", "RegularPegSfx", Art.Sound("peg"), "CritPegSfx", Art.Sound("crit_peg"),
                "ResetPegSfx", Art.Sound("reset_peg"), "BombBeforeExplosionSfx", Art.Sound("bomb_fuse"), "BombExplosionSfx", Art.Sound("bomb_blast"));
            PlayerSfx = Make.Asset<PlayerSfx>("PlayerSfx", "PlayerHitSfx", Art.Sound("player_hit"), "PlayerDodgeSfx", Art.Sound("player_dodge"),
                "ArmourBlockSfx", Art.Sound("armour_block"), "ArmourBreakSfx", Art.Sound("armour_break"));
            AttackSfx = Make.Asset<AttackSfx>("AttackSfx", "SlowAttackClip", Art.Sound("slow_attack"), "FastAttackClip", Art.Sound("fast_attack"),
                "OnHitClip", Art.Sound("attack_hit"), "OnWhiffClip", Art.Sound("attack_whiff"));
            // The damaged, death and special sounds are arrays, here holding one clip each.
            EnemySfx = Make.Asset<EnemySfx>("EnemySfx", "DamagedClip", new[] { Art.Sound("enemy_damaged") }, "DeadClips", new[] { Art.Sound("enemy_dead") },
                "MeleeAttackClip", Art.Sound("enemy_melee"), "RangedAttackClip", Art.Sound("enemy_ranged"), "SpecialClips", new[] { Art.Sound("enemy_special") });
            BgmMixer = new AudioMixer { name = "BGM" };
            SfxMixer = new AudioMixer { name = "SFX" };
            // The music clips are silent placeholders, 120 seconds long except the 60 second game
            // over track.
            MenuMusic = Art.Sound("menu_music", 120f);
            MapMusic = Art.Sound("map_music", 120f);
            BattleMusic = Art.Sound("battle_music", 120f);
            GameOverMusic = Art.Sound("game_over_music", 60f);
        }

        /// <summary>The deck's orbs are kept in an inactive container: they are data for the battle, not orbs in play.</summary>
        private static void DeckContainer<T>(GameObject go) where T : Component
        {
            // The component is added first, then the object is deactivated.
            go.AddComponent<T>();
            go.SetActive(false);
        }

        /// <summary>A few relics of each rarity; each relic's name and description are localization terms.</summary>
        private void CreateRelics()
        {
            // The localization key comes from the effect's lowercased name, e.g. MAX_HEALTH_SMALL
            // gives "Relics/max_health_small" with terms "..._name" and "..._desc"; the same key
            // also names the relic's sprite and sound.
            RelicSet Set(string name, params (RelicEffect effect, string title, string description)[] relics)
            {
                List<Relic> list = new List<Relic>();
                foreach ((RelicEffect effect, string title, string description) in relics)
                {
                    string key = "Relics/" + effect.ToString().ToLowerInvariant();
                    Language.AddTerm(key + "_name", title);
                    Language.AddTerm(key + "_desc", description);
                    Relic relic = Make.Asset<Relic>(title, "effect", effect, "sprite", Art.Sprite(key), "nameKey", key + "_name", "descKey", key + "_desc", "useSfx", Art.Sound(key));
                    RelicsByEffect[effect] = relic;
                    list.Add(relic);
                }
                return Make.Asset<RelicSet>(name, "_relics", list);
            }

            RelicSet common = Set("CommonRelics",
                (RelicEffect.MAX_HEALTH_SMALL, "Sturdy Sandals", "Raises your max health by 15."),
                (RelicEffect.ADDITIONAL_CRIT1, "Lucky Pebble", "One more crit peg on the board."),
                (RelicEffect.ADDITIONAL_REFRESH1, "Spare Sponge", "One more refresh peg on the board."),
                (RelicEffect.HEAL_ON_RELOAD, "Warm Tea", "Heal 6 whenever you reload."),
                (RelicEffect.ADDITIONAL_DISCARD, "Open Palm", "Discard one more orb each battle."));
            RelicSet rare = Set("RareRelics",
                (RelicEffect.PEG_MAGNET, "Lodestone", "Orbs pull nearby pegs toward them."),
                (RelicEffect.ADDITIONAL_BOMB_DAMAGE, "Black Powder", "Bombs deal 10 more damage."),
                (RelicEffect.MAX_HEALTH_MEDIUM, "Iron Belt", "Raises your max health by 25."),
                (RelicEffect.REFRESH_ALSO_CRIT, "Twin Lantern", "Refresh pegs also count as crits."));
            RelicSet boss = Set("BossRelics",
                (RelicEffect.ALL_ORBS_PERSIST, "Endless Bag", "Every orb stays for a second shot."),
                (RelicEffect.CRITS_STACK, "Sharpening Stone", "Each crit multiplies the damage again."));
            RelicSet scenario = Set("RareScenarioRelics",
                (RelicEffect.LONGER_AIMER, "Spyglass", "The aim line is twice as long."));
            // The debug pool starts with no relics.
            RelicSet debug = Make.Asset<RelicSet>("DebugRelics", "_relics", new List<Relic>());
            // The consolation prize is looked up by effect, so MAX_HEALTH_SMALL must be in one of
            // the sets above or the dictionary lookup throws; the manager also gets the deck and
            // both health variables.
            Relics = Make.Asset<RelicManager>("RelicManager", "_deckManager", Deck, "_debugRelics", debug, "_commonRelicPool", common,
                "_rareRelicPool", rare, "_bossRelicPool", boss, "_rareScenarioRelics", scenario,
                "consolationPrize", RelicsByEffect[RelicEffect.MAX_HEALTH_SMALL], "_playerHealth", PlayerHealth, "_maxPlayerHealth", PlayerMaxHealth);
            // Reset is called once the pools and links are in place.
            Relics.Reset();
        }
    }
}

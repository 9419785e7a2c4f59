// The enemies and the battles: a walker, a flyer, a ranged enemy and a boss, each with the animation events
// its turn waits for; the wave spawn point; and the battle data the map picks from.
using System.Collections.Generic;
using Battle;
using Battle.Enemies;
using Battle.Enemies.Attacks;
using Battle.StatusEffects;
using I2.Loc;
using Peglin.Achievements;
using PeglinUtils.Locators;
using Relics;
using UnityEngine;

namespace Host
{
    internal sealed partial class GameAssets
    {
        /// <summary>
        /// Enemy rows in world units: the spawn point stands at x 8 on the ground row, and FlyingY
        /// is 1.5 above GroundY.
        /// </summary>
        public const float GroundY = 7f;
        public const float FlyingY = 8.5f;
        public const float SpawnX = 8f;

        public GameObject Slime;
        public GameObject Bat;
        public GameObject Archer;
        public GameObject Boss;
        public GameObject Brick;
        public GameObject SpawnPoint;
        public GameObject StatusEffectIcon;

        /// <summary>
        /// Order matters here: StatusEffectIcon is built first because each enemy prefab references
        /// it, and SpawnPoint must exist before any Waves call, which stores it. EnemyPrefab also
        /// reads Cruciball and EnemySfx, which CreateCore fills earlier in Build.
        /// </summary>
        partial void CreateEnemies()
        {
            StatusEffectIcon = Make.Prefab("StatusEffectIcon", go =>
            {
                go.AddComponent<RectTransform>();
                Ui.Image("Icon", go.transform);
                Ui.Text("Intensity", go.transform);
                go.AddComponent<StatusEffectIcon>();
            });
            // The two attack kinds differ only in AttackRange, 1 for melee and 3 for ranged.
            EnemyAttack melee = Make.Asset<EnemyAttack>("MeleeAttack", "AttackRange", 1);
            EnemyAttack ranged = Make.Asset<EnemyAttack>("RangedAttack", "AttackRange", 3);
            GameObject arrow = Make.Prefab("Arrow", go =>
            {
                go.AddComponent<SpriteRenderer>().sprite = Art.Sprite("arrow");
                Make.Add<StraightProjectile>(go, "Speed", 8f);
            });
            // The immunity asset lists only Thorned and is given only to the bat.
            StatusEffectImmunity flyingImmunity = Make.Asset<StatusEffectImmunity>("FlyingImmunity", "Immunities", new[] { StatusEffectType.Thorned });

            // Health values are (normal, first cruciball), for example the slime starts at 30 and
            // at 45.
            Slime = EnemyPrefab("Slime", Enemy.EnemyType.Slime, 30f, 45f, melee, true, "DamagePerMeleeAttack", 4f);
            // The bat has movement 2, is flagged as flying, and its melee hit applies one stack of
            // Blind.
            Bat = EnemyPrefab("Bat", Enemy.EnemyType.Beast, 20f, 30f, melee, true, "DamagePerMeleeAttack", 3f, "IsFlying", true, "defaultMovement", 2,
                "_statusEffectImmunities", flyingImmunity, "_meleeAppliedStatusEffects", new[] { new StatusEffect(StatusEffectType.Blind, 1) });
            // The archer prefers its ranged attack at range 3; the arrow is fired from 0.2 units
            // above the enemy's origin.
            Archer = EnemyPrefab("Archer", Enemy.EnemyType.Humanoid, 25f, 40f, ranged, true, "DamagePerMeleeAttack", 2f, "DamagePerRangedAttack", 3f,
                "AttackRange", 3, "RangeOverMelee", true, "Projectile", arrow, "ProjectileStartOffset", new Vector3(0f, 0.2f, 0f));
            // Passing false for healthBar leaves the boss without its own bar, and
            // _bossHealthBarOverrideIcon gives it a skull icon for a boss bar; MaxMovement 1
            // limits how far it moves.
            Boss = EnemyPrefab("SlimeKing", Enemy.EnemyType.Slime | Enemy.EnemyType.Boss, 120f, 180f, melee, false, "DamagePerMeleeAttack", 8f, "MaxMovement", 1,
                "_bossHealthBarOverrideIcon", Art.Sprite("slime_king_skull"));
            // WinWhenDestroyed and the two achievement components are added to the prefab after it
            // is built, so every spawned boss carries them.
            Boss.AddComponent<WinWhenDestroyed>();
            Make.Add<UnlockAchievementOnThisEnemyDying>(Boss, "AchToUnlock", AchievementData.AchievementId.DEFEAT_SLIME_BOSS);
            Boss.AddComponent<UnlockAchievementOnFirstTurnDeath>();
            // The castle's boss is four bricks: beating all four on the first turn, and beating them at all, are achievements.
            Brick = EnemyPrefab("Brick", Enemy.EnemyType.Material | Enemy.EnemyType.Boss, 20f, 30f, melee, true, "DamagePerMeleeAttack", 5f, "MaxMovement", 0);
            // The BrickBoss tag marks each of the four bricks as one part of the castle boss.
            Brick.tag = "BrickBoss";
            Brick.AddComponent<BrickBossSpawnFirstTurnDeathAchievement>();
            Make.Add<SpawnAchievementUnlockerForBattleEnd>(Brick, "AchievementToUnlock", AchievementData.AchievementId.DEFEAT_BRICK_BOSS);

            SpawnPoint = Make.Prefab("SpawnPoint", go =>
            {
                // The spawn point is placed at (SpawnX, GroundY), so waves enter on the ground row
                // at x 8.
                go.transform.position = new Vector3(SpawnX, GroundY, 0f);
                GameObject point = Make.Go("SpawnPointPosition", go.transform);
                // The spawn and endSpawn states each end with an AnimationEnded event at the
                // clip's last moment, 0.4 and 0.3 seconds in.
                Make.Add<Animator>(go, "runtimeAnimatorController",
                    Art.Controller("spawn_point").State("spawn", 0.4f, (0.4f, "AnimationEnded")).State("endSpawn", 0.3f, (0.3f, "AnimationEnded")));
                // The Spawner is given a child transform, so spawned enemies use that child's
                // position.
                Make.Add<Spawner>(go, "SpawnPointPosition", point.transform);
            });

            // Starters take (row type, enemy, slot) and Waves take (turn, enemy): Easy1 starts
            // with a slime in slot 3 and adds one more slime on turn 1.
            EasyBattles.Add(BattleData("Easy1", Starters((WaveGroup.WaveType.GROUND, Slime, 3)), Waves(WaveGroup.WaveType.GROUND, (1, Slime))));
            EasyBattles.Add(BattleData("Easy2", Starters((WaveGroup.WaveType.FLYING, Bat, 3), (WaveGroup.WaveType.GROUND, Slime, 5))));
            RandomBattles.Add(BattleData("Random1", Starters((WaveGroup.WaveType.GROUND, Slime, 2), (WaveGroup.WaveType.GROUND, Archer, 5)), Waves(WaveGroup.WaveType.GROUND, (2, Slime))));
            RandomBattles.Add(BattleData("Random2", Starters((WaveGroup.WaveType.FLYING, Bat, 2), (WaveGroup.WaveType.GROUND, Archer, 4)), Waves(WaveGroup.WaveType.FLYING, (1, Bat))));
            // Elite battles grant a RARE relic on a win; the normal and easy ones leave the rarity
            // at NONE.
            EliteBattles.Add(BattleData("Elite1", Starters((WaveGroup.WaveType.GROUND, Slime, 2), (WaveGroup.WaveType.GROUND, Slime, 3), (WaveGroup.WaveType.GROUND, Archer, 5)),
                Waves(WaveGroup.WaveType.GROUND, (1, Archer), (2, Slime)), RelicRarity.RARE));
            EliteBattles.Add(BattleData("Elite2", Starters((WaveGroup.WaveType.FLYING, Bat, 2), (WaveGroup.WaveType.FLYING, Bat, 4), (WaveGroup.WaveType.GROUND, Archer, 5)),
                Waves(WaveGroup.WaveType.FLYING, (1, Bat)), RelicRarity.RARE));
            // The loop fills BossBattles in the order Forest, Castle, Mines, all first using the
            // slime king with two slimes on turn 2.
            foreach (string act in new[] { "Forest", "Castle", "Mines" })
            {
                BossBattles.Add(BattleData(act + "Boss", Starters((WaveGroup.WaveType.GROUND, Boss, 3)), Waves(WaveGroup.WaveType.GROUND, (2, Slime)), RelicRarity.BOSS));
            }
            // Index 1 is the Castle entry, so it is replaced with four bricks in slots 2 to 5; its
            // null waves become an empty wave array in BattleData.
            BossBattles[1] = BattleData("CastleBoss", Starters((WaveGroup.WaveType.GROUND, Brick, 2), (WaveGroup.WaveType.GROUND, Brick, 3),
                (WaveGroup.WaveType.GROUND, Brick, 4), (WaveGroup.WaveType.GROUND, Brick, 5)), null, RelicRarity.BOSS);
        }

        /// <summary>An enemy: body, animations, health bar, damage numbers, status icons, target reticle, heal and vine
        /// effects. A boss has no health bar of its own and takes one of the scene's boss bars.</summary>
        private GameObject EnemyPrefab(string name, Enemy.EnemyType type, float health, float cruciballHealth, EnemyAttack attack, bool healthBar, params object[] fields)
        {
            // Every enemy kind is built on WalkEnemy, with the per-kind differences coming from
            // the arguments and the extra name–value pairs in fields.
            return Make.Prefab(name, go =>
            {
                go.AddComponent<SpriteRenderer>().sprite = Art.Sprite(name);
                Make.Add<BoxCollider2D>(go, "size", new Vector2(1f, 1.2f));
                // The damaged, death and heal states each fire AnimationHasFinished as their clip
                // ends; the melee state, named by the attack asset's trigger, fires
                // MeleeAttackMadeContact halfway at 0.3 seconds before finishing at 0.6.
                Make.Add<Animator>(go, "runtimeAnimatorController", Art.Controller(name)
                    .State("damaged", 0.3f, (0.3f, "AnimationHasFinished"))
                    .State("death", 0.5f, (0.5f, "AnimationHasFinished"))
                    .State("heal", 0.5f, (0.5f, "AnimationHasFinished"))
                    .State(attack.MeleeAttackTrigger, 0.6f, (0.3f, "MeleeAttackMadeContact"), (0.6f, "AnimationHasFinished"))
                    .State(attack.RangedAttackAnimation, 0.5f, (0.5f, "AnimationHasFinished"))
                    .BoolState("Running").BoolState("charge").Parameter("charge_count", AnimatorControllerParameterType.Int));
                go.AddComponent<AudioSource>();

                GameObject canvas = Ui.Canvas("EnemyCanvas", go.transform);
                canvas.AddComponent<CanvasGroup>();
                GameObject bar = null;
                TMPro.TextMeshProUGUI healthText = null;
                // Without a health bar, bar and healthText stay null and are passed to WalkEnemy
                // as null.
                if (healthBar)
                {
                    bar = Ui.Panel("HealthBar", canvas.transform);
                    Ui.Image("Fill", bar.transform).gameObject.AddComponent<UpdateSlider>();
                    healthText = Ui.Text(name + "Health", bar.transform);
                }
                // The damage text starts inactive.
                GameObject damageText = Ui.Text("DamageText", canvas.transform).gameObject;
                damageText.AddComponent<Localize>();
                damageText.AddComponent<FloatingText>();
                damageText.SetActive(false);
                // Each enemy's status panel gets the StatusEffectIcon prefab, which is why
                // CreateEnemies builds that prefab first.
                Make.Add<StatusEffectIconManager>(Ui.Panel("StatusIcons", canvas.transform), "_statusEffectIconPrefab", StatusEffectIcon);

                // The target panel has its own collider, and its TargetingUI component is handed
                // to WalkEnemy as _targetingUI.
                GameObject target = Ui.Panel(name + "Target", go.transform);
                target.AddComponent<BoxCollider2D>();
                Make.Go("Reticle", target.transform);
                TargetingUI targeting = target.AddComponent<TargetingUI>();
                // The heal and vine effects start inactive.
                Make.Go("HealAnim", go.transform, active: false).AddComponent<HealAnimLocator>();
                GameObject vines = Make.Go("Vines", go.transform, active: false);
                // The vine controller is built directly, not with Art.Controller, so it has no
                // idle state, only "grow", which fires AnimationEnded at its 0.5 second end.
                RuntimeAnimatorController vineController = new RuntimeAnimatorController { name = "vines" };
                vineController.AddState("grow", Art.Clip("vines_grow", 0.5f, false, (0.5f, "AnimationEnded")));
                Make.Add<Animator>(vines, "runtimeAnimatorController", vineController);
                OneShotAnimation vineAnimation = vines.AddComponent<OneShotAnimation>();

                // Shared settings for every enemy, wired to this object's Cruciball and EnemySfx
                // and to the parts built above; MoveSpeed is 4 for all of them.
                WalkEnemy enemy = Make.Add<WalkEnemy>(go, "enemyTypes", type, "StartingHealth", health, "StartingHealthFirstCruciball", cruciballHealth,
                    "_cruciballManager", Cruciball, "HealthBarObj", bar, "_healthText", healthText, "_targetingUI", targeting, "_vineAnimation", vineAnimation,
                    "_enemySfx", EnemySfx, "_enemyAttack", attack, "DefaultInfoSprite", Art.Sprite(name), "MoveSpeed", 4f);
                // The caller's extra name–value pairs are applied after the shared ones.
                Make.Set(enemy, fields);
            });
        }

        /// <summary>
        /// The slot number places each starting enemy at its position in the row of its type.
        /// </summary>
        private static List<StarterSpawn> Starters(params (WaveGroup.WaveType type, GameObject enemy, int slot)[] spawns)
        {
            List<StarterSpawn> list = new List<StarterSpawn>();
            foreach ((WaveGroup.WaveType type, GameObject enemy, int slot) in spawns)
            {
                list.Add(new StarterSpawn { spawnerType = type, slot = slot, spawnData = Spawn(enemy) });
            }
            return list;
        }

        /// <summary>
        /// All waves in one group share one row type and the SpawnPoint prefab, so SpawnPoint must
        /// be built before the first call.
        /// </summary>
        private WaveGroup Waves(WaveGroup.WaveType type, params (int turn, GameObject enemy)[] waves)
        {
            List<WaveData> data = new List<WaveData>();
            foreach ((int turn, GameObject enemy) in waves)
            {
                data.Add(new WaveData { turnNumber = turn, spawnData = Spawn(enemy) });
            }
            return new WaveGroup(data.ToArray()) { waveType = type, spawnPoint = SpawnPoint };
        }

        /// <summary>
        /// Each call makes a new SpawnData asset named after the enemy, such as "SlimeSpawn", so
        /// calls for the same enemy give separate assets with the same name.
        /// </summary>
        private static SpawnData Spawn(GameObject enemy) => Make.Asset<SpawnData>(enemy.name + "Spawn", "enemyPrefab", enemy);

        /// <summary>
        /// Every battle uses the same BattleLayout; a null waves argument gives an empty WaveGroup
        /// array and a non-null one gives a one-element array.
        /// </summary>
        private MapDataBattle BattleData(string name, List<StarterSpawn> starters, WaveGroup waves = null, RelicRarity relic = RelicRarity.NONE)
        {
            return Make.Asset<MapDataBattle>(name, "pegLayout", BattleLayout, "waveGroups", waves == null ? new WaveGroup[0] : new[] { waves },
                "starterSpawns", starters, "grantedRelicRarity", relic);
        }
    }
}

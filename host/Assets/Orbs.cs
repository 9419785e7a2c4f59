// The orbs: one prefab for each kind of attack and ball behaviour the battle code has, each loadable by its
// prefab name (a save keeps the deck as prefab names), with its name and description terms and the
// description values the editor bakes into its LocalizationParamsManager.
using System;
using Battle;
using Battle.Attacks;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using I2.Loc;
using Tutorial;
using UnityEngine;

namespace Host
{
    internal sealed partial class GameAssets
    {
        /// <summary>
        /// Builds every orb through Orb, then fills the starting deck, the orb pool and the
        /// Cruciball stone from the prefabs it returns.
        /// </summary>
        partial void CreateOrbs()
        {
            // The level 2 stone is built first because the level 1 stone takes it as its
            // NextLevelPrefab; it deals 3 per peg and 5 on a crit, against 2 and 4 at level 1.
            GameObject stone2 = Orb("StoneOrb-Lvl2", "stone", "Stone", "Hits the nearest enemy.", 2, 3f, 5f, go => Fireball(go, "stone"));
            GameObject stone = Orb("StoneOrb", "stone", "Stone", "Hits the nearest enemy.", 1, 2f, 4f, go => Fireball(go, "stone"), stone2);
            GameObject spell = Orb("SpellOrb", "lightning", "Lightning", "Strikes the targeted enemy from above.", 1, 3f, 5f,
                go => Make.Add<TargetedAttack>(go, "_thunderPrefab", Spell("Lightning"), "_criticalThunderPrefab", Spell("LightningCrit"), "verticalAttack", true));
            GameObject heal = Orb("HealOrb", "heal", "Mending Orb", "Heals you; what it heals also hurts the target ({[HEAL_DAMAGE_TARGETED]}x).", 1, 1f, 2f,
                go => Make.Add<HealAction>(go, "damageTargetedEnemyMultiplier", 1f));
            // Multiball level 2 sits alongside a TutorialElement whose two text keys are the
            // Tutorial/multiball_1 and multiball_2 terms added at the end of this method.
            GameObject multi = Orb("MultiOrb", "multiball", "Splitorb", "Splits into {[MULTIBALL_LEVEL]} more orbs on peg hits.", 1, 2f, 3f, go =>
            {
                Fireball(go, "multiball");
                Make.Add<Multiball>(go, "multiballLevel", 2);
                Make.Add<TutorialElement>(go, "prefSaveKey", "tutorial_multiball", "_tutorialTextLocKey", new[] { "multiball_1", "multiball_2" });
            });
            GameObject persist = Orb("PersistOrb", "persist", "Returnorb", "Can be shot {[PERSIST_LEVEL]} times before it leaves.", 1, 2f, 4f, go =>
            {
                Fireball(go, "persist");
                Make.Add<PersistentOrb>(go, "_relicManager", Relics, "basePersistLevel", 1);
                // The description value is set here by hand; this build step runs inside
                // Make.Prefab, before Orb sends OnValidate to the behaviours.
                go.GetComponent<LocalizationParamsManager>().SetParameterValue("PERSIST_LEVEL", "2", false);
            });
            GameObject bomb = Orb("BombOrb", "bomb_orb", "Fuse Orb", "Bombs explode on the first hit.", 1, 2f, 4f, go =>
            {
                Fireball(go, "bomb_orb");
                go.AddComponent<DetonateBomb>();
            });
            GameObject slime = Orb("SlimeOrb", "slime_orb", "Goo Orb", "Slimes one in {[SLIME_X_PEGS_HIT]} of the pegs it hits.", 1, 2f, 4f, go =>
            {
                Fireball(go, "slime_orb");
                Make.Add<PachinkoPegSlimer>(go, "slimeType", Peg.SlimeType.Slow, "slimeEveryXPegs", 2);
            });
            GameObject multihit = Orb("MultihitOrb", "multihit", "Doubler", "Each peg counts {[MULTIHIT_LEVEL]} times.", 1, 2f, 4f, go =>
            {
                Fireball(go, "multihit");
                Make.Add<Multihit>(go, "multihitLevel", 1);
            });
            GameObject buff = Orb("BuffOrb", "buff_orb", "Sharpener", "Pegs it hits deal {[BUFF_AMOUNT]} more damage.", 1, 2f, 4f, go =>
            {
                Fireball(go, "buff_orb");
                Make.Add<PachinkoBuff>(go, "buffAmount", 1);
            });
            GameObject refresh = Orb("RefreshOrb", "refresh_orb", "Refresher", "Refreshes the board every {[REFRESH_PEG_COUNT]} pegs, and when discarded.", 1, 2f, 4f, go =>
            {
                Fireball(go, "refresh_orb");
                Make.Add<RefreshBoardOnPegHits>(go, "hitsUntilRefresh", 5);
                go.AddComponent<RefreshBoardOnDiscard>();
            });
            GameObject convert = Orb("ConvertOrb", "convert_orb", "Powder Orb", "One in {[CONVERT_COUNT]} of the pegs it hits becomes a bomb.", 1, 2f, 4f, go =>
            {
                Fireball(go, "convert_orb");
                Make.Add<ConvertHitPegs>(go, "hitsUntilConversion", 4);
            });
            GameObject shuffle = Orb("ShuffleOrb", "shuffle_orb", "Juggler", "Moves the crit and refresh pegs every {[SHUFFLE_HITS]} pegs, and when discarded.", 1, 2f, 4f, go =>
            {
                Fireball(go, "shuffle_orb");
                Make.Add<ShuffleSpecialPegsOnHit>(go, "hitsUntilRefresh", 4);
                go.AddComponent<ShuffleSpecialPegsOnDiscard>();
            });
            GameObject pop = Orb("PopOrb", "pop_orb", "Popper", "Destroys the pegs it hits; crit pegs stay.", 1, 2f, 4f, go =>
            {
                Fireball(go, "pop_orb");
                go.AddComponent<DestroyPegsOnHit>();
                Make.Add<DontPopSpecialPegsOnHit>(go, "dontPopTheseTypes", Peg.PegType.CRIT);
            });
            // Fireball<ThornAttack> returns the added attack so its ThornIntensity can be set to 2
            // right away.
            GameObject bramble = Orb("BrambleOrb", "bramble", "Bramble Orb", "Roots the enemy it hits in brambles for two turns.", 1, 2f, 4f,
                go => Make.Set(Fireball<ThornAttack>(go, "bramble"), "ThornIntensity", 2));
            // Its self damage of 3 when shot and 2 when discarded is also written as text into the
            // SELF_DAMAGE and DISCARD_DAMAGE description values.
            GameObject thorn = Orb("RiskOrb", "risk_orb", "Thorny Orb", "Hurts you for {[SELF_DAMAGE]} when shot and for {[DISCARD_DAMAGE]} when discarded.", 1, 4f, 7f, go =>
            {
                Fireball(go, "risk_orb");
                Make.Add<AttackDamagesSelf>(go, "selfDamage", 3f);
                Make.Add<DamageSelfOnDiscard>(go, "selfDamage", 2f);
                go.GetComponent<LocalizationParamsManager>().SetParameterValue("SELF_DAMAGE", "3", false);
                go.GetComponent<LocalizationParamsManager>().SetParameterValue("DISCARD_DAMAGE", "2", false);
            });

            // The starting deck holds the same stone prefab three times, plus the lightning orb.
            StartingDeck.Balls.AddRange(new[] { stone, stone, stone, spell });
            // The pool offered by rewards lists fourteen orbs; neither stone prefab is in it.
            Make.Set(OrbPool, "AvailableOrbs", new[] { spell, heal, multi, persist, bomb, slime, multihit, buff, refresh, convert, shuffle, pop, bramble, thorn });
            // Cruciball receives the level 1 stone's PachinkoBall component, not the prefab
            // itself.
            Cruciball.stonePrefab = stone.GetComponent<PachinkoBall>();
            // These two terms get English text only.
            Language.AddTerm("Tutorial/multiball_1", "Some orbs split into more orbs when they hit pegs.");
            Language.AddTerm("Tutorial/multiball_2", "Every orb in play adds its peg hits to the attack.");
        }

        /// <summary>An orb: the ball, its aim line and trail, the attack the caller adds, and its localization.</summary>
        private GameObject Orb(string name, string locName, string title, string description, int level, float damage, float critDamage, Action<GameObject> build, GameObject nextLevel = null)
        {
            // The terms are keyed by locName, not the prefab name, so both stone levels ("stone")
            // add the same Orbs/stone_name and Orbs/stone_desc with the same text.
            Language.AddTerm("Orbs/" + locName + "_name", title);
            Language.AddTerm("Orbs/" + locName + "_desc", description);
            GameObject orb = Make.Prefab(name, go =>
            {
                go.tag = "PachinkoBall";
                // Orbs use layer 13, apart from pegs on 15, bombs on 9 and popped pegs on 17.
                go.layer = 13;
                // The body starts with simulation off and a 0.2 collider radius.
                Make.Add<Rigidbody2D>(go, "simulated", false);
                Make.Add<CircleCollider2D>(go, "radius", 0.2f);
                go.AddComponent<TrailRenderer>();
                go.AddComponent<LocalizationParamsManager>();
                SpriteRenderer sprite = Make.Go("Sprite", go.transform).AddComponent<SpriteRenderer>();
                sprite.sprite = Art.Sprite(name);
                LineRenderer sightLine = Make.Go("SightLine", go.transform).AddComponent<LineRenderer>();
                Make.Add<PachinkoBall>(go, "_renderer", sprite, "_launchSound", Art.Sound("launch"));
                // The orb passes itself as playerFire, and the SightLine child draws its aim.
                Make.Add<TrajectorySimulation>(go, "sightLine", sightLine, "playerFire", go);
                // The caller's build runs after the shared components exist and must add an Attack
                // component, because the next line looks it up with GetComponent<Attack>.
                build(go);
                // For the level 1 stone this sets locName "stone", description key "stone_desc",
                // Level 1, DamagePerPeg 2, CritDamagePerPeg 4 and NextLevelPrefab StoneOrb-Lvl2;
                // every orb without a next level gets null.
                Make.Set(go.GetComponent<Attack>(), "locNameString", locName, "locDescStrings", new[] { locName + "_desc" }, "Level", level,
                    "DamagePerPeg", damage, "CritDamagePerPeg", critDamage, "NextLevelPrefab", nextLevel);
            });
            // The editor's OnValidate writes each behaviour's description values into the prefab.
            foreach (MonoBehaviour behaviour in orb.GetComponents<MonoBehaviour>())
            {
                // Runs after build and the Set above, so each behaviour validates with its final
                // field values.
                Runtime.SendLifecycle(behaviour, "OnValidate");
            }
            // Registered under its prefab name, e.g. "Prefabs/Orbs/StoneOrb-Lvl2", the name a
            // saved deck refers to.
            Resources.Register("Prefabs/Orbs/" + name, orb);
            // The main menu's orb pool copies this list with ToArray, so it holds only orbs added
            // before CreateMenuPrefabs runs.
            Orbs.Add(orb);
            return orb;
        }

        /// <summary>The fireball attack: a normal and a critical shot that fly at the enemy.</summary>
        private void Fireball(GameObject go, string locName) => Fireball<FireballAttack>(go, locName);

        /// <summary>
        /// Each call builds two new shot prefabs named after locName, e.g. "stone_shot" and
        /// "stone_crit_shot", so the two stone levels each get their own copies.
        /// </summary>
        private T Fireball<T>(GameObject go, string locName) where T : FireballAttack
        {
            // The added attack is returned typed as T, so subclasses such as ThornAttack can have
            // their own fields set by the caller.
            return Make.Add<T>(go, "_shotPrefab", Shot(locName + "_shot"), "_criticalShotPrefab", Shot(locName + "_crit_shot"));
        }

        private GameObject Shot(string name)
        {
            return Make.Prefab(name, go =>
            {
                go.AddComponent<SpriteRenderer>().sprite = Art.Sprite(name);
                // A trigger collider, so the shot reports overlaps instead of bouncing off what it
                // meets.
                Make.Add<CircleCollider2D>(go, "isTrigger", true, "radius", 0.3f);
                // Zero gravity scale keeps the shot from falling under gravity while it flies.
                Make.Add<Rigidbody2D>(go, "gravityScale", 0f);
                Make.Add<ShotBehavior>(go, "AttackSfx", AttackSfx);
            });
        }

        /// <summary>A targeted spell: its clip strikes the enemy (AnimationHit) and then ends (AnimationEnd).</summary>
        private GameObject Spell(string name)
        {
            return Make.Prefab(name, go =>
            {
                go.AddComponent<SpriteRenderer>().sprite = Art.Sprite(name);
                // Each spell gets a fresh controller with the single state "strike".
                RuntimeAnimatorController controller = new RuntimeAnimatorController { name = name };
                // The clip lasts 0.6 seconds and raises AnimationHit halfway, at 0.3.
                controller.AddState("strike", Art.Clip(name + "_strike", 0.6f, false, (0.3f, "AnimationHit"), (0.6f, "AnimationEnd")));
                Make.Add<Animator>(go, "runtimeAnimatorController", controller);
                Make.Add<SpellBehavior>(go, "AttackSfx", AttackSfx);
            });
        }
    }
}

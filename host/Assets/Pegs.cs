// The pegs and the board: regular, long, slime-only and bomb pegs, and the peg layout that holds them with
// the walls, the slot triggers of the navigation shot and the kill zone under the board.
using System;
using BoardCreation;
using Battle.PegBehaviour;
using TMPro;
using UnityEngine;

namespace Host
{
    internal sealed partial class GameAssets
    {
        /// <summary>
        /// A layout built once in CreatePegs around the generated battle board, with the ball
        /// starting at (0, 4.5).
        /// </summary>
        public PegLayout BattleLayout;
        public GameObject PegboardFrame;
        /// <summary>
        /// Bounciness 0.6, shared by the hit colliders of regular pegs, long pegs and bombs.
        /// </summary>
        private PhysicsMaterial2D _pegBounce;
        /// <summary>
        /// Text prefab handed to every peg kind as pegTextPrefab.
        /// </summary>
        private GameObject _pegText;

        /// <summary>
        /// _pegBounce and _pegText come first because every builder reads them, and BombPeg is
        /// built before the other pegs because they store it as their _bombPrefab; Board runs last
        /// because it reuses all the builders.
        /// </summary>
        partial void CreatePegs()
        {
            _pegBounce = new PhysicsMaterial2D("PegBounce") { bounciness = 0.6f };
            _pegText = Make.Prefab("PegText", go => go.AddComponent<TextMeshPro>());
            BombPeg = Make.Prefab("Bomb", BuildBomb);
            RegularPeg = Make.Prefab("Peg", BuildRegular);
            LongPeg = Make.Prefab("LongPeg", BuildLong);
            SlimeOnlyPeg = Make.Prefab("SlimePeg", BuildSlimeOnly);
            PegboardFrame = Make.Prefab("PegboardFrame", go => go.AddComponent<SpriteRenderer>().sprite = Art.Sprite("pegboard_frame", 18f, 12f));
            // The ball starts at y 4.5, above the top peg row at y 3.
            BattleLayout = Make.Asset<PegLayout>("BattleLayout", "PegLayoutPrefab", Board(), "BallStartingPosition", new Vector2(0f, 4.5f));
        }

        /// <summary>A board of 25 pegs in five staggered rows, two long pegs, two slime pegs and a bomb.</summary>
        private GameObject Board()
        {
            return Make.Prefab("BattleBoard", go =>
            {
                // n is incremented before use, so the pegs are named Peg1 to Peg25.
                int n = 0;
                for (int row = 0; row < 5; row++)
                {
                    for (int col = 0; col < 5; col++)
                    {
                        // Columns are 2 apart from x -4 to 4, odd rows shift 0.8 right, rows fall
                        // 1.5 from y 3 to -3; row 1, column 0 lands at (-3.2, 1.5).
                        Place(BuildRegular, "Peg" + ++n, go.transform, new Vector3(-4f + col * 2f + (row % 2) * 0.8f, 3f - row * 1.5f, 0f));
                    }
                }
                // The bottom row at y -4.5 holds long pegs at x ±4.5, slime pegs at ±2 and the
                // bomb in the centre.
                Place(BuildLong, "LongPeg1", go.transform, new Vector3(-4.5f, -4.5f, 0f));
                Place(BuildLong, "LongPeg2", go.transform, new Vector3(4.5f, -4.5f, 0f));
                Place(BuildSlimeOnly, "SlimePeg1", go.transform, new Vector3(-2f, -4.5f, 0f));
                Place(BuildSlimeOnly, "SlimePeg2", go.transform, new Vector3(2f, -4.5f, 0f));
                Place(BuildBomb, "Bomb1", go.transform, new Vector3(0f, -4.5f, 0f));
                // Walls at x ±7.75, each 12 high around y -1, so they span y -7 to 5.
                Wall("LeftWall", go.transform, -7.75f);
                Wall("RightWall", go.transform, 7.75f);
                for (int i = 0; i < 5; i++)
                {
                    // Slot centres run -6, -3, 0, 3, 6; at 3 wide each they cover x -7.5 to 7.5
                    // together, just inside the walls, at y -5.5 below the lowest pegs.
                    GameObject slot = Make.Go("Slot" + i, go.transform, new Vector3(-6f + i * 3f, -5.5f, 0f));
                    Make.Add<BoxCollider2D>(slot, "isTrigger", true, "size", new Vector2(3f, 0.5f));
                    Ui.Text("Multiplier", slot.transform);
                    // The index, 0 to 4 from left to right, is each slot's position in the row.
                    Make.Add<SlotTrigger>(slot, "index", i);
                }
                // The destroyer lies 1 below the slots and is 16 wide (x -8 to 8), reaching past
                // both walls.
                GameObject destroyer = Make.Go("Destroyer", go.transform, new Vector3(0f, -6.5f, 0f));
                Make.Add<BoxCollider2D>(destroyer, "isTrigger", true, "size", new Vector2(16f, 0.5f));
                destroyer.AddComponent<Destroyer>();
                go.AddComponent<PeglinDebug.DebugDisplayPegBoundaries>();
            });
        }

        /// <summary>A peg placed on the board, built as its prefab is.</summary>
        private static void Place(Action<GameObject> build, string name, Transform board, Vector3 position)
        {
            // Board pegs are built in place by the same builder as the prefab, as separate objects
            // rather than prefab instances.
            build(Make.Go(name, board, position));
        }

        private static void Wall(string name, Transform board, float x)
        {
            GameObject wall = Make.Go(name, board, new Vector3(x, -1f, 0f));
            wall.tag = "Wall";
            Make.Add<BoxCollider2D>(wall, "size", new Vector2(0.5f, 12f));
        }

        /// <summary>The colliders every peg has: the one the ball hits, a trigger for piercing orbs, the
        /// popped pair that replaces them once the peg pops, and the special-peg collider.</summary>
        private static object[] Colliders(GameObject go, Collider2D hit)
        {
            GameObject trigger = Make.Go("Trigger", go.transform);
            // The trigger and the special collider share the peg layer 15, while the popped pair
            // sits on 17.
            trigger.layer = 15;
            CircleCollider2D triggerCollider = Make.Add<CircleCollider2D>(trigger, "isTrigger", true, "radius", 0.3f);
            trigger.AddComponent<PegTriggerActivator>();
            GameObject popped = Make.Go("Popped", go.transform);
            popped.layer = 17;
            // Both popped colliders start disabled, radius 0.1, smaller than the live 0.2 or 0.3
            // ones.
            CircleCollider2D poppedCollider = Make.Add<CircleCollider2D>(popped, "radius", 0.1f, "enabled", false);
            CircleCollider2D poppedTrigger = Make.Add<CircleCollider2D>(popped, "isTrigger", true, "radius", 0.1f, "enabled", false);
            GameObject special = Make.Go("Special", go.transform);
            special.layer = 15;
            CircleCollider2D specialCollider = Make.Add<CircleCollider2D>(special, "isTrigger", true, "radius", 0.35f, "enabled", false);
            // Field name and value pairs in turn, passed as is to Make.Add for the peg class, so
            // every peg kind wires its colliders the same way.
            return new object[] { "_collider", hit, "_trigger", triggerCollider, "_poppedPegTrigger", poppedTrigger, "_poppedPegCollider", poppedCollider, "_specialPegCollider", specialCollider };
        }

        private void BuildRegular(GameObject go)
        {
            go.tag = "Peg";
            go.layer = 15;
            go.AddComponent<SpriteRenderer>().sprite = Art.Sprite("peg");
            // The ball bounces off this 0.2 radius collider using the shared bounce material.
            CircleCollider2D hit = Make.Add<CircleCollider2D>(go, "radius", 0.2f, "sharedMaterial", _pegBounce);
            go.AddComponent<Animator>();
            object[] colliders = Colliders(go, hit);
            // The slime overlay starts inactive.
            GameObject slime = Make.Go("Slime", go.transform, active: false);
            slime.AddComponent<SpriteRenderer>();
            // Only the SlimeOff state of the overlay raises an event, SlimeOffFinished, at its end
            // after 0.3 seconds.
            Make.Add<Animator>(slime, "runtimeAnimatorController", Art.Controller("peg_slime").State("SlimeOn", 0.3f).State("SlimeOff", 0.3f, (0.3f, "SlimeOffFinished")));
            Make.Add<Animator>(Make.Go("Shine", slime.transform), "runtimeAnimatorController", Art.Controller("peg_slime_shine").State("SlimeOn", 0.3f).State("SlimeOff", 0.3f));
            // Four materials for the slime kinds: bounciness 0.2, none set, 0.3 and 1.
            Make.Add<RegularPegSlimeBehaviour>(slime, "slowMaterial", new PhysicsMaterial2D("Slow") { bounciness = 0.2f },
                "noBounceMaterial", new PhysicsMaterial2D("NoBounce"), "yolkMaterial", new PhysicsMaterial2D("Yolk") { bounciness = 0.3f },
                "bouncyMaterial", new PhysicsMaterial2D("Bouncy") { bounciness = 1f });
            // Uses BombPeg, so CreatePegs must build the bomb prefab before this runs.
            Make.Set(Make.Add<RegularPeg>(go, colliders), "_regularSprite", Art.Sprite("peg"), "_previouslyClearedSprite", Art.Sprite("peg_cleared"),
                "_bonusSprite", Art.Sprite("peg_bonus"), "_resetSprite", Art.Sprite("peg_refresh"), "_critSprite", Art.Sprite("peg_crit"),
                "_destroyedSprite", Art.Sprite("peg_destroyed"), "_bombPrefab", BombPeg, "pegTextPrefab", _pegText, "relicManager", Relics);
        }

        private void BuildLong(GameObject go)
        {
            go.tag = "Peg";
            go.layer = 15;
            // A quad from x -1 to 1 and y -0.15 to 0.15 in two triangles; the box collider below
            // matches its 2 by 0.3 size, and the slime overlay reuses the same mesh.
            Mesh mesh = new Mesh
            {
                name = "long_peg",
                vertices = new[] { new Vector3(-1f, -0.15f, 0f), new Vector3(-1f, 0.15f, 0f), new Vector3(1f, -0.15f, 0f), new Vector3(1f, 0.15f, 0f) },
                triangles = new[] { 0, 1, 2, 2, 1, 3 }
            };
            Make.Add<MeshFilter>(go, "sharedMesh", mesh);
            Make.Add<MeshRenderer>(go, "sharedMaterial", Art.Material("long_peg"));
            BoxCollider2D hit = Make.Add<BoxCollider2D>(go, "size", new Vector2(2f, 0.3f), "sharedMaterial", _pegBounce);
            object[] colliders = Colliders(go, hit);
            GameObject slime = Make.Go("Slime", go.transform, active: false);
            Make.Add<MeshFilter>(slime, "sharedMesh", mesh);
            Make.Add<MeshRenderer>(slime, "sharedMaterial", Art.Material("long_peg_slime"));
            Make.Add<LongPegSlimeBehaviour>(slime, "slowMaterial", new PhysicsMaterial2D("Slow") { bounciness = 0.2f });
            Make.Set(Make.Add<LongPeg>(go, colliders), "_bombPrefab", BombPeg, "pegTextPrefab", _pegText, "relicManager", Relics);
            // Long pegs are coloured through LongPegLooks with these colours and materials.
            Make.Add<LongPegLooks>(go, "_colors", new LongPeg.LongPegColors { Regular = Color.white, Bonus = Color.yellow, Hit = Color.gray, Cleared = Color.clear },
                "_resetSprite", Art.Sprite("peg_refresh"), "_critSprite", Art.Sprite("peg_crit"), "_activeMaterial", Art.Material("long_peg"),
                "_refreshMaterial", Art.Material("long_peg_refresh"), "_critMaterial", Art.Material("long_peg_crit"), "_destroyedMaterial", Art.Material("long_peg_destroyed"));
        }

        private void BuildSlimeOnly(GameObject go)
        {
            go.tag = "Peg";
            go.layer = 15;
            // The hit collider is a trigger, so orbs pass through a slime-only peg instead of
            // bouncing off it.
            CircleCollider2D hit = Make.Add<CircleCollider2D>(go, "isTrigger", true, "radius", 0.3f);
            object[] colliders = Colliders(go, hit);
            SpriteRenderer slime = Make.Go("Slime", go.transform).AddComponent<SpriteRenderer>();
            slime.sprite = Art.Sprite("slime_peg");
            // Besides SlimeOff, which ends with SlimeOffFinished, the controller has a Reset state
            // and a CritActive bool.
            Animator slimeAnimator = Make.Add<Animator>(slime.gameObject, "runtimeAnimatorController",
                Art.Controller("slime_peg").State("SlimeOff", 0.3f, (0.3f, "SlimeOffFinished")).State("Reset", 0.3f).BoolState("CritActive"));
            slime.gameObject.AddComponent<SlimeOnlyAnimationHelper>();
            SpriteRenderer shine = Make.Go("Shine", go.transform).AddComponent<SpriteRenderer>();
            Animator shineAnimator = Make.Add<Animator>(shine.gameObject, "runtimeAnimatorController", Art.Controller("slime_peg_shine").State("SlimeOff", 0.3f).State("Reset", 0.3f));
            // The slime and shine renderers and animators are passed directly, not looked up at
            // run time.
            Make.Set(Make.Add<SlimeOnlyPeg>(go, colliders), "_slimeRenderer", slime, "_slimeShineRenderer", shine, "_slimeAnimator", slimeAnimator,
                "_slimeShineAnimator", shineAnimator, "_bombPrefab", BombPeg, "pegTextPrefab", _pegText, "relicManager", Relics);
        }

        private void BuildBomb(GameObject go)
        {
            // The second hit explodes the bomb; after the explosion it reaches SetInvis, where Bomb hides it, until a reset.
            RuntimeAnimatorController Controller(string name) => Art.Controller(name).Parameter("NumHits", AnimatorControllerParameterType.Int)
                .Transition("idle", "explode", a => a.GetInteger("NumHits") > 1).Transition("explode", "SetInvis")
                .Transition("SetInvis", "idle", a => a.GetInteger("NumHits") < 2);
            go.tag = "Bomb";
            // Bombs use layer 9 and the tag "Bomb", unlike pegs on layer 15.
            go.layer = 9;
            go.AddComponent<SpriteRenderer>().sprite = Art.Sprite("bomb");
            Make.Add<CircleCollider2D>(go, "radius", 0.3f, "sharedMaterial", _pegBounce);
            Make.Add<Animator>(go, "runtimeAnimatorController", Controller("bomb"));
            go.AddComponent<AudioSource>();
            // The armed material is bouncier, 0.9 against the 0.6 idle bounce, and the rigged
            // animation gets its own controller from the same template.
            Make.Add<Bomb>(go, "pegType", Peg.PegType.BOMB, "_explodeMaterial", new PhysicsMaterial2D("BombArmed") { bounciness = 0.9f },
                "_bombDetonationSfx", Art.Sound("bomb_detonation"), "_pegSfx", PegSfx, "riggedAnim", Controller("rigged_bomb"), "relicManager", Relics);
        }
    }
}

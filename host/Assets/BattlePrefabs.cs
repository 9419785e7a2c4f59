// The battle's UI and effect prefabs: floating numbers, the aim's bounce marker, relic icons, the tutorial
// window, the thrown bombs, the upcoming-orb display and the navigation orb.
using Battle.Attacks;
using Battle.Pachinko;
using Coffee.UIEffects;
using I2.Loc;
using PeglinUI.OrbDisplay;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    internal sealed partial class GameAssets
    {
        /// <summary>
        /// The battle prefabs are templates kept on this object: each is built once by
        /// CreateBattlePrefabs and read by the scenes that spawn copies of it.
        /// </summary>
        public GameObject FloatingText;
        public GameObject BounceIndicator;
        public GameObject RelicIcon;
        public GameObject ClockIcon;
        public GameObject TutorialWindow;
        public GameObject TossableBomb;
        public GameObject TossableRiggedBomb;
        public GameObject OrbDisplay;
        public GameObject NavigationOrb;

        /// <summary>
        /// Reads no other asset of this class, so the prefabs made here do not depend on which of
        /// Build's earlier steps have run.
        /// </summary>
        partial void CreateBattlePrefabs()
        {
            // The number is a UI element, hence the RectTransform, and it carries the localization
            // components next to its text.
            FloatingText = Make.Prefab("FloatingText", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<TMPro.TextMeshProUGUI>();
                go.AddComponent<Localize>();
                go.AddComponent<LocalizationParamsManager>();
                go.AddComponent<FloatingText>();
            });
            // The 0.5 by 0.5 size gives a 16 by 16 pixel rect of the 32 pixel texture at 32 pixels
            // per unit, so the marker is half a unit across.
            BounceIndicator = Make.Prefab("BounceIndicator", go => go.AddComponent<SpriteRenderer>().sprite = Art.Sprite("bounce", 0.5f, 0.5f));
            // The relic icon and the clock icon share one layout from Icon and differ only in
            // name.
            RelicIcon = Icon("RelicIcon");
            ClockIcon = Icon("ClockIcon");
            TutorialWindow = Make.Prefab("TutorialWindow", go =>
            {
                go.AddComponent<RectTransform>();
                TutorialWindow window = go.AddComponent<TutorialWindow>();
                // Each Ui.Button is given the window and the name of the window method matching
                // its label (NextPage, PreviousPage, FinishTutorial), and Make.Set stores the
                // texts and buttons in the window's private fields.
                Make.Set(window, "_mainText", Ui.Text("TutorialText", go.transform), "_pagesText", Ui.Text("TutorialPages", go.transform),
                    "_nextPageButton", Ui.Button("NextPage", go.transform, "Next", window, "NextPage"),
                    "_previousPageButton", Ui.Button("PreviousPage", go.transform, "Back", window, "PreviousPage"),
                    "_finishTutorialButton", Ui.Button("FinishTutorial", go.transform, "Got it", window, "FinishTutorial"));
            });
            // The two bombs differ only in BombLob's isRigged flag.
            TossableBomb = Tossable("TossableBomb", false);
            TossableRiggedBomb = Tossable("TossableRiggedBomb", true);
            // The orb's name label is its own canvas child with a trigger collider, and
            // UpcomingOrbDisplay lives on the label and fades it through the CanvasGroup added in
            // the same call.
            OrbDisplay = Make.Prefab("OrbDisplay", go =>
            {
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<Animator>();
                GameObject label = Ui.Canvas("OrbLabel", go.transform);
                Make.Add<BoxCollider2D>(label, "isTrigger", true);
                Make.Add<UpcomingOrbDisplay>(label, "_textCanvasGroup", label.AddComponent<CanvasGroup>(), "_nameText", Ui.Text("OrbName", label.transform));
            });
            NavigationOrb = Make.Prefab("NavigationOrb", go =>
            {
                // The tag and layer 13 match the "PachinkoBall" name that CreateLayers gives that
                // layer index.
                go.tag = "PachinkoBall";
                go.layer = 13;
                // The body is added with simulation off.
                Make.Add<Rigidbody2D>(go, "simulated", false);
                Make.Add<CircleCollider2D>(go, "radius", 0.2f);
                // The sprite sits on a child object, so PachinkoBall's _renderer is wired to that
                // child's renderer rather than the root.
                SpriteRenderer sprite = Make.Go("Sprite", go.transform).AddComponent<SpriteRenderer>();
                sprite.sprite = Art.Sprite("navigation_orb");
                LineRenderer sightLine = Make.Go("SightLine", go.transform).AddComponent<LineRenderer>();
                Make.Add<PachinkoBall>(go, "_renderer", sprite);
                // TrajectorySimulation draws with the child LineRenderer, and its playerFire is
                // the orb's own root object.
                Make.Add<TrajectorySimulation>(go, "sightLine", sightLine, "playerFire", go);
                go.AddComponent<NavigationOrb>();
            });
        }

        /// <summary>A relic's icon in the relic bar: image, grey-out effect and countdown number.</summary>
        private static GameObject Icon(string name)
        {
            // Made with a RectTransform and Image, so it belongs under a UI canvas; the
            // "Countdown" text child is made before RelicIcon is added.
            return Make.Prefab(name, go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                go.AddComponent<UIEffect>();
                Ui.Text("Countdown", go.transform);
                go.AddComponent<RelicIcon>();
            });
        }

        /// <summary>A bomb the player throws at the enemies: it explodes where it lands.</summary>
        private static GameObject Tossable(string name, bool rigged)
        {
            return Make.Prefab(name, go =>
            {
                // The sprite takes the prefab's name at the default size of one unit.
                go.AddComponent<SpriteRenderer>().sprite = Art.Sprite(name);
                // Besides the looping idle state, the controller has one "explode" trigger state
                // of 0.5 seconds with no animation events.
                Make.Add<Animator>(go, "runtimeAnimatorController", Art.Controller(name).State("explode", 0.5f));
                go.AddComponent<AudioSource>();
                go.AddComponent<Rigidbody2D>();
                Make.Add<CircleCollider2D>(go, "radius", 0.25f);
                Make.Add<BombLob>(go, "isRigged", rigged);
            });
        }
    }
}

// The host's commands: what a player does, applied to the engine stand-in between frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using DG.Tweening;
using I2.Loc;
using Rewired;
using ToolBox.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Each public command changes the input or scene state, then advances the runtime by whole
    /// frames so the game reacts before the next command.
    /// </summary>
    internal sealed class Session
    {
        /// <summary>
        /// One frame is 1/60 of a second, about 0.0167 s.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        /// <summary>Resets the engine, registers the game's scenes and assets and loads the boot scene (build index 0).</summary>
        public static Session Start()
        {
            // The engine and the game's static fields are reset before assets are created and
            // scenes registered, so every start builds on a fresh state.
            Runtime.Reset();
            ResetStatics();
            DOTween.Clear();
            LocalizationManager.Reset();
            DataSerializer.Reload();
            GameAssets.Create();
            Scenes.Register();
            // The mouse is set as the last active controller before the boot scene loads.
            ReInput.players.GetPlayer(0).SetLastActiveController(ControllerType.Mouse);
            SceneManager.LoadNow(SceneManager.BuildSceneNames[0]);
            return new Session();
        }

        /// <summary>
        /// A type is skipped when its namespace equals one of these or starts with it plus a dot.
        /// "DG.Tweening" is skipped; a namespace such as "DGX" is not.
        /// </summary>
        private static readonly string[] StandInNamespaces = { "UnityEngine", "DG", "TMPro", "I2", "Rewired", "ToolBox", "Steamworks", "NaughtyAttributes", "MoreMountains", "Coffee", "RuntimeBuildscenes" };
        /// <summary>
        /// This stays null until the first start, which fills it with the snapshot later starts
        /// restore.
        /// </summary>
        private static Dictionary<FieldInfo, object> _initialStatics;

        /// <summary>A start is a new process: the game's static fields go back to the values they had at the first start.</summary>
        private static void ResetStatics()
        {
            // On every start after the first, the recorded values are written back and nothing is
            // recorded again.
            if (_initialStatics != null)
            {
                foreach (KeyValuePair<FieldInfo, object> f in _initialStatics) f.Key.SetValue(null, f.Value);
                return;
            }
            _initialStatics = new Dictionary<FieldInfo, object>();
            foreach (Type t in typeof(GameInit).Assembly.GetTypes())
            {
                // Open generic types and compiler-generated types are left out of the snapshot.
                if (t.ContainsGenericParameters || t.IsDefined(typeof(CompilerGeneratedAttribute), false)) continue;
                if (t.Namespace != null && StandInNamespaces.Any(n => t.Namespace == n || t.Namespace.StartsWith(n + "."))) continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields that are neither const nor readonly are recorded. A
                    // reference-type field keeps the reference, so restoring points it back at the
                    // same object it held at the first start.
                    if (!f.IsLiteral && !f.IsInitOnly) _initialStatics[f] = f.GetValue(null);
                }
            }
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++) Runtime.Frame(FrameTime);
        }

        /// <summary>
        /// Seconds are rounded to whole frames, with a minimum of one. "wait 0.5" runs 30 frames;
        /// "wait 0" or "wait 0.005" runs one.
        /// </summary>
        public void Wait(float seconds) => Frames(Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime)));

        /// <summary>Runs one command; false on quit.</summary>
        public bool Run(string line)
        {
            // A line splits into a command word and the rest: "aim 1 2" gives "aim" and "1 2". The
            // command word is matched case-insensitively.
            string[] parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0].ToLowerInvariant())
            {
                case "quit":
                    return false;
                case "show":
                    Console.Write(Show());
                    break;
                case "wait":
                    // Numbers are parsed with the invariant culture, so "0.5" reads the same
                    // whatever the machine's locale.
                    Wait(float.Parse(arg, CultureInfo.InvariantCulture));
                    break;
                case "click":
                    Click(arg);
                    break;
                case "key":
                    Key(arg);
                    break;
                case "action":
                    string[] av = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    Action(av[0], av.Length > 1 ? float.Parse(av[1], CultureInfo.InvariantCulture) : 1f);
                    break;
                case "aim":
                    string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    Aim(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
                    break;
                case "hit":
                    Hit(arg);
                    break;
                case "drag":
                    // The value follows the last space, so a name may contain spaces. "drag Music
                    // Volume 0.5" drags "Music Volume" to 0.5.
                    int space = arg.LastIndexOf(' ');
                    Drag(arg.Substring(0, space), float.Parse(arg.Substring(space + 1), CultureInfo.InvariantCulture));
                    break;
                case "focus":
                    // Anything except "off", including no argument, means the window is focused.
                    Focus(arg != "off");
                    break;
                default:
                    Console.WriteLine($"unknown command '{parts[0]}'");
                    break;
            }
            return true;
        }

        /// <summary>The active object of that name (any case); NAME#N is the N-th of several with one name.</summary>
        public static GameObject Find(string name)
        {
            // "Relic#2" looks for the second object named Relic. A '#' at position 0, or a suffix
            // that is not a number such as "A#x", leaves the whole string as the name.
            int hash = name.LastIndexOf('#');
            int nth = 1;
            // A failed TryParse sets nth to 0, so the else branch puts it back to 1.
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)) name = name.Substring(0, hash);
            else nth = 1;
            GameObject[] all = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).ToArray();
            GameObject[] matches = all.Where(g => g.name == name).ToArray();
            // An exact-case match is preferred; the case-insensitive search runs only when there
            // is none.
            if (matches.Length == 0) matches = all.Where(g => string.Equals(g.name, name, StringComparison.OrdinalIgnoreCase)).ToArray();
            // An N below 1 or past the number of matches gives null, so "Relic#0" finds nothing.
            return nth >= 1 && nth <= matches.Length ? matches[nth - 1] : null;
        }

        public bool Click(string name)
        {
            GameObject target = Find(name);
            if (target == null)
            {
                Console.WriteLine($"no active object named '{name}'");
                return false;
            }
            ReInput.players.GetPlayer(0).SetLastActiveController(ControllerType.Mouse);
            bool handled = PointerInput.Click(target);
            if (!handled) Console.WriteLine($"'{name}' did not take the click");
            // One frame passes after the click so its handlers run before the next command.
            Frames(1);
            return handled;
        }

        public void Key(string name)
        {
            // The key name is parsed case-insensitively into a KeyCode, so "space" works. The
            // press and the release each get their own frame, so both states are seen.
            KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
            ReInput.players.GetPlayer(0).SetLastActiveController(ControllerType.Keyboard);
            Input.Press(key);
            Frames(1);
            Input.Release(key);
            Frames(1);
        }

        /// <summary>A mouse drag of a slider's handle to a value: the press selects the slider, the move sets its value.</summary>
        public void Drag(string name, float value)
        {
            // Dragging needs an interactable slider that takes the click. The value is then set
            // through the property, not SetValueWithoutNotify.
            Slider slider = Find(name)?.GetComponent<Slider>();
            ReInput.players.GetPlayer(0).SetLastActiveController(ControllerType.Mouse);
            if (slider == null || !slider.IsInteractable() || !PointerInput.Click(slider.gameObject))
            {
                Console.WriteLine($"no slider to drag named '{name}'");
                return;
            }
            slider.value = value;
            Frames(1);
        }

        /// <summary>The window loses or regains focus: Application.isFocused and OnApplicationFocus to every live object, as Unity does.</summary>
        public void Focus(bool focused)
        {
            Application.isFocused = focused;
            Runtime.Broadcast("OnApplicationFocus", focused);
            Frames(1);
        }

        /// <summary>Presses a Rewired action for one frame; as an axis it reads the given value (1 by default).</summary>
        public void Action(string name, float value = 1f)
        {
            Player player = ReInput.players.GetPlayer(0);
            // An action whose name starts with "Mouse" marks the mouse as the last controller; any
            // other marks a joystick.
            player.SetLastActiveController(name.StartsWith("Mouse") ? ControllerType.Mouse : ControllerType.Joystick);
            player.Press(name);
            player.SetAxis(name, value);
            Frames(1);
            player.Release(name);
            // The press and axis are cleared on the next frame, so the action lasts exactly one
            // frame.
            player.SetAxis(name, 0f);
            Frames(1);
        }

        /// <summary>Moves the mouse to a world point (through the main camera); Rewired reads the move as its MouseMove axis.</summary>
        public void Aim(float x, float y)
        {
            Camera cam = Camera.main;
            Vector3 from = Input.mousePosition;
            // Without a main camera, x and y are used directly as screen coordinates.
            Input.mousePosition = cam != null ? cam.WorldToScreenPoint(new Vector3(x, y, 0f)) : new Vector3(x, y, 0f);
            Player player = ReInput.players.GetPlayer(0);
            player.SetLastActiveController(ControllerType.Mouse);
            // MouseMove reads the screen distance moved, for a single frame: going from (0,0) to
            // (3,4) gives 5.
            player.SetAxis("MouseMove", (Input.mousePosition - from).magnitude);
            Frames(1);
            player.SetAxis("MouseMove", 0f);
        }

        /// <summary>The physics stand-in: every live ball (fired, its collider enabled) collides with the named object.</summary>
        public int Hit(string name)
        {
            GameObject target = Find(name);
            // Only the first enabled Collider2D on the target or its children is used.
            Collider2D other = target != null ? target.GetComponentsInChildren<Collider2D>().FirstOrDefault(c => c.enabled) : null;
            if (other == null)
            {
                Console.WriteLine($"no active collider named '{name}'");
                return 0;
            }
            int count = 0;
            foreach (PachinkoBall ball in Object.FindObjectsOfType<PachinkoBall>())
            {
                Collider2D own = ball.GetComponent<Collider2D>();
                // As in Unity's physics, only an enabled collider on a simulated body (a fired ball) collides.
                if (own == null || !own.enabled || !own.attachedRigidbody.simulated || ball.IsDummy) continue;
                // Each eligible ball gets one collision with that collider, and the number of
                // balls is returned.
                Physics2D.Collide(own, other);
                count++;
            }
            if (count == 0) Console.WriteLine("no ball in play");
            Frames(1);
            return count;
        }

        /// <summary>The active scene and what the player can see of the UI.</summary>
        public static string Show()
        {
            StringBuilder sb = new StringBuilder();
            // The header reads like "scene: Battle  time: 12.35s  timeScale: 1".
            sb.AppendLine($"scene: {SceneManager.GetActiveScene().name}  time: {Time.time:F2}s  timeScale: {Time.timeScale:0.##}");
            foreach (Selectable s in Object.FindObjectsOfType<Selectable>())
            {
                if (!Visible(s)) continue;
                // Toggles show on or off, sliders show their value such as 0.5, and other controls
                // show no state.
                string state = s switch
                {
                    Toggle t => t.isOn ? "on" : "off",
                    Slider sl => sl.value.ToString("0.##", CultureInfo.InvariantCulture),
                    _ => ""
                };
                string kind = s.GetType().Name.ToLowerInvariant();
                string selected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == s.gameObject ? " (selected)" : "";
                // A control line looks like "  [button] SkipRelic (disabled) (selected)".
                sb.AppendLine($"  [{kind}] {s.name}{(state.Length > 0 ? " = " + state : "")}{(s.IsInteractable() ? "" : " (disabled)")}{selected}");
            }
            foreach (TMP_Text t in Object.FindObjectsOfType<TMP_Text>())
            {
                if (t.enabled && Visible(t) && !string.IsNullOrWhiteSpace(t.text)) sb.AppendLine($"  \"{Plain(t.text)}\"");
            }
            foreach (Text t in Object.FindObjectsOfType<Text>())
            {
                if (t.enabled && Visible(t) && !string.IsNullOrWhiteSpace(t.text)) sb.AppendLine($"  \"{Plain(t.text)}\"");
            }
            // Only icons under a RelicUI are listed, so the relic-choice icons are left out.
            string[] relics = Object.FindObjectsOfType<RelicIcon>().Where(r => r.relic != null && r.GetComponentInParent<RelicUI>() != null)
                .Select(r => I2.Loc.LocalizationManager.GetTranslation(r.relic.nameKey)).ToArray();
            if (relics.Length > 0) sb.AppendLine("  relics: " + string.Join(", ", relics));
            BGMController music = BGMController.instance;
            foreach (AudioSource source in music != null ? new[] { music.mapAudioSource, music.battleAudioSource } : new AudioSource[0])
            {
                if (source.clip != null && (source.isPlaying || source.IsPaused)) sb.AppendLine($"  music: {source.clip.name}{(source.IsPaused ? " (paused)" : "")}");
            }
            // Sounds requested since the previous Show are listed, then cleared, so each Show
            // reports only the new ones.
            if (AudioSource.Requested.Count > 0) sb.AppendLine("  sounds: " + string.Join(", ", AudioSource.Requested.Select(c => c.name)));
            AudioSource.Requested.Clear();
            BattleController battle = Object.FindObjectOfType<BattleController>();
            if (battle != null) BattleStatus(sb, battle);
            return sb.ToString();
        }

        /// <summary>A text as the player reads it: rich-text tags dropped, lines joined.</summary>
        private static string Plain(string text) => System.Text.RegularExpressions.Regex.Replace(text, "<[^>]+>", "").Trim().Replace("\n", " / ");

        /// <summary>Hidden when a CanvasGroup above it is fully transparent.</summary>
        private static bool Visible(Component c) => c.GetComponentsInParent<CanvasGroup>().All(g => g.alpha > 0f);

        /// <summary>What a battle shows only in pictures: the enemies, the orb in hand and the special pegs.</summary>
        private static void BattleStatus(StringBuilder sb, BattleController battle)
        {
            Battle.Enemies.Enemy target = battle.GetComponent<Battle.TargetingManager>().currentTarget;
            foreach (Battle.Enemies.Enemy e in Object.FindObjectsOfType<Battle.Enemies.Enemy>())
            {
                string effects = string.Concat(e.StatusEffects.Select(x => $" {x.EffectType} {x.Intensity}"));
                // A line reads like "  enemy Slime 10/20 at x 3.5 Poison 2 (target)", with
                // "(Clone)" dropped from the name.
                sb.AppendLine($"  enemy {e.name.Replace("(Clone)", "")} {e.CurrentHealth}/{e.maxHealth} at x {e.transform.position.x:0.#}{effects}{(e == target ? " (target)" : "")}");
            }
            PachinkoBall ball = battle.pachinkoBall != null ? battle.pachinkoBall.GetComponent<PachinkoBall>() : null;
            // An orb in hand with no Attack component is reported as the navigation orb.
            if (ball != null && ball.available) sb.AppendLine($"  orb in hand: {ball.GetComponent<Attack>()?.GetNameWithLevel() ?? "navigation orb"}");
            // Only pegs in the battle's own scene that are not disabled are counted.
            Peg[] pegs = Object.FindObjectsOfType<Peg>().Where(p => p.gameObject.scene == battle.gameObject.scene && !p.IsDisabled()).ToArray();
            // Only crit, refresh and bomb pegs are listed, each group by peg name.
            foreach ((Peg.PegType type, string label) in new[] { (Peg.PegType.CRIT, "crit pegs"), (Peg.PegType.RESET, "refresh pegs"), (Peg.PegType.BOMB, "bombs") })
            {
                string names = string.Join(" ", pegs.Where(p => p.pegType == type).Select(p => p.name.Replace("(Clone)", "")));
                if (names.Length > 0) sb.AppendLine($"  {label}: {names}");
            }
        }
    }
}

// Stand-in for Rewired's input core: players whose action states (buttons, axes) the host sets for a frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2,
        Custom = 20
    }

    public interface IControllerTemplate
    {
    }

    public interface IControllerTemplateAxis
    {
    }

    public class Controller
    {
        internal Controller(ControllerType type)
        {
            this.type = type;
        }

        public ControllerType type { get; }
    }

    public static class ReInput
    {
        static ReInput()
        {
            // Button edges and previous axis values roll over at the end of each frame, so Update and LateUpdate both see them.
            Runtime.EndOfFrame += () =>
            {
                foreach (Player p in players.All) p.EndFrame();
            };
        }

        public static PlayerHelper players { get; } = new PlayerHelper();

        public sealed class PlayerHelper
        {
            private readonly Dictionary<int, Player> _players = new Dictionary<int, Player>();

            internal IEnumerable<Player> All => _players.Values;

            public Player GetPlayer(int playerId)
            {
                if (!_players.TryGetValue(playerId, out Player p))
                {
                    p = new Player();
                    _players[playerId] = p;
                }
                return p;
            }
        }
    }

    public class Player
    {
        private readonly HashSet<string> _held = new HashSet<string>();
        private readonly HashSet<string> _down = new HashSet<string>();
        private readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        private readonly Dictionary<string, float> _prevAxes = new Dictionary<string, float>();

        internal Player()
        {
        }

        public ControllerHelper controllers { get; } = new ControllerHelper();

        public bool GetButtonDown(string actionName) => _down.Contains(actionName);
        public bool GetButton(string actionName) => _held.Contains(actionName);
        public float GetAxis(string actionName) => _axes.TryGetValue(actionName, out float v) ? v : 0f;
        public float GetAxisPrev(string actionName) => _prevAxes.TryGetValue(actionName, out float v) ? v : 0f;

        /// <summary>The host presses a button: down during the next frame, held until released.</summary>
        internal void Press(string actionName)
        {
            if (_held.Add(actionName)) _down.Add(actionName);
        }

        internal void Release(string actionName)
        {
            _held.Remove(actionName);
        }

        /// <summary>The host sets an axis; it keeps its value until set again.</summary>
        internal void SetAxis(string actionName, float value) => _axes[actionName] = value;

        internal void SetLastActiveController(ControllerType type) => controllers.SetLastActive(type);

        internal void EndFrame()
        {
            _down.Clear();
            _prevAxes.Clear();
            foreach (KeyValuePair<string, float> a in _axes) _prevAxes[a.Key] = a.Value;
        }

        public sealed class ControllerHelper
        {
            private readonly Dictionary<ControllerType, Controller> _controllers = new Dictionary<ControllerType, Controller>();
            private Controller _lastActive;

            /// <summary>Null until the host reports input from some controller.</summary>
            public Controller GetLastActiveController() => _lastActive;

            internal void SetLastActive(ControllerType type)
            {
                if (!_controllers.TryGetValue(type, out Controller c))
                {
                    c = new Controller(type);
                    _controllers[type] = c;
                }
                _lastActive = c;
            }
        }
    }
}

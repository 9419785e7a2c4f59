// Placeholder art and sound: blank sprites, silent clips, and the animation clips and controllers the host
// defines, whose events reach the game's code as Unity animation events do.
using System.Linq;
using UnityEngine;

namespace Host
{
    internal static class Art
    {
        public static Sprite Sprite(string name, float width = 1f, float height = 1f)
        {
            Sprite s = UnityEngine.Sprite.Create(new Texture2D(32, 32), new Rect(0f, 0f, width * 32f, height * 32f), new Vector2(0.5f, 0.5f), 32f);
            s.name = name;
            return s;
        }

        public static AudioClip Sound(string name, float length = 0.5f) => new AudioClip { name = name, length = length };

        public static Material Material(string name) => new Material((Shader)null) { name = name };

        /// <summary>A clip; events are (time, method) pairs called by SendMessage on the animator's object.</summary>
        public static AnimationClip Clip(string name, float length, bool loop = false, params (float time, string method)[] events)
        {
            return new AnimationClip
            {
                name = name,
                length = length,
                isLooping = loop,
                events = events.Select(e => new AnimationEvent { time = e.time, functionName = e.method }).ToArray()
            };
        }

        /// <summary>A controller whose entry state loops an idle clip; add trigger and bool states with State/BoolState.</summary>
        public static RuntimeAnimatorController Controller(string name, float idleLength = 1f)
        {
            RuntimeAnimatorController c = new RuntimeAnimatorController { name = name };
            c.AddState("idle", Clip(name + "_idle", idleLength, true));
            return c;
        }

        public static RuntimeAnimatorController State(this RuntimeAnimatorController c, string trigger, float length, params (float time, string method)[] events)
        {
            c.AddState(trigger, Clip(c.name + "_" + trigger, length, false, events), trigger);
            return c;
        }

        public static RuntimeAnimatorController BoolState(this RuntimeAnimatorController c, string parameter, float length = 1f)
        {
            c.AddState(parameter, Clip(c.name + "_" + parameter, length, true), boolParameter: parameter);
            return c;
        }

        /// <summary>A transition to a state (made with a looping clip) that only transitions reach: when the condition
        /// holds, or with none when the from-state's clip ends.</summary>
        public static RuntimeAnimatorController Transition(this RuntimeAnimatorController c, string from, string to, System.Func<Animator, bool> when = null)
        {
            c.AddTransition(from, to, Clip(c.name + "_" + to, 0.5f, true), when);
            return c;
        }

        public static RuntimeAnimatorController Parameter(this RuntimeAnimatorController c, string parameter, AnimatorControllerParameterType type)
        {
            c.AddParameter(parameter, type);
            return c;
        }
    }
}

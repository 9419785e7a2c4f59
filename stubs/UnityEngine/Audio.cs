// Stand-in for the Unity engine's audio: sources and mixers keep their state; a playing source stays
// "playing" for its clip's length of game time. Nothing is heard.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public int samples => (int)(length * frequency);
        /// <summary>
        /// The rate and channel count are fixed here whatever the clip is, unlike Unity, which
        /// reports the clip's own values.
        /// </summary>
        public int frequency => 44100;
        public int channels => 2;
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        private float _playStart = float.NegativeInfinity;
        private bool _playing;
        private bool _paused;

        [field: SerializeField]
        public AudioClip clip { get; set; }
        [field: SerializeField]
        public float volume { get; set; } = 1f;
        [field: SerializeField]
        public float pitch { get; set; } = 1f;
        [field: SerializeField]
        public bool loop { get; set; }
        [field: SerializeField]
        public bool mute { get; set; }
        [field: SerializeField]
        public bool playOnAwake { get; set; } = true;
        [field: SerializeField]
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        [field: SerializeField]
        public float spatialBlend { get; set; }
        [field: SerializeField]
        public int priority { get; set; } = 128;
        public bool ignoreListenerPause { get; set; }

        /// <summary>The clips started with PlayOneShot, by this source and (until the host reports them) by every source.</summary>
        internal readonly List<AudioClip> OneShots = new List<AudioClip>();
        internal static readonly List<AudioClip> Requested = new List<AudioClip>();

        public float time
        {
            get => _playing ? Time.time - _playStart : 0f;
            set => _playStart = Time.time - value;
        }

        internal bool IsPaused => _playing && _paused;

        public bool isPlaying => _playing && !_paused && (loop || clip == null || Time.time - _playStart < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));

        public void Play()
        {
            _playing = true;
            _paused = false;
            _playStart = Time.time;
        }

        public void PlayDelayed(float delay)
        {
            Play();
            _playStart += delay;
        }

        public void Stop() => _playing = false;

        public void Pause() => _paused = true;

        public void UnPause() => _paused = false;

        public void PlayOneShot(AudioClip oneShot) => PlayOneShot(oneShot, 1f);

        /// <summary>
        /// This stub ignores volumeScale and only records the clip, unlike Unity, where the scale
        /// multiplies the source's volume for that shot.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot == null) return;
            OneShots.Add(oneShot);
            Requested.Add(oneShot);
        }

        /// <summary>
        /// The body is empty in this stub, unlike Unity, which plays the clip at the position from
        /// a temporary source that destroys itself when done.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>
        /// The stub stores any name and always returns true, unlike Unity, which returns false when
        /// the mixer exposes no parameter by that name.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);

        public bool ClearFloat(string name) => _values.Remove(name);
    }
}

// Stand-in for Unity's post-processing stack: a volume whose profile holds effect settings (only the vignette is used); state only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public class FloatParameter
    {
        public float value;
        public bool overrideState;
    }

    public abstract class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class Vignette : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings s in settings)
            {
                // This type test also matches subclasses of T, whereas the post-processing
                // package's TryGetSettings requires the exact type; for a sealed type such as
                // Vignette both give the same result.
                if (s is T t)
                {
                    outSetting = t;
                    return true;
                }
            }
            outSetting = null;
            return false;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public bool isGlobal;
        public float weight = 1f;
        public PostProcessProfile sharedProfile;
        private PostProcessProfile _profile;

        /// <summary>This volume's own copy of the shared profile (settings cloned), made on first access as in Unity.</summary>
        public PostProcessProfile profile
        {
            get
            {
                if (_profile == null)
                {
                    _profile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null)
                    {
                        foreach (PostProcessEffectSettings s in sharedProfile.settings) _profile.settings.Add(Object.Instantiate(s));
                    }
                }
                return _profile;
            }
            set => _profile = value;
        }
    }
}

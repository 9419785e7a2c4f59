// Stand-in for Unity's render-pipeline and video namespaces, which the game imports without using; one small component each, state only.

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float weight = 1f;
        public float priority;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : MonoBehaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : MonoBehaviour
    {
        public string url;
        public bool isLooping;
        public bool playOnAwake = true;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }
}

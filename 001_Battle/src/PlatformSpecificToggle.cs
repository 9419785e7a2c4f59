/*
 * On Awake, sets the active state of targetObjs to show; if the list is null or empty, it sets
 * this object instead. This happens only when the platform check agrees with when. With when true,
 * the change happens only on the chosen platform; with when false, only on the other platforms. In
 * every other case nothing is touched, and the objects keep their scene state.
 */
using UnityEngine;

public class PlatformSpecificToggle : MonoBehaviour
{
    public enum Platform
    {
        PC, 
        PC_STANDALONE,
        CONSOLE,
        MOBILE,
        WEB
    }

    public Platform platform;
    [Tooltip("Show or hide?")]
    public bool show = true;
    [Tooltip("Active when we are the target platform, or not?")]
    public bool when = true;
    [Tooltip("null = this. Used because we can't enable ourselves")]
    public GameObject[] targetObjs;

    
    void Awake()
    {
        if (when && currentPlatformMatchesTarget())
        {
            if (targetObjs == null || targetObjs.Length == 0)
            {
                // Example: with show false, when true and platform MOBILE, this object hides
                // itself on a phone and is left as it is on PC.
                gameObject.SetActive(show);
            }
            else
            {
                foreach (var t in targetObjs)
                {
                    t.SetActive(show);
                }
            }
        }
        else if (!when && !currentPlatformMatchesTarget())
        {
            if (targetObjs == null || targetObjs.Length == 0)
            {
                gameObject.SetActive(show);
            }
            else
            {
                foreach (var t in targetObjs)
                {
                    t.SetActive(show);
                }
            }
        }
    }

    /// <summary>
    /// PC covers anything that is not a console or mobile, WebGL included. PC_STANDALONE is the
    /// same but excludes WebGL. An unlisted enum value returns false.
    /// </summary>
    private bool currentPlatformMatchesTarget()
    {
        switch (platform)
        {
            case Platform.PC:
                return !Application.isConsolePlatform && !Application.isMobilePlatform;
            case Platform.PC_STANDALONE:
                return !Application.isConsolePlatform && !Application.isMobilePlatform &&
                       Application.platform != RuntimePlatform.WebGLPlayer;
            case Platform.CONSOLE:
                return Application.isConsolePlatform;
            case Platform.MOBILE:
                return Application.isMobilePlatform;
            case Platform.WEB:
                return Application.platform == RuntimePlatform.WebGLPlayer;
        }

        return false;
    }
    
}

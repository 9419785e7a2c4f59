/*
 * Base asset for a map entry, giving each kind its background, pegboard frame, music and scene
 * overrides. The background and pegboard frame getters prefer the inspector override and fall back
 * to the value assigned at runtime, so setting either property has no visible effect while an
 * override is set. Each subclass reports its own scene type.
 */
using UnityEngine;

public abstract class MapData : ScriptableObject
{
    public GameObject backgroundOverride;
    public GameObject pegboardFrameOverride;

    private GameObject assignedBackground;
    private GameObject assignedPegboardFrame;

    public GameObject background
    {
        get
        {
            if (backgroundOverride != null) return backgroundOverride;
            return assignedBackground;
        }
        set => assignedBackground = value;
    }

    public GameObject pegboardFrame
    {
        get
        {
            if (pegboardFrameOverride != null) return pegboardFrameOverride;
            return assignedPegboardFrame;
        }
        set => assignedPegboardFrame = value;
    }

    [SerializeField] protected AudioClip _musicOverride;
    [SerializeField] protected string _sceneOverride;

    public AudioClip GetMusicOverride()
    {
        return _musicOverride;
    }

    public string GetSceneOverride()
    {
        return _sceneOverride;
    }

    public abstract SceneType GetSceneType();

    [Tooltip("If true, this mapdata will be repeatable.")]
    public bool ignoreRemove;
}

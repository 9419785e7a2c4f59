// The boss portrait; a boss can replace its icon and tint.
using UnityEngine;
using UnityEngine.UI;

public class BossImage : MonoBehaviour
{
    [SerializeField] private Image _icon;

    /// <summary>
    /// Lazily falls back to the first Image on this object or its children, including inactive
    /// ones, and caches it. When none is found, both overrides do nothing.
    /// </summary>
    private Image Icon
    {
        get
        {
            if (_icon == null)
            {
                _icon = GetComponentInChildren<Image>(true);
            }

            return _icon;
        }
    }

    public void OverrideBossIcon(Sprite sprite)
    {
        if (Icon != null)
        {
            Icon.sprite = sprite;
        }
    }

    public void OverrideBossIconColor(Color color)
    {
        if (Icon != null)
        {
            Icon.color = color;
        }
    }
}

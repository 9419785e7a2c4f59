using UnityEngine;

public class DebugHideSprite : MonoBehaviour
{
    /// <summary>
    /// Runs once, so a renderer re-enabled later stays visible.
    /// </summary>
    private void Start()
    {
        // Find the SpriteRenderer component on the same GameObject
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();

        // Disable the SpriteRenderer to hide the sprite
        spriteRenderer.enabled = false;
    }
}

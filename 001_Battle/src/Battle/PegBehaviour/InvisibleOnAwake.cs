using UnityEngine;

namespace Battle.PegBehaviour
{
    /// <summary>
    /// Use this with GameObject objects that you want to be invisible at first until revealed.
    /// </summary>
    public class InvisibleOnAwake : MonoBehaviour
    {
        private void Awake()
        {
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            // Only alpha is cleared, so the colour is kept for a later reveal.
            Color colorTemp = spriteRenderer.color;
            colorTemp.a = 0f;
            spriteRenderer.color = colorTemp;
        }
    }
}

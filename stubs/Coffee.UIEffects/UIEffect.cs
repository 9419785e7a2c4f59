// Stand-in for Coffee.UIEffects' UIEffect: a UI graphic effect whose factors (0..1) are kept as serialized state.
using UnityEngine;

namespace Coffee.UIEffects
{
    public class UIEffect : MonoBehaviour
    {
        [SerializeField]
        private float m_EffectFactor = 1f;
        [SerializeField]
        private float m_ColorFactor = 1f;

        public float effectFactor
        {
            get => m_EffectFactor;
            set => m_EffectFactor = Mathf.Clamp01(value);
        }

        public float colorFactor
        {
            get => m_ColorFactor;
            set => m_ColorFactor = Mathf.Clamp01(value);
        }
    }
}

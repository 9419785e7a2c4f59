// Stand-in for TextMeshPro's TMP_Text: the text (kept exactly as set, rich-text tags included) and its colour as a UI graphic.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = "";

        public string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }
    }
}

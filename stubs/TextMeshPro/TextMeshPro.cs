// Stand-in for TextMeshPro's TextMeshPro: text drawn in the world, outside a canvas.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}

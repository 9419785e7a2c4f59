// Stand-in for TextMeshPro's TextMeshProUGUI: text drawn on a UI canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}

// Stand-in for TextMeshPro's TMP_Dropdown: the game only declares a field of this type.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
    }
}

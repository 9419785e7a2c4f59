/*
 * Declares no members; it only adds a distinct component type to a GameObject.
 */
using UnityEngine;

namespace UI.UIUtils
{
    public class BackgroundCamera : MonoBehaviour
    {
    }
}

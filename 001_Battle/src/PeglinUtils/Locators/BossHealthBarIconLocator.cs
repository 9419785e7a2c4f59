/*
 * An empty MonoBehaviour with no members or behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUtils.Locators
{
    public class BossHealthBarIconLocator : MonoBehaviour
    {
    }
}

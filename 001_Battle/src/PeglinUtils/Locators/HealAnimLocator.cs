/*
 * An empty MonoBehaviour; it declares no fields or methods.
 */
using UnityEngine;

namespace PeglinUtils.Locators
{
    public class HealAnimLocator : MonoBehaviour
    {
    }
}

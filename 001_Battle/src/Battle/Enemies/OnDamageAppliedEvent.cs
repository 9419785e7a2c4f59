/*
 * Serializable UnityEvent with one string argument, so handlers can be assigned in the Inspector.
 */
using UnityEngine.Events;

namespace Battle.Enemies
{
    [System.Serializable]
    public class OnDamageAppliedEvent : UnityEvent<string>
    {
    }
}

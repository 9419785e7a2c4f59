using UnityEngine;

namespace Battle.Enemies
{
    /// <summary>
    /// Used for things like shields or enemies that may be on other enemies
    /// </summary>
    public class EnemySubcomponent : MonoBehaviour
    {
    }
}

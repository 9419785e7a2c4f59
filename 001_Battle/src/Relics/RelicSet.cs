/*
 * Serializable asset holding a list of relics, used as a relic pool; the property returns the list
 * itself, not a copy.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Relics {
    [CreateAssetMenu(fileName = "NewRelicSet", menuName = "Relics/RelicSet")]
    public class RelicSet : ScriptableObject {
        [SerializeField] private List<Relic> _relics;
        public List<Relic> relics => _relics;
    }

}

/*
 * An editor button that clears all children and lays numPegs copies of the prefab in a horizontal
 * row.
 */
using NaughtyAttributes;
using UnityEngine;
using MoreMountains.Tools;

namespace Battle.PegBehaviour
{
    public class SpacedPegSpawner : NonDummyPegboardBehaviour
    {
        public GameObject pegPrefab;
        public int numPegs = 12;
        public float distanceChange = 1.5f;
        public float initialOffset = 0f;

        [Button]
        private void CreatePegs()
        {
            transform.MMDestroyAllChildren();

            for (int i = 0; i < numPegs; i++)
            {
                var peg = Instantiate(pegPrefab, transform);
                // Peg i sits at initialOffset + i * distanceChange to the right; with the defaults
                // of 0 and 1.5, the pegs land at 0, 1.5, 3 and on up to 16.5.
                peg.transform.position = transform.position + (Vector3.right * (initialOffset + (distanceChange * i)));
            }
        }
    }
}

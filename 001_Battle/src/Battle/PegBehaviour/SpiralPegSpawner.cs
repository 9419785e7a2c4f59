/*
 * An editor button that places numArms spiral arms of prefab copies, each arm starting at an
 * evenly spaced angle and stepping outward peg by peg.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class SpiralPegSpawner : NonDummyPegboardBehaviour
    {
        private const float GOLDEN_RATIO = 1.618033988749f;
        public GameObject pegPrefab;
        public int numArms = 5;
        public int numPegsPerArm = 20;
        public float angleChange = 6f;
        public float distanceChange = 0.4f;

        [Button]
        private void CreatePegs()
        {
            // Existing children are not cleared, so each press adds another full set of pegs.
            for (int j = 0; j < numArms; j++)
            {
                float angle = j * 2 * Mathf.PI / numArms;
                float distance = 0.5f;
                // The angle steps are in radians, so the default of 6 turns about 344 degrees per
                // peg; the distance starts at 0.5 and grows by 0.4 per peg.
                var currentAngle = angleChange;
                for (int i = 0; i < numPegsPerArm; i++)
                {
                    var peg = Instantiate(pegPrefab, transform);
                    peg.transform.position = transform.position + new Vector3(Mathf.Sin(angle), Mathf.Cos(angle)) * distance;
                    angle += currentAngle;
                    distance += distanceChange;

                }
            }
        }
    }
}

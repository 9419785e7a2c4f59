using Battle.PegBehaviour;
using NaughtyAttributes;
using UnityEngine;

namespace PeglinDebug
{
    /// <summary>
    /// Draws board bounds, bumpers and spawn points in the editor and counts the pegs under this
    /// object.
    /// </summary>
    public class DebugDisplayPegBoundaries : MonoBehaviour
    {
        public float xBoundary = 8f;

        public float yBoundary = 5.6f;

        public float yOffset = -2.12f;

        public Vector3 spawnPointOffset = new Vector3(0f, -1.5f, 0f);

        public Vector3 orbSpawnPoint = new Vector3(0f, 4f, 0f);

        public Vector2[] bottomBumperPositions = new Vector2[4]
        {
            new Vector2(-5.5f, -8f),
            new Vector2(-2f, -8f),
            new Vector2(2f, -8f),
            new Vector2(5.5f, -8f),
        };

        public Vector3[] alternateSpawns;

        public float bottomBumperSize;

        [ReadOnly]
        public int numPegs;

        private void Awake()
        {
            // Editor-only helper, so it switches itself off in play mode.
            if (Application.isPlaying)
            {
                base.enabled = false;
            }
        }

        private void OnValidate()
        {
            // Keeps the read-only count current whenever an inspector value changes.
            CountPegs();
        }

        [NaughtyAttributes.Button(null, EButtonEnableMode.Always)]
        private void CountPegs()
        {
            numPegs = 0;
            RotatingPegCircle[] componentsInChildren = GetComponentsInChildren<RotatingPegCircle>();
            RotatingPegCircle[] array = componentsInChildren;
            foreach (RotatingPegCircle rotatingPegCircle in array)
            {
                // A rotating circle holds several pegs, so its numPegs is added rather than one
                // per component.
                numPegs += rotatingPegCircle.numPegs;
            }
            // Also counts plain Peg components among the children.
            numPegs += GetComponentsInChildren<Peg>().Length;
        }

        private void OnDrawGizmos()
        {
            // The box is centred yOffset below the transform and extends xBoundary and yBoundary
            // to each side, so the defaults draw a 16 by 11.2 box.
            Vector3 vector = base.transform.position + Vector3.up * yOffset;
            Vector3 vector2 = vector + new Vector3(-xBoundary, -yBoundary);
            Vector3 vector3 = vector + new Vector3(xBoundary, -yBoundary);
            Vector3 vector4 = vector + new Vector3(xBoundary, yBoundary);
            Vector3 vector5 = vector + new Vector3(-xBoundary, yBoundary);
            Gizmos.DrawLine(vector2, vector3);
            Gizmos.DrawLine(vector3, vector4);
            Gizmos.DrawLine(vector4, vector5);
            Gizmos.DrawLine(vector5, vector2);
            if (bottomBumperPositions != null)
            {
                Vector2[] array = bottomBumperPositions;
                foreach (Vector2 vector6 in array)
                {
                    Gizmos.DrawSphere(base.transform.position + (Vector3)vector6, bottomBumperSize);
                }
            }
            // The colour is set after the box and bumpers are drawn, so only the spawn markers are
            // green.
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(base.transform.position + orbSpawnPoint + spawnPointOffset, 0.2f);
            if (alternateSpawns != null)
            {
                Vector3[] array2 = alternateSpawns;
                foreach (Vector3 vector7 in array2)
                {
                    // Alternate spawns are cast to Vector2, so their z value is dropped.
                    Vector2 v = vector7;
                    Gizmos.DrawSphere(base.transform.position + (Vector3)v + spawnPointOffset, 0.2f);
                }
            }
        }
    }
}

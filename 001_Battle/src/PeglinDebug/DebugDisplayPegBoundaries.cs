/*
 * Draws editor gizmos that outline a peg board's play area, its bottom bumpers and its orb spawn
 * points, and keeps a peg count for the inspector. Every position is an offset from this object's
 * transform. OnValidate and an inspector button both run the same count. The component turns
 * itself off while the game is playing.
 */
using Battle.PegBehaviour;
using NaughtyAttributes;
using UnityEngine;

namespace PeglinDebug
{
    public class DebugDisplayPegBoundaries : MonoBehaviour
    {
        public float xBoundary = 8f;

        public float yBoundary = 5.6f;

        /// <summary>
        /// Moves the rectangle's centre up or down. With the defaults the box spans x from -8 to 8
        /// and y from -7.72 to 3.48 around the transform.
        /// </summary>
        public float yOffset = -2.12f;

        /// <summary>
        /// Added to every spawn marker, so the default main spawn is drawn at y = 4 - 1.5 = 2.5.
        /// </summary>
        public Vector3 spawnPointOffset = new Vector3(0f, -1.5f, 0f);

        public Vector3 orbSpawnPoint = new Vector3(0f, 4f, 0f);

        public Vector2[] bottomBumperPositions = new Vector2[4]
        {
            new Vector2(-5.5f, -8f),
            new Vector2(-2f, -8f),
            new Vector2(2f, -8f),
            new Vector2(5.5f, -8f),
        };

        /// <summary>
        /// Only the x and y of each entry are drawn; z is dropped.
        /// </summary>
        public Vector3[] alternateSpawns;

        public float bottomBumperSize;

        [ReadOnly]
        public int numPegs;

        private void Awake()
        {
            if (Application.isPlaying)
            {
                enabled = false;
            }
        }

        private void OnValidate()
        {
            CountPegs();
        }

        [NaughtyAttributes.Button(null, EButtonEnableMode.Always)]
        private void CountPegs()
        {
            numPegs = 0;
            // Each rotating circle adds its numPegs field, and every Peg component found below
            // this object is added on top of that.
            RotatingPegCircle[] pegCircles = GetComponentsInChildren<RotatingPegCircle>();
            foreach (RotatingPegCircle rotatingPegCircle in pegCircles)
            {
                numPegs += rotatingPegCircle.numPegs;
            }
            numPegs += GetComponentsInChildren<Peg>().Length;
        }

        private void OnDrawGizmos()
        {
            Vector3 center = transform.position + Vector3.up * yOffset;
            Vector3 bottomLeft = center + new Vector3(-xBoundary, -yBoundary);
            Vector3 bottomRight = center + new Vector3(xBoundary, -yBoundary);
            Vector3 topRight = center + new Vector3(xBoundary, yBoundary);
            Vector3 topLeft = center + new Vector3(-xBoundary, yBoundary);
            Gizmos.DrawLine(bottomLeft, bottomRight);
            Gizmos.DrawLine(bottomRight, topRight);
            Gizmos.DrawLine(topRight, topLeft);
            Gizmos.DrawLine(topLeft, bottomLeft);
            if (bottomBumperPositions != null)
            {
                foreach (Vector2 bumperPosition in bottomBumperPositions)
                {
                    // Bumpers are drawn before the colour is set to green, so they use whatever
                    // gizmo colour is current.
                    Gizmos.DrawSphere(transform.position + (Vector3)bumperPosition, bottomBumperSize);
                }
            }
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(transform.position + orbSpawnPoint + spawnPointOffset, 0.2f);
            if (alternateSpawns != null)
            {
                foreach (Vector3 alternateSpawn in alternateSpawns)
                {
                    Vector2 spawn2D = alternateSpawn;
                    Gizmos.DrawSphere(transform.position + (Vector3)spawn2D + spawnPointOffset, 0.2f);
                }
            }
        }
    }
}

/*
 * Builds a ring of pegs around this object at start and spins the whole ring. In play mode it
 * hands the new pegs to the battle controller; dummy copies skip creation.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class RotatingPegCircle : NonDummyPegboardBehaviour
    {
        public GameObject pegPrefab;
        public int numPegs = 15;
        public float radius = 1f;
        public float rotateSpeed = 1f;

        private System.Collections.Generic.List<Peg> _pegs;

        private void Start()
        {
            if (!isDummy)
            {
                CreatePegs();
            }
        }

        private void FixedUpdate()
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so rotateSpeed is in
            // degrees per second about z.
            transform.Rotate(0, 0, rotateSpeed * Time.deltaTime);

        }

        private void CreatePegs()
        {
            _pegs = new System.Collections.Generic.List<Peg>();
            for (int i = 0; i < numPegs; i++)
            {
                // The angles are evenly spaced, with zero at the top because x uses sine and y
                // uses cosine; with 15 pegs each step is 24 degrees.
                var angle = i * 2 * Mathf.PI / numPegs;

                float x = Mathf.Sin(angle) * radius;
                float y = Mathf.Cos(angle) * radius;
                GameObject newPeg = Instantiate(pegPrefab, transform);
                newPeg.transform.localPosition = new Vector3(x, y, 0);
                // If pegPrefab has no Peg on its root, a null is added to the list.
                _pegs.Add(newPeg.GetComponent<Peg>());
            }

            //Don't try to run this in editor mode
            if (Application.IsPlaying(gameObject))
            {
                // Found by tag; without a tagged controller the pegs are not registered.
                var controller = GameObject.FindWithTag("GameController")?.GetComponent<BattleController>();
                if (controller != null)
                {
                    controller.AddPegs(_pegs);
                }
            }
        }
    }
}

using NaughtyAttributes;
using UnityEngine;

namespace Battle.PegBehaviour
{
    /// <summary>
    /// Used to denote that this piece of a pair of pegs are mirroed, one on the left and one on the right.
    /// Pegs denoted as 'Mirrored' means that when one mirrored peg is hit, the other in its pair of pegs will also
    /// be hit.
    /// </summary>
    public class MirroredPeg : MonoBehaviour
    {
        public Vector2 mirrorVector = Vector2.left;
        [ReadOnly]
        public MirroredPeg mirrorPair;
        private Peg _peg;
        private bool _hit;

        private void OnEnable()
        {
            BattleController.onRefreshPotionActivated += HandleRefreshPegHit;
            Peg.OnPegHit += CheckForPegHit;
        }

        private void OnDisable()
        {
            BattleController.onRefreshPotionActivated -= HandleRefreshPegHit;
            Peg.OnPegHit -= CheckForPegHit;
        }

        private void Awake()
        {
            _peg = GetComponent<Peg>();
        }

        private void Start()
        {
            // Only the first peg of a pair spawns its partner. The copy is given its pair before
            // its own Start runs, so it does not spawn another one.
            if (mirrorPair == null)
            {
                Vector2 newPegPos = transform.position;
                if (mirrorVector.x < 0)
                {
                    // Only mirroring across x = 0 is supported, and only when the x component of
                    // mirrorVector is negative; any other vector places the copy on top of the
                    // original.
                    newPegPos.x *= -1;
                }
                var newPeg = Instantiate(gameObject, newPegPos, Quaternion.identity);
                newPeg.transform.parent = transform.parent;
                mirrorPair = newPeg.GetComponent<MirroredPeg>();
                mirrorPair.mirrorPair = this;

                // We need to inform peg manager ourselves so that its recognized by the rest of the game that this peg
                // was added. Alternatively we could go and rewrite how pegs are loaded in and added but this is just easier.
                var pegComp = newPeg.GetComponentInChildren<Peg>();
                // Instantiated pegs bypass normal board loading, so this event is what registers
                // the copy.
                Peg.OnPegAdded?.Invoke(pegComp.gameObject);
            }
        }

        private void CheckForPegHit(Peg.PegType pegType, Peg peg)
        {
            if (peg == _peg && pegType != Peg.PegType.RESET)
            {
                // Marking this side as hit stops the partner's activation from bouncing back and
                // re-triggering it.
                _hit = true;
                mirrorPair.MirroredHit();
            }
        }

        public void MirroredHit()
        {
            // Each side triggers its partner at most once per frame, because LateUpdate clears the
            // flag.
            if (!_hit && !_peg.IsDisabled())
            {
                // The partner activates as auto-activated, which raises OnPegHit again for it.
                _peg.PegActivated(true);
            }
        }

        private void HandleRefreshPegHit()
        {
            _hit = false;
        }

        private void LateUpdate()
        {
            // Clearing the flag every frame allows the pair to trigger each other again on later
            // hits.
            _hit = false;
        }

        private void OnDrawGizmos()
        {
            Vector2 gizmoPos = transform.position;
            if (mirrorVector.x < 0)
            {
                gizmoPos.x *= -1;
            }
            Gizmos.DrawSphere(gizmoPos, 0.2f);
        }
    }
}

/*
 * Makes a peg group hop at random between its starting position and a fixed offset after each
 * completed turn. Each hop is a DOTween scale-down, then a move, then a scale-up. As an
 * IDummiableMovingPeg, a dummy copy never teleports on its own. Instead its position and scale are
 * pushed in through SetPosition and SetScale, which non-dummies ignore. SetDummyStatus has to run
 * before OnEnable and Start for the dummy to skip the turn subscription and the id creation.
 * StartTeleport still rechecks the flag.
 */
using System;
using UnityEngine;
using NaughtyAttributes;
using Battle;
using DG.Tweening;

namespace Battle.PegBehaviour
{
    public class PegTeleport : MonoBehaviour, IDummiableMovingPeg
    {
        /// <summary>
        /// Target scale of the shrink tween; the Horizontal entry is (0,1), which squashes x, and
        /// Vertical is (1,0), which squashes y.
        /// </summary>
        [Dropdown("GetDisappearVectors")]
        [Tooltip("What will this scale down to when disappearing? Can be both for a shrinking effect or just vert/horizfor more of a mirror teleport effect.")]
        public Vector2 disappearVector;

        /// <summary>
        /// Compared against Random.value once per turn, so 0.5 moves on about half of the turns.
        /// </summary>
        [Range(0, 1)]
        [Tooltip("The percent chance this will teleport")]
        public float percentMovement = .5f;
        /// <summary>
        /// Used for both the shrink and the regrow tween, so one full hop takes twice this time.
        /// </summary>
        public float disappearTime = .35f;
        [HideInInspector]
        public string id;
        private bool _isDummy = false;

        [Tooltip("Will move this to position + offset")]
        public Vector2 teleportOffset;

        /// <summary>
        /// Captured in world space in Awake; both targets derive from it, so the peg only ever
        /// alternates between two spots.
        /// </summary>
        private Vector2 _initialPos;
        private Vector3 _initialScale;
        private bool _atInitial = true;

        private DropdownList<Vector2> GetDisappearVectors()
        {
            DropdownList<Vector2> vecList = new DropdownList<Vector2>
            {
                { "Horizontal", Vector2.up },
                { "Vertical", Vector2.right },
                { "Shrink", Vector2.zero }
            };
            return vecList;
        }

        void Awake()
        {
            _initialPos = transform.position;
            _initialScale = transform.localScale;
        }

        private void Start()
        {
            if (!_isDummy)
            {
                // Each non-dummy gets a new GUID on every run; a dummy keeps its serialized value.
                id = Guid.NewGuid().ToString();
            }
        }

        void OnEnable()
        {
            if (!_isDummy)
            {
                BattleController.OnTurnComplete += StartTeleport;
            }
        }

        void OnDisable()
        {
            if (!_isDummy)
            {
                BattleController.OnTurnComplete -= StartTeleport;
            }
        }

        void StartTeleport()
        {
            if (_isDummy)
            {
                return;
            }
            // Random.value lies in [0,1], so a percentMovement of 0 never teleports.
            if (UnityEngine.Random.value < percentMovement)
            {
                Vector2 teleportTarget;
                // The flag flips before the tween starts, so a turn ending mid-hop aims at the
                // other spot.
                if (_atInitial)
                {
                    teleportTarget = _initialPos + teleportOffset;
                    _atInitial = false;
                }
                else
                {
                    teleportTarget = _initialPos;
                    _atInitial = true;
                }
                // The lambda captures teleportTarget, and the move happens only after the shrink
                // finishes.
                transform.DOScale(disappearVector, disappearTime).onComplete += () => DisappearComplete(teleportTarget);
            }
        }

        private void DisappearComplete(Vector2 target)
        {
            transform.position = target;

            // Grows back to the scale recorded in Awake, not to the scale the peg had when the
            // tween began.
            transform.DOScale(_initialScale, disappearTime);
        }

        void OnDrawGizmos()
        {
            var pegs = GetComponentsInChildren<Peg>();
            foreach (var peg in pegs)
            {
                // Previews in the editor where each child peg would land after the offset.
                Gizmos.DrawSphere(peg.transform.position + (Vector3)teleportOffset, .2f);
            }
        }

        public string GetId()
        {
            return id;
        }

        public void SetDummyStatus(bool status)
        {
            _isDummy = status;
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Only dummies accept an outside position; a real peg moves only through StartTeleport.
        /// </summary>
        public void SetPosition(Vector3 position)
        {
            if (_isDummy)
            {
                transform.position = position;
            }
        }

        public Vector3 GetScale()
        {
            return transform.localScale;
        }

        /// <summary>
        /// As with SetPosition, only a dummy takes an outside scale.
        /// </summary>
        public void SetScale(Vector3 scale)
        {
            if (_isDummy)
            {
                transform.localScale = scale;
            }
        }

        public string GetObjectName()
        {
            return gameObject.name;
        }
    }
}

/*
 * Keeps orbs dropping through the main menu's peg fields in an endless loop. A drop starts by
 * choosing a random position above a random peg and broadcasting it, which sends the nearest
 * character walking there and asks it to play its drop animation. The orb is only spawned when
 * that animation raises CharacterSelectPeglin.OnDropOrbAnimationTrigger, using the stored
 * _nextOrbPos. numPachinkoBalls counts live orbs, including extra ones split off by multiball, and
 * the next drop is requested when it falls to zero. Destroying a reset peg resets the fields and
 * places a new reset peg.
 */
using System.Collections;
using Battle.PegBehaviour;
using UnityEngine;

namespace PeglinUI.MainMenu
{
    public class MainMenuRandomOrbDrop : MonoBehaviour
    {
        public delegate void PachinkoBallDropEvent(Vector2 pos);

        /// <summary>
        /// Raised first with the chosen position, so characters can walk there before the drop
        /// request.
        /// </summary>
        public static PachinkoBallDropEvent OnNextDropPosChosen = (pos) => { };
        public static PachinkoBallDropEvent OnPachinkoBallDropRequest = (pos) => { };

        public OrbPool availableOrbs;
        SpriteRenderer _spriteRenderer;

        [SerializeField]
        RandomPegField[] _pegFields;

        /// <summary>
        /// Live orb count; the next drop starts only when every orb from the current one is gone.
        /// </summary>
        int numPachinkoBalls;

        /// <summary>
        /// Height above this object's y at which orbs spawn; the gizmo marks it in the scene view.
        /// </summary>
        float yDropOffset = 10f;

        /// <summary>
        /// Stored between the drop request and the animation event that spawns the orb there.
        /// </summary>
        private Vector2 _nextOrbPos;

        void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            // The sprite only marks the spawner while editing; it is hidden at runtime.
            if (_spriteRenderer != null)
                _spriteRenderer.enabled = false;
        }

        IEnumerator Start()
        {
            // Waits one frame before touching the peg fields.
            yield return null;
            
            foreach (RandomPegField rpf in _pegFields)
            {
                // Each field gets ConvertRandomPegToReset twice at startup.
                rpf.ConvertRandomPegToReset();
                rpf.ConvertRandomPegToReset();
            }

            // Short pause before the first drop.
            yield return new WaitForSeconds(0.3f);
            RequestPachinkoDrop();
        }

        private void OnEnable()
        {
            Peg.OnPegDestroyed += HandlePegHit;
            CharacterSelectPeglin.OnDropOrbAnimationTrigger += DropPachinkoBall;
            PachinkoBall.OnAdditionalPachinkoBallCreated += HandlePachinkoBallCreated;
            PachinkoBall.OnPachinkoBallDestroyed += HandlePachinkoDestroyed;
        }

        private void OnDisable()
        {
            Peg.OnPegDestroyed -= HandlePegHit;
            CharacterSelectPeglin.OnDropOrbAnimationTrigger -= DropPachinkoBall;
            PachinkoBall.OnAdditionalPachinkoBallCreated -= HandlePachinkoBallCreated;
            PachinkoBall.OnPachinkoBallDestroyed -= HandlePachinkoDestroyed;
        }

        /// <summary>
        /// Only reset pegs matter: all fields reset, and the field that held the hit peg gets a
        /// replacement reset peg.
        /// </summary>
        void HandlePegHit(Peg.PegType pegType, Peg peg)
        {
            if (pegType == Peg.PegType.RESET)
            {
                foreach (RandomPegField rpf in _pegFields)
                {
                    rpf.ResetAllPegs(false);
                    if (rpf.ContainsPeg(peg))
                    {
                        rpf.ConvertRandomPegToReset();
                    }
                }
            }
        }

        void HandlePachinkoBallCreated()
        {
            numPachinkoBalls++;
        }

        void HandlePachinkoDestroyed()
        {
            // Pre-decrement; the <= also starts a drop if the count ever goes below zero.
            if (--numPachinkoBalls <= 0)
            {
                RequestPachinkoDrop();
            }
        }

        void RequestPachinkoDrop()
        {
            //get drop pos
            _nextOrbPos = GetSpawnPos();
            // Nothing spawns here; the orb appears when a character's drop animation raises its
            // trigger.
            OnPachinkoBallDropRequest?.Invoke(_nextOrbPos);   
        }

        void DropPachinkoBall()
        {
            // Takes one random orb prefab from the pool.
            GameObject orb = availableOrbs.GetRandomOrbs(1)[0];
            GameObject newOrb = Instantiate(orb, _nextOrbPos, Quaternion.identity);
            PachinkoBall pBall = newOrb.GetComponent<PachinkoBall>();

            //set multiball level
            int numOrbsToSet = 0;
            Multiball multiball = pBall.GetComponent<Multiball>();
            if (multiball != null)
            {
                // Copies the prefab's multiball level onto the ball, or 0 when it has no Multiball
                // component.
                numOrbsToSet += multiball.multiballLevel;
            }

            pBall.multiballLevel = numOrbsToSet;
            // Zero fire force makes the orb fall from the spawn point instead of being launched.
            pBall.FireForce = 0f;
            pBall.isBattleOrb = false;
            pBall._launchSound = null;

            // Counts the dropped orb itself; orbs split from it are counted by
            // HandlePachinkoBallCreated.
            numPachinkoBalls++;

            //yes, wait: because fire positions are relative for now, and renderers won't be enabled at this point
            StartCoroutine(FirePachinkoBall(pBall));
        }

        /// <summary>
        /// Fires after 0.1 s rather than in the same frame the orb is created.
        /// </summary>
        IEnumerator FirePachinkoBall(PachinkoBall pBall)
        {
            yield return new WaitForSeconds(0.1f);
            pBall.Fire();
        }

        Vector3 GetSpawnPos()
        {
            //choose random rpf
            RandomPegField rpf = _pegFields[Random.Range(0, _pegFields.Length)];
            // X is a random peg's x plus a jitter in [-0.03, 0.03]; y is yDropOffset above this
            // object.
            Vector2 pos = new Vector2(rpf.GetRandomPegPosition().x + (Random.value - 0.5f) * 0.06f, transform.position.y + yDropOffset);
            // Listeners hear the position before the drop request, so the character moves first.
            OnNextDropPosChosen?.Invoke(pos);
            return pos;
        }

        void OnDrawGizmos()
        {
            Gizmos.DrawSphere(transform.position + Vector3.up * yDropOffset, 1f);
        }
    }
}

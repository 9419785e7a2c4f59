/*
 * Drives a slime boss that swallows Peglin on contact, releases it when the boss dies, and decides
 * where the pachinko ball spawns. Entering the trigger tweens the player into the mouth, flags it
 * as eaten, and moves the aim to eatenAimPosition. At each attack start the aim is refreshed,
 * cycling through regularAimPositions while nothing is eaten. HandleEnemyDamaged undoes the eaten
 * pose and fades the boss once its own enemy drops to zero health.
 */
using Battle.Enemies;
using DG.Tweening;
using UnityEngine;

namespace Battle
{
    public class SlimeBoss : MonoBehaviour
    {
        private static readonly int Eaten = Animator.StringToHash("eaten");

        [Header("Alternating Aim Positions")]
        public Vector2[] regularAimPositions;
        public Vector2 eatenAimPosition;

        [Header("Peglin Eating Mechanics")]
        public float goblinEatTime = 0.6f;
        public Vector3 goblinOffset = new Vector3(0.8f, 1.2f);
        public Vector3 goblinRotation = new Vector3(0f, 25f, 0f);

        /// <summary>
        /// Starts at -1 so the first increment picks index 0.
        /// </summary>
        private int _lastRegularPositionIndex = -1;

        private Enemy _enemy;
        private bool _dead;
        private bool _eatingPlayer;

        /// <summary>
        /// The player's y before being eaten, tweened back to on release.
        /// </summary>
        private float _originalY = float.MinValue;

        private BattleController _battleController;

        private void OnEnable()
        {
            _enemy = GetComponent<Enemy>();
            Enemy.OnEnemyDamaged += HandleEnemyDamaged;
            BattleController.OnAttackStarted += HandleEnemyTurnEnd;
        }

        private void OnDisable()
        {
            Enemy.OnEnemyDamaged -= HandleEnemyDamaged;
            BattleController.OnAttackStarted -= HandleEnemyTurnEnd;
        }

        private void Start()
        {
            _battleController = FindObjectOfType<BattleController>();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // The flags let this run at most once per boss: not again while eating, and never
            // after death.
            if (collision.CompareTag("Player") && !_eatingPlayer && !_dead)
            {
                _eatingPlayer = true;
                _originalY = collision.transform.position.y;
                // The target is taken from the position at contact, so the offset is relative to
                // where Peglin stood.
                Vector3 playerTargetPos = collision.transform.position + goblinOffset;
                collision.transform.DOMove(playerTargetPos, goblinEatTime);
                collision.transform.DORotate(goblinRotation, goblinEatTime);
                collision.GetComponent<Animator>().SetBool(Eaten, true);
                collision.GetComponent<PeglinBattleAnimationController>().EatenBySlimeBoss = true;

                // Move Peglin out of the way for pachinko collisions
                UpdatePachinkoPos();
            }
        }

        private void HandleEnemyDamaged(Enemy enemy, float damage)
        {
            // Fires only for this boss's own enemy, at zero health, while Peglin is eaten; a boss
            // killed without eating never sets _dead here.
            if (enemy == _enemy && enemy.CurrentHealth <= 0 && !_dead && _eatingPlayer)
            {
                _dead = true;
                _eatingPlayer = false;

                var player = GameObject.FindGameObjectWithTag("Player");
                float eatTweenDelay = 0.3f; // delayed so Peglin doesn't pop out mid-chew
                // Release tweens start after the delay, and the sprite then fades over 1.3 s after
                // a 0.5 s delay.
                player.transform.DORotate(new Vector3(0, 0, 0), 0.3f).SetDelay(eatTweenDelay);
                player.transform.DOLocalMoveY(_originalY, 0.4f).SetDelay(eatTweenDelay);
                GetComponent<SpriteRenderer>().DOFade(0, 1.3f).SetDelay(0.5f);
                player.GetComponent<Animator>().SetBool(Eaten, false);
            }
        }

        private void HandleEnemyTurnEnd()
        {
            UpdatePachinkoPos();
        }

        private void UpdatePachinkoPos()
        {
            //If Peglin is eaten, specific (central) position
            if (_eatingPlayer)
            {
                _battleController.pachinkoBallSpawnLocation = eatenAimPosition;
            }
            //Otherwise, cycle through the aim positions
            else
            {
                // With three positions the index runs 0, 1, 2, 0; an empty array throws
                // DivideByZeroException at the modulo.
                _lastRegularPositionIndex++;
                _lastRegularPositionIndex %= regularAimPositions.Length;
                _battleController.pachinkoBallSpawnLocation = regularAimPositions[_lastRegularPositionIndex];
            }
        }
    }
}

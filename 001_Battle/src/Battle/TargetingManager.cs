// Chooses and shows the enemy the player's attack targets: a default pick, clicks on enemies, controller cycling and target locks.
using System.Collections.Generic;
using System.Linq;
using Battle.Enemies;
using Relics;
using Rewired;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// Initialize supplies the enemy list, relic manager and centre, and SetTargetingStatus
    /// switches targeting on and off. While it is on, clicks and the TargetLeft/TargetRight buttons
    /// move the target, except for AREA attacks. The target picked by those paths never breaks the
    /// targetLock rule.
    /// </summary>
    public class TargetingManager : MonoBehaviour
    {
        private const string TARGET_LEFT_ACTION = "TargetLeft";
        private const string TARGET_RIGHT_ACTION = "TargetRight";

        /// <summary>
        /// Deals the given damage to the current target, or to the default target when none is chosen.
        /// </summary>
        public static System.Action<float> OnDamageTargetedEnemy;

        /// <summary>
        /// Every target check goes through this manager's Enemies list; while it is null, no enemy
        /// counts as valid.
        /// </summary>
        private EnemyManager _enemyManager;
        private RelicManager _relicManager;
        /// <summary>
        /// Only its x is used: the default target is the enemy whose x is closest to it.
        /// </summary>
        private Vector3 _centrePosition;
        private Rewired.Player _player;
        /// <summary>
        /// Gates clicks, controller cycling and every reticle; the chosen target survives it being
        /// switched off.
        /// </summary>
        private bool _targetingActive;
        private TargetingType _targetingType;
        private Enemy _currentTarget;

        /// <summary>
        /// Null while no enemy can be targeted.
        /// </summary>
        public Enemy currentTarget => _currentTarget;

        private void OnEnable()
        {
            Enemy.OnEnemyClicked += HandleEnemyClicked;
            OnDamageTargetedEnemy += DamageTargetedEnemy;
            PlayerHealthController.OnPlayerHealed += HandlePlayerHealed;
        }

        private void OnDisable()
        {
            Enemy.OnEnemyClicked -= HandleEnemyClicked;
            OnDamageTargetedEnemy -= DamageTargetedEnemy;
            PlayerHealthController.OnPlayerHealed -= HandlePlayerHealed;
        }

        private void Start()
        {
            // Update does nothing until this is set, so controller cycling starts from the first
            // frame after Start.
            _player = ReInput.players.GetPlayer(0);
        }

        /// <summary>
        /// Resets any earlier battle's target, so the next SetTargetingStatus(true) picks a default
        /// afresh.
        /// </summary>
        public void Initialize(EnemyManager enemyManager, RelicManager relicManager, Vector3 centrePosition)
        {
            _enemyManager = enemyManager;
            _relicManager = relicManager;
            _centrePosition = centrePosition;
            _currentTarget = null;
            _targetingActive = false;
        }

        /// <summary>
        /// On: keeps the chosen target if it is still allowed, else picks the default, and shows the
        /// reticle (on every targetable enemy for an AREA attack). Off: hides every reticle and keeps
        /// the target for the attack.
        /// </summary>
        public void SetTargetingStatus(bool on, TargetingType type)
        {
            _targetingActive = on;
            _targetingType = type;
            // A kept target must still be valid and not locked out; for example, a plain enemy
            // chosen before a targetLock enemy joined is swapped for the default.
            if (on && (!IsValidTarget(_currentTarget) || IsBlockedByLock(_currentTarget)))
            {
                _currentTarget = GetDefaultTarget();
            }
            RefreshTargetUI();
        }

        public void RemoveDeadEnemyFromTargets(Enemy enemy)
        {
            if (enemy == null)
            {
                return;
            }
            // The dead enemy is passed as excluded to both GetDefaultTarget and RefreshTargetUI,
            // so it can be neither picked again nor shown again, even while it is still listed.
            enemy.ToggleTargetedUI(false);
            if (enemy == _currentTarget)
            {
                _currentTarget = null;
                // With targeting off the target stays null, and DamageTargetedEnemy falls back to
                // the default when it runs.
                if (_targetingActive)
                {
                    _currentTarget = GetDefaultTarget(enemy);
                }
            }
            RefreshTargetUI(enemy);
        }

        private void Update()
        {
            // An area attack hits every enemy, so there is nothing to choose.
            if (!_targetingActive || _targetingType == TargetingType.AREA || _player == null)
            {
                return;
            }
            if (_player.GetButtonDown(TARGET_LEFT_ACTION))
            {
                CycleTarget(-1);
            }
            else if (_player.GetButtonDown(TARGET_RIGHT_ACTION))
            {
                CycleTarget(1);
            }
        }

        private void HandleEnemyClicked(Enemy enemy)
        {
            // Clicking the current target, or any enemy during an AREA attack, changes nothing.
            if (!_targetingActive || _targetingType == TargetingType.AREA || !IsValidTarget(enemy) || enemy == _currentTarget)
            {
                return;
            }
            // A click on a locked-out enemy shakes the lock reticles instead of moving the target.
            if (IsBlockedByLock(enemy))
            {
                ShakeLockedTargets();
                return;
            }
            _currentTarget = enemy;
            RefreshTargetUI();
        }

        /// <summary>
        /// Steps to the next selectable enemy by x position (-1 left, 1 right), wrapping around.
        /// </summary>
        private void CycleTarget(int direction)
        {
            List<Enemy> candidates = ValidTargets().Where(e => !IsBlockedByLock(e)).OrderBy(e => e.transform.position.x).ToList();
            if (candidates.Count == 0)
            {
                return;
            }
            int index = candidates.IndexOf(_currentTarget);
            // Example: candidates at x -2, 0 and 3 with the target at 3 and direction 1 give
            // (2+1+3)%3 = 0, which wraps to x -2. A target that is not among the candidates gives
            // the leftmost.
            Enemy next = index < 0 ? candidates[0] : candidates[(index + direction + candidates.Count) % candidates.Count];
            // This happens only when a single candidate remains; if that candidate is locked, it
            // shakes to show why the target cannot move.
            if (next == _currentTarget)
            {
                if (_currentTarget.targetLock)
                {
                    ShakeLockedTargets();
                }
                return;
            }
            _currentTarget = next;
            RefreshTargetUI();
        }

        private void DamageTargetedEnemy(float damage)
        {
            // A target that has died or become untargetable since it was chosen is replaced by the
            // default; with no candidate, no damage is dealt.
            Enemy target = IsValidTarget(_currentTarget) ? _currentTarget : GetDefaultTarget();
            if (target != null)
            {
                target.Damage(damage);
            }
        }

        private void HandlePlayerHealed(float healAmount)
        {
            // Only when the relic manager reports the DAMAGE_TARGETED_ON_HEAL relic as used does
            // the heal amount times DMG_ON_HEAL_MULT hit the target.
            if (_relicManager != null && _relicManager.AttemptUseRelic(RelicEffect.DAMAGE_TARGETED_ON_HEAL))
            {
                DamageTargetedEnemy(healAmount * RelicManager.DMG_ON_HEAL_MULT);
            }
        }

        private bool IsValidTarget(Enemy enemy)
        {
            return enemy != null && enemy.isActiveAndEnabled && !enemy.untargetable && enemy.CurrentHealth > 0f
                && _enemyManager != null && _enemyManager.Enemies.Contains(enemy);
        }

        private IEnumerable<Enemy> ValidTargets(Enemy excluded = null)
        {
            if (_enemyManager == null)
            {
                return Enumerable.Empty<Enemy>();
            }
            // The result is a list snapshot, so callers may filter it while enemies change.
            return _enemyManager.Enemies.Where(e => e != excluded && IsValidTarget(e)).ToList();
        }

        /// <summary>
        /// While a targetLock enemy lives, only targetLock enemies may be targeted.
        /// </summary>
        private bool IsBlockedByLock(Enemy enemy)
        {
            // targetLock enemies are never blocked. Only living, valid lock enemies block others,
            // so a dead one lifts the lock.
            return enemy != null && !enemy.targetLock && ValidTargets().Any(e => e.targetLock);
        }

        private void ShakeLockedTargets()
        {
            // When the current target is itself locked, only it shakes; otherwise every valid
            // locked enemy does.
            if (_currentTarget != null && _currentTarget.targetLock)
            {
                _currentTarget.ShakeLockedTargetUI();
                return;
            }
            foreach (Enemy locked in ValidTargets().Where(e => e.targetLock))
            {
                locked.ShakeLockedTargetUI();
            }
        }

        /// <summary>
        /// Locked enemies first, then those marked targetByDefault, then the one nearest the player.
        /// </summary>
        private Enemy GetDefaultTarget(Enemy excluded = null)
        {
            List<Enemy> candidates = ValidTargets(excluded).ToList();
            // Each filter applies only if it leaves someone. For example, with no locks, no
            // defaults, a centre x of 0 and enemies at -1 and 2, the enemy at -1 wins. Ties keep
            // the Enemies list order.
            if (candidates.Any(e => e.targetLock))
            {
                candidates = candidates.Where(e => e.targetLock).ToList();
            }
            if (candidates.Any(e => e.targetByDefault))
            {
                candidates = candidates.Where(e => e.targetByDefault).ToList();
            }
            return candidates.OrderBy(e => Mathf.Abs(e.transform.position.x - _centrePosition.x)).FirstOrDefault();
        }

        private void RefreshTargetUI(Enemy excluded = null)
        {
            if (_enemyManager == null)
            {
                return;
            }
            // The loop runs over a copy, so it is unaffected if the list changes during it.
            foreach (Enemy enemy in _enemyManager.Enemies.ToArray())
            {
                if (enemy == null || enemy == excluded)
                {
                    continue;
                }
                // An AREA attack shows reticles on every valid enemy, other attacks only on the
                // target, and targeting off shows none.
                bool shown = _targetingActive && IsValidTarget(enemy)
                    && (_targetingType == TargetingType.AREA || enemy == _currentTarget);
                enemy.ToggleTargetedUI(shown);
            }
        }
    }
}

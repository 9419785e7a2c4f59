/*
 * Delivers an attack as a projectile. Initialize creates a normal and a critical shot object once;
 * both are reused and hidden until fired. Fire computes the damage once, picks a shot, positions
 * it, subscribes OnEnemyHit and either fires or whiffs it. Each hit applies damage and status
 * effects, uses up damage for overflow shots, and registers the enemy with AttackManager. On
 * finish the attack signals AttackAnimationEnded and destroys its own GameObject, and OnDisable
 * then destroys both shots.
 */
using Battle.Enemies;
using Battle.StatusEffects;
using Cruciball;
using DG.Tweening;
using Relics;
using UnityEngine;

public class FireballAttack : Attack
{
    [SerializeField]
    private GameObject _shotPrefab;

    [SerializeField]
    private GameObject _criticalShotPrefab;

    private ShotBehavior _shot;

    private ShotBehavior _criticalShot;

    /// <summary>
    /// Damage left for the current shot: set once in Fire and reduced by overflow hits.
    /// </summary>
    protected float _hitDamage;

    public float shotDamage => _hitDamage;

    public override void Initialize(Vector2 playerPosition, AttackManager attackManager, RelicManager relicManager, DeckManager deckManager, CruciballManager cruciballManager, PlayerStatusEffectController playerStatusEffectController)
    {
        base.Initialize(playerPosition, attackManager, relicManager, deckManager, cruciballManager, playerStatusEffectController);
        _shot = UnityEngine.Object.Instantiate(_shotPrefab, _playerPosition, Quaternion.identity).GetComponent<ShotBehavior>();
        _criticalShot = UnityEngine.Object.Instantiate(_criticalShotPrefab, _playerPosition, Quaternion.identity).GetComponent<ShotBehavior>();
        _shot.Initialize(this, attackManager.SfxAudioSource, _relicManager);
        _criticalShot.Initialize(this, attackManager.SfxAudioSource, _relicManager);

        if (_shot == null)
        {
            Debug.LogError("FireballAttack::OnEnable(): Fireball shot prefab has no ShotBehavior component");
        }
        else
        {
            if (_criticalShot == null)
            {
                Debug.LogError("FireballAttack::OnEnable(): Ice Spike shot prefab has no ShotBehavior component");
            }
            else
            {
                _shot.gameObject.SetActive(false);
                _criticalShot.gameObject.SetActive(false);
            }
        }
    }

    public override void Fire(AttackManager attackManager, Enemy target, float[] dmgValues, float dmgMult, int dmgBonus, int critCount = 0)
    {
        _hitDamage = GetDamage(attackManager, dmgValues, dmgMult, dmgBonus, critCount);
        // The critical shot is used only when there are crits and the damage is positive; a
        // zero-damage crit uses the normal shot.
        ShotBehavior shotBehavior = ((critCount > 0 && _hitDamage > 0f) ? _criticalShot : _shot);
        if (shotBehavior == null)
        {
            Debug.LogWarning("FireballAttack::Fire(): Somehow we got called after the shot itself has been destroyed, due to a dangling delegate call");
            OnEnemyHit(null, null, true);
            return;
        }

        // Resets the reused shot to the player position before each fire.
        shotBehavior.gameObject.transform.position = _playerPosition;

        // AttemptUseRelic is evaluated last, so the relic is tried only for a flying target with a
        // shot that can aim up. On success the shot starts at the target's height.
        if (target != null && target.enemyTypes.HasFlag(Enemy.EnemyType.Flying) && shotBehavior.canAimUp && _relicManager.AttemptUseRelic(RelicEffect.FLYING_HORIZONTAL_PIERCE))
        {
            Vector2 position = shotBehavior.gameObject.transform.position;
            position.y = target.transform.position.y;
            shotBehavior.transform.position = position;
        }

        shotBehavior.gameObject.SetActive(true);
        shotBehavior.OnShotHit += OnEnemyHit;
        // Zero damage whiffs instead of firing; the peg count is passed to the shot's Fire.
        if (_hitDamage > 0f)
        {
            shotBehavior.Fire(dmgValues.Length, target);
        }
        else
        {
            shotBehavior.Whiff();
        }
    }

    protected virtual void OnEnemyHit(Enemy enemy, ShotBehavior shot, bool attackFinished)
    {
        // A null enemy only ends the animation, with no damage or status effects.
        if (enemy == null)
        {
            _attackManager.AttackAnimationEnded();
            return;
        }

        // Health is read before damage so overflow can tell how much damage the kill took. Example
        // with 20 damage and 6 health: mod 0.5 uses 12 and leaves 8, mod 0 uses all 20, and a mod
        // of 1 or more uses 6.
        float currentHealth = enemy.CurrentHealth;
        enemy.DamageWithTypeMods(_hitDamage, enemy.projectileAttackDamageMod);
        if (shot.isOverflowShot)
        {
            float damageUsed = currentHealth;
            if (enemy.projectileAttackDamageMod < 1f && enemy.projectileAttackDamageMod > 0f)
            {
                damageUsed /= enemy.projectileAttackDamageMod;
            }
            else if (enemy.projectileAttackDamageMod == 0f)
            {
                damageUsed = _hitDamage;
            }

            _hitDamage -= damageUsed;
            // Spent overflow disables the shot and forces a finish. Remaining damage on a
            // non-natural overflow tries the NORMAL_ATTACKS_OVERFLOW relic.
            if (_hitDamage <= 0f)
            {
                shot.DisableShot();
                attackFinished = true;
            }
            else if (!shot.isNaturalOverflow)
            {
                _relicManager.AttemptUseRelic(RelicEffect.NORMAL_ATTACKS_OVERFLOW);
            }
        }

        foreach (StatusEffect statusEffect in GetStatusEffects())
        {
            if (statusEffect.EffectType != StatusEffectType.None)
            {
                enemy.ApplyStatusEffect(statusEffect);
            }
        }

        _attackManager.WaitForEnemyDamageAnimationToEnd(enemy);
        // The handler is removed and the shot hidden before the attack object is destroyed.
        if (attackFinished)
        {
            shot.OnShotHit -= OnEnemyHit;
            shot.gameObject.SetActive(false);
            _attackManager.AttackAnimationEnded();
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    private void OnDisable()
    {
        if (_shot != null && _shot.gameObject != null)
        {
            UnityEngine.Object.Destroy(_shot.gameObject);
        }

        if (_criticalShot != null && _criticalShot.gameObject != null)
        {
            UnityEngine.Object.Destroy(_criticalShot.gameObject);
        }
    }
}

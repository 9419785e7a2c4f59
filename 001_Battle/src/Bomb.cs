/*
 * Handles a pachinko bomb peg that counts hits. The first hit arms it, which sets the animator
 * count, swaps in the explode material and plays a warning sound. The second hit detonates it: the
 * collider turns off, a sound plays, the BOMB_SPLASH relic activates nearby pegs, and the
 * destroyed event fires. Relics can start bombs armed or swap in the rigged animator. After
 * detonation, LateUpdate hides the object once the animator reaches SetInvis, and Reset(bool)
 * revives only bombs detonated before the last BombsThrown call.
 */
using Battle.Pachinko;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Battle.Enemies;
using DG.Tweening;
using Relics;

public class Bomb : Peg
{
    #region Fields
    [Header("Bomb Attributes")]
    [SerializeField]
    PhysicsMaterial2D _explodeMaterial;
    [SerializeField]
    AudioClip _bombDetonationSfx;
    [SerializeField]
    PegSfx _pegSfx;
    public bool isRigged;
    public RuntimeAnimatorController riggedAnim;

    /// <summary>
    /// This animator integer mirrors HitCount: 0 means untouched, 1 means armed, and 2 or more
    /// means exploded.
    /// </summary>
    [SerializeField] string _animHitsKey = "NumHits";
    public int HitCount = 0;
    /// <summary>
    /// Magnitude of the push applied along the direction from the bomb's centre to the ball.
    /// </summary>
    public float bombFlingForce = 1200;

    PhysicsMaterial2D _untouchedMaterial;

    Animator _animator;
    AudioSource _audioSource;

    bool _detonated;
    /// <summary>
    /// Set on detonation and cleared only by BombsThrown. While it is set, CanResetBomb returns
    /// false.
    /// </summary>
    bool _detonatedThisTurn;
    bool _inited;
    public bool detonated => _detonated;
    public bool detonatedThisTurn => _detonatedThisTurn;
    #endregion
    #region UnityLifecycle
    /// <summary>
    /// Start waits one frame before caching components and applying relics. Until _inited is true,
    /// collisions and PegActivated do nothing. _animator comes from OnEnable, which runs earlier.
    /// </summary>
    private IEnumerator Start()
    {
        pegType = PegType.BOMB;
        yield return null;
        _collider = GetComponent<Collider2D>();
        _trigger = GetComponent<Collider2D>();
        _audioSource = GetComponent<AudioSource>();
        // Kept so that Reset can undo the switch to _explodeMaterial made on arming.
        _untouchedMaterial = _collider.sharedMaterial;
        if (relicManager.RelicEffectActive(RelicEffect.ALL_BOMBS_RIGGED))
        {
            ConvertToRigged();
        }
        if (relicManager.RelicEffectActive(RelicEffect.BOMBS_ONE_HIT))
        {
            HitCount = 1;
            _animator.SetInteger(_animHitsKey,HitCount);
        }
        _inited = true;
    }

    void OnEnable()
    {
        _animator = GetComponent<Animator>();
        // Keeps the hit count and state through the deactivation after an explosion, so a revived
        // bomb does not lose them.
        _animator.keepAnimatorControllerStateOnDisable = true;

        Relics.RelicManager.OnRelicAdded+=HandleRelicAddition;
    }

    void OnDisable()
    {
        Relics.RelicManager.OnRelicAdded-=HandleRelicAddition;
    }

    void LateUpdate()
    {
        if (gameObject.activeSelf)
        {
            // The _detonated check ties the hide to an explosion, not to the state alone.
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("SetInvis") && _detonated)
            {
                transform.gameObject.SetActive(false);
            }
        }
    }

    void HandleRelicAddition(Relic relic)
    {
        // Only untouched bombs are armed by the new relic. A bomb already at 1 or more keeps its
        // count.
        if(relic.effect==RelicEffect.BOMBS_ONE_HIT && HitCount==0)
        {
            HitCount = 1;
            _animator.SetInteger(_animHitsKey,HitCount);
        }
    }
    #endregion
    #region PegFunctions
    public bool ShouldExplode()
    {
        // True from the second hit on, so a count of 2 or more.
        return HitCount > 1;
    }
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (_inited)
        {
            DoPegCollision(collision.collider.GetComponent<PachinkoBall>());
        }
    }

    public override void PegActivated(bool playAudio = true)
    {
        if (!_inited)
        { return; }
        HitCount++;
        _animator.SetInteger(_animHitsKey, HitCount);
        OnPegHit.Invoke(PegType.BOMB, this);
        // HitCount still rises on later hits, but this guard runs the explosion effects only once
        // per detonation.
        if (HitCount > 1 && !_detonated)
        {
            // The return value is ignored here, unlike the BOMB_SPLASH call below, which picks the
            // branch.
            relicManager.AttemptUseRelic(RelicEffect.BOMBS_ONE_HIT);
            _detonated = true;
            _detonatedThisTurn = true;
            // The collider goes off straight away, so the ball passes through while the explosion
            // animates, and a neighbouring bomb's splash does not find this one again.
            _collider.enabled = false;
            if (relicManager.AttemptUseRelic(RelicEffect.BOMB_SPLASH))
            {
                _audioSource.PlayOneShot(_bombDetonationSfx);
                // The 1.8 radius matches the gizmo drawn in OnDrawGizmos.
                Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, 1.8f);

                foreach(Collider2D hit in hits)
                {
                    Peg hitPeg;

                    if(hit.TryGetComponent<Peg>(out hitPeg))
                    {
                        if (hitPeg != this && !hitPeg.IsDisabled())
                        {
                            // The activation is silent. An armed neighbouring bomb (HitCount 1)
                            // goes to 2 and detonates, so explosions can chain.
                            hitPeg.PegActivated(false);
                        }
                    }
                }
            }
            else
            {
                _audioSource.PlayOneShot(_pegSfx.BombExplosionSfx);
            }

            // The destroyed event fires in both sound branches.
            OnPegDestroyed.Invoke(PegType.BOMB, this);
        }
        else if (HitCount == 1)
        {
            // This branch is the only one here that checks the audio source and sound set for
            // null.
            if (_audioSource != null && _pegSfx != null)
                _audioSource.PlayOneShot(_pegSfx.BombBeforeExplosionSfx);
            _collider.sharedMaterial = _explodeMaterial;
        }
    }

    public void CompletelyResetBomb()
    {
        Reset();
    }

    void Reset()
    {
        _collider.enabled = true;
        _collider.sharedMaterial = _untouchedMaterial;
        // With BOMBS_ONE_HIT active, a reset bomb starts armed at 1, the same as in Start.
        HitCount = relicManager.RelicEffectActive(RelicEffect.BOMBS_ONE_HIT)?1:0;
        _animator.SetInteger(_animHitsKey,HitCount);
        _detonated = false;
    }

    /// <summary>
    /// Clears the per-turn flag so bombs detonated earlier become eligible for Reset(bool).
    /// </summary>
    public void BombsThrown()
    {
        _detonatedThisTurn = false;
    }

    public override bool IsDelayedDeath()
    {
        return false;
    }

    public override void ConvertPegToType(PegType type)
    {
        Debug.LogWarning("Attempted to convert a bomb to " + type);
    }

    /// <summary>
    /// Reactivates the object that LateUpdate hid and restores it. Bombs not yet detonated, or
    /// detonated this turn, are left as they are.
    /// </summary>
    public override void Reset(bool criticalHitActive = false)
    {
        if (CanResetBomb())
        {
            gameObject.SetActive(true);
            Reset();
        }
    }

    public bool CanResetBomb()
    {
        // A bomb that detonated last turn, with BombsThrown called since, returns true. One that
        // detonated this turn returns false.
        return _detonated && !_detonatedThisTurn;
    }

    public override bool SupportsPegType(PegType pType, SlimeType sType)
    {
        return false;
    }

    public override void RemoveIfCleared()
    {
        Debug.LogWarning("Attempted to clear a bomb peg");
    }
    #endregion
    #region CombatUtils
    public override bool IsDisabled()
    {
        // Disabled means inactive in the hierarchy, which happens after the SetInvis hide. A
        // just-detonated bomb still counts as enabled to a splash, but its _detonated guard stops
        // a second explosion.
        return !gameObject.activeInHierarchy;
    }

    void ConvertToTrigger()
    {
        _collider.isTrigger = true;
    }

    void ConvertToCollider()
    {
        _collider.isTrigger = false;
    }
    #endregion
    #region PachinkoBallFunctions

    public override void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER)
    {
        // A real ball counts only while it is firing. Dummy balls take the second branch.
        if (pachinko != null && !pachinko.IsDummy && pachinko.IsFiring())
        {
            if (HitCount == 0)
            {
                // A DetonateBomb or Multihit ball bumps an untouched bomb to 1 first, so this one
                // hit goes 0 → 1 → 2 and detonates.
                if (pachinko.gameObject.GetComponent<DetonateBomb>() || pachinko.gameObject.GetComponent<Multihit>())
                {
                    HitCount = 1;
                }
            }
            PegActivated();
            if (ShouldExplode())
            {
                // The check comes after PegActivated, so the ball is flung on the detonating hit
                // and on any later hit while HitCount exceeds 1.
                Vector2 forceApplyDir = pachinko.transform.position - transform.position;
                pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(forceApplyDir.normalized * bombFlingForce);
            }
        }
        else if (pachinko != null && pachinko.IsDummy)
        {
            if (HitCount == 0)
            {
                if (pachinko.gameObject.GetComponent<DetonateBomb>() || pachinko.gameObject.GetComponent<Multihit>())
                {
                    HitCount = 1;
                }
            }
            // PegActivated is not called on this path, so there is no sound, event or detonation.
            // The ball is flung when the next hit would detonate, meaning HitCount is 1 or more.
            if (HitCount + 1 > 1)
            {
                Vector2 forceApplyDir = pachinko.transform.position - transform.position;
                pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(forceApplyDir.normalized * bombFlingForce);
            }
        }
    }

    #endregion
    #region Editor

    /// <summary>
    /// Only the animator controller changes. HitCount and the colliders are untouched.
    /// </summary>
    public void ConvertToRigged()
    {
        isRigged = true;
        _animator.runtimeAnimatorController = riggedAnim;
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, 1.8f);
    }
    #endregion
}

/*
 * Runs one attack at a time. Attack stores the shot parameters, subscribes Fire to the static
 * PeglinBattleAnimationController.OnFirePoint, and broadcasts the animation trigger through
 * OnAttackPerformed. At the fire point, Fire hands the stored data to the Attack component,
 * records PreviousAttackDamage for the echo relic, raises OnFireComplete and adds to
 * NumPegsHitThisBattle. IsAttacking stays true until AttackAnimationEnded has been called and
 * every enemy passed to WaitForEnemyDamageAnimationToEnd has finished its damage animation, or
 * until Update's ten-second kill switch. Initialize must run before Attack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battle;
using Battle.Enemies;
using UnityEngine;

public class AttackManager : MonoBehaviour
{
    public delegate void AttackPerformed(string trigger);

    /// <summary>
    /// Holds one Attack call's parameters until the fire point. DmgValues refers to the caller's
    /// array, not a copy.
    /// </summary>
    private struct AttackData
    {
        public Enemy Target;

        public float[] DmgValues;

        public float DmgMult;

        public int DmgBonus;

        public int CriticalHitCount;

        public AttackData(Enemy target, float[] dmgValues, float dmgMult, int dmgBonus, int criticalHitCount)
        {
            Target = target;
            DmgValues = dmgValues;
            DmgMult = dmgMult;
            DmgBonus = dmgBonus;
            CriticalHitCount = criticalHitCount;
        }
    }

    private const float PANIC_KILL_SWITCH = 10f;

    public static AttackPerformed OnAttackPerformed;

    private Attack _attack;

    public bool isHeal;

    private bool _isAttacking;

    private EnemyManager _enemyManager;

    private PegManager _pegManager;

    private AttackData _currentAttackData;

    private float _elapsedTime;

    public static Action OnFireComplete = delegate
    {
    };

    /// <summary>
    /// Shared across all instances. It holds the damage of the most recently fired shot.
    /// </summary>
    public static float PreviousAttackDamage = 0f;

    private List<Enemy> _enemiesWaitingForAnimationList = new List<Enemy>();

    private bool _attackAnimationFinished = true;

    /// <summary>
    /// The pending shot's peg count, added to NumPegsHitThisBattle only when Fire actually runs.
    /// </summary>
    private int _cachedPegsHitThisShot;

    public static int NumPegsHitThisBattle = 0;

    public EnemyManager enemyManager => _enemyManager;

    public PegManager pegManager => _pegManager;

    [SerializeField]
    private AudioSource _sfxAudioSource;
    public AudioSource SfxAudioSource => _sfxAudioSource;

    public void Initialize(Attack attack, EnemyManager em, PegManager pm)
    {
        if (attack == null)
        {
            Debug.LogError("AttackManager::Initialize(): Attack was null");
        }

        _enemyManager = em;
        _pegManager = pm;
        _attack = attack;
        // A null attack is logged but still stored, and the is-test on null yields false.
        isHeal = attack is HealAction;
    }

    /// <summary>
    /// Removes the static fire-point subscription so a disabled manager is not called back.
    /// </summary>
    private void OnDisable()
    {
        PeglinBattleAnimationController.OnFirePoint -= Fire;
    }

    /// <summary>
    /// Resets the timer and the animation flag and stores the data. The Fire subscription then
    /// lasts until the fire point or the kill switch.
    /// </summary>
    public void Attack(Enemy target, float[] dmgAmounts, float dmgMultiplier, int dmgBonus, int criticalHitCount = 0)
    {
        _cachedPegsHitThisShot = dmgAmounts.Length;
        _isAttacking = true;
        _elapsedTime = 0f;
        _attackAnimationFinished = false;
        _currentAttackData = new AttackData(target, dmgAmounts, dmgMultiplier, dmgBonus, criticalHitCount);
        PeglinBattleAnimationController.OnFirePoint += Fire;
        OnAttackPerformed?.Invoke(_attack.PeglinAttackAnimationTrigger);
    }

    public float GetCurrentDamage(float[] dmgValues, float dmgMult, int dmgBonus, int criticalHitCount = 0, bool displayNegative = false)
    {
        if (_attack == null)
        {
            return 0f;
        }

        return _attack.GetDamage(this, dmgValues, dmgMult, dmgBonus, criticalHitCount, displayNegative);
    }

    private void Fire()
    {
        // Unsubscribing first makes each Attack call fire only once. PreviousAttackDamage is set
        // after the attack fires, so this shot's echo still uses the prior shot's value.
        PeglinBattleAnimationController.OnFirePoint -= Fire;
        _attack.Fire(this, _currentAttackData.Target, _currentAttackData.DmgValues, _currentAttackData.DmgMult, _currentAttackData.DmgBonus, _currentAttackData.CriticalHitCount);
        PreviousAttackDamage = GetCurrentDamage(_currentAttackData.DmgValues, _currentAttackData.DmgMult, _currentAttackData.DmgBonus, _currentAttackData.CriticalHitCount);
        OnFireComplete?.Invoke();
        NumPegsHitThisBattle += _cachedPegsHitThisShot;
    }

    private void Update()
    {
        if (_isAttacking)
        {
            _elapsedTime += Time.deltaTime;
            if (_elapsedTime > PANIC_KILL_SWITCH)
            {
                Debug.LogWarning($"KILLING STUCK ATTACK. Stuck for {_elapsedTime} seconds!");
                // Only the flag and the fire point subscription are reset. The enemy wait list and
                // the animation state are left as they are.
                _isAttacking = false;
                PeglinBattleAnimationController.OnFirePoint -= Fire;
            }
        }
    }

    public TargetingType GetCurrentAttackTargetingType()
    {
        if (_attack == null)
        {
            return TargetingType.SINGLE;
        }

        return _attack.targetingType;
    }

    public bool IsAttacking()
    {
        return _isAttacking;
    }

    /// <summary>
    /// Ends the attack at once when no enemy damage animation is pending; otherwise a coroutine
    /// polls once per frame until the list is empty.
    /// </summary>
    public void AttackAnimationEnded()
    {
        _attackAnimationFinished = true;
        if (_enemiesWaitingForAnimationList.Count == 0)
        {
            _isAttacking = false;
        }
        else
        {
            StartCoroutine(ForceWaitUntilEnemiesFinishAnimating());
        }
    }

    private IEnumerator ForceWaitUntilEnemiesFinishAnimating()
    {
        while (_enemiesWaitingForAnimationList.Count > 0)
        {
            yield return new WaitForEndOfFrame();
        }

        _isAttacking = false;
    }
    /// <summary>
    /// Each callback removes one entry, and the attack ends when the list is empty and the attack
    /// animation has finished.
    /// </summary>
    public void WaitForEnemyDamageAnimationToEnd(Enemy enemy)
    {
        enemy.RegisterOnDamagedAnimationEnd(OnEnemyDamageAnimationEnded);
        _enemiesWaitingForAnimationList.Add(enemy);
    }

    private void OnEnemyDamageAnimationEnded(Enemy enemy)
    {
        enemy.UnregisterOnDamagedAnimationEnd(OnEnemyDamageAnimationEnded);
        _enemiesWaitingForAnimationList.Remove(enemy);
        if (_enemiesWaitingForAnimationList.Count == 0 && _attackAnimationFinished)
        {
            _isAttacking = false;
        }
    }
}

/*
 * Drives a stationary enemy whose ranged attack is staged through three minion knight animators.
 * First the ladder knight attacks. After a delay the floor and archer knights attack and show an
 * exclamation emote, and after a second delay the base ranged attack runs. The boss also listens
 * to the static enemy-damaged event and plays the death trigger on all three knights once, when
 * its own health reaches zero.
 */
using System.Collections;
using UnityEngine;

namespace Battle.Enemies
{
	public class BallistaBoss : StationaryEnemy
	{
		#region Fields

	    /// <summary>
	    /// Parameter names are hashed once and shared by all instances, so each SetTrigger call
	    /// skips a string lookup.
	    /// </summary>
	    private static readonly int AttackParam = Animator.StringToHash("attack");
	    private static readonly int DeathParam = Animator.StringToHash("death");

	    [Header("Ballista Boss References")]
	    public Animator FloorKnight;
	    public Animator ArcherKnight;
	    public Animator LadderKnight;
        
        [Header("Ballista Boss Properties")]
        [SerializeField]
	    private float _minionKnightAttackDelay = 0.5f;

	    [SerializeField]
	    private float _delayBetweenShoutAndFire = 0.25f;
	    
	    [SerializeField]
	    private float _minionKnightEmoteTime = 0.25f;
	    
	    /// <summary>
	    /// The Enemy component on this same object. The handler compares against it by reference
	    /// because the static event fires for every enemy.
	    /// </summary>
	    private Enemy _enemy;
	    private bool _dead;
	    #endregion

	    #region Unity Event Functions

		protected override void OnEnable()
		{
			base.OnEnable();
			_enemy = GetComponent<Enemy>();
			// The event is static, so the matching unsubscribe in OnDisable keeps disabled bosses
			// from reacting.
			Enemy.OnEnemyDamaged += HandleEnemyDamaged;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			Enemy.OnEnemyDamaged -= HandleEnemyDamaged;
		}

		#endregion
		#region EnemyFuncs

		protected override IEnumerator RangedAttack(Vector3 targetPos)
	    {
	        // The flag is set before the staged waits and is not cleared in this method.
	        CurrentlyActing = true;

	        LadderKnight.SetTrigger(AttackParam);
	        yield return new WaitForSeconds(_minionKnightAttackDelay);
	        
	        FloorKnight.SetTrigger(AttackParam);
	        FloorKnight.GetComponent<Emoter>().ShowEmote(Emoter.Emote.EXCLAMATION, _minionKnightEmoteTime);
	        
	        ArcherKnight.SetTrigger(AttackParam);
	        ArcherKnight.GetComponent<Emoter>().ShowEmote(Emoter.Emote.EXCLAMATION, _minionKnightEmoteTime);
	        
	        yield return new WaitForSeconds(_delayBetweenShoutAndFire);

	        // With the defaults, the base attack starts 0.5 + 0.25 = 0.75 seconds after the ladder
	        // knight's trigger. Yielding the inner enumerator runs it as a nested coroutine.
	        yield return base.RangedAttack(targetPos);
	    }

	    void HandleEnemyDamaged(Enemy enemy, float damage)
	    { 
		    if (enemy == _enemy && enemy.CurrentHealth <= 0f && !_dead)
		    {
			    // _dead stops later damage events at zero health from firing the death triggers
			    // again.
			    _dead = true;
			    LadderKnight.SetTrigger(DeathParam);
			    FloorKnight.SetTrigger(DeathParam);
			    ArcherKnight.SetTrigger(DeathParam);
		    }
	    }
		#endregion
	}
}

// The player's battle animations: plays the attack and bomb-lob triggers and raises the fire and lob points from the clips' events.
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class PeglinBattleAnimationController : MonoBehaviour
{
    /// <summary>
    /// Player Animator trigger of the roar that lobs the bombs.
    /// </summary>
    public const string BOMB_LOB_TRIGGER = "lob";

    public delegate void LobPoint();
    /// <summary>
    /// Static events, so every listener hears the points of every instance. OnFirePoint marks the
    /// release of an attack, and OnLobPoint marks the throw of a bomb.
    /// </summary>
    public static LobPoint OnLobPoint;
    public static System.Action OnFirePoint;

    [Tooltip("Seconds after which a point the clip never raised is raised anyway, so the battle cannot hang.")]
    [SerializeField] private float _pointTimeout = 2f;

    private Animator _animator;
    /// <summary>
    /// Set when a point is requested and cleared when it is raised, so the animation event and the
    /// timeout together raise each point only once.
    /// </summary>
    private bool _firePending;
    private bool _lobPending;
    /// <summary>
    /// Request counters let a timeout started for an earlier request see a newer number and stay
    /// silent. Attack 1 starts its timer, then attack 2 sets _fireRequest to 2; attack 1's timer
    /// finds 1 ≠ 2 and does nothing.
    /// </summary>
    private int _fireRequest;
    private int _lobRequest;

    public bool EatenBySlimeBoss { get; set; }

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        // Subscribed only while enabled; a disabled controller plays nothing and raises no points.
        AttackManager.OnAttackPerformed += HandleAttackPerformed;
        BattleController.OnBombThrown += HandleBombThrown;
    }

    private void OnDisable()
    {
        AttackManager.OnAttackPerformed -= HandleAttackPerformed;
        BattleController.OnBombThrown -= HandleBombThrown;
    }

    private void HandleAttackPerformed(string trigger)
    {
        _firePending = true;
        int request = ++_fireRequest;
        // Without a usable trigger the point is raised at once, so callers waiting on OnFirePoint
        // can go on.
        if (HasTrigger(trigger))
        {
            _animator.SetTrigger(trigger);
            StartCoroutine(RaiseIfStillPending(() => _fireRequest == request && _firePending, FirePointReached));
        }
        else
        {
            FirePointReached();
        }
    }

    private void HandleBombThrown()
    {
        _lobPending = true;
        int request = ++_lobRequest;
        if (HasTrigger(BOMB_LOB_TRIGGER))
        {
            _animator.SetTrigger(BOMB_LOB_TRIGGER);
            StartCoroutine(RaiseIfStillPending(() => _lobRequest == request && _lobPending, LobPointReached));
        }
        else
        {
            LobPointReached();
        }
    }

    /// <summary>
    /// Animation event on the release frame of every attack clip.
    /// </summary>
    private void FirePointReached()
    {
        if (!_firePending)
        {
            return;
        }
        // Clearing the flag first means a second event, or the timeout after an event, is ignored.
        _firePending = false;
        OnFirePoint?.Invoke();
    }

    /// <summary>
    /// Animation event on the throw frame of the lob clip.
    /// </summary>
    private void LobPointReached()
    {
        if (!_lobPending)
        {
            return;
        }
        _lobPending = false;
        OnLobPoint?.Invoke();
    }

    private IEnumerator RaiseIfStillPending(System.Func<bool> stillPending, System.Action raise)
    {
        // WaitForSeconds runs on scaled time, so a slowed or paused game stretches the timeout.
        yield return new WaitForSeconds(_pointTimeout);
        if (stillPending())
        {
            Debug.LogWarning("PeglinBattleAnimationController: animation point not reached, raising it after the timeout.");
            raise();
        }
    }

    private bool HasTrigger(string trigger)
    {
        // A trigger is usable only when the Animator is present, active and enabled, the name is
        // not empty, and the Animator has a parameter of that name.
        return _animator != null && _animator.isActiveAndEnabled && !string.IsNullOrEmpty(trigger) && AnimatorUtils.HasParameter(_animator, trigger);
    }
}

/*
 * Drives a physics-based shot projectile from firing to its end, and reports each hit or finish
 * through OnShotHit. Initialize needs to run before Fire or any collision, because the relic
 * checks read _relicManager. OnEnable caches components, spawns a hidden explosion child and
 * resets the shot to an idle, invisible state. Fire sizes and launches the shot, either at once or
 * after a startup delay. Trigger contacts, the movement-kill timer or flying too far then hide the
 * shot and raise OnShotHit, where attackFinished tells the listener whether this shot is done.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Battle.Enemies;

/// <summary>
/// Enables physics for the Shot projectile, which makes 
/// it affected by gravity and other colliders.
/// </summary>
[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class ShotBehavior : MonoBehaviour
{
    /// <summary>
    /// World units past the start x at which Update gives up on a shot that never hit anything.
    /// </summary>
    public const float X_DISTANCE_AUTO_DESTROY = 100f;
    
    // Params: enemy hit by this shot (could be null), this behavior given along, and if this shot hit will be destroyed.
    public delegate void ShotHit(Enemy enemy, ShotBehavior behavior, bool attackFinished);
    /// <summary>
    /// Raised on every enemy contact and on every way the shot can end; a null enemy means a miss
    /// or timeout.
    /// </summary>
    public ShotHit OnShotHit;

    /// <summary>
    /// While unset, shotDamage reports 0.
    /// </summary>
    private FireballAttack _attack;
    
    /// <summary>
    /// Damage that will be applied when using this shot behavior
    /// with a normal attack.
    /// </summary>
    public float shotDamage => _attack != null ? _attack.shotDamage : 0f;

    /// <summary>
    /// Returns true if this is the overflow shot behavior.
    /// </summary>
    public bool isNaturalOverflow => _shotType == ShotType.OVERFLOW;

    /// <summary>
    /// Returns true if this shot behavior is an overflow
    /// (either the naturally an overflow shot, or acts as one).
    /// </summary>
    public bool isOverflowShot => _shotType == ShotType.OVERFLOW || 
                                  (_shotType == ShotType.NORMAL && _relicManager.RelicEffectActive(Relics.RelicEffect.NORMAL_ATTACKS_OVERFLOW));

    /// <summary>
    /// If true, this shot can be fired upwards.
    /// </summary>
    public bool canAimUp => _canAimUp;

    public enum ShotType {
        NORMAL, 
        PINPOINT, 
        PIERCE, 
        OVERFLOW
    };

    [SerializeField] GameObject _explosionPrefab;
    [SerializeField] ShotType _shotType;

    [Header("Shot Properties")]
    [SerializeField] float _minForce = 100;
    [SerializeField] float _maxForce = 900;
    [SerializeField] float _forcePerPeg = 50;
    [SerializeField] Vector3 _minSize = new Vector3(0.2f, 0.2f, 1f);
    [SerializeField] Vector3 _maxSize = new Vector3(2f, 2f, 1f);
    
    /// <summary>
    /// Hit count at which a PIERCE shot stops; with 2, the first enemy is passed through and the
    /// second ends the shot.
    /// </summary>
    [SerializeField] int _pierceLimit = 2;

    [Tooltip("Can this attack target air?")]
    [SerializeField] bool _canAimUp = true;
    /// <summary>
    /// The value "none" skips the startup animation while still keeping the delay.
    /// </summary>
    [SerializeField] string _startupAnimationState = "ice_charge";
    [Header("Animation Data")]
    [SerializeField] bool _shouldRotate;
    [SerializeField] float _startupDelay;
    [SerializeField] float _sfxChangeForceThreshold = 500;
    [SerializeField] float _delayToKillMovement;
    [SerializeField] float _delayAnimationEnd;
    [Header("Audio")]
    [SerializeField] public AttackSfx AttackSfx;
    [SerializeField] float _audioStartupDelay;

    Animator _anim;
    Collider2D _collider;
    SpriteRenderer _renderer;
    Rigidbody2D _rigid;
    GameObject _explosion;

    Relics.RelicManager _relicManager;
    AudioSource _sfxAudioSource;

    Vector2 _initialPos;
    Enemy _target;
    int _pierceCount;
    
    /// <summary>
    /// Stores the owning attack, the shared audio source and the relic manager used by the overflow
    /// and flying-aim checks.
    /// </summary>
    public void Initialize(FireballAttack attack, AudioSource sfxAudioSource, Relics.RelicManager relicManager)
    {
        _attack = attack;
        _sfxAudioSource = sfxAudioSource;
        _relicManager = relicManager;
    }

    /// <summary>
    /// Records the spawn point that Fire, Whiff and OnDisable return the shot to.
    /// </summary>
    void OnEnable()
    {
        _initialPos = this.transform.position;
        
        if (_anim == null) {
            _anim = this.GetComponentInChildren<Animator>();
        }
        if (_collider == null) {
            _collider = GetComponent<Collider2D>();
        }
        if (_renderer == null) {
            _renderer = this.GetComponentInChildren<SpriteRenderer>();
        }
        if (_rigid == null) {
            _rigid = GetComponent<Rigidbody2D>();
        }

        if (_explosionPrefab != null) {
            // A fresh explosion is made on each enable because OnDisable destroys it.
            _explosion = Instantiate(_explosionPrefab, this.transform.position, Quaternion.identity, this.transform);
            _explosion.SetActive(false);
        }
        
        _renderer.enabled = false;
        _collider.enabled = false;

        _rigid.velocity = Vector3.zero;
        _rigid.isKinematic = false;
        
        if (_anim != null) {
            _anim.enabled = true;
        }

        _pierceCount = 0;
    }

    /// <summary>
    /// Each shot launches from the position recorded in OnEnable, with no leftover velocity.
    /// </summary>
    public void Fire(int forceMultiplier, Enemy target) {
        _target = target;
        _rigid.velocity = Vector3.zero;
        this.transform.position = _initialPos;

        _renderer.enabled = true;
        _collider.enabled = true;

        // With the defaults, forceMultiplier 4 gives 4*50=200, which is inside 100..900, so the
        // scale is Lerp(0.2, 2, 200/900≈0.22), about 0.6. A multiplier of 0 is clamped up to 100,
        // which gives a scale of about 0.4.
        float force = Mathf.Clamp(forceMultiplier * _forcePerPeg, _minForce, _maxForce);
        this.transform.localScale = Vector3.Lerp(_minSize, _maxSize, force / _maxForce);

        _rigid.gravityScale = 0;
        
        // With the default threshold of 500 and 50 per peg, a multiplier of 10 or more picks the
        // fast clip.
        var sfxClip = force >= _sfxChangeForceThreshold ? AttackSfx.FastAttackClip : AttackSfx.SlowAttackClip;

        // The force and the sound are delayed separately, so _startupDelay and _audioStartupDelay
        // can differ.
        if (_startupDelay > 0) {
            if (_startupAnimationState != "none" && _anim != null) {
                _anim.Play(_startupAnimationState);
            }
            StartCoroutine(DelayAddForce(target, force));
            StartCoroutine(DelayPlaySfx(sfxClip));
        }
        else {
            ApplyFiringForce(target, force);
            _sfxAudioSource?.PlayOneShot(sfxClip);
        }

        if (_delayToKillMovement > 0) {
            StartCoroutine(DelayKillForce(_delayToKillMovement, _delayAnimationEnd));
        }
    }

    /// <summary>
    /// Drops the shot at minimum size with weak gravity and a small push. No OnShotHit is raised
    /// here, so the shot ends through the wall check or the distance check in Update.
    /// </summary>
    public void Whiff() {
        this.transform.position = _initialPos;
        this.transform.localScale = _minSize;

        _renderer.enabled = true;
        _collider.enabled = true;

        _rigid.gravityScale = 0.5f;
        _rigid.AddForce(Vector3.right * 5);
    }

    IEnumerator DelayAddForce(Enemy target, float force) {
        yield return new WaitForSeconds(_startupDelay);
        ApplyFiringForce(target, force);
    }

    void ApplyFiringForce(Enemy target, float force) {
        this.transform.right = Vector3.right;
        // Aiming up replaces the flat direction with the vector to the target's TargetingUI. The
        // FLYING_HORIZONTAL_PIERCE relic keeps the shot horizontal.
        if (target != null && target.IsFlying && _canAimUp && !_relicManager.RelicEffectActive(Relics.RelicEffect.FLYING_HORIZONTAL_PIERCE)) {
            this.transform.right = target.GetComponentInChildren<TargetingUI>().transform.position - this.transform.position;
        }  
        // transform.right is a unit vector, so only the aim changes the direction and the force
        // magnitude stays as computed.
        _rigid.AddForce(this.transform.right * force);
        if (_shouldRotate)
        {
            _rigid.AddTorque(-force);
        }
    }
    
    IEnumerator DelayPlaySfx(AudioClip audioClip) {
        yield return new WaitForSeconds(_audioStartupDelay);
        _sfxAudioSource?.PlayOneShot(audioClip);
    }

    /// <summary>
    /// Stops the shot after a delay, waits for the end animation, then reports the attack finished
    /// with no enemy.
    /// </summary>
    IEnumerator DelayKillForce(float delay, float endAnimationDelay) {
        yield return new WaitForSeconds(delay);

        _rigid.velocity = Vector3.zero;

        yield return new WaitForSeconds(endAnimationDelay);
        
        DisableShot();

        OnShotHit?.Invoke(null, this, true);
    }

    private void Update()
    {
        //once to far destroy this projectile
        if (_collider.enabled && this.transform.position.x > _initialPos.x + X_DISTANCE_AUTO_DESTROY)
        {
            Debug.LogWarning("Shot being destroyed after missing a shot and flying forever.");
            _rigid.gravityScale = 0f;
            _rigid.velocity = Vector2.zero;
            _renderer.enabled = false;
            _collider.enabled = false;

            if (_explosion != null) {
                _explosion.SetActive(true);
            }

            OnShotHit?.Invoke(null, this, true);
        }
    }

    /// <summary>
    /// The order of the checks matters. Overflow comes first, so a NORMAL shot under the
    /// NORMAL_ATTACKS_OVERFLOW relic passes through enemies instead of stopping.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {
        Enemy enemy = collision.GetComponent<Enemy>();
        
        if (enemy != null && isOverflowShot)
        {
            _sfxAudioSource?.PlayOneShot(AttackSfx.OnHitClip);
            OnShotHit?.Invoke(enemy, this, false);
            return;
        }
        
        if (enemy != null && _shotType == ShotType.NORMAL)
        {
            DisableShot();
            _sfxAudioSource?.PlayOneShot(AttackSfx.OnHitClip);
            OnShotHit?.Invoke(enemy, this, true);
            return;
        }

        // A PINPOINT shot ignores enemies other than its target and keeps flying until it reaches
        // the target or a wall.
        if (enemy != null && _shotType == ShotType.PINPOINT && enemy == _target)
        {
            DisableShot();
            _sfxAudioSource?.PlayOneShot(AttackSfx.OnHitClip);
            OnShotHit?.Invoke(enemy, this, true);
            return;
        }

        if (enemy != null && _shotType == ShotType.PIERCE)
        {
            _pierceCount++;
            
            //if we hit the pierce limit, stop here.
            if (_pierceCount >= _pierceLimit) {
                // The counter is reset, so a reused shot starts with a fresh pierce count.
                _pierceCount = 0;
                DisableShot();
                _sfxAudioSource?.PlayOneShot(AttackSfx.OnHitClip);
                OnShotHit?.Invoke(enemy, this, true);
            }
            else {
                _sfxAudioSource?.PlayOneShot(AttackSfx.OnHitClip);
                OnShotHit?.Invoke(enemy, this, false);
            }
            return;
        }
        
        // Anything tagged Wall ends the shot as a miss.
        if (collision.gameObject.tag == "Wall")
        {
            // Miss!
            _rigid.gravityScale = 0;
            DisableShot();
            _sfxAudioSource?.PlayOneShot(AttackSfx.OnWhiffClip);
            OnShotHit?.Invoke(null, this, true);
        }
    }

    /// <summary>
    /// Hides the shot and shows the explosion but leaves the GameObject active, so the explosion
    /// can still play.
    /// </summary>
    public void DisableShot()
    {
        _rigid.velocity = Vector2.zero;
        _collider.enabled = false;
        _renderer.enabled = false;
        if (_anim != null) {
            _anim.enabled = false;
        }
        if (_explosion != null) {
            _explosion.SetActive(true);
        }
    }

    /// <summary>
    /// Pairs with the Instantiate in OnEnable, so each enable and disable cycle keeps exactly one
    /// explosion child.
    /// </summary>
    void OnDisable() {
        this.transform.position = _initialPos;
        if (_explosion != null) {
            Destroy(_explosion);
        }
    }
}

/*
 * Runs one pachinko orb through a state machine: it waits, aims from mouse, controller or a
 * confusion spin while feeding a trajectory prediction, fires with a force, then watches its
 * flight until it is lost, stuck or sent to an awaiting-results state. Input comes through static
 * events subscribed in OnEnable, and those handlers only set flags that DoLateUpdate reads while
 * aiming. Init has to run before Start, because the relic manager and status-effect controller it
 * stores decide the fire force and the first aim direction in InitializeMembers. In flight,
 * collisions raise audio and peg-hit events, spawn multiball copies that go through Init and
 * SetFiring, and a magnet relic pulls the orb toward pegs on each physics step. Dummy orbs skip
 * input, prediction and most events, count their bounces, and turn themselves off after
 * MaxBounceCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battle.Pachinko;
using Battle.StatusEffects;
using PeglinUI;
using Relics;
using UI;
using UnityEngine;
using Rewired;
using Debug = UnityEngine.Debug;

/// <summary>
/// The required AudioSource is fetched in InitializeMembers and plays only the launch clip.
/// Wall-bounce volume goes out through OnPachinkoWallBounceAudio instead.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class PachinkoBall : MonoBehaviour, IUpdateableBySimulation
{
    /// <summary>
    /// Lifecycle order is WAITING until Arm, AIMING until Fire, FIRING during flight, and
    /// AWAITING_RESULTS once StartDestroy runs. Only Arm, Fire, SetFiring and StartDestroy assign
    /// the state, and WAITING is the default value.
    /// </summary>
    private enum FireballState
    {
        WAITING,
        AIMING,
        FIRING,
        AWAITING_RESULTS
    }

    public delegate void PachinkoBallBouncerBounce(Vector3 pos);
    public delegate void PachinkoBallCreated();
    public delegate void PachinkoBallDestroyed();
    public delegate void PachinkoBallDummyBounce(Vector3 collisionPoint, Vector3 collisionOrbPosition);
    public delegate void PachinkoBallFired(Vector2 aimVector);
    public delegate void PachinkoBallGameObjectEvent(GameObject obj);
    public delegate void PachinkoBallPegHit(Peg peg);
    public delegate void PachinkoBallWallBounce(Vector3 pos);
    public delegate void PachinkoWallBounceAudio(float volume);
    /// <summary>
    /// When set, DoLateUpdate forces the orb into FIRING every frame it isn't already there.
    /// Prediction, peg-hit and wall events are skipped, and each collision is counted as a bounce.
    /// </summary>
    public bool IsDummy;
    /// <summary>
    /// Every delegate starts with an empty handler so it can be invoked without a null check. The
    /// static ones are shared, so a subscriber hears every orb, clones included.
    /// </summary>
    public PachinkoBallDummyBounce OnPachinkoBallDummyBounce = delegate { };
    public PachinkoBallPegHit OnPachinkoBallPegHit = delegate { };
    public static PachinkoBallGameObjectEvent OnPachinkoBallPermanentDestruction = delegate { };
    public static PachinkoBallFired OnShotFired = delegate { };
    public static PachinkoBallWallBounce OnPachinkoBallWallBounce = delegate { };
    public static PachinkoBallBouncerBounce OnPachinkoBallBouncerBounce = delegate { };
    public static PachinkoWallBounceAudio OnPachinkoWallBounceAudio = delegate { };
    public static PachinkoBallCreated OnAdditionalPachinkoBallCreated = delegate { };
    public static PachinkoBallDestroyed OnPachinkoBallDestroyed = delegate { };
    /// <summary>
    /// The "MouseMove" axis must go past this absolute value before mouse aiming replaces the
    /// current aim.
    /// </summary>
    public float mouseMoveThreshold = 0.25f;
    public float confusionRotateSpeed = 375f;
    public float controllerRotateSpeedBase = 160f;
    public float controllerRotateSpeedMax = 225f;
    public float controllerRotateRampSpeed = 30f;
    /// <summary>
    /// Ramps from base toward max while the full horizontal stick is held. It is zeroed by a stick
    /// direction flip, by slow input and by firing, and reset to base when there is no input.
    /// </summary>
    private float _currentControllerRotateSpeed = 160f;
    public float smallMovementForce = 4f;
    public AudioClip _launchSound;
    public bool faceVelocity = true;
    private TrajectorySimulation _trajectorySimulation;
    /// <summary>
    /// A speed under 0.25 held for more than STUCK_KILL_TIME counts as stuck. A battle orb whose y
    /// leaves the range -15 to 5.5 counts as lost.
    /// </summary>
    private const float STUCK_BALL_SPEED_THRESHOLD = 0.25f;
    private const float LOST_BALL_Y_THRESHOLD = -15f;
    private const float LOST_BALL_Y_THRESHOLD_POS = 5.5f;
    /// <summary>
    /// Bounce volume is speed / 17.5 clamped to 0.05–0.65. For example, a speed of 7 gives 0.4, and
    /// any speed of 11.375 or more gives 0.65.
    /// </summary>
    private const float WALL_BOUNCE_AUDIO_MAX_VELO = 17.5f;
    /// <summary>
    /// Flight speed is clamped to this magnitude in DoLateUpdate, but only on frames where the orb
    /// isn't slow enough to count as stuck.
    /// </summary>
    private const float MaxSpeed = 50f;
    /// <summary>
    /// World-space collider radius, computed in OnEnable from the x scale only.
    /// ClearOverlappingPegs uses it as the overlap radius.
    /// </summary>
    private float _radius;

    [Header("Physics")]
    public float FireForce = 400f;
    public float GravityScale = 1.2f;
    /// <summary>
    /// Scales the split force applied to a multiball clone. For example, a split force of 10 pushes
    /// the clone with 6.5.
    /// </summary>
    public float MultiballForceMod = 0.65f;
    [HideInInspector]
    public int MaxBounceCount = 1;
    private Vector2 _previousAimVector = Vector2.zero;
    /// <summary>
    /// Fixed 30-slot buffer for the magnet overlap query. Colliders beyond 30 in range are not
    /// reported and get no pull.
    /// </summary>
    private Collider2D[] _nearbyPegs = new Collider2D[30];
    private Collider2D[] _overlappingPegs = new Collider2D[8];

    [SerializeField]
    protected string[] _layerMasksToClearWhenPoppingPegs = { "PegCollider", "Bombs" };
    public bool isBattleOrb = true;
    private FireballState _state;
    private Rigidbody2D _rigid;
    [SerializeField] private SpriteRenderer _renderer;
    private static readonly int Crack = Animator.StringToHash("Crack");
    private AudioSource _wallbounceAudioSource;

    public Sprite sprite => _renderer.sprite;
    public Color color => _renderer.color;
    public Vector2 aimVector => _aimVector;
    public float shotTime => _shotTime;
    /// <summary>
    /// Becomes false once a board refresh reached this orb while it was firing, and stays false
    /// until Init runs again.
    /// </summary>
    public bool meteoriteEnabled => !_refreshPegHitThisTurn;
    /// <summary>
    /// True before the shot is released, in both the waiting and the aiming state.
    /// </summary>
    public bool available => _state == FireballState.WAITING || _state == FireballState.AIMING;
    
    private Vector2 _aimVector;
    private float _stuckTimer;
    private const float STUCK_KILL_TIME = 2.5f;
    private Camera _mainCamera;
    private Player _player;
    private Relics.RelicManager _relicManager;
    private PlayerStatusEffectController _playerStatusEffectController;
    private bool _mouseDownOnPlayfield;
    private bool _fireButtonPressed;
    public int multiballLevel;
    private float _shotTime;
    private PredictionManager _predictionManager;
    private int _bounceCount;
    private bool _isColliding;
    private LayerMask _circleCastLayerMask;
    /// <summary>
    /// Set by HandleBoardRefresh during flight and reset only in Init. It also blocks the
    /// BOMB_FORCE_ALWAYS fling bonus when a multiball splits.
    /// </summary>
    private bool _refreshPegHitThisTurn;

    /// <summary>
    /// The subscriptions are to static events, so they outlive this object unless OnDisable removes
    /// them. Battle end sends the orb straight to StartDestroy.
    /// </summary>
    private void OnEnable()
    {
         BattleController.OnBattleEnded += StartDestroy;
        BattleController.onRefreshPotionActivated += HandleBoardRefresh;
        
        PlayfieldMouseDetector.OnMouseClicked += MouseDownOnPlayfield;
        PlayfieldMouseDetector.OnMouseDragged += MouseDraggedOnPlayfield;
        PachinkoFireButton.OnFireButtonPressed += FireButtonPressed;
        // Non-uniform scaling is ignored here, because only the x scale enters the radius.
        _radius = GetComponent<CircleCollider2D>().radius * transform.localScale.x;
    }
    
    private void OnDisable()
    {
        BattleController.OnBattleEnded -= StartDestroy;
        BattleController.onRefreshPotionActivated -= HandleBoardRefresh;
        
        PachinkoFireButton.OnFireButtonPressed -= FireButtonPressed;
        PlayfieldMouseDetector.OnMouseClicked -= MouseDownOnPlayfield;
        PlayfieldMouseDetector.OnMouseDragged -= MouseDraggedOnPlayfield;
    }

    /// <summary>
    /// A spawned clone gets this call right after Instantiate, before its Start runs, so
    /// InitializeMembers later sees these values. Clearing the refresh flag lets a new turn's orb
    /// get the meteorite and fling behaviour back.
    /// </summary>
    public void Init(Relics.RelicManager relicManager, Vector2 previousAimDir, PredictionManager predictionManager, PlayerStatusEffectController playerStatusEffectController)
    {
        _relicManager = relicManager;
        _previousAimVector = previousAimDir;
        _predictionManager = predictionManager;
        _playerStatusEffectController = playerStatusEffectController;
        _refreshPegHitThisTurn = false;
    }

    public void SetRelicManager(Relics.RelicManager relicManager)
    {
        _relicManager = relicManager;
    }

    private void Start()
    {
        InitializeMembers();
    }

    /// <summary>
    /// The rigidbody is left unsimulated only while waiting or aiming, so the orb hangs at the
    /// launcher. A multiball clone is set to FIRING before Start, so its body stays simulated.
    /// </summary>
    public void InitializeMembers()
    {
        _mainCamera = Camera.main;
        _player = ReInput.players.GetPlayer(0);

        _rigid = GetComponent<Rigidbody2D>();
        if (_state == FireballState.WAITING || _state == FireballState.AIMING)
        {
            _rigid.simulated = false;
        }

        _trajectorySimulation = GetComponent<TrajectorySimulation>();

        _wallbounceAudioSource = GetComponent<AudioSource>();
        
        _circleCastLayerMask = LayerMask.GetMask(_layerMasksToClearWhenPoppingPegs);
        
        //Modify based on relic
        if (_relicManager != null && _relicManager.AttemptUseRelic(RelicEffect.ALTERNATE_SHOT_POWER))
        {
            FireForce *= 2f;
        }
        else if (_relicManager != null && _relicManager.RelicEffectActive(RelicEffect.ALTERNATE_SHOT_POWER))
        {
            FireForce *= 0.5f;
        }

        // The preview simulation gets the same force, mass and gravity, so the drawn path follows
        // the shot that Fire will make.
        _trajectorySimulation.fireForce = FireForce;
        _trajectorySimulation.mass = _rigid.mass;
        _trajectorySimulation.gravityMod = GravityScale;
        Vector3 pos = transform.position;
        //Fixes a bug with spawned pachinko balls starting out with 0,0 on the line (not viable for confusion effect)
        pos.x -= 0.0005f;
        transform.position = pos;
        // Confusion starts the aim in a random unit direction. Otherwise a zero previous aim falls
        // back to straight down.
        if (_playerStatusEffectController != null && _playerStatusEffectController.HasEffect(StatusEffectType.Confusion))
        {
            _previousAimVector = UnityEngine.Random.insideUnitCircle.normalized;
        }
        else if (_previousAimVector == Vector2.zero)
        {
            _previousAimVector = Vector2.down;
        }
        
        // In pointer mode without confirmation, the orb points at the cursor at once. Otherwise it
        // reuses the previous direction.
        if (ControllerInputManager.IsPointerBased && !ControllerInputManager.RequireConfirmationToFire)
        {
            transform.right = (Vector2) (_mainCamera.ScreenToWorldPoint(Input.mousePosition) -
                                      transform.position).normalized;
            _aimVector = transform.right;
        }
        else
        { 
            transform.right = _previousAimVector;
            _aimVector = transform.right;
        }
        
        _currentControllerRotateSpeed = controllerRotateSpeedBase;
    }

    /// <summary>
    /// Uses the same x-scale radius formula as _radius, so the preview collides at the orb's real
    /// size.
    /// </summary>
    public void SetTrajectorySimulationRadius()
    {
        _trajectorySimulation.radius = (transform.localScale.x * GetComponent<CircleCollider2D>().radius);
    }

    private void LateUpdate()
    {
        DoLateUpdate();
    }

    /// <summary>
    /// The whole update is skipped while paused or while a blocking window is open, so the shot
    /// timer, the stuck timer and the lost-ball checks also freeze.
    /// </summary>
    public void DoLateUpdate()
    {
        if (PauseMenu.WasPausedAtStartOfFrame || GameBlockingWindow.windowOpen)
        {
            return;
        }

        if (IsDummy && _state != FireballState.FIRING)
        {
            SetFiring();
        }
        
        switch (_state)
        {
            case FireballState.WAITING:
                break;
            case FireballState.AIMING:
                // Aim sources are tried in order: the confusion spin, then mouse movement, then
                // controller axes. Only the first one that applies changes the aim this frame.
                bool isConfused = _playerStatusEffectController != null &&
                                      _playerStatusEffectController.HasEffect(StatusEffectType.Confusion);
                if (isConfused)
                {
                    // The spin uses unscaled time, so it ignores the time scale. For example, half
                    // a second turns the aim 187.5 degrees.
                    transform.Rotate(0, 0, confusionRotateSpeed * Time.unscaledDeltaTime);
                    _aimVector = transform.right;
                }
                else if (ControllerInputManager.primaryInputType == InputType.Mouse && Mathf.Abs(_player.GetAxis("MouseMove")) > mouseMoveThreshold &&
                         (!ControllerInputManager.RequireConfirmationToFire || PlayfieldMouseDetector.IsMouseDown))
                {
                    _aimVector = (_mainCamera.ScreenToWorldPoint(Input.mousePosition) -
                                              transform.position).normalized;
                    _trajectorySimulation.enabled = true;
                    transform.right = _aimVector;
                }
                else if (!GameBlockingWindow.windowOpen)
                {
                    float horInput = _player.GetAxis("Horizontal");
                    float verticalSlowInput = _player.GetAxis("VerticalSlow");
                    float horizontalSlowInput = _player.GetAxis("HorizontalSlow");

                    //When we start pushing while making a smaller turn, make sure the ramp up gets reset
                    if (System.Math.Abs(Mathf.Sign(_player.GetAxisPrev("Horizontal")) - Mathf.Sign(horInput)) >
                        0.02f)
                    {
                        _currentControllerRotateSpeed = 0f;
                    }
                    
                    //Small movements recieve priority compared to large movements on the stick
                    if (Mathf.Abs(verticalSlowInput) > 0.065f)
                    {
                        float currentRotation = transform.localRotation.eulerAngles.z;
                        //Flip the axis of input we detect when the aimer is pointed towards the left
                        float yFlipInput = 1;
                        // Positive z rotation raises the aim when it points right but lowers it
                        // when it points left. Flipping the sign between 90 and 270 degrees keeps
                        // pushing up always lifting the aim.
                        if (currentRotation > 90f && currentRotation < 270f)
                        {
                            yFlipInput = -1;
                        }
                        ApplyRotationToAimer(verticalSlowInput * yFlipInput * smallMovementForce, false);
                    }
                    else if (Mathf.Abs(horInput) > 0.065f)
                    {
                        // At a ramp of 30 per second, the speed goes from the 160 base to 225 in
                        // about 2.2 s. After a reset to 0, it takes 7.5 s.
                        _currentControllerRotateSpeed = Mathf.MoveTowards(_currentControllerRotateSpeed, controllerRotateSpeedMax, controllerRotateRampSpeed * Time.unscaledDeltaTime);
                        ApplyRotationToAimer(horInput * _currentControllerRotateSpeed, true);
                    }
                    else if (Mathf.Abs(horizontalSlowInput) > 0.065f)
                    {
                        ApplyRotationToAimer(horizontalSlowInput * smallMovementForce, false);
                    }
                    else
                    {
                        _currentControllerRotateSpeed = controllerRotateSpeedBase;
                    }
                } 

                // Real orbs send the launch point and force vector to the prediction manager on
                // every aiming frame, so the predicted path tracks each aim change.
                if (!IsDummy)
                {
                    _predictionManager.Predict(gameObject, transform.position, (Vector3)(_aimVector.normalized * FireForce));
                }

                if (_player.GetButtonDown("Confirm") && !PauseMenu.WasPausedAtStartOfFrame)
                {
                    _fireButtonPressed = true;
                }

                // Without confirmation, a click fires at once if the aim is non-zero. With
                // confirmation, a click or drag only re-aims at the cursor (and not while
                // confused), and firing waits for Confirm or the fire button. The flag is cleared
                // in both cases.
                if (_mouseDownOnPlayfield)
                {
                    if (!ControllerInputManager.RequireConfirmationToFire)
                    {
                        if (_aimVector.magnitude > 0.01f)
                        {
                            Fire();
                        }
                    }
                    else if (!isConfused)
                    {
                        _aimVector =(_mainCamera.ScreenToWorldPoint(Input.mousePosition) -
                                                  transform.position).normalized;
                        _trajectorySimulation.enabled = true;
                        transform.right = _aimVector;
                    }

                    _mouseDownOnPlayfield = false;
                }
                else if (_fireButtonPressed)
                {
                    Fire();
                }
                break;
            case FireballState.FIRING:
                _trajectorySimulation.enabled = false;
                // Counts scaled time since launch. The magnet uses it to fade its pull, and it
                // stops counting when the orb leaves FIRING.
                _shotTime += Time.deltaTime;

                if (faceVelocity)
                {
                    transform.right = _rigid.velocity.normalized;
                }

                // Only battle orbs are checked for leaving the board, and the break skips the
                // stuck and speed checks for that frame.
                if (isBattleOrb && (transform.position.y < LOST_BALL_Y_THRESHOLD || transform.position.y > LOST_BALL_Y_THRESHOLD_POS))
                {
                    Debug.LogWarning(
                        $"Lost a ball of type: {gameObject.name}. Destroying from height: {transform.position.y}");
                    StartDestroy();
                    break;
                }

                // Any frame at or above the speed threshold resets the timer, so only 2.5 s of
                // continuous slowness kills the orb.
                if (_rigid.velocity.magnitude < STUCK_BALL_SPEED_THRESHOLD)
                {
                    _stuckTimer += Time.deltaTime;
                    if (_stuckTimer > STUCK_KILL_TIME)
                    {
                        Debug.LogWarning(
                            $"Killing stuck pachinko ball! Stuck for {_stuckTimer} seconds.");
                        StartDestroy();
                    }
                }
                else
                {
                    _stuckTimer = 0f;

                    //Speed cap
                    if (_rigid.velocity.magnitude > MaxSpeed)
                    {
                        _rigid.velocity = _rigid.velocity.normalized * MaxSpeed;
                    }
                }

                break;
            case FireballState.AWAITING_RESULTS:
                break;
        }
    }

    /// <summary>
    /// zRotate is in degrees per second. Passing keepAccel as false zeroes the ramp, so the next
    /// full-stick push starts slow.
    /// </summary>
    private void ApplyRotationToAimer(float zRotate, bool keepAccel)
    {
        if (!keepAccel)
        {
            _currentControllerRotateSpeed = 0f;
        }
        transform.Rotate(0, 0, zRotate * Time.unscaledDeltaTime);
        _aimVector = transform.right;
        _trajectorySimulation.enabled = true;
    }

    /// <summary>
    /// Only real orbs take the magnet step here, on the default scene. Dummies get it through
    /// DoUpdate with the scene their caller passes.
    /// </summary>
    private void FixedUpdate()
    {
        if (!IsDummy)
        {
            DoMagnetAttraction(Physics2D.defaultPhysicsScene);
        }
    }

    /// <summary>
    /// The pull is at full strength for 4 s, then fades linearly to zero at 12 s (at 8 s it is
    /// halved). It reaches colliders within 2.5 units, with force = strength / (distance / 2.5)².
    /// For example, a regular peg 1.25 away gives 1.1 / 0.25 = 4.4. Targets within 0.125 get no
    /// pull.
    /// </summary>
    private void DoMagnetAttraction(PhysicsScene2D physicsScene)
    {
        if (_state == FireballState.FIRING || IsDummy)
        {
            if (_relicManager != null && _relicManager.RelicEffectActive(RelicEffect.PEG_MAGNET))
            {
                if (_shotTime < 12)
                {
                    float decayFactor = _shotTime <= 4 ? 0f : (_shotTime - 4f) / 8f;
                    int numNearbyPegs = physicsScene.OverlapCircle((Vector2) transform.position, STUCK_KILL_TIME, _nearbyPegs,
                        (int) _circleCastLayerMask);
                    // The non-alloc overlap leaves unused slots untouched, so entries from earlier
                    // frames can remain in the 30-slot buffer; only the first numNearbyPegs are
                    // this step's. Each is checked for its hit/disabled/detonated state before
                    // force is applied.
                    for (int i = 0; i < numNearbyPegs; i++)
                    {
                        Collider2D col = _nearbyPegs[i];
                        if (col != null)
                        {
                            // A long peg is pulled toward its centre point rather than its
                            // transform. A long peg that was already hit falls through to the bomb
                            // and regular-peg checks below.
                            LongPeg longPeg = col.GetComponent<LongPeg>();
                            if (longPeg != null && !longPeg.hit)
                            {
                                Vector2 diff = (Vector2) (longPeg.GetCenterOfPeg() - transform.position);
                                float forceMag = diff.magnitude / STUCK_KILL_TIME;
                                if (forceMag > 0.05f)
                                {
                                    // These work out to 6.25 for RESET and CRIT long pegs and 0.9
                                    // for other long pegs.
                                    float strength = (longPeg.pegType == Peg.PegType.RESET || longPeg.pegType == Peg.PegType.CRIT) ? 2500f/400f : 360f/400f;
                                    strength = Mathf.Lerp(strength, 0f, decayFactor);
                                    _rigid.AddForce(diff.normalized * (strength / (forceMag * forceMag)));
                                }
                            }
                            else
                            {
                                Bomb bomb = col.GetComponent<Bomb>();
                                RegularPeg peg = col.GetComponent<RegularPeg>();
                                if (bomb != null && !bomb.detonated)
                                {
                                    Vector2 diff = bomb.transform.position - transform.position;
                                    float forceMag = diff.magnitude / STUCK_KILL_TIME;
                                    if (forceMag > 0.05f)
                                    {
                                        float strength = 1.1f;
                                        strength = Mathf.Lerp(strength, 0f, decayFactor);
                                        _rigid.AddForce(diff.normalized * (strength / (forceMag * forceMag)));
                                    }
                                }
                                else if (peg != null && !peg.IsDisabled() && peg.pegType != Peg.PegType.DULL)
                                {
                                    Vector2 diff = peg.transform.position - transform.position;
                                    float forceMag = diff.magnitude / STUCK_KILL_TIME;
                                    if (forceMag > 0.05f)
                                    {
                                        float strength = (peg.pegType == Peg.PegType.RESET || peg.pegType == Peg.PegType.CRIT) ? 2500f/400f : 1.1f;
                                        strength = Mathf.Lerp(strength, 0f, decayFactor);
                                        _rigid.AddForce(diff.normalized * (strength / (forceMag * forceMag)));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Input flags are cleared and the body is switched to simulated before the force is added.
    /// Otherwise the force would land on a body that isn't being simulated. The prediction call is
    /// limited to real orbs, but OnShotFired is raised without checking IsDummy.
    /// </summary>
    public void Fire()
    {
        _previousAimVector = _aimVector;
        _currentControllerRotateSpeed = 0f;
        _mouseDownOnPlayfield = false;
        _fireButtonPressed = false;
        _state = FireballState.FIRING;
        _rigid.simulated = true;
        _rigid.gravityScale = GravityScale; //Can't be 0 due to using gravity to check the turn end
        _rigid.AddForce(_aimVector.normalized * FireForce);
        _shotTime = 0;
        if (_launchSound != null)
        {
            _wallbounceAudioSource.PlayOneShot(_launchSound);
        }

        if (!IsDummy && _predictionManager != null)
        {
            _predictionManager.PlayerFired();
        }
        OnShotFired(_aimVector);
    }

    /// <summary>
    /// Adds the same launch force without touching the state, the simulated flag, the input flags,
    /// the sound or any event.
    /// </summary>
    public void FireDummy()
    {
        _rigid.gravityScale = GravityScale;
        _rigid.AddForce(_aimVector.normalized * FireForce);
        _shotTime = 0;
    }
    
    private void MouseDownOnPlayfield()
    {
        _mouseDownOnPlayfield = true;
    }

    /// <summary>
    /// A drag counts as a click only in confirmation mode, where a click re-aims instead of firing.
    /// </summary>
    private void MouseDraggedOnPlayfield()
    {
        if (ControllerInputManager.RequireConfirmationToFire)
        { 
            _mouseDownOnPlayfield = true;
        }
    }

    public void FireButtonPressed()
    {
        _fireButtonPressed = true;
    }

    /// <summary>
    /// Touching any trigger that has a Destroyer component sends the orb to StartDestroy.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        Destroyer d = other.GetComponent<Destroyer>();
        if (d != null)
        {
            StartDestroy();
        }
    }

    /// <summary>
    /// For a dummy, _isColliding swallows further contacts until OnCollisionExit2D clears it, so
    /// one touch counts as one bounce. Because dummies are forced into FIRING, they still go
    /// through the checks below.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (IsDummy)
        {
            if (_isColliding)
            {
                return;
            }
            _isColliding = true;
            OnPachinkoBallDummyBounce(collision.contacts[0].point, transform.position);
            _bounceCount += 1;
            if (_bounceCount >= MaxBounceCount)
            {
                gameObject.SetActive(false);
            }
        }

        // Contacts made while waiting, aiming or awaiting results do nothing beyond the dummy
        // bounce count.
        if (_state != FireballState.FIRING)
            return;

        bool isNonRecoverableCollision = false;

        if (collision.collider.CompareTag("Wall") && !IsDummy)
        {
            float wallbounceVol = Mathf.Clamp(_rigid.velocity.magnitude / WALL_BOUNCE_AUDIO_MAX_VELO, 0.05f, 0.65f);
            OnPachinkoWallBounceAudio(wallbounceVol);
            OnPachinkoBallWallBounce(transform.position);
        }
        else if (collision.collider.CompareTag("Bouncer") && !IsDummy)
        {
            float wallbounceVol = Mathf.Clamp(_rigid.velocity.magnitude / WALL_BOUNCE_AUDIO_MAX_VELO, 0.05f, 0.65f);
            OnPachinkoWallBounceAudio(wallbounceVol);
            OnPachinkoBallBouncerBounce(transform.position);
        }
        else if (collision.collider.CompareTag("Peg") || collision.collider.CompareTag("Bomb"))
        {
            Peg peg = collision.collider.GetComponentInParent<Peg>();
            Bomb bomb = collision.collider.GetComponentInParent<Bomb>();

            if (peg != null)
            {
                LongPeg longPeg = peg as LongPeg;

                // A long peg that was already hit is ignored completely. The return also skips the
                // multiball split and the egg handling.
                if (longPeg != null && longPeg.hit)
                {
                    return;
                }

                if (!IsDummy)
                {
                    OnPachinkoBallPegHit?.Invoke(peg);
                }
                // A slimed peg marks the collision as non-recoverable, which keeps an egg orb from
                // cracking on it. A web slime also cuts the speed by 60%.
                isNonRecoverableCollision = (peg.slimeType != Peg.SlimeType.None);

                if (peg.slimeType == Peg.SlimeType.Web )
                {
                    _rigid.velocity *= 0.4f;
                }
                // With the CRIT_PIT relic, hitting a crit peg makes the orb heavy and draggy and
                // sends it down at a speed of 2, so it drops nearly straight.
                if (peg.pegType == Peg.PegType.CRIT && _relicManager.AttemptUseRelic(RelicEffect.CRIT_PIT))
                {
                    _rigid.mass = 20f;
                    _rigid.drag = 2f;
                    _rigid.gravityScale = 4.2f;
                    _rigid.velocity = Vector3.down * 2f;
                }
            }

            // Each split lowers this orb's level, and the clone takes the new level. Starting at
            // 2, the orb can split twice and its first clone once, giving at most four orbs.
            if (multiballLevel > 0 && collision.contacts.Length > 0 && !IsDummy)
            {
                multiballLevel--;
                // The perpendicular is flipped to point upward, and the clone appears 0.58 along
                // it from the first contact point.
                Vector3 perpendicular = Vector2.Perpendicular(transform.right).normalized;
                if (perpendicular.y < 0)
                {
                    perpendicular *= -1;
                }

                Vector2 spawnPos = collision.contacts[0].point + (Vector2) perpendicular * 0.58f;
                // A spawn point outside battleXBounds is snapped to ±7.75 on x, and any y above
                // 4.5 becomes 4.
                if (spawnPos.x > StaticGameData.battleXBounds.y)
                {
                    spawnPos.x = 7.75f;
                }
                else if (spawnPos.x < StaticGameData.battleXBounds.x)
                {
                    spawnPos.x = -7.75f;
                }

                if (spawnPos.y > 4.5f)
                {
                    spawnPos.y = 4;
                }

                // Summed normal impulses divided by the fixed step give the split force. For
                // example, an impulse of 0.2 at a 0.02 s step gives 10.
                float splitForce = 0;
                foreach (var contact in collision.contacts)
                {
                    splitForce += contact.normalImpulse;
                }

                splitForce /= Time.fixedDeltaTime;

                // A regular peg adds its relic fling force under BOMB_FORCE_ALWAYS unless a
                // refresh hit this turn. Otherwise a bomb that should explode adds its own fling
                // force.
                if (peg is RegularPeg && !_refreshPegHitThisTurn && _relicManager != null && _relicManager.RelicEffectActive(RelicEffect.BOMB_FORCE_ALWAYS))
                {
                    RegularPeg regularPeg = peg as RegularPeg;
                    splitForce += regularPeg.bombRelicFlingForce;
                }
                else if (bomb != null && bomb.ShouldExplode())
                {
                    splitForce += collision.collider.GetComponent<Bomb>().bombFlingForce;
                }

                // Init and SetFiring run before the clone's Start, so InitializeMembers keeps its
                // body simulated and skips the waiting-state setup.
                GameObject mb = Instantiate(gameObject, spawnPos, transform.rotation);
                PachinkoBall mbPachinko = mb.GetComponent<PachinkoBall>();
                mbPachinko.Init(_relicManager, _aimVector, _predictionManager, _playerStatusEffectController);
                mbPachinko.multiballLevel = multiballLevel;
                mbPachinko.SetFiring();
                mb.GetComponent<Rigidbody2D>().AddForce(perpendicular * (splitForce * MultiballForceMod));

                // Ice-orb clones have their IceOrbPachinko turned off and take this orb's current
                // sprite.
                IceOrbPachinko iceOrb = mb.GetComponent<IceOrbPachinko>();
                if (iceOrb != null)
                {
                    iceOrb.enabled = false;
                    iceOrb.GetComponentInChildren<SpriteRenderer>().sprite = sprite;
                }
                OnAdditionalPachinkoBallCreated();
            }
        }

        // An egg orb cracks on any FIRING collision except a slimed peg, walls included. The
        // renderer is turned back on after StartDestroy hid it, so the crack animation shows. The
        // trail goes off after 0.4 s, and a long peg's hit ends at the end of the frame.
        if (GetComponent<EggPachinko>() && !isNonRecoverableCollision)
        {
            StartDestroy();

            if (!IsDummy)
            {
                _renderer.enabled = true;
                GetComponentInChildren<Animator>().SetTrigger(Crack);
                StartCoroutine(DisablePachinkoTrail());
                LongPeg longPeg = collision.collider.GetComponent<LongPeg>();
                if (longPeg != null)
                {
                    StartCoroutine(ManuallyDisableLongPegHit(longPeg));
                }

                OnPachinkoBallPermanentDestruction?.Invoke(gameObject);
            }
        }
    }

    /// <summary>
    /// Allocates a new array on each call. It activates every Peg under the orb's radius on the
    /// refresh layers, and does nothing for dummies.
    /// </summary>
    private void ClearOverlappingPegs()
    {
        if(IsDummy)
            return;
        
        Collider2D[] cols = Physics2D.OverlapCircleAll((Vector2) transform.position, _radius,
            (int) _circleCastLayerMask);
        for (int i = 0; i < cols.Length; i++)
        {
            if (cols[i] != null)
            {
                Peg peg = cols[i].GetComponent<Peg>();

                if (peg != null)
                {
                    peg.PegActivated(true);
                }
            }
        }
    }

    private IEnumerator DisablePachinkoTrail()
    {
        yield return new WaitForSeconds(0.4f);
        GetComponentInChildren<TrailRenderer>().enabled = false;
    }

    private IEnumerator ManuallyDisableLongPegHit(LongPeg longpeg)
    {
        yield return new WaitForEndOfFrame();
        longpeg.ManuallyEndHit();
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if (_isColliding && IsDummy)
        {
            _isColliding = false;
        }
    }

    //Prepare ball for destroy to avoid null reference issues
    private void StartDestroy()
    {
        // The orb stops, hides and loses its collider, and the AWAITING_RESULTS state ends aiming,
        // flight checks and collision handling. The GameObject itself stays alive. Only the
        // refresh subscription is removed here, and the rest stay until OnDisable.
        _rigid.gravityScale = 0;
        _rigid.velocity = Vector2.zero;
        _state = FireballState.AWAITING_RESULTS;
        _renderer.enabled = false;
        GetComponent<Collider2D>().enabled = false;
        LineRenderer pathSimRenderer = GetComponentInChildren<LineRenderer>();
        if (pathSimRenderer != null)
        {
            pathSimRenderer.gameObject.SetActive(false);
        }
        TrailRenderer mainTrailRenderer = GetComponentInChildren<TrailRenderer>();
        if (mainTrailRenderer != null)
        {
            mainTrailRenderer.enabled = false;
        }
        
        if(!IsDummy)
            OnPachinkoBallDestroyed();
        
        BattleController.onRefreshPotionActivated -= HandleBoardRefresh;
    }

    /// <summary>
    /// A refresh only affects an orb in flight. It pops the pegs it overlaps and turns off the
    /// refresh-gated effects for the rest of the turn.
    /// </summary>
    private void HandleBoardRefresh()
    {
        //Board refresh effect begin
        if (IsFiring())
        {
            _refreshPegHitThisTurn = true;
            ClearOverlappingPegs();
        }
    }
    /// <summary>
    /// This has an effect only from WAITING, so repeated calls are ignored. It copies the pegs and
    /// turns on the line renderer for prediction before aiming starts.
    /// </summary>
    public void Arm()
    {
        if (_state == FireballState.WAITING)
        {
            _state = FireballState.AIMING;
            _predictionManager.CopyAllPegs();
            _predictionManager.SetLineRendererStatus(true);
        }
    }

    /// <summary>
    /// Only the state changes: no force is added and the rigidbody's simulated flag is left as it
    /// is.
    /// </summary>
    public void SetFiring()
    {
        _state = FireballState.FIRING;
    }

    public bool IsFiring()
    {
        return _state == FireballState.FIRING;
    }

    public bool IsAiming()
    {
        return _state == FireballState.AIMING;
    }

    public bool IsAwaitingResults()
    {
        return _state == FireballState.AWAITING_RESULTS;
    }

    /// <summary>
    /// Runs the magnet step on whatever physics scene the caller passes. It only pulls when the orb
    /// is FIRING or is a dummy.
    /// </summary>
    public void DoUpdate(PhysicsScene2D physicsScene2D)
    {
        DoMagnetAttraction(physicsScene2D);
    }

    public void Disable()
    {
    }
}

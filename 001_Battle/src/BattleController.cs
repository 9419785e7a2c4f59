/*
 * Runs one battle as a per-frame state machine. Awake builds the board, spawners, enemies and peg
 * manager from map data or from debug boards, and Start converts pegs to bombs and shuffles the
 * deck. Update then moves _battleState through spawning, waiting for a shot, resolving it,
 * throwing bombs, the player's attack, enemy turns and end-of-turn cleanup, and back to spawning.
 * Static events from balls, pegs, enemies, the deck display and the discard button feed handlers
 * that record one damage multiplier per peg hit, a flat bonus, a crit count and extra multipliers;
 * DoAttack passes these to AttackManager. Navigation mode reuses the board with a navigation orb,
 * and victory or player death parks the state in AWAITING_POST_BATTLE_CONTROLLER, where Update
 * does nothing.
 */
using Cruciball;
using Battle;
using Battle.Enemies;
using Battle.Attacks;
using Battle.Pachinko;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Peglin.Achievements;
using UI.OrbDisplay;
using System;
using Battle.StatusEffects;
using Relics;
using BallBehaviours = Battle.Pachinko.BallBehaviours;

[RequireComponent(typeof(AttackManager))]
[RequireComponent(typeof(EnemyManager))]

public class BattleController : MonoBehaviour
{
    [Header("Scene Elements")]
    [SerializeField] private CruciballManager _cruciballManager = null;
    [SerializeField] private DeckManager _deckManager = null;
    [SerializeField] private Relics.RelicManager _relicManager = null;
    [SerializeField] private GameObject _navigationOrb;
    [SerializeField] private Transform _playerTransform;
    [SerializeField] private Vector3 _playerTransformOffset = new Vector2(1f, 0.5f);
    [SerializeField] private PostBattleController _postBattleController;
    [SerializeField] private Transform _lastSlotSpawnLocation;
    [SerializeField] private StatusEffectData _statusEffectData;
    /// <summary>
    /// Pegboards instantiated from _debugPegBoards when no map data is loaded; only one is active
    /// at a time, and the N key cycles through them in debug builds.
    /// </summary>
    List<GameObject> _pegboardInstances = new List<GameObject>();
    /// <summary>
    /// Index into _pegboardInstances of the board that is currently active.
    /// </summary>
    int _pegboardCount = 0;
    [SerializeField] private GameObject _tossableBombPrefab;
    [SerializeField] private GameObject _tossableRiggedBombPrefab;
    [SerializeField] private AudioClip _discardOrbClip;
    [SerializeField] private EnemyInfoManager _enemyInfoManager;
    [SerializeField] private PredictionManager _predictionManager;
    /// <summary>
    /// Unmodified bomb damage; ApplyBombRelics adjusts it on every read of BombDamage, and
    /// OnBombDeath uses it directly to size the screen shake.
    /// </summary>
    float _baseBombDamage = 50f;
    float _baseRiggedBombDamage = 150f;
    /// <summary>
    /// Damage the player takes for each rigged bomb that finishes its toss.
    /// </summary>
    float _riggedBombSelfDamage = 4f;
    public float BombScreenshakeMod = 0.8f;
    private AudioSource _audioSource;
    private EnemyManager _enemyManager;
    private AttackManager _attackManager;
    /// <summary>
    /// Delayed-death pegs hit during the current shot. DoAttack settles them, and ResetField
    /// hard-resets them.
    /// </summary>
    private List<Peg> _delayedDeathPegs = new List<Peg>();
    public delegate void BattleEvent();
    /// <summary>
    /// Each static event starts with an empty delegate, so invoking it with no subscribers does
    /// nothing instead of throwing.
    /// </summary>
    public static BattleEvent OnBattleEnded = () => { };
    public delegate void CriticalHitActivated();
    public static CriticalHitActivated onCriticalHitActivated = () => { };
    public delegate void RefreshPotionActivated();
    public static RefreshPotionActivated onRefreshPotionActivated = () => { };
    public delegate void ReloadStarted();
    public static ReloadStarted OnReloadStarted = () => { };
    public delegate void PersistenceUpdate(int persistenceLevel);
    public static PersistenceUpdate onOrbAttackEnded = (int persistenceLevel) => { };
    public static System.Action OnBallCreationComplete = () => { };
    public static System.Action OnPlayerAttackComplete = () => { };
    public static System.Action OnTurnComplete = () => { };
    public static System.Action OnBombThrown = () => {  };
    public static System.Action OnAttackStarted = () => {  };
    public static System.Action OnOrbDiscarded = () => {  };
    public static System.Action OnVictory = () => {  };
    
        
    private Battle.TargetingManager _targetingManager;
    private DamageCountDisplay _damageCountDisplay;
    private PeglinBattleAnimationController _peglinAnimationController;
    private ScreenShaker _screenShaker;
    [Header("Debug")]
    [SerializeField] private GameObject[] _debugPegBoards;
    [SerializeField] private GameObject _debugBackground;
    
    private List<Peg> _allPegs = new List<Peg>();
    
    /// <summary>
    /// One entry per peg hit this shot, holding that peg's damage multiplier after relic doubling;
    /// DoAttack passes the array to AttackManager and then clears it.
    /// </summary>
    private List<float> _damageAmounts = new List<float>();
    public List<float> damageAmounts { get => _damageAmounts; }
    public int NumPegsHit { get => _damageAmounts.Count; }
    /// <summary>
    /// Extra multipliers added through AddDamageMultiplier. They are multiplied together by
    /// damageMultiplier and last until end-of-turn cleanup, not just one shot.
    /// </summary>
    private List<float> _damageMultipliers = new List<float>();
    /// <summary>
    /// Flat bonus summed from peg buff amounts; cleared by DoAttack together with _damageAmounts.
    /// </summary>
    private int _damageBonus;
    /// <summary>
    /// Count of running MultihitRoutine coroutines; AWAITING_SHOT_COMPLETION does not resolve the
    /// shot until it drops to zero.
    /// </summary>
    private int _ongoingMultihitAnimations;
    /// <summary>
    /// Discards used since the last attack or reload; AttemptOrbDiscard compares it with
    /// MaxDiscardedShots.
    /// </summary>
    public int NumShotsDiscarded;
    public float BombDamage { get => ApplyBombRelics(_baseBombDamage); }
    public float RiggedBombDamage { get => ApplyBombRelics(_baseRiggedBombDamage, true); }
    /// <summary>
    /// Adds and subtracts flat relic modifiers, doubles rigged bombs with ALL_BOMBS_RIGGED, then
    /// clamps at zero. Example: a normal bomb of 50 with both bonus relics and PEG_TO_BOMB gives
    /// 50+10+20-15 = 65. A rigged bomb of 150 with every relic gives 150+10+20-15-15 = 150, then ×2
    /// = 300.
    /// </summary>
    float ApplyBombRelics(float baseDamage, bool rigged = false)
    {
        float damage = baseDamage;
        if (_relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_BOMB_DAMAGE))
        {
            damage += 10f;
        }
        if (_relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_BOMB_DAMAGE2))
        {
            damage += 20f;
        }
        if (_relicManager.AttemptUseRelic(RelicEffect.PEG_TO_BOMB))
        {
            damage -= 15f;
        }
        if (_relicManager.AttemptUseRelic(RelicEffect.BOMBS_RESPAWN))
        {
            damage -= 15f;
        }
        if (rigged && _relicManager.AttemptUseRelic(RelicEffect.ALL_BOMBS_RIGGED))
        {
            damage *= 2f;
        }
        return Mathf.Max(damage, 0f);
    }

    /// <summary>
    /// Defaults to one discard, minus one for NO_DISCARD and plus one for ADDITIONAL_DISCARD, so
    /// the result is 0, 1 or 2. With no relic manager assigned it stays 1.
    /// </summary>
    public int MaxDiscardedShots
    {
        get
        {
            int maxDiscards = 1;
            if (_relicManager != null)
            {
                if (_relicManager.RelicEffectActive(RelicEffect.NO_DISCARD))
                {
                    maxDiscards--;
                }
                if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_DISCARD))
                {
                    maxDiscards++;
                }
            }
            return maxDiscards;
        }
    }

    [Tooltip("Can be set manually for quickly testing specific spawns, but data isn't used when coming from the map.")]
    [SerializeField] private WaveGroup[] _waveGroups;
    /// <summary>
    /// One spawner per wave group, built in Awake. Every spawner must be idle before a turn
    /// proceeds, and every spawner must be exhausted before the battle counts as won.
    /// </summary>
    private List<Spawner> _spawners = new List<Spawner>();
    [SerializeField] private List<StarterSpawn> _starterSpawns;
    [SerializeField] private PegLayout _pegLayout;
    public PegLayout pegLayout { get { return _pegLayout; } }

    /// <summary>
    /// Spawn point for drawn orbs, copied from the peg layout in Awake; ArmNavigationBall reuses it
    /// with x forced to 0.
    /// </summary>
    [HideInInspector] 
    public Vector2 pachinkoBallSpawnLocation = Vector2.zero;
    /// <summary>
    /// Last aim direction from a fired or discarded orb; DrawBall gives it to the next orb so
    /// aiming resumes from the same direction.
    /// </summary>
    private Vector2 _previousAimVector = Vector2.zero;
    /// <summary>
    /// Vertical spawn height for the navigation orb, taken from the peg layout; ArmNavigationBall
    /// only applies it when it is above -20.
    /// </summary>
    private float _navYOverride = float.MinValue;

    [Header("Unity Events")]
    public UnityEvent OnDeckShuffled;
    private PlayerHealthController _playerHealthController;
    private PlayerStatusEffectController _playerStatusEffectController;
    /// <summary>
    /// Crits collected during the current turn. It is static so criticalActive can be read without
    /// an instance; it is reset at end of turn, on disable, on EndBattle and when a navigation orb
    /// is armed.
    /// </summary>
    private static int _criticalHitCount = 0;
    /// <summary>
    /// Static so that AwaitingShotCompletion can be called without an instance; Awake resets it to
    /// SHOULD_SPAWN for each new battle.
    /// </summary>
    private static BattleState _battleState = BattleState.SHOULD_SPAWN;
    /// <summary>
    /// Remaining persistence of the current orb, or -1 if it does not persist; end-of-turn cleanup
    /// reports this value minus one through onOrbAttackEnded.
    /// </summary>
    public static int currentBallPersistLevel = 0;
    public static bool criticalActive
    {
        get => _criticalHitCount > 0;
    }

    int _bombCount = 0;
    int _riggedBombCount = 0;

    /// <summary>
    /// Set when the last enemy dies, so that the next SHOULD_SPAWN calls each spawner with early
    /// spawning; it is cleared right after that call.
    /// </summary>
    bool _forceEarlySpawn = false;
    /// <summary>
    /// Balls still on the board for this shot: ShotFired sets it to 1, each extra ball adds one,
    /// and each destroyed ball takes one away.
    /// </summary>
    int _remainingPachinkoBalls = 0;
    /// <summary>
    /// Set when the deck empties and the reload is not free; the next SPAWNING pass goes straight
    /// to the player's attack and skips aiming.
    /// </summary>
    bool _skipPlayersTurn = false;
    /// <summary>
    /// Set when bombs killed every enemy and a respawn was started; after spawning, the state
    /// returns to AWAITING_SHOT_COMPLETION instead of waiting for a new shot.
    /// </summary>
    bool _spawningFromBomb = false;
    /// <summary>
    /// Set when a reset peg, or a crit peg with CRIT_ALSO_REFRESH, was hit; at end of turn it
    /// ensures a reset peg exists on the board.
    /// </summary>
    bool _hitResetPegThisTurn = false;
    /// <summary>
    /// True while the ThrowAllBombs coroutine is running, so that THROW_BOMBS starts the coroutine
    /// only once.
    /// </summary>
    bool _throwingBombs = false;
    /// <summary>
    /// Number of reloads in this battle; it gates FREE_RELOAD to the first reload and scales the
    /// reload damage relic.
    /// </summary>
    int _reloadCount = 0;
    /// <summary>
    /// Set when an enemy carrying WinWhenDestroyed dies; every victory check treats it as equal to
    /// all enemies being dead.
    /// </summary>
    bool _victoryTriggeringEnemyKilled = false;
    public static bool BattleActive = false;
    /// <summary>
    /// Time since the shot was fired; the INFLIGHT_DAMAGE relic triggers once per 1.75 seconds of
    /// it.
    /// </summary>
    float _pachinkoShotTimer = 0f;
    public static float BALL_DRAW_ANIM_TIME = 0.4f;
    public static float MULTIHIT_DISPLAY_DELAY = 0.22f;
    /// <summary>
    /// Number of INFLIGHT_DAMAGE triggers already granted for the current shot.
    /// </summary>
    int _inflightRelicProcCount = 0;
    GameObject _ball;
    /// <summary>
    /// True when the drawn orb is a later use of a persisting orb; RemoveOrbFromDeck then leaves
    /// the deck untouched.
    /// </summary>
    bool currentBallIsPersistBonusOrb = false;
    
    PegManager _pegManager;
    public GameObject pachinkoBall { get => _ball; }

    public PegManager pegManager { get => _pegManager; }

    /// <summary>
    /// Phases of Update's state machine. NAVIGATION and the post-battle state do no work in Update;
    /// event handlers and other callers move the state out of them.
    /// </summary>
    private enum BattleState
    {
        SHOULD_SPAWN,
        SPAWNING,
        AWAITING_SHOT,
        AWAITING_SHOT_COMPLETION,
        ATTACKING,
        THROW_BOMBS,
        AWAITING_ENEMY_MOVEMENT,
        AWAITING_ENEMY_CLEANUP,
        AWAITING_POST_BATTLE_CONTROLLER,
        NAVIGATION,
        NAVIGATION_COMPLETE
    }

    /// <summary>
    /// Builds the battle before Start runs. The pegboard frame and layout come from map data when
    /// the loaded scene type is BATTLE, otherwise from the debug fields. Spawners, targeting,
    /// enemies, prediction, pegs and player status effects are then initialized in an order where
    /// each step uses references set by the earlier ones.
    /// </summary>
    void Awake()
    {
        BattleActive = true;
        _battleState = BattleState.SHOULD_SPAWN;
        _audioSource = GetComponent<AudioSource>();
        _screenShaker = Camera.main.GetComponent<ScreenShaker>();
        _enemyManager = GetComponent<EnemyManager>();
        GameObject frame;
        int slotNumber = -1;
        if (StaticGameData.dataToLoad != null && StaticGameData.dataToLoad.GetSceneType() == SceneType.BATTLE)
        {
            MapDataBattle dataToLoad = (MapDataBattle)StaticGameData.dataToLoad;

            _pegLayout = dataToLoad.pegLayout;
            _waveGroups = dataToLoad.waveGroups;
            _starterSpawns = dataToLoad.starterSpawns;
            frame = Instantiate(dataToLoad.pegboardFrame);
            if (dataToLoad.background != null)
            {
                Instantiate(dataToLoad.background);
            }
            slotNumber = dataToLoad.NumberOfSlots;

            // Doodads are parented to the frame so that they share its transform.
            if (dataToLoad.battleDoodads != null && dataToLoad.battleDoodads.Length != 0)
            {
                foreach (GameObject doodad in dataToLoad.battleDoodads)
                {
                    Instantiate(doodad, frame.transform);
                }
            }
            
        }
        else
        {
            Debug.Log("No Static Data to load, loading defaults or debug info.");
            frame = new GameObject();
            // Instantiates every debug board and keeps only the first one active; frame ends up
            // referring to the last board instantiated.
            for (int i = 0; i < _debugPegBoards.Length; i++)
            {
                frame = Instantiate(_debugPegBoards[i]);
                _pegboardInstances.Add(frame);
                if (i > 0)
                {
                    frame.SetActive(false);
                }
            }
            if (_debugBackground != null)
            {
                Instantiate(_debugBackground);
            }
        }
        pachinkoBallSpawnLocation = _pegLayout.BallStartingPosition;
        _navYOverride = _pegLayout.navYOverride;


        _enemyInfoManager = FindObjectOfType<EnemyInfoManager>();
        _enemyInfoManager.Initialize(_waveGroups);
        // The spawn slot location is overwritten by each wave group that has a spawn point, so the
        // last such group decides it.
        foreach (WaveGroup waveGroup in _waveGroups)
        {
            _spawners.Add(SpawnerFactory.CreateSpawner(waveGroup, _enemyManager, _statusEffectData, _relicManager, _enemyInfoManager));
            if (waveGroup.spawnPoint != null)
            {
                _lastSlotSpawnLocation.position = waveGroup.spawnPoint.GetComponent<Spawner>().SpawnPointPosition.position;
            }
        }

        _attackManager = GetComponent<AttackManager>();
        AttackManager.NumPegsHitThisBattle = 0;
        AttackManager.PreviousAttackDamage = 0f;

        _targetingManager = GetComponent<TargetingManager>();
        Vector3 centrePosition = _playerTransform.position;
        _targetingManager.Initialize(_enemyManager, _relicManager, centrePosition);

        _damageCountDisplay = GetComponent<DamageCountDisplay>();

        // Enemies are positioned relative to the player: the centre point is raised by the
        // vertical part of the player offset.
        _enemyManager.Initialize(centrePosition + Vector3.up * _playerTransformOffset.y, _lastSlotSpawnLocation.position, slotNumber, _starterSpawns, _statusEffectData, _relicManager);
        // The peg layout is parented to this object, so the GetComponentsInChildren calls below
        // find its pegs.
        GameObject pegLayout = Instantiate(_pegLayout.PegLayoutPrefab, transform);
        _predictionManager.Initialize(pegLayout, frame, _relicManager);

        var pegs = GetComponentsInChildren<RegularPeg>();
        var longPegs = GetComponentsInChildren<LongPeg>();

        _allPegs.AddRange(pegs);
        _allPegs.AddRange(longPegs);
        _peglinAnimationController = FindObjectOfType<PeglinBattleAnimationController>();
        // Bombs are collected with includeInactive true, so inactive bombs are also handed to the
        // peg manager.
        _pegManager = new PegManager(_allPegs, GetComponentsInChildren<Bomb>(true), _relicManager, _cruciballManager, this);

        _playerHealthController = _playerTransform.GetComponentInChildren<PlayerHealthController>();
        _playerStatusEffectController = _playerTransform.GetComponentInChildren<PlayerStatusEffectController>();
        _playerStatusEffectController.Init(this, _relicManager, _statusEffectData, _pegManager);
    }

    IEnumerator Start() // wait for deck manager initialization
    {
        yield return new WaitForEndOfFrame();

        // Initial reset: it skips ResetPegs and the refresh-potion event, but still places refresh
        // pegs and shuffles special pegs.
        ResetField(true);

        _relicManager.ResetBattleRelics();
        _relicManager.UpdateHealthDependentRelics();

        // Bomb conversion runs after the initial reset, so converted pegs are not shuffled back by
        // it.
        CheckRelicsForStartingBombCount();

        _deckManager.ShuffleCompleteDeck(true);

        // Each orb in the freshly shuffled deck is initialized with the player's position and the
        // battle managers before any orb is drawn.
        foreach (GameObject pachinkoBall in _deckManager.shuffledDeck)
        {
            pachinkoBall.GetComponent<Attack>().Initialize(_playerTransform.position, _attackManager, _relicManager, _deckManager, _cruciballManager, _playerStatusEffectController);
        }
    }

    /// <summary>
    /// Counts the extra bombs granted by relics and converts that many pegs into bombs. With
    /// DOUBLE_BOMBS_ON_MAP the relic count is doubled and the bombs already on the board are added.
    /// Example: an extra amount of N and M existing bombs converts 2N + M pegs.
    /// </summary>
    void CheckRelicsForStartingBombCount()
    {
        int numBombsToSpawn = 0;
        int numRiggedBombsToSpawn = 0;
        
        if (_relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_STARTING_BOMBS))
        {
            numBombsToSpawn += RelicManager.ADDITIONAL_BOMB_AMOUNT;
        }

        if (_relicManager.AttemptUseRelic(RelicEffect.DOUBLE_BOMBS_ON_MAP))
        {
            numBombsToSpawn *= 2;
            var mapBombs = GetComponentsInChildren<Bomb>();
            numBombsToSpawn += mapBombs.Length;
        }

        if (numBombsToSpawn > 0)
        {
            _pegManager.ConvertPegsToBombs(numBombsToSpawn);
        }

        if (numRiggedBombsToSpawn > 0)
        {
            _pegManager.ConvertPegsToBombs(numRiggedBombsToSpawn, true);
        }
    }

    /// <summary>
    /// Subscribes to ball, peg, health, enemy, deck display and discard events; OnDisable removes
    /// each of these subscriptions.
    /// </summary>
    private void OnEnable()
    {
        PachinkoBall.OnPachinkoBallWallBounce += HandlePachinkoBallWallBounce;
        PachinkoBall.OnPachinkoBallBouncerBounce += HandlePachinkoBallBouncerBounce;
        PachinkoBall.OnShotFired += ShotFired;
        PachinkoBall.OnAdditionalPachinkoBallCreated += AdditionalPachinkoBallCreated;
        PachinkoBall.OnPachinkoBallDestroyed += HandlePachinkoBallDestroyed;
        PachinkoBall.OnPachinkoBallPermanentDestruction += RemoveOrbFromDeck;
        Peg.OnPegDestroyed += HandlePegDestruction;
        Peg.OnPegMultihit += HandlePegMultihit;
        Peg.OnPegAdded += HandlePegAdded;
        PlayerHealthController.OnHealthDepleted += EndBattle;
        Enemy.OnEnemyDestroyed += HandleEnemyDestruction;
        DeckInfoManager.onShuffleAnimComplete += HandleShuffleAnimComplete;
        OrbDiscardButton.OnOrbDiscardButtonClicked += AttemptOrbDiscard;
        // The checker object is only created while the one-shot peg-count achievement is still
        // locked.
        if (!AchievementData.Achievements[AchievementData.AchievementId.HIT_X_PEGS_IN_ONE_SHOT].Unlocked)
        {
            GameObject achievementChecker = new GameObject("PegCountAchievementChecker");
            achievementChecker.AddComponent<PegCountAchievementChecker>();
        }
    }
    
    /// <summary>
    /// Marks the battle as inactive, clears the static crit count and the battle deck, and undoes
    /// every subscription made in OnEnable.
    /// </summary>
    private void OnDisable()
    {
        BattleActive = false;
        _criticalHitCount = 0;
        PachinkoBall.OnPachinkoBallWallBounce -= HandlePachinkoBallWallBounce;
        PachinkoBall.OnPachinkoBallBouncerBounce -= HandlePachinkoBallBouncerBounce;
        PachinkoBall.OnShotFired -= ShotFired;
        PachinkoBall.OnAdditionalPachinkoBallCreated -= AdditionalPachinkoBallCreated;
        PachinkoBall.OnPachinkoBallDestroyed -= HandlePachinkoBallDestroyed;
        PachinkoBall.OnPachinkoBallPermanentDestruction -= RemoveOrbFromDeck;
        Peg.OnPegDestroyed -= HandlePegDestruction;
        Peg.OnPegMultihit -= HandlePegMultihit;
        Peg.OnPegAdded -= HandlePegAdded;
        PlayerHealthController.OnHealthDepleted -= EndBattle;
        Enemy.OnEnemyDestroyed -= HandleEnemyDestruction;
        DeckInfoManager.onShuffleAnimComplete -= HandleShuffleAnimComplete;
        OrbDiscardButton.OnOrbDiscardButtonClicked -= AttemptOrbDiscard;

        _deckManager.battleDeck.Clear();
    }

    /// <summary>
    /// The peg manager holds its own subscriptions, released here; the null check covers
    /// destruction before Awake finished.
    /// </summary>
    private void OnDestroy()
    {
        _pegManager?.Unsubscribe();
    }

    // Update is called once per frame
    void Update()
    {
        // Debug board cycling wraps around: with three boards, index 2 goes back to 0.
        if (Debug.isDebugBuild && _pegboardInstances.Count > 1 && Input.GetKeyDown(KeyCode.N))
        {
            _pegboardInstances[_pegboardCount].SetActive(false);
            _pegboardCount = _pegboardCount + 1 >= _pegboardInstances.Count ? 0 : _pegboardCount + 1;
            _pegboardInstances[_pegboardCount].SetActive(true);
        }

        // Each branch checks one wait condition per frame and moves to the next state only when it
        // is met, so a slow animation or spawn just delays the turn.
        switch (_battleState)
        {
            // Asks every spawner to spawn once per turn, then waits in SPAWNING for all of them to
            // finish.
            case BattleState.SHOULD_SPAWN:
                
                foreach (Spawner spawner in _spawners)
                {
                    spawner.Spawn(_forceEarlySpawn);
                }

                if (_forceEarlySpawn) 
                    _forceEarlySpawn = false;

                _battleState = BattleState.SPAWNING;
                break;
            // Waits until no spawner is busy, then enables targeting and chooses between an
            // immediate attack, victory, or waiting for a shot.
            case BattleState.SPAWNING:
                bool isSpawning = false;
                foreach(Spawner spawner in _spawners)
                {
                    if (spawner.IsSpawning())
                    {
                        isSpawning = true;
                        break;
                    }
                }
                if (isSpawning) 
                    break;

                _targetingManager.SetTargetingStatus(true, _attackManager.GetCurrentAttackTargetingType());
                // Skipped turns go straight to attacking one frame later.
                if (_skipPlayersTurn)
                {
                    StartCoroutine(DelayStartAttacking());
                    _skipPlayersTurn = false;
                    break;
                }
                // Heal attacks skip this victory check.
                if (!_attackManager.isHeal)
                {
                    if (_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead())
                    {
                        TriggerVictory();
                        break;
                    }
                }
                // While the deck display is animating, the state stays in SPAWNING; the check
                // repeats each frame.
                if (DeckInfoManager.available)
                {
                    if (DeckInfoManager.animating)
                    {
                        break;
                    }
                }

                // After a bomb-triggered respawn, the shot being resolved resumes instead of a new
                // shot being awaited.
                if (_spawningFromBomb)
                {
                    _battleState = BattleState.AWAITING_SHOT_COMPLETION;
                    _spawningFromBomb = false;
                }
                else
                    _battleState = BattleState.AWAITING_SHOT;
                break;
            // Enemies can die outside the shot loop, for example from status effects, so victory
            // is also checked while idle.
            case BattleState.AWAITING_SHOT:

                if (_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead())
                {
                    TriggerVictory();
                    break;
                }

                break;
            // Waits until every ball is gone and every multihit coroutine has ended. Order:
            // victory when not healing, otherwise a heal attack when all are dead, then bomb
            // throwing if any bombs were hit, then the normal attack.
            case BattleState.AWAITING_SHOT_COMPLETION:
                if (_remainingPachinkoBalls <= 0 && _ongoingMultihitAnimations <= 0)
                {
                    bool enemiesDead = _victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead();
                    if (!_attackManager.isHeal & enemiesDead)
                    {
                        TriggerVictory();
                        break;
                    }

                    if (_attackManager.isHeal & enemiesDead)
                    {
                        DoAttack();
                        StartAttacking();
                        break;
                    }

                    NumShotsDiscarded = 0;
                    // Bombs are thrown before the attack; THROW_BOMBS returns here once every bomb
                    // has landed.
                    if (_bombCount > 0 || _riggedBombCount > 0)
                    {
                        _battleState = BattleState.THROW_BOMBS;
                        break;
                    }

                    DoAttack();
                    StartAttacking();
                    break;
                }
                else
                {
                    // While balls are still in play, the timer drives INFLIGHT_DAMAGE: at 3.6
                    // seconds Floor(3.6/1.75) is 2, so a third trigger waits until 5.25 seconds.
                    // At most one trigger happens per frame.
                    _pachinkoShotTimer += Time.deltaTime;
                    if (_relicManager.RelicEffectActive(RelicEffect.INFLIGHT_DAMAGE) && Mathf.Floor(_pachinkoShotTimer/1.75f) > _inflightRelicProcCount)
                    {
                        _relicManager.AttemptUseRelic(RelicEffect.INFLIGHT_DAMAGE);
                        _inflightRelicProcCount++;
                        GrantAdditionalBasicPeg(Vector3.zero);
                    }
                }
                break;
            // Three phases: with no bombs, go back to shot completion; on first entry, start
            // ThrowAllBombs; once both counters reach zero and enemies stop animating, either
            // continue the shot or respawn if the bombs cleared every enemy.
            case BattleState.THROW_BOMBS:
                if (_bombCount == 0 && _riggedBombCount == 0 && !_throwingBombs)
                {
                    _battleState = BattleState.AWAITING_SHOT_COMPLETION;
                    break;
                }

                else if (!_throwingBombs)
                {
                    _throwingBombs = true;
                    StartCoroutine(ThrowAllBombs());
                    break;
                }
                if (_throwingBombs && _bombCount == 0 && _riggedBombCount == 0 && !_enemyManager.EnemiesAnimating())
                {
                    _throwingBombs = false;
                    if (_enemyManager.Enemies.Count > 0)
                    {
                        _battleState = BattleState.AWAITING_SHOT_COMPLETION;
                        break;
                    }
                    _spawningFromBomb = true;
                    _battleState = BattleState.SHOULD_SPAWN;
                }
                break;
            // Once the player's attack has finished, enemies take their turns.
            case BattleState.ATTACKING:
                if (!_attackManager.IsAttacking())
                {
                    _enemyManager.TakeTurns();
                    _battleState = BattleState.AWAITING_ENEMY_MOVEMENT;
                    OnPlayerAttackComplete?.Invoke();
                }

                break;
            // After enemies finish acting, victory is checked before cleanup begins.
            case BattleState.AWAITING_ENEMY_MOVEMENT:
                if (!_enemyManager.EnemiesActing)
                {
                    if (_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead())
                    {
                        TriggerVictory();
                        break;
                    }
                    EnemyTurnComplete();
                }
                break;
            // Waits until every enemy reports that its cleanup has finished.
            case BattleState.AWAITING_ENEMY_CLEANUP:

                bool enemiesHaveCompletedCleanup = true;

                foreach (Enemy enemy in _enemyManager.Enemies)
                {
                    if (!enemy.CleanupHasFinished) enemiesHaveCompletedCleanup = false;
                }

                if (enemiesHaveCompletedCleanup)
                {
                    // Victory ends the turn here, so its state is not overwritten by SHOULD_SPAWN.
                    if (_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead())
                    {
                        TriggerVictory();
                        break;
                    }

                    // Cleanup runs before drawing or reloading, so crits and multipliers are
                    // cleared before the next orb appears.
                    DoEndOfTurnBattleCleanup();
                    ChooseShuffleOrDrawAtEndOfTurn();
                    _spawningFromBomb = false;
                    _battleState = BattleState.SHOULD_SPAWN;
                }

                break;
            case BattleState.AWAITING_POST_BATTLE_CONTROLLER:
                break;

            case BattleState.NAVIGATION:

                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Extra balls only count while a shot is resolving, matching the decrement in
    /// HandlePachinkoBallDestroyed.
    /// </summary>
    void AdditionalPachinkoBallCreated()
    {
        if (_battleState == BattleState.AWAITING_SHOT_COMPLETION)
        {
            _remainingPachinkoBalls++;
        }
    }

    /// <summary>
    /// Starts resolving a shot: it resets the shot timer and relic trigger count, sets one ball in
    /// flight, and applies fire-time effects of the current orb. Shots fired during navigation are
    /// ignored here.
    /// </summary>
    void ShotFired(Vector2 aimVector)
    {
        if (_battleState == BattleState.NAVIGATION) { return; }

        _playerHealthController.EndRelicImmunity();
        _battleState = BattleState.AWAITING_SHOT_COMPLETION;
        _previousAimVector = aimVector;
        _pachinkoShotTimer = 0f;
        _inflightRelicProcCount = 0;

        _remainingPachinkoBalls = 1;
        var customAttack = _ball.GetComponent<Attack>();
        var persistBonusOrb = _ball.GetComponent<PersistentOrb>();
        if (customAttack != null)
        {
            // Exhaust and destroy apply only to orbs that do not persist, to the first shot of a
            // persisting orb, or to a persist level of zero or less. Example: with modified level
            // 3, remaining 2 applies them and remaining 1 does not.
            if (persistBonusOrb == null || persistBonusOrb.remainingPersistence == persistBonusOrb.modifiedPersistLevel - 1 || persistBonusOrb.modifiedPersistLevel <= 0)
            {
                if (customAttack.ExhaustOnFire)
                {
                    _deckManager.RemoveOrbFromBattleDeck(_ball);
                }
                else if (customAttack.DestroyOnFire)
                {
                    RemoveOrbFromDeck(_ball);
                }
            }
        }

        // Positive self-damage hurts the player; negative self-damage heals by its absolute value.
        AttackDamagesSelf damagesSelf = _ball.GetComponent<AttackDamagesSelf>();
        if (damagesSelf != null)
        {
            if (damagesSelf.selfDamage > 0)
            {
                _playerHealthController.Damage(damagesSelf.selfDamage);
            }
            else if (damagesSelf.selfDamage < 0)
            {
                _playerHealthController.Heal(damagesSelf.selfDamage * -1);
            }
        }

        // A low-health crit is granted at fire time and counted like a crit peg hit.
        if (_playerHealthController.playerHealthPercent <= RelicManager.GUARANTEED_CRIT_HEALTH_PERCENT)
        {
            if (_relicManager.AttemptUseRelic(RelicEffect.LOW_HEALTH_GUARANTEED_CRIT))
            {
                _criticalHitCount++;
                onCriticalHitActivated();
                _damageCountDisplay.DisplayCritText(_criticalHitCount, _ball.transform.position + Vector3.up * 0.85f, _criticalHitCount > 1 && _relicManager.AttemptUseRelic(RelicEffect.CRITS_STACK));
            }
        }

        _deckManager.ModifyStatsOnFire(_ball);
    }

    /// <summary>
    /// Acts on the current ball in _ball, removing it from both the battle deck and the full deck
    /// unless it is a persist bonus orb.
    /// </summary>
    void RemoveOrbFromDeck(GameObject orb)
    {
        if (!currentBallIsPersistBonusOrb)
        {
            _deckManager.RemoveOrbFromBattleDeck(_ball);
            _deckManager.RemoveSpecifiedOrbFromDeck(_ball);
        }
    }

    /// <summary>
    /// Sends the shot's per-peg multipliers, the combined multiplier, the flat bonus and the crit
    /// count to AttackManager, then clears the per-shot damage data. Multipliers and crits are kept
    /// until end-of-turn cleanup.
    /// </summary>
    void DoAttack()
    {
        Enemy target = null;
        NumShotsDiscarded = 0;
        _targetingManager.SetTargetingStatus(false, _attackManager.GetCurrentAttackTargetingType());
        if (_targetingManager.currentTarget != null)
        {
            target = _targetingManager.currentTarget;
        }

        _attackManager.Attack(target, _damageAmounts.ToArray(), damageMultiplier, _damageBonus, _criticalHitCount);

        _damageAmounts.Clear();
        _damageBonus = 0;

        _remainingPachinkoBalls = 0;

        // Delayed-death pegs are settled after the attack has used their hits.
        ResetDelayedDeathPegs();
    }

    /// <summary>
    /// Long pegs that should die on hit are deactivated and other long pegs are hard-reset;
    /// non-long pegs are just removed from the list.
    /// </summary>
    private void ResetDelayedDeathPegs()
    {
        foreach(Peg peg in _delayedDeathPegs)
        {
            LongPeg longPeg = (peg as LongPeg);
            if (longPeg)
            {
                if (longPeg.ShouldDestroyPegOnHit())
                {
                    longPeg.SetActiveStatus(false);
                }
                else
                {
                    longPeg.HardReset();
                }
            }
        }
        _delayedDeathPegs.Clear();
    }

    /// <summary>
    /// Product of every added multiplier, or 1 when none were added. Example: 2 and 1.5 give 3.
    /// </summary>
    public float damageMultiplier
    {
        get
        {
            float mult = 1f;
            if (_damageMultipliers is not null && _damageMultipliers.Count > 0)
            {
                foreach (float multiplier in _damageMultipliers)
                {
                    mult *= multiplier;
                }
            }
            return mult;
        }
    }

    /// <summary>
    /// Multipliers stack multiplicatively and last until DoEndOfTurnBattleCleanup.
    /// </summary>
    public void AddDamageMultiplier(float mult)
    {
        _damageMultipliers.Add(mult);
    }

    /// <summary>
    /// Clears per-turn crit and multiplier state, fires the end-of-turn events, resolves player
    /// status effects, and checks whether any enemy has exactly 1 health for an achievement.
    /// </summary>
    void DoEndOfTurnBattleCleanup()
    {
        _criticalHitCount = 0;
        // A non-persisting orb reports -2 here, because currentBallPersistLevel is -1 for it.
        onOrbAttackEnded?.Invoke(currentBallPersistLevel - 1);
        _damageMultipliers.Clear();
        OnTurnComplete?.Invoke();
        ResolvePlayerStatusEffects();

        Achievement crafty = AchievementData.Achievements[AchievementData.AchievementId.LEAVE_ENEMY_WITH_ONE_HEALTH];
        if (!crafty.Unlocked)
        {
            foreach(Enemy enemy in _enemyManager.Enemies)
            {
                if (enemy.CurrentHealth == 1f)
                    AchievementManager.Instance.UnlockAchievement(crafty);
            }
        }
    }

    void EnemyTurnComplete()
    {
        _battleState = BattleState.AWAITING_ENEMY_CLEANUP;
        
        //When all enemies are done moving, do the end of turn cleanup, the battle controller will be waiting for their cleanups to all be done.
        foreach (Enemy enemy in _enemyManager.Enemies)
        {
            enemy.DoEndOfTurnCleanup();
        }
    }

    /// <summary>
    /// Public so that navigation failure handling and other callers can resolve player status
    /// effects outside the normal turn.
    /// </summary>
    public void ResolvePlayerStatusEffects() 
    {
        _playerStatusEffectController.ResolveStatusEffects();
    }

    /// <summary>
    /// Reloads when the deck is empty and no shuffle animation is running; otherwise draws a new
    /// orb if the current one is missing, inactive or finished. If a reset peg was hit this turn
    /// but none is active now, it creates refresh pegs.
    /// </summary>
    void ChooseShuffleOrDrawAtEndOfTurn()
    {

        if (_deckManager.shuffledDeck.Count == 0 && !(DeckInfoManager.available && DeckInfoManager.animating))
        {
            // Only the first reload can be free; a free reload keeps the player's turn and
            // reshuffles special pegs.
            if (_reloadCount == 0 && _relicManager.AttemptUseRelic(RelicEffect.FREE_RELOAD))
            {
                _skipPlayersTurn = false;
                _pegManager.ShuffleSpecialPegs();
            }
            else _skipPlayersTurn = true;

            ShuffleDeck();
        }
        else
        {
            if (!(DeckInfoManager.available && DeckInfoManager.animating))
            {
                // When the deck display is animating, drawing is left to
                // HandleShuffleAnimComplete.
                if (_ball == null || !_ball.activeSelf || _ball.GetComponent<PachinkoBall>().IsAwaitingResults())
                {
                    DrawBall();
                }
            }

            _pegManager.ShuffleSpecialPegs();
        }

        if (_hitResetPegThisTurn)
        {
            _hitResetPegThisTurn = false;
            // GetResetPegIndex returns -1 when no active, enabled reset peg remains.
            if (GetResetPegIndex() < 0)
            {
                if (Debug.isDebugBuild && !_relicManager.RelicEffectActive(RelicEffect.UNPOPPABLE_PEGS))
                    Debug.LogWarning("We've somehow ended up with no reset potion this turn. Creating one randomly...");
                _pegManager.CreateRefreshPegs();
            }
        }
    }

    /// <summary>
    /// Applies reload relics, resets the discard count and previous attack damage, counts the
    /// reload, and reshuffles the battle deck.
    /// </summary>
    void ShuffleDeck()
    {
        if (_relicManager.AttemptUseRelic(RelicEffect.REFRESH_BOARD_ON_RELOAD))
        {
            _pegManager.ResetPegs(false);
        }

        if (_relicManager.AttemptUseRelic(RelicEffect.STR_ON_RELOAD))
        {
            _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Strength, 2));
        }
        if (_relicManager.AttemptUseRelic(RelicEffect.BAL_ON_RELOAD))
        {
            _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Balance, 1));
        }

        NumShotsDiscarded = 0;
        OnDeckShuffled?.Invoke();
        OnReloadStarted?.Invoke();
        // The count goes up before the reload damage relic reads it, so the first reload deals
        // RELOAD_DAMAGE × 1.
        _reloadCount++;
        _deckManager.ShuffleBattleDeck();
        AttackManager.PreviousAttackDamage = 0f;

        if (_reloadCount > 0 && _relicManager.AttemptUseRelic(RelicEffect.DAMAGE_ENEMIES_ON_RELOAD))
        {
            StartCoroutine(DealCheeseDamage());
        }
    }

    /// <summary>
    /// After a 0.1 second delay, damages all enemies by the reload damage times the reload count,
    /// for example three times the base on the third reload.
    /// </summary>
    IEnumerator DealCheeseDamage()
    {
        yield return new WaitForSeconds(0.1f);
        Enemy.OnAllEnemiesDamaged?.Invoke(RelicManager.RELOAD_DAMAGE * _reloadCount);
    }

    /// <summary>
    /// Draws the orb that ChooseShuffleOrDrawAtEndOfTurn held back while the shuffle animation was
    /// playing.
    /// </summary>
    void HandleShuffleAnimComplete()
    {
        DrawBall();
    }

    /// <summary>
    /// Waits for the throw animation's lob point, then throws every rigged bomb and then every
    /// normal bomb, 0.02 seconds apart. Counts are copied first because OnBombDeath decrements the
    /// live counters as tosses land. THROW_BOMBS watches those counters to know when every toss is
    /// done.
    /// </summary>
    IEnumerator ThrowAllBombs()
    {
        bool animationFinished = false;
        // Local delegate, so it can be unsubscribed once the lob point is reached.
        PeglinBattleAnimationController.LobPoint lobPointDelegate = () =>
            {
                animationFinished = true;
            };
        PeglinBattleAnimationController.OnLobPoint += lobPointDelegate;

        //wait for peg roar before dropping bombs
        if (OnBombThrown is not null)
        {
            OnBombThrown();
        }
        else
        {
            // With no listener, nothing would raise the lob point, so the wait is skipped.
            Debug.LogWarning("No listener for BattleController.OnBombThrown");
            animationFinished = true;
        }
        while (!animationFinished)
        {
            yield return new WaitForEndOfFrame();
        }
        PeglinBattleAnimationController.OnLobPoint -= lobPointDelegate;
        int totalBombCount = _bombCount;
        int riggedBombCount = _riggedBombCount;
        for (int i = 0; i < riggedBombCount; i++)
        {
            DoBombThrow(true);
            yield return new WaitForSeconds(0.02f);
        }
        for (int i = 0; i < totalBombCount; i++)
        {
            DoBombThrow();
            yield return new WaitForSeconds(0.02f);
        }

        // The peg manager is told about the throw once all tosses have started, not when they
        // land.
        _pegManager.BombsThrown();
    }

    // Lob a bomb over the base peg layout and hit all enemies
    void DoBombThrow(bool rigged = false, int totalThrown = 1)
    {
        // Bombs start at the player's offset position, and OnBombDeath resolves damage when the
        // toss completes.
        var bomb = Instantiate(rigged ? _tossableRiggedBombPrefab : _tossableBombPrefab, _playerTransform.position + _playerTransformOffset, Quaternion.identity);
        BombLob bombLob = bomb.GetComponent<BombLob>();
        bombLob.Shoot(_peglinAnimationController.EatenBySlimeBoss, totalThrown);
        bombLob.OnBombTossComplete += OnBombDeath;
    }

    /// <summary>
    /// Splits bomb damage across enemies by weight, also hits a shield enemy's barricade,
    /// optionally blinds survivors, shakes the screen, and decrements the bomb counter that
    /// THROW_BOMBS waits on.
    /// </summary>
    void OnBombDeath(BombLob bomb)
    {
        bomb.OnBombTossComplete -= OnBombDeath;

        float damageWeight = 1f;
        if(_enemyManager.Enemies.Count > 0)
        {
            // Example: with 3 enemies each one takes the damage with weight 1/3; with no enemies
            // the weight stays 1.
            damageWeight = 1f / (_enemyManager.Enemies.Count);
        }
        
        float trueDamage = bomb.isRigged ? RiggedBombDamage : BombDamage;
        foreach (Enemy enemy in _enemyManager.Enemies)
        {
            enemy.Damage(trueDamage, false, damageWeight);
            
            if (enemy is ShieldEnemy)
            {
                BarricadeEnemy barricade = (enemy as ShieldEnemy).shield;
                if (barricade != null)
                {
                    barricade.Damage(trueDamage, false, damageWeight);
                }
            }
            if (enemy.CurrentHealth > 0f)
            {
                if (_relicManager.AttemptUseRelic(RelicEffect.BOMBS_APPLY_BLIND))
                    enemy.ApplyStatusEffect(new StatusEffect(StatusEffectType.Blind));
            }
        }

        // Shake scales with enemy count and the base damage, not the relic-adjusted damage: 3
        // enemies × 50 × 0.8 = 120.
        _screenShaker.BulkDamageScreenShake(_enemyManager.Enemies.Count * _baseBombDamage * BombScreenshakeMod);

        if (bomb.isRigged)
        {
            // Blocks the shake only around the self-damage call, then restores the previous
            // blocked flag.
            bool previousBlock = _screenShaker.blocked;
            _screenShaker.blocked = true;
            _riggedBombCount--;
            _playerHealthController.Damage(_riggedBombSelfDamage);
            _screenShaker.blocked = previousBlock;
        }
        else _bombCount--;
    }

    /// <summary>
    /// In navigation, a lost ball rearms the navigation orb instead of counting down the balls in
    /// flight.
    /// </summary>
    void HandlePachinkoBallDestroyed()
    {
        if (_battleState == BattleState.NAVIGATION)
        {
            ResetNavigationAfterFailure();
            return;
        }

        _remainingPachinkoBalls--;
    }

    public bool IsNavigating() => _battleState == BattleState.NAVIGATION;

    /// <summary>
    /// Moves out of NAVIGATION into a state that Update's switch ignores.
    /// </summary>
    public void NavigationSuccessful()
    {
        _battleState = BattleState.NAVIGATION_COMPLETE;
    }

    /// <summary>
    /// Discards this attempt's hits, removes cleared pegs, arms a fresh navigation orb, and
    /// resolves status effects.
    /// </summary>
    public void ResetNavigationAfterFailure()
    {
        damageAmounts.Clear();
        RemoveClearedPegs();
        ArmNavigationBall();
        ResolvePlayerStatusEffects();
    }

    /// <summary>
    /// Discards the current orb if it is available, no display or blocking window is open, and
    /// discards remain. It applies discard self-damage or healing, optional board refresh or
    /// special-peg shuffle, and clears persist charges. Then it draws the next orb, or reloads when
    /// the deck is empty.
    /// </summary>
    void AttemptOrbDiscard()
    {
        if (_battleState == BattleState.NAVIGATION) { return; }

        if (_ball != null && _ball.GetComponent<PachinkoBall>().available && !DeckInfoManager.populatingDisplayOrb && !PeglinUI.GameBlockingWindow.windowOpen && NumShotsDiscarded < MaxDiscardedShots)
        {
            _audioSource.PlayOneShot(_discardOrbClip);

            DamageSelfOnDiscard damageSelfOnDiscard = _ball.GetComponent<DamageSelfOnDiscard>();
            if (damageSelfOnDiscard != null)
            {
                if (damageSelfOnDiscard.selfDamage < 0)
                {
                    _playerHealthController.Heal(damageSelfOnDiscard.selfDamage * -1);
                }
                else if (damageSelfOnDiscard.selfDamage > 0)
                {
                    _playerHealthController.Damage(damageSelfOnDiscard.selfDamage); // damageSelf just deals the raw amount without dampening
                }
            }

            // The discarded orb's aim is carried over to the next drawn orb.
            _previousAimVector = _ball.GetComponent<PachinkoBall>().aimVector;
            NumShotsDiscarded++;

            if (_ball.GetComponent<BallBehaviours.RefreshBoardOnDiscard>() != null)
            {
                Peg.OnPegDestroyedMutable?.Invoke(Peg.PegType.RESET);
                ResetField();
            }

            if (_ball.GetComponent<BallBehaviours.ShuffleSpecialPegsOnDiscard>() != null)
            {
                _pegManager.ShuffleSpecialPegs(true);
            }

            OnOrbDiscarded?.Invoke();
            _deckManager.ClearCurrentPersistCharges(_ball.GetComponent<PersistentOrb>());
            // Discarding the last orb reloads; the attack starts unless this is the first reload
            // and FREE_RELOAD is used.
            if (_deckManager.shuffledDeck.Count == 0)
            {
                if (_ball != null)
                    DestroyCurrentBall();
                if ((_reloadCount > 0) || !_relicManager.AttemptUseRelic(RelicEffect.FREE_RELOAD))    //ignore battle start reload if we have free reload relic
                    StartAttacking();
                ShuffleDeck();
            }
            else
            {
                DrawBall();
            }
        }
    }

    /// <summary>
    /// Used when no shot is pending; Update's ATTACKING branch waits for AttackManager to finish.
    /// </summary>
    void StartAttacking()
    {
        _battleState = BattleState.ATTACKING;
        OnAttackStarted.Invoke();
    }

    /// <summary>
    /// Same as StartAttacking but one frame later; SPAWNING uses it for a skipped turn.
    /// </summary>
    IEnumerator DelayStartAttacking()
    {
        yield return new WaitForEndOfFrame();
        _battleState = BattleState.ATTACKING;
        OnAttackStarted.Invoke();
    }

    /// <summary>
    /// Bounce relics apply outside navigation, or in navigation with SUPER_BOOTS; a successful
    /// bounce adds a basic peg hit at the bounce point and also uses SUPER_BOOTS.
    /// </summary>
    void HandlePachinkoBallWallBounce(Vector3 pos)
    {
        if (_battleState != BattleState.NAVIGATION || _relicManager.RelicEffectActive(RelicEffect.SUPER_BOOTS))
        {
            if (_relicManager.AttemptUseRelic(RelicEffect.WALL_BOUNCES_COUNT))
            {
                GrantAdditionalBasicPeg(pos);
                _relicManager.AttemptUseRelic(RelicEffect.SUPER_BOOTS);
            }
        }
    }
    void HandlePachinkoBallBouncerBounce(Vector3 pos)
    {
        if (_battleState != BattleState.NAVIGATION || _relicManager.RelicEffectActive(RelicEffect.SUPER_BOOTS))
        {
            if (_relicManager.AttemptUseRelic(RelicEffect.BOUNCERS_COUNT))
            {
                GrantAdditionalBasicPeg(pos);
                _relicManager.AttemptUseRelic(RelicEffect.SUPER_BOOTS);
            }
        }
    }

    /// <summary>
    /// Records a peg hit during a shot or navigation. Crit and reset pegs set flags and optionally
    /// count as damage, bombs increase the throw counters, and other pegs add their multiplier. It
    /// then shows the running damage or heal at the peg.
    /// </summary>
    void HandlePegDestruction(Peg.PegType type, Peg peg)
    {
        if (peg == null) { return; }    

        // Outside a shot or navigation only reset pegs matter, and they reset the board
        // immediately.
        if (_battleState != BattleState.AWAITING_SHOT_COMPLETION && _battleState != BattleState.NAVIGATION) // a peg hit at the tail end of the attack
        {
            if (type == Peg.PegType.RESET)
            {
                ResetField();   // just instantly reset if a reset peg was hit.
            }
            return;
        }

        // Each delayed-death peg is listed once even if it is hit again.
        if (peg.IsDelayedDeath() && !_delayedDeathPegs.Contains(peg))
        {
            _delayedDeathPegs.Add(peg);
        }
        bool crit = false;
        bool refreshBoard = false;
        switch (type)
        {
            case Peg.PegType.CRIT:
                crit = true;
                bool peggaBuff = false;
                // With CRIT_ALSO_REFRESH, a crit long peg is reset here, and the UNPOPPABLE_PEGS
                // reset below is skipped so it is not reset twice.
                if (_relicManager.AttemptUseRelic(RelicEffect.CRIT_ALSO_REFRESH))
                {
                    _hitResetPegThisTurn = true;
                    refreshBoard = true;
                    if (peg is LongPeg)
                    {
                        peg.Reset(true);
                        peggaBuff = true;
                    }
                }
                if (_relicManager.RelicEffectActive(RelicEffect.UNPOPPABLE_PEGS))
                {
                    if (!peggaBuff)
                        peg.Reset(true);
                }
                // Crit and reset pegs only add damage with POTION_PEGS_COUNT.
                if (_relicManager.AttemptUseRelic(RelicEffect.POTION_PEGS_COUNT))
                {
                    AddPeg(peg.DamageMultiplier, peg.buffAmount);
                }
                break;
            // Bomb pegs add no damage entry; they only increase the rigged or normal counter that
            // THROW_BOMBS later uses.
            case Peg.PegType.BOMB:
                Bomb bomb = peg as Bomb;
                if (bomb != null && bomb.isRigged)
                {
                    _riggedBombCount++;
                }
                else _bombCount++;
                break;
            case Peg.PegType.RESET:
                if (_relicManager.AttemptUseRelic(RelicEffect.REFRESH_ALSO_CRIT))
                {
                    crit = true;
                }
                _hitResetPegThisTurn = true;
                refreshBoard = true;
                if (_relicManager.AttemptUseRelic(RelicEffect.POTION_PEGS_COUNT))
                {
                    AddPeg(peg.DamageMultiplier, peg.buffAmount);
                }
                break;
            default:
                AddPeg(peg.DamageMultiplier, peg.buffAmount);
                break;
        }

        // The board reset is deferred to the end of the frame instead of running inside this
        // handler.
        if (refreshBoard)
        {
            StartCoroutine(ResetFieldAtEndOfFrame());
        }

        // Orbs with EmptyAction show no crit or damage numbers.
        if (_ball.GetComponent<EmptyAction>() == null)
        {
            if (crit)
            {
                _criticalHitCount++;
                onCriticalHitActivated();
                _damageCountDisplay.DisplayCritText(_criticalHitCount, peg.GetCenterOfPeg() + Vector3.up * 0.85f, _criticalHitCount > 1 && _relicManager.AttemptUseRelic(RelicEffect.CRITS_STACK));
            }
            var displayValue = _attackManager.GetCurrentDamage(_damageAmounts.ToArray(), damageMultiplier, _damageBonus, _criticalHitCount, true);

            // In navigation, the number shown is the hit count, and only with SUPER_BOOTS.
            if (_battleState == BattleState.NAVIGATION)
            {
                if (_relicManager.AttemptUseRelic(RelicEffect.SUPER_BOOTS))
                    _damageCountDisplay.DisplayHeal(_damageAmounts.Count, peg.GetCenterOfPeg());
            }
            else
            {
                if (_attackManager.isHeal)
                {
                    _damageCountDisplay.DisplayHeal(displayValue, peg.GetCenterOfPeg());
                }
                else _damageCountDisplay.DisplayDamage(displayValue, peg.GetCenterOfPeg());
            }
        }
        
    }

    /// <summary>
    /// Normal pegs are tracked in _allPegs and by the peg manager; bombs go only to the peg
    /// manager. The null checks cover pegs added before Awake has created the peg manager.
    /// </summary>
    void HandlePegAdded(GameObject newPeg)
    {
        Peg peg = newPeg.GetComponent<Peg>();

        if (peg.pegType != Peg.PegType.BOMB)
        {
            _allPegs.Add(peg);
            if (_pegManager != null)
            {
                _pegManager.AddPeg(peg);
            }
        }
        else
        {
            if (_pegManager != null)
            {
                _pegManager.AddBomb(peg as Bomb);
            }
        }
    }

    /// <summary>
    /// Extra hits run as a coroutine so that they can be spaced out in time.
    /// </summary>
    void HandlePegMultihit(Peg.PegType pegType, Peg peg, int multihitLevel)
    {
        StartCoroutine(MultihitRoutine(pegType, peg, multihitLevel));
    }

    /// <summary>
    /// Re-raises OnPegDestroyed once per extra hit, spaced MULTIHIT_DISPLAY_DELAY apart; level 2
    /// adds hits at about 0.22 and 0.44 seconds. The counter holds AWAITING_SHOT_COMPLETION open
    /// until the last extra hit.
    /// </summary>
    IEnumerator MultihitRoutine(Peg.PegType pegType, Peg peg, int multihitLevel)
    {
        _ongoingMultihitAnimations++;
        for (int i = 0; i < multihitLevel; i++)
        {
            yield return new WaitForSeconds(MULTIHIT_DISPLAY_DELAY);
            // Extra hits on a reset peg count as regular hits, so they add damage but do not
            // refresh the board again.
            Peg.PegType destroyType = pegType == Peg.PegType.RESET? Peg.PegType.REGULAR : pegType;
            Peg.OnPegDestroyed?.Invoke(destroyType, peg);

            // Heal slime pegs heal 1 per extra hit.
            if (peg.slimeType == Peg.SlimeType.HealSlime)
            {
                PlayerHealthController.OnExternalHealRequested?.Invoke(1f);
            }
            peg.CheckForRelicBuff();
        }
        _ongoingMultihitAnimations--;
    }

    /// <summary>
    /// Appends one damage entry with relic doubling; low health with LOW_HEALTH_INCREASED_DAMAGE
    /// and DOUBLE_DAMAGE_HURT_ON_PEG stack, so a multiplier of 1 becomes 4.
    /// </summary>
    void AddPeg(float multiplier, int bonus = 0)
    {
        if (_playerHealthController.CurrentHealth / _playerHealthController.MaxHealth <= RelicManager.LOW_HEALTH_DOUBLE_DAMAGE)
        {
            if (_relicManager.AttemptUseRelic(RelicEffect.LOW_HEALTH_INCREASED_DAMAGE))
            {
                multiplier *= 2f;
            }
        }
        if (_relicManager.RelicEffectActive(RelicEffect.DOUBLE_DAMAGE_HURT_ON_PEG))
        {
            multiplier *= 2f;
        }
        _damageAmounts.Add(multiplier);
        _damageBonus += bonus;
    }

    /// <summary>
    /// Adds a basic hit outside normal peg destruction (bounces, inflight relic, other callers) and
    /// shows the running damage. A multiplier of zero or less adds no entry but still adds the
    /// bonus. A zero position means the active ball's position.
    /// </summary>
    public void GrantAdditionalBasicPeg(Vector3 pos, float mult = 1, int bonus = 0)
    {
        if (mult > 0)
        {
            if (_playerHealthController.CurrentHealth / _playerHealthController.MaxHealth <= 0.25)
            {
                if (_relicManager.AttemptUseRelic(RelicEffect.LOW_HEALTH_INCREASED_DAMAGE))
                {
                    mult *= 2f;
                }
            }
            if (_relicManager.RelicEffectActive(RelicEffect.DOUBLE_DAMAGE_HURT_ON_PEG))
            {
                mult *= 2f;
            }
            
            _damageAmounts.Add(mult);


        }
        _damageBonus += bonus;

        // In navigation with SUPER_BOOTS, the number shown is the hit count instead of computed
        // damage.
        bool navigateMode = (_battleState == BattleState.NAVIGATION && _relicManager.RelicEffectActive(RelicEffect.SUPER_BOOTS));
        var damage = navigateMode? _damageAmounts.Count : _attackManager.GetCurrentDamage(_damageAmounts.ToArray(), damageMultiplier, _damageBonus, _criticalHitCount, true);

        GameObject activeBall = FindActivePachinkoBall();

        if (pos == Vector3.zero && activeBall != null)
        {
            pos = activeBall.transform.position;
        }
        if (_attackManager.isHeal || navigateMode) _damageCountDisplay.DisplayHeal(damage, pos);
        else _damageCountDisplay.DisplayDamage(damage, pos);
    }

    /// <summary>
    /// Prefers the current ball while it is still in play, otherwise the first tagged ball not
    /// awaiting results; null if none is found.
    /// </summary>
    GameObject FindActivePachinkoBall()
    {
        if (_ball != null && !_ball.GetComponent<PachinkoBall>().IsAwaitingResults())
        {
            return _ball;
        }

        foreach (GameObject ball in GameObject.FindGameObjectsWithTag("PachinkoBall"))
        {
            if (!ball.GetComponent<PachinkoBall>().IsAwaitingResults())
            {
                return ball;
            }
        }

        return null;
    }

    /// <summary>
    /// Handles an enemy death: records it for stats, flags victory for WinWhenDestroyed enemies,
    /// optionally refreshes the board, removes the enemy from targeting and the enemy list, and
    /// hides it.
    /// </summary>
    void HandleEnemyDestruction(Enemy enemy)
    {
        SteamStatsManager.Instance?.StateChanged(StateChange.ENEMY_BEATEN);

        if (enemy.GetComponent<WinWhenDestroyed>() != null)
        {
            _victoryTriggeringEnemyKilled = true;
        }
        // Subcomponent enemies do not trigger the refresh relic.
        if (enemy.GetComponent<EnemySubcomponent>() == null && _relicManager.AttemptUseRelic(RelicEffect.REFRESH_BOARD_ON_ENEMY_KILLED))
        {
            Peg.OnPegDestroyedMutable?.Invoke(Peg.PegType.RESET);
            ResetField();
        }

        // The loop breaks right after RemoveEnemy, so the list is not enumerated again after it
        // has changed.
        foreach (Enemy cachedEnemy in _enemyManager.Enemies)
        {
            if (enemy == cachedEnemy)
            {
                _targetingManager.RemoveDeadEnemyFromTargets(enemy);
                _enemyManager.RemoveEnemy(enemy);
                cachedEnemy.gameObject.SetActive(false);
                // Killing the last present enemy makes the next spawn pass early.
                if (_enemyManager.Enemies.Count == 0)
                {
                    _forceEarlySpawn = true;
                }
                break;
            }
        }
        if (enemy.isActiveAndEnabled)
            enemy.gameObject.SetActive(false); // this message could be more selective, but this should be safe-- if an enemy dies before its turn, it still needs to be set to inactive.
    }

    /// <summary>
    /// True only when every valid enemy is dead and no spawner has spawns left.
    /// </summary>
    bool CheckIfAllEnemiesAreDead()
    {
        if (_enemyManager.AllValidEnemiesDead())
        {
            foreach (Spawner spawner in _spawners)
            {
                if (spawner.HasSpawnsLeft())
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves into the idle post-battle state and fires OnBattleEnded; on player death it fades out
    /// the upgrade options if the post-battle controller is showing.
    /// </summary>
    public void EndBattle()
    {
        _criticalHitCount = 0;
        _battleState = BattleState.AWAITING_POST_BATTLE_CONTROLLER;
        if (_playerHealthController.CurrentHealth <= 0)
        {
            if (_postBattleController.gameObject.activeSelf)
            {
                _postBattleController.upgradeOptionsCanvas.GetComponent<CanvasGroup>().DOFade(0, 0.4f);
            }
        }
        OnBattleEnded?.Invoke();
    }

    public void TriggerVictory()
    {
        SteamStatsManager.Instance?.StateChanged(StateChange.ENCOUNTER_BEATEN);

        // Victory is ignored once the player is dead.
        if (_playerHealthController.CurrentHealth <= 0f) { return; }

        // If enemies still run victory-blocking operations, the state is parked and victory
        // completes once they finish.
        if (_enemyManager.ongoingVictoryBlockingOperations > 0)
        {
            _battleState = BattleState.AWAITING_POST_BATTLE_CONTROLLER;
            StartCoroutine(WaitForVictoryBlockers());
        }
        else CompleteVictory();
    }

    /// <summary>
    /// Checks the blocker count once per frame until it reaches zero.
    /// </summary>
    IEnumerator WaitForVictoryBlockers()
    {
        while (_enemyManager.ongoingVictoryBlockingOperations > 0)
        {
            yield return null;
        }
        CompleteVictory();
    }

    /// <summary>
    /// Clears previous attack damage and ends the battle, then shows the win timeline on the final
    /// map node or the post-battle screen otherwise.
    /// </summary>
    void CompleteVictory()
    {
        AttackManager.PreviousAttackDamage = 0f;

        EndBattle();
        // EndBattle does not stop execution, so health is checked again before the victory UI is
        // shown.
        if (_playerHealthController.CurrentHealth <= 0) { return; }

        OnVictory?.Invoke();
        if (StaticGameData.currentNode != null && StaticGameData.currentNode.isFinalNode)
        {
            _postBattleController.winTimeline.SetActive(true);
        }
        else _postBattleController.gameObject.SetActive(true);
    }

    /// <summary>
    /// Counts cleared pegs before removing them, and unlocks the pegboard achievement when every
    /// tracked peg was cleared.
    /// </summary>
    public void RemoveClearedPegs()
    {
        int clearedPegCount = 0;
        foreach (Peg peg in _allPegs)
        {
            if (peg.Cleared) 
                clearedPegCount++;

            peg.RemoveIfCleared();
        }

        var achievement = AchievementData.Achievements[AchievementData.AchievementId.CLEAR_PEGBOARD];
        if (clearedPegCount == _allPegs.Count)
        {
            AchievementManager.Instance.UnlockAchievement(achievement);
        }
    }

    /// <summary>
    /// Same count as RemoveClearedPegs, without removing any pegs.
    /// </summary>
    public void CheckPegboardClearedAchievement()
    {
        int clearedPegCount = 0;
        foreach (Peg peg in _allPegs)
        {
            if (peg.Cleared)
                clearedPegCount++;
        }

        var achievement = AchievementData.Achievements[AchievementData.AchievementId.CLEAR_PEGBOARD];
        if (clearedPegCount == _allPegs.Count)
        {
            AchievementManager.Instance.Unlocker.UnlockAchievement(achievement);
        }
    }

    /// <summary>
    /// Waits until the end of the frame and then resets the board.
    /// </summary>
    IEnumerator ResetFieldAtEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        ResetField();
    }

    /// <summary>
    /// Resets pegs (keeping crit state when a crit is active), hard-resets delayed-death long pegs,
    /// and places refresh pegs. The initial call skips the peg reset and event, and shuffles
    /// special pegs only when there is more than one peg.
    /// </summary>
    public void ResetField(bool initialAssignment = false)
    {
        if (!initialAssignment)
        {
            _pegManager.ResetPegs(_criticalHitCount > 0);
        }
        foreach (Peg peg in _delayedDeathPegs)
        {
            LongPeg longPeg = (peg as LongPeg);
            if (longPeg) longPeg.HardReset(); // reset these missmatched states that were created when their death was delayed
        }
        _delayedDeathPegs.Clear();
        _pegManager.CreateRefreshPegs();

        if (initialAssignment)
        {
            if (_allPegs.Count > 1)
            {
                _pegManager.ShuffleSpecialPegs();
            }
        }
        else
        {
            onRefreshPotionActivated();
        }

    }

    /// <summary>
    /// Index of the first reset peg that is active and not disabled, or -1 if there is none.
    /// </summary>
    int GetResetPegIndex()
    {
        for (int i = 0; i < _allPegs.Count; i++)
        {
            if (_allPegs[i].pegType == Peg.PegType.RESET && _allPegs[i].gameObject.activeInHierarchy && !_allPegs[i].IsDisabled()) // skip inactive special pegs
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Replaces the current ball with the next orb from the deck. The new orb grows in over
    /// BALL_DRAW_ANIM_TIME and is armed when that finishes. If the deck returns nothing, the state
    /// goes to AWAITING_ENEMY_MOVEMENT. Drawing is skipped while enemies act or after the battle
    /// has ended.
    /// </summary>
    private void DrawBall()
    {
        if (_enemyManager.EnemiesActing || _battleState == BattleState.AWAITING_POST_BATTLE_CONTROLLER) { return; }

        DestroyCurrentBall();

        GameObject ballToInstantiate = _deckManager.DrawBall();
        if (ballToInstantiate != null)
        {
            _ball = Instantiate(ballToInstantiate, (Vector3)pachinkoBallSpawnLocation, Quaternion.identity);
            // Trajectory preview stays off until ArmBallForShot enables it.
            _ball.GetComponent<TrajectorySimulation>().enabled = false;
            _ball.GetComponent<PachinkoBall>().Init(_relicManager, _previousAimVector, _predictionManager, _playerStatusEffectController);
            currentBallIsPersistBonusOrb = false;
            PersistentOrb persist = _ball.GetComponent<PersistentOrb>();
            // Example with modified level 3: remaining 2 is the first use (level 2, not bonus);
            // remaining 1 or 0 is a bonus use. Remaining 3 or more counts as not persisting (-1).
            if (persist != null && persist.remainingPersistence < persist.modifiedPersistLevel)
            {
                currentBallPersistLevel = persist.remainingPersistence;
                if (persist.remainingPersistence < persist.modifiedPersistLevel - 1)
                {
                    currentBallIsPersistBonusOrb = true;
                }
            }
            else
            {
                currentBallPersistLevel = -1; //not a persisting orb
            }
            _ball.transform.DOScale(_ball.transform.localScale, BALL_DRAW_ANIM_TIME).From(Vector3.one * 0.05f).SetEase(Ease.OutElastic).onComplete +=
        ArmBallForShot;

            InitializeAttack(_ball);
            OnBallCreationComplete?.Invoke();
        }
        else
        {
            _battleState = BattleState.AWAITING_ENEMY_MOVEMENT;
        }
    }

    void DestroyCurrentBall()
    {
        if (_ball != null) { Destroy(_ball); }
    }

    /// <summary>
    /// Registers pegs created at run time in both _allPegs and the peg manager.
    /// </summary>
    public void AddPegs(List<Peg> newPegs)
    {
        _allPegs.AddRange(newPegs);
        if (_pegManager != null)
        {
            _pegManager.AddPegs(newPegs);
        }
    }

    /// <summary>
    /// Switches to navigation: it clears crits and spawns the navigation orb at x = 0, using the
    /// layout's height override when it is above -20. The orb is armed after its grow-in animation.
    /// </summary>
    public void ArmNavigationBall()
    {
        if (_ball != null) { DestroyCurrentBall(); }

        _battleState = BattleState.NAVIGATION;
        _criticalHitCount = 0;
        Vector2 spawnPosition = pachinkoBallSpawnLocation;
        spawnPosition.x = 0;
        if (_navYOverride > -20)
        {
            spawnPosition.y = _navYOverride;
        }
        _ball = Instantiate(_navigationOrb, spawnPosition, Quaternion.identity);
        _ball.GetComponent<PachinkoBall>().Init(_relicManager, Vector2.zero, _predictionManager, _playerStatusEffectController);
        _ball.GetComponent<TrajectorySimulation>().enabled = false;
        _ball.transform.DOScale(_ball.transform.localScale, BALL_DRAW_ANIM_TIME).From(Vector3.one * 0.05f).SetEase(Ease.OutElastic).onComplete +=
    ArmNavigationBallForShot;
    }

    /// <summary>
    /// Resets every tracked peg, passing false to Reset.
    /// </summary>
    public void PreparePegsForNavigation()
    {
        foreach (Peg peg in _allPegs)
        {
            peg.Reset(false);
        }
    }

    /// <summary>
    /// Runs when the grow-in animation of a drawn orb completes. Sets the multiball level to the
    /// MATRYOSHKA amount plus the orb's own Multiball level, arms the ball, and turns on trajectory
    /// preview.
    /// </summary>
    public void ArmBallForShot()
    {
        int multiball = _relicManager.RelicEffectActive(RelicEffect.MATRYOSHKA) ? _relicManager.MATRYOSHKA_MULTIBALL_LEVEL : 0;
        Multiball multiballComponent = _ball.GetComponent<Multiball>();
        if (multiballComponent != null)
        {
            multiball += multiballComponent.multiballLevel;
        }
        PachinkoBall pachinkoBall = _ball.GetComponent<PachinkoBall>();
        pachinkoBall.multiballLevel = multiball;
        pachinkoBall.Arm();
        pachinkoBall.SetTrajectorySimulationRadius();
        _ball.GetComponent<TrajectorySimulation>().enabled = true;
    }

    /// <summary>
    /// Arms the navigation orb without multiball or resizing the trajectory simulation radius.
    /// </summary>
    public void ArmNavigationBallForShot()
    {
        _ball.GetComponent<PachinkoBall>().Arm();
        _ball.GetComponent<TrajectorySimulation>().enabled = true;
    }
    /// <summary>
    /// Points AttackManager at the drawn orb's attack and initializes that attack from the player's
    /// offset position.
    /// </summary>
    void InitializeAttack(GameObject ball)
    {
        Attack attack = ball.GetComponent<Attack>();
        _attackManager.Initialize(attack, _enemyManager, pegManager);
        Vector2 initPos = (Vector2) (_playerTransform.position + _playerTransformOffset);
        attack.Initialize(initPos, _attackManager, _relicManager, _deckManager, _cruciballManager, _playerStatusEffectController);
    }

    /// <summary>
    /// Lets other code ask whether a shot is resolving without holding a controller reference.
    /// </summary>
    public static bool AwaitingShotCompletion()
    {
        return _battleState == BattleState.AWAITING_SHOT_COMPLETION;
    }
}

/*
 * Runs one battle enemy: its health, the damage and healing it takes, its status effects, its
 * attacks, and the animations and UI tied to them. Initialize caches components, managers and the
 * main camera and sets max health, so it has to run before damage, attacks or Start touch those
 * fields. Static delegates carry events between enemies and other listeners, and every enabled
 * enemy subscribes to the buff, heal and area-damage broadcasts in OnEnable. Damage lowers
 * CurrentHealth, refreshes the bar and floating text, then starts PlayDamagedAnimation. That
 * coroutine waits for AnimationHasFinished or a timeout, then calls EndAction and raises
 * OnEnemyDestroyed once health reaches zero. Attack chooses the melee or ranged coroutine, and
 * both set CurrentlyActing and finish through EndAction, which raises OnEnemyTurnCompleted.
 */
using UnityEngine;
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using PeglinUtils.Locators;
using NaughtyAttributes;
using System.Collections.Generic;
using MoreMountains.Tools;
using System.Linq;
using I2.Loc;
using Battle.StatusEffects;
using Battle.Enemies.Behaviours;
using Battle.Enemies.Attacks;
using Peglin.Achievements;
using Relics;

namespace Battle.Enemies
{
    [RequireComponent(typeof(Animator), typeof(AudioSource))]
    public class Enemy : MonoBehaviour
    {
        /// <summary>
        /// Each value is its own bit, so one enemy can carry several types. For example, Plant |
        /// Boss = 2 | 128 = 130, and HasFlag tests each bit on its own.
        /// </summary>
        [Flags]
        public enum EnemyType
        {
            None = 0,
            Slime = 1 << 0,
            Plant = 1 << 1,
            Humanoid = 1 << 2,
            Flying = 1 << 3,
            Material = 1 << 4,
            Beast = 1 << 5,
            Miniboss = 1 << 6,
            Boss = 1 << 7,
            Eldritch = 1 << 8,
        }

        // Dependent on animation
        private const float DEATH_ANIM_TIMEOUT = 3f;

        public delegate void EnemyTurnComplete();
        public delegate void EnemyClicked(Enemy enemy);
        public delegate void EnemySpawned(Enemy enemy);
        public delegate void EnemyDamaged(Enemy enemy, float damage = 0f);
        public delegate void EnemyDestroyed(Enemy enemy);
        public delegate void EnemyAttacked(float damage);
        public delegate void BuffAllEnemies(int buffAmount);
        public delegate void HealEnemies(float healAmount);
        public delegate void DamageAllEnemies(float damageAmount);
        protected delegate void MeleeAttackFinished();
        /// <summary>
        /// These events are static, so every subscriber across all enemies receives each invoke.
        /// Only OnEnemyTurnCompleted is per instance.
        /// </summary>
        public static EnemyDestroyed OnEnemyDestroyed;
        public static EnemyAttacked OnEnemyAttack;
        public static EnemyDamaged OnEnemyDamaged;
        /// <summary>
        /// Per-instance event raised by EndAction. It tells whoever drives the turn that this
        /// enemy's action is over.
        /// </summary>
        public EnemyTurnComplete OnEnemyTurnCompleted;
        public static EnemySpawned OnEnemySpawned;
        public static EnemyClicked OnEnemyClicked;
        /// <summary>
        /// Every enabled enemy hooks Heal, AddDamageBuff and SimpleDamage onto these three in
        /// OnEnable. One invoke therefore heals, buffs or damages the whole enabled group,
        /// including the enemy that raised it.
        /// </summary>
        public static HealEnemies OnEnemiesHealed;
        public static BuffAllEnemies OnAllEnemiesBuffed;
        public static DamageAllEnemies OnAllEnemiesDamaged;
        /// <summary>
        /// Raised at the end of a completed melee attack, after EndAction.
        /// </summary>
        protected static MeleeAttackFinished OnMeleeAttackFinished;

        [Header("References")]
        [SerializeField] protected Cruciball.CruciballManager _cruciballManager;
        /// <summary>
        /// Left unassigned for boss-style enemies. Initialize then takes a bar from under the
        /// object tagged BossHealthBar and rewires _healthText to that bar.
        /// </summary>
        public GameObject HealthBarObj;
        /// <summary>
        /// Index into the CanvasGroups under BossHealthBar. A value of 0 or less falls back to
        /// currentBossIconIndex. A value of exactly 1 also hides the upcoming-enemy view.
        /// </summary>
        public int BossHealthBarIndex;
        private UpdateSlider _healthBarSlider;
        public GameObject Projectile;
        public Vector3 ProjectileStartOffset;

        [Tooltip("Used by certain things like upcoming enemy previews. Maybe bestiary in the future.")]
        public Sprite DefaultInfoSprite;

        public Color DefaultInfoSpriteColor
        {
            get
            {
                // Reads the SpriteRenderer on each call, so the enemy needs one on the same
                // GameObject.
                return GetComponent<SpriteRenderer>().color;
            }
        }

        [Header("Enemy Properties")]
        [EnumFlags]
        public EnemyType enemyTypes;
        /// <summary>
        /// When true, a completed melee attack deals maxHealth damage to this enemy, sending it
        /// down the death path.
        /// </summary>
        public bool destroyAfterAttack = false;
        /// <summary>
        /// Set at the start of an attack, damage reaction or vine animation, and cleared only by
        /// EndAction.
        /// </summary>
        [ReadOnly] public bool CurrentlyActing;
        /// <summary>
        /// Damage and Heal keep this in the range 0 to maxHealth. At zero or below, further Damage,
        /// Heal and Attack calls return early.
        /// </summary>
        [HideInInspector] public float CurrentHealth = 100f;
        private float _previousHealth = 100f;
        /// <summary>
        /// Set once in Initialize from one of the two starting values, possibly randomized by a
        /// relic.
        /// </summary>
        private float _maxHealth = 100f;

        public float maxHealth
        {
            get
            {
                return _maxHealth;
            }
        }

        public virtual bool CanBeHealed
        {
            get
            {
                return true;
            }
        }

        public float StartingHealth = 100f;
        /// <summary>
        /// Chosen over StartingHealth in Initialize when _cruciballManager reports that improved
        /// health applies, based on the Boss and Miniboss flags.
        /// </summary>
        public float StartingHealthFirstCruciball = 150f;
        /// <summary>
        /// Both attack values get the current Strength intensity added when an attack fires.
        /// </summary>
        public float DamagePerMeleeAttack = 5f;
        public float DamagePerRangedAttack = 2f;
        public int AttackRange = 1;
        [Tooltip("How many tiles should this enemy try to move?")]
        public int defaultMovement = 1;
        [Tooltip("How far can this enemy move if it needs to squeeze past a non-moving enemy?")]
        public int MaxMovement = 2;
        public bool IsFlying = false;
        [Tooltip("Related to teleport enemies.")]
        public bool FreeMovement = false;
        [Tooltip("Takes X turns to attack.")]
        public int AttackChargeLength = 0;
        /// <summary>
        /// A nonzero value present at Start is treated as a charge already underway and is
        /// increased by one there.
        /// </summary>
        public int currentChargeTime = 0;
        /// <summary>
        /// Sent to the player only when a melee hit lands, not on a blind miss. Its Length is read,
        /// so it must not be null.
        /// </summary>
        [SerializeField] protected StatusEffect[] _meleeAppliedStatusEffects;
        [SerializeField] protected StatusEffectImmunity _statusEffectImmunities;
        [Tooltip("Allow this unit to take different amounts of damage from projectile attacks")]
        public float projectileAttackDamageMod = 1f;
        [Tooltip("Allow this unit to take different amounts of damage from targeted/spell attacks")]
        public float spellAttackDamageMod = 1f;
        [Tooltip("Can this unit move to try and melee attack or should it just stand and shoot?")]
        public bool IsOnlyRanged = false;
        [Tooltip("Should this unit move up to melee range or is it preferred or equal to stay ranged?")]
        public bool RangeOverMelee = false;
        [Tooltip("Override for enemies that can move up to Peglin but should use their ranged attack as a melee attack.")]
        public bool useRangedAttackForMelee = false;
        [Tooltip("Enemies with this property must be targeted before anything else.")]
        public bool targetLock = false;
        public bool targetByDefault = false;
        public bool untargetable = false;
        public bool ignoreForVictoryCheck = false;
        public bool CleanupHasFinished { get; protected set; } = true;

        protected Animator _anim;
        private SpriteRenderer _renderer;
        private const string DAMAGED_ANIMATION_STATE = "damaged";
        private const string DEATH_ANIMATION_STATE = "death";
        private const string CHARGE_ANIMATION_STATE = "charge";
        private const string CHARGE_COUNT_ANIMATION_STATE = "charge_count";
        /// <summary>
        /// Polled by the attack and damage coroutines. AnimationHasFinished sets it. PlayAnimation
        /// sets it directly when there is nothing to wait for.
        /// </summary>
        protected bool _animationHasFinished = false;
        /// <summary>
        /// Set by MeleeAttackMadeContact. MeleeAttack waits on it, or on the clip length, before
        /// applying damage.
        /// </summary>
        protected bool _meleeAttackMadeContact = false;
        protected Action _cbOnSpawnAnimationEnd;
        protected Action<Enemy> _cbOnDamagedAnimationEnd;

        [Header("UI Elements")]
        [SerializeField] protected TargetingUI _targetingUI;
        /// <summary>
        /// Captured in Awake so ShakeLockedTargetUI can restore the UI to its resting place after
        /// every shake.
        /// </summary>
        private Vector3 _targetingUIInitialPosition;
        [SerializeField] private TextMeshProUGUI _healthText;
        [SerializeField] protected OneShotAnimation _vineAnimation;
        private HealAnimLocator _healAnim;

        [Tooltip("For boss enemies, allow us to override the skull icon on the healthbar.")]
        [SerializeField] private Sprite _bossHealthBarOverrideIcon;
        [SerializeField] private Color _healTextColor = Color.green;
        [SerializeField] private Color _bossHealthBarOverrideColor = Color.white;
        
        /// <summary>
        /// Template that SpawnFloatingText and PlayOverkillFeedback clone under the same parent for
        /// each number shown.
        /// </summary>
        protected FloatingText _floatingText;

        [Header("ScreenShake")]
        public float screenShakeDurationMin = 0.7f;
        public float screenShakeDurationMax = 1.1f;
        public float screenShakeIntensityBase = 1.0f;
        public float screenShakeIntensityMax = 2.5f;
        [Tooltip("What damage base should be used as a reference to determine the screenshake intensity(300 damage is a ton against a slime but little against the demon wall, for example)")]
        public float screenShakeIntensityReference = 350f;

        [Header("Audio")]
        [SerializeField] protected EnemySfx _enemySfx;
        protected AudioSource _audioSource;
        /// <summary>
        /// Damage per Thorned stack dealt to another enemy that touches this one. For example, 3
        /// stacks × 8 = 24.
        /// </summary>
        [HideInInspector] public float brambleDamage = 8f;

        [Header("Attack Data")]
        [SerializeField] protected EnemyAttack _enemyAttack;

        /// <summary>
        /// ApplyStatusEffect merges effects of the same type, so this holds at most one entry per
        /// StatusEffectType.
        /// </summary>
        private List<StatusEffect> _statusEffects = new List<StatusEffect>();
        protected StatusEffectIconManager _statusEffectUI;
        public StatusEffect[] StatusEffects
        {
            // Returns a fresh array each call, so callers can't add to or remove from the live
            // list through it.
            get { return _statusEffects.ToArray(); }
        }

        protected EnemyManager _enemyManager;
        public EnemyManager enemyManager
        {
            get { return _enemyManager; }
        }

        protected RelicManager _relicManager;
        public RelicManager relicManager
        {
            get { return _relicManager; }
        }


        protected Camera _camera;
        private ScreenShaker _screenShaker;
        protected bool screenShakeBlocked
        {
            // False when the camera has no ScreenShaker, so shaking is allowed by default.
            get { return _screenShaker != null && _screenShaker.blocked; }
        }

        private BuffAlliesBehaviour _buffAlliesBehaviour;
        private HealAlliesBehaviour _healAlliesBehaviour;

        private Achievement achOneDamage = AchievementData.Achievements[AchievementData.AchievementId.DEAL_EXACTLY_ONE_DAMAGE];
        private Achievement achExactDamage = AchievementData.Achievements[AchievementData.AchievementId.DEAL_EXACT_DAMAGE_TO_ENEMY];
        private Achievement achBrambleForTurns = AchievementData.Achievements[AchievementData.AchievementId.BRAMBLE_ENEMY_FOR_X_TURNS];
        private Achievement achDealXDamage = AchievementData.Achievements[AchievementData.AchievementId.DEAL_X_DAMAGE_IN_ONE_SHOT];
        private int _brambleAchievementTurnsNeeded = 6;
        private int _damageToUnlockAchievement = 9000;
        /// <summary>
        /// Non-null only while SimpleProjectileAttack has a projectile in the air. OnDisable uses
        /// it to settle that shot.
        /// </summary>
        private Projectile _inflightProjectile;

        /// <summary>
        /// Counts consecutive ResolveStatusEffects calls during which Thorned was present. It
        /// resets when Thorned runs out.
        /// </summary>
        private int _brambleTurnCounter = 0;

        private void Awake()
        {
            // Read before anything can shake the targeting UI, so this is its resting position.
            _targetingUIInitialPosition = _targetingUI.transform.position;
        }

        /// <summary>
        /// Uses _anim, which only Initialize assigns, so it relies on Initialize having already
        /// run.
        /// </summary>
        private void Start()
        {
            if (currentChargeTime > 0)
            {
                _anim.SetBool(CHARGE_ANIMATION_STATE, true);
                // An enemy placed with a charge count of 1 starts at 2, and the animator's
                // charge_count reflects that.
                currentChargeTime++;
                _anim.SetInteger(CHARGE_COUNT_ANIMATION_STATE, currentChargeTime);
            }
        }

        /// <summary>
        /// Paired with OnDisable, so a disabled enemy receives no buffs, heals or area damage.
        /// </summary>
        protected virtual void OnEnable()
        {
            OnAllEnemiesBuffed += AddDamageBuff;
            OnEnemyDamaged += CheckForOverkill;
            OnEnemiesHealed += Heal;
            OnAllEnemiesDamaged += SimpleDamage;
        }

        protected virtual void OnDisable()
        {
            OnAllEnemiesBuffed -= AddDamageBuff;
            OnEnemyDamaged -= CheckForOverkill;
            OnEnemiesHealed -= Heal;
            OnAllEnemiesDamaged -= SimpleDamage;

            // If the enemy is disabled with a projectile still flying, the shot's damage is
            // delivered here and the victory-blocking operation is released. This stops the battle
            // from waiting on a shot whose owner is gone.
            if (_inflightProjectile != null)
            {
                OnEnemyAttack?.Invoke(_inflightProjectile.damage);
                _enemyManager.ResolveVictoryBlockingOperation();
            }
        }

        /// <summary>
        /// Wires up components and managers, picks max health, resets health, and announces the
        /// spawn through OnEnemySpawned. It has to run before combat, because Damage, Attack and
        /// the health UI all use what it caches.
        /// </summary>
        public virtual void Initialize(StatusEffectData statusEffectData, EnemyManager enemyManager, RelicManager relicManager)
        {
            if (_targetingUI == null) Debug.LogError("Targeting UI not assigned on enemy " + gameObject.name);
            _anim = GetComponent<Animator>();
_renderer = GetComponent<SpriteRenderer>();
            _floatingText = GetComponentInChildren<FloatingText>(true);
            _statusEffectUI = GetComponentInChildren<StatusEffectIconManager>(true);
            _audioSource = GetComponent<AudioSource>();
            _enemyManager = enemyManager;
            _relicManager = relicManager;
            _camera = Camera.main;
            _screenShaker = _camera.GetComponent<ScreenShaker>();
            _healAnim = GetComponentInChildren<HealAnimLocator>(true);
            _buffAlliesBehaviour = GetComponent<BuffAlliesBehaviour>();
            _healAlliesBehaviour = GetComponent<HealAlliesBehaviour>();

            if (HealthBarObj == null)
            {
                CanvasGroup[] healthBars = GameObject.FindGameObjectWithTag("BossHealthBar").GetComponentsInChildren<CanvasGroup>(true);
                // The post-increment uses the current counter value, then bumps it. For example,
                // with currentBossIconIndex 0, bar 0 is used and the counter becomes 1.
                int barIndex = (BossHealthBarIndex <= 0) ? currentBossIconIndex++ : BossHealthBarIndex;
                HealthBarObj = healthBars[barIndex].gameObject;
                HealthBarObj.GetComponentInChildren<FauxGroupCanvas>(true).ViscerallyAppear(); // Using Viscerally instead of straight up DOTween here because Viscerally has a lot more flexibility

                _healthText = HealthBarObj.GetComponentInChildren<TextMeshProUGUI>();
                // A custom icon replaces the skull on the bar and is also pushed to the BossImage
                // portrait, so the two match.
                if (_bossHealthBarOverrideIcon != null)
                {
                    Image skullIcon = HealthBarObj.GetComponentInChildren<BossHealthBarIconLocator>(true).GetComponent<Image>();
                    skullIcon.sprite = _bossHealthBarOverrideIcon;
                    skullIcon.color = _bossHealthBarOverrideColor;

                    // Show the new enemy's skull icon for the boss portrait as well.
                    BossImage bossImage = FindObjectOfType<BossImage>();
                    bossImage.OverrideBossIcon(_bossHealthBarOverrideIcon);
                    bossImage.OverrideBossIconColor(_bossHealthBarOverrideColor);
                }

                // Hide the Boss 2 icon behind the minimap.
                if (BossHealthBarIndex == 1)
                {
                    UpcomingEnemyViewLocator upcomingEnemyView = FindObjectOfType<UpcomingEnemyViewLocator>();
                    if (upcomingEnemyView != null) upcomingEnemyView.gameObject.SetActive(false);
                }
            }

            if (_statusEffectUI != null)
                _statusEffectUI.EffectData = statusEffectData;

            // Without a manager, the plain StartingHealth is used and an error is logged.
            if (_cruciballManager == null)
            {
                Debug.LogError("Enemy with no Cruciball Manager assigned! " + name);
                _maxHealth = StartingHealth;
            }
            else
            {
                _maxHealth = _cruciballManager.EnemyShouldUseImprovedHealth(enemyTypes.HasFlag(EnemyType.Boss), enemyTypes.HasFlag(EnemyType.Miniboss)) ? StartingHealthFirstCruciball : StartingHealth;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.RANDOM_ENEMY_HEALTH))
            {
                // Random.Range with floats gives a value from 1 up to 2.5 × max, and Ceil rounds
                // it up. For example, max 100 can become anything from 1 to 250, so 37.2 becomes
                // 38.
                _maxHealth = Mathf.Ceil(UnityEngine.Random.Range(1f, _maxHealth * 2.5f));
            }

            // Setting health after max is final means the enemy always starts full, and the bar
            // and animator read the final values.
            CurrentHealth = maxHealth;
            _previousHealth = CurrentHealth;
            _healthBarSlider = HealthBarObj.GetComponentInChildren<UpdateSlider>();

            _targetingUI.SetTargeting(false);
            OnEnemySpawned?.Invoke(this);
            UpdateHealthBar();
            SetHealthAnim();

            // For slimes, spawns the relic's counter on this enemy and hides it straight away.
            if (enemyTypes.HasFlag(EnemyType.Slime) && _relicManager.RelicEffectActive(RelicEffect.HEAL_ON_NEXT_BRAMBLE_NO_CONDITION))
            {
                Relic thornyDeposit = _relicManager.GetFirstRelicWithEffect(RelicEffect.HEAL_ON_NEXT_BRAMBLE_NO_CONDITION);
                thornyDeposit.SpawnCounter(Vector3.zero, transform);
                thornyDeposit.HideCounter();
            }
        }

        /// <summary>
        /// Ignores the None type and any type listed in _statusEffectImmunities. A type already
        /// present has its intensity added and the new object is dropped. For example, Strength 2
        /// plus Strength 3 gives one Strength 5. A new type is stored as the passed object, not a
        /// copy.
        /// </summary>
        public void ApplyStatusEffect(StatusEffect statusEffect)
        {
            if (statusEffect.EffectType == StatusEffectType.None) return;

            if (_statusEffectImmunities != null)
            {
                foreach (StatusEffectType immunity in _statusEffectImmunities.Immunities)
                {
                    if (statusEffect.EffectType == immunity) return;
                }
            }

            foreach (StatusEffect e in _statusEffects)
            {
                if (e.EffectType == statusEffect.EffectType)
                {
                    e.Intensity += statusEffect.Intensity;

                    if (_statusEffectUI != null)
                    {
                        _statusEffectUI.UpdateStatusEffects(StatusEffects);
                    }

                    return;
                }
            }

            _statusEffects.Add(statusEffect);
            if (_statusEffectUI != null)
            {
                _statusEffectUI.UpdateStatusEffects(StatusEffects);
            }
        }

        /// <summary>
        /// Each call removes one intensity from every perishable effect. Effects that reach 0 are
        /// collected and removed after the loop, because removing from a List inside foreach would
        /// throw an InvalidOperationException.
        /// </summary>
        public void ResolveStatusEffects()
        {
            List<StatusEffect> deathNote = new List<StatusEffect>();

            foreach (StatusEffect statusEffect in _statusEffects)
            {
                if (StatusEffect.IsStatusEffectPerishable(statusEffect.EffectType))
                {
                    // The counter goes up before the intensity drop. For example, Thorned at 6
                    // keeps the enemy brambled for six resolves and unlocks on the sixth. Thorned
                    // at 3 resets the counter on its third resolve.
                    if (!achBrambleForTurns.Unlocked && statusEffect.EffectType == StatusEffectType.Thorned)  //  Increment bramble turn counter until counter reaches 6
                    {
                        _brambleTurnCounter++;
                        if (_brambleTurnCounter >= _brambleAchievementTurnsNeeded)
                        {
                            AchievementManager.Instance.UnlockAchievement(achBrambleForTurns);
                        }
                    }
                    
                    statusEffect.Intensity--;
                    if (statusEffect.Intensity <= 0)
                    {
                        if (statusEffect.EffectType == StatusEffectType.Thorned)
                        {
                            _brambleTurnCounter = 0;
                        }
                        deathNote.Add(statusEffect);
                    }
                }
            }

            _statusEffectUI?.UpdateStatusEffects(StatusEffects);

            foreach (StatusEffect statusEffect in deathNote)
            {
                _statusEffects.Remove(statusEffect);
            }
        }

        public bool HasEffect(StatusEffectType type)
        {
            foreach (StatusEffect effect in _statusEffects)
            {
                if (type == effect.EffectType) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the single entry of that type, or null when none is present.
        /// </summary>
        public StatusEffect GetEffect(StatusEffectType type)
        {
            foreach (StatusEffect effect in _statusEffects)
            {
                if (type == effect.EffectType) return effect;
            }

            return null;
        }

        /// <summary>
        /// The three checks below are independent, so one collider can apply trigger damage, take
        /// bramble damage and provoke a reflect shot in the same call.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            //  Check for enemy collision damage FIRST because in the case of the fixed tourelle, the player would not be able to kill this enemey without doing this.
            DamagesEnemyOnTrigger damagesEnemy = other.GetComponent<DamagesEnemyOnTrigger>();
            if (damagesEnemy != null)
            {
                Damage(damagesEnemy.Damage);

                // Sets the ballista_hit flag only when this hit killed the enemy and the animator
                // actually has that parameter.
                if (CurrentHealth <= 0 && _anim.MMHasParameterOfType("ballista_hit", AnimatorControllerParameterType.Bool))
                {
                    _anim.SetBool("ballista_hit", true);
                }
            }

            Enemy otherEnemy = other.GetComponent<Enemy>();
            if (HasEffect(StatusEffectType.Thorned) && otherEnemy != null)
            {
                // A Thorned enemy damages any other enemy it touches by intensity × brambleDamage,
                // with no modifier.
                int brambleAmount = GetEffect(StatusEffectType.Thorned)?.Intensity ?? 0;
                otherEnemy.Damage(brambleAmount * brambleDamage, true, 1, 1);
            }

            int reflectStacks = GetEffect(StatusEffectType.Reflect)?.Intensity ?? 0;
            ShotBehavior shot = other.gameObject.GetComponent<ShotBehavior>();
            if (shot != null && reflectStacks > 0 && CurrentHealth > 0f)
            {
                // Reflect fires back floor(shotDamage × stacks / 100). For example, a 50-damage
                // shot against 3 stacks gives floor(1.5) = 1. Passing that value bypasses the
                // blind miss roll in SimpleProjectileAttack, and a result of 0 still fires a
                // harmless projectile.
                StartCoroutine(SimpleProjectileAttack(enemyManager.playerPosition, Mathf.FloorToInt(shot.shotDamage * reflectStacks * 0.01f)));
            }
        }

        /// <summary>
        /// Adds the flat relic bonuses by enemy type, checks the damage achievements, then forwards
        /// to Damage with full audio and screenshake. An enemy flagged both Slime and Plant can
        /// receive both +10 bonuses.
        /// </summary>
        public virtual void DamageWithTypeMods(float damage = 0, float modifier = 1f)
        {
            float finalDamage = damage;

            if (enemyTypes.HasFlag(EnemyType.Slime) && _relicManager.AttemptUseRelic(RelicEffect.DAMAGE_BONUS_SLIME_FLAT))
            {
                finalDamage += 10f;
            }

            if (enemyTypes.HasFlag(EnemyType.Plant) && _relicManager.AttemptUseRelic(RelicEffect.DAMAGE_BONUS_PLANT_FLAT))
            {
                finalDamage += 10f;
            }

            // The achievement checks compare finalDamage before the modifier and before Damage
            // floors it. For example, 20 with modifier 1.5 counts as 20 for the exact-health
            // check, even though 30 is removed.
            if (finalDamage == 1f)
            {
                AchievementManager.Instance.UnlockAchievement(achOneDamage);
            }

            if (finalDamage == CurrentHealth)
            {
                AchievementManager.Instance.UnlockAchievement(achExactDamage);
            }

            if (finalDamage >= _damageToUnlockAchievement)
            {
                AchievementManager.Instance.UnlockAchievement(achDealXDamage);
            }

            Damage(finalDamage, true, 1.0f, modifier);
        }

        /// <summary>
        /// No screenshake and a quarter audio scale, so many enemies taking the same broadcast hit
        /// don't flood the camera or speakers.
        /// </summary>
        public void SimpleDamage(float damage)
        {
            // Used by the all-enemy damage relic.
            Damage(damage, false, 0.25f, 1f);
        }

        /// <summary>
        /// Removes floor(damage × damageMod) from health, clamps the result, and drives the bar,
        /// floating text, screenshake and the OnEnemyDamaged event. The text, shake and event all
        /// use the unmodified damage. For example, 25 × 1.5 removes floor(37.5) = 37 while the text
        /// shows 25x1.5.
        /// </summary>
        public virtual void Damage(float damage = 0f, bool screenshake = true, float audioScale = 1f, float damageMod = 1f)
        {
            if (CurrentHealth <= 0) // no overkill
                return;

            _previousHealth = CurrentHealth;
            CurrentHealth -= Mathf.Floor(damage * damageMod);

            CurrentHealth = Mathf.Clamp(CurrentHealth, 0, maxHealth);
            UpdateHealthBar();

            SpawnFloatingText(damage, Color.white, damageMod);

            if (screenshake)
            {
                DamageScreenshake(damage);
            }

            OnEnemyDamaged?.Invoke(this, damage);
            SetHealthAnim();

            // Audio volume scales with damage relative to the reference, clamped to between 0.1
            // and 1. With reference 350, 35 damage gives 0.1 and 700 gives 1. SimpleDamage's 0.25
            // then makes the range 0.025 to 0.25.
            audioScale *= Mathf.Clamp((damage / screenShakeIntensityReference), 0.1f, 1f);
            // Unity can't start coroutines on an inactive object, so an inactive enemy gets no
            // damage animation, EndAction or destroyed event from here.
            if (isActiveAndEnabled)
            {
                StartCoroutine(PlayDamagedAnimation(audioScale));
            }
        }

        /// <summary>
        /// Uses the same floor as Damage, but skips the zero-health guard and the type bonuses that
        /// DamageWithTypeMods adds.
        /// </summary>
        public bool WouldDamageKillEnemy(float damage = 0, float damageMod = 1f)
        {
            return (Mathf.Floor(damage * damageMod) >= CurrentHealth);
        }

        /// <summary>
        /// Wraps the amount in a Strength effect, so it stacks through ApplyStatusEffect with any
        /// Strength already present.
        /// </summary>
        private void AddDamageBuff(int buffAmount)
        {
            // Add a strength buff. Buff amount determined by the all-enemy strength relic. Can also be given by enemies themselves by supplying a buff amount to the event invoker.
            StatusEffect buff = new StatusEffect(StatusEffectType.Strength, buffAmount);
            ApplyStatusEffect(buff);
        }

        /// <summary>
        /// Heal is not floored. The result is clamped to maxHealth, and the amount is shown in
        /// _healTextColor because the modifier defaults to 1.
        /// </summary>
        public virtual void Heal(float amount)
        {
            if (CurrentHealth <= 0) // no healing away death
                return;

            if (_healAnim != null) _healAnim.gameObject.SetActive(true);

            _previousHealth = CurrentHealth;
            CurrentHealth += amount;

            CurrentHealth = Mathf.Clamp(CurrentHealth, 0, maxHealth);
            UpdateHealthBar();

            SpawnFloatingText(amount, _healTextColor);
            SetHealthAnim();
        }

        private void SetHealthAnim()
        {
            // Sets the health ratio only when the animator has this float parameter, so enemies
            // without health-based visuals are left alone.
            if (_anim != null && _anim.MMHasParameterOfType("health_percent", AnimatorControllerParameterType.Float)) 
                _anim.SetFloat("health_percent", Mathf.Max(CurrentHealth / maxHealth, 0));
        }

        private void CheckForOverkill(Enemy enemy, float damage = 0f)
        {
        }

        /// <summary>
        /// Clones the floating text at double scale and shows the localized overkill_stun string.
        /// </summary>
        private void PlayOverkillFeedback()
        {
            FloatingText ft = Instantiate<FloatingText>(_floatingText, _floatingText.transform.position, Quaternion.identity, _floatingText.transform.parent).GetComponent<FloatingText>();
            ft.transform.localScale *= 2f;
            ft.gameObject.SetActive(true);
            ft.Activate(LocalizationManager.GetTranslation("overkill_stun"), true);
        }

        public Vector3 GetCenterPosition()
        {
            // Center of the sprite's world-space bounds, not the transform pivot.
            return _renderer.bounds.center;
        }

        /// <summary>
        /// Scales the text by damage / 30, clamped to between 1 and 3. For example, 15 damage gives
        /// scale 1, 60 gives 2, and 120 gives 3. The number is rounded, and a modifier other than 1
        /// wraps it in a TextMeshPro style tag showing the multiplier. Only unmodified numbers take
        /// the passed color.
        /// </summary>
        private void SpawnFloatingText(float damage, Color color, float damageMod = 1f)
        {
            if (_floatingText == null)
                return;

            FloatingText damageText = Instantiate<FloatingText>(_floatingText, _floatingText.transform.position, Quaternion.identity, _floatingText.transform.parent).GetComponent<FloatingText>();
            float modifier = Mathf.Clamp(damage / 30f, 1f, 3f);

            damageText.transform.localScale *= modifier;
            string text = Mathf.RoundToInt(damage).ToString();
            if (damageMod > 1f)
            {
                text = "<style=enemyBonusDmg>" + text + "x" + damageMod + "</style>";
            }
            else if (damageMod < 1f) 
            {
                text = "<style=enemyNegDmg>" + text + "x" + damageMod + "</style>";
            }
            else
            {
                damageText.SetColor(color);
            }
            
            damageText.gameObject.SetActive(true);
            damageText.Activate(text, true);
        }

        private void DamageScreenshake(float damage)
        {
            // DOTween returns null when the camera has no tweens, so a new shake starts only when
            // none is already running.
            if (!screenShakeBlocked && DOTween.TweensByTarget(_camera) == null)
            {
                float screenshake = (SettingsManager.Instance != null) ? SettingsManager.Instance.ScreenshakeInstensity : 1.0f;
                // For example, 175 damage with reference 350 and setting 1 gives 0.5. That means
                // duration Lerp(0.7, 1.1, 0.5) = 0.9 and strength min(1 × 0.5, 2.5) = 0.5.
                // Mathf.Lerp clamps t, so the duration never exceeds the max.
                float lerpAmount = ((damage / screenShakeIntensityReference) * screenshake);
                float duration = Mathf.Lerp(screenShakeDurationMin, screenShakeDurationMax, lerpAmount);

                Tween shaker = _camera.DOShakePosition(duration, Mathf.Min(screenShakeIntensityBase * lerpAmount, screenShakeIntensityMax));
                shaker.onComplete += ScreenshakeComplete;
            }
        }

        /// <summary>
        /// Snaps the camera home only once no camera tweens remain, so it doesn't fight another
        /// tween still in progress.
        /// </summary>
        private void ScreenshakeComplete()
        {
            List<Tween> cameraTweens = DOTween.TweensByTarget(_camera);
            if (cameraTweens == null || cameraTweens.Count == 0)
            {
                _camera.GetComponent<ReturnCameraToDefaultPos>().ReturnToDefault();
            }
        }

        /// <summary>
        /// Each call adds reflectIncrease Reflect stacks when an EnemyReflectProjectile component
        /// is present, so Reflect grows turn by turn.
        /// </summary>
        public void PreMoveTurnAction()
        {
            EnemyReflectProjectile reflectProjectile = GetComponent<EnemyReflectProjectile>();
            if (reflectProjectile != null)
            {
                if (reflectProjectile.reflectIncrease > 0)
                {
                    ApplyStatusEffect(new StatusEffect(StatusEffectType.Reflect, reflectProjectile.reflectIncrease));
                }
            }
        }
        
        public bool CanMove()
        {
            return !HasEffect(StatusEffectType.Thorned) && !HasEffect(StatusEffectType.Stunned);
        }

        /// <summary>
        /// Teleports straight to the position unless the enemy is Thorned or Stunned, the same test
        /// CanMove uses. It returns whether the move happened.
        /// </summary>
        public virtual bool Move(Vector3 position, int slotIndex = -1)
        {
            if (!HasEffect(StatusEffectType.Thorned) && !HasEffect(StatusEffectType.Stunned))
            {
                transform.position = position;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Marks the enemy as acting until the vine animation ends. OnVinesAnimationEnded then ends
        /// the turn. Without a vine animation, nothing happens and no EndAction is raised.
        /// </summary>
        protected void PlayThornedAnimation()
        {
            if (_vineAnimation != null)
            {
                CurrentlyActing = true;
                _vineAnimation.OnAnimationEnded += OnVinesAnimationEnded;
                _vineAnimation.gameObject.SetActive(true);
                _vineAnimation.Play();
            }
        }

        protected void PlayStunnedAnimation()
        {
        }

        /// <summary>
        /// Unsubscribes first so the handler fires once per play.
        /// </summary>
        protected virtual void OnVinesAnimationEnded()
        {
            _vineAnimation.OnAnimationEnded -= OnVinesAnimationEnded;
            _vineAnimation.gameObject.SetActive(false);
            EndAction();
        }

        public void IncrementAttackCharge(int amount)
        {
            currentChargeTime += amount;
        }

        /// <summary>
        /// Checked in order: stunned, dying, and no attack data each return without starting a
        /// coroutine or calling EndAction. The charge branch also returns early while charging, and
        /// the reset branch attacks in the same call.
        /// </summary>
        public virtual void Attack(int range, Vector3 targetPos)
        {
            if (HasEffect(StatusEffectType.Stunned))
            {
                PlayStunnedAnimation();
                return;
            }

            if (CurrentHealth <= 0) // Don't attack if you're dying
                return;

            if (_enemyAttack == null)
            {
                return;
            }

            if ((AttackChargeLength > 0) && (currentChargeTime < AttackChargeLength))
            {
                _anim.SetBool(CHARGE_ANIMATION_STATE, true);
                currentChargeTime++;
                if (_anim.MMHasParameterOfType(CHARGE_COUNT_ANIMATION_STATE, AnimatorControllerParameterType.Int))
                    _anim.SetInteger(CHARGE_COUNT_ANIMATION_STATE, currentChargeTime);
                return;
            }
            else if (AttackChargeLength > 0 && (currentChargeTime >= AttackChargeLength))
            {
                _anim.SetBool(CHARGE_ANIMATION_STATE, false);
                currentChargeTime = 0;
                _anim.SetInteger(CHARGE_COUNT_ANIMATION_STATE, currentChargeTime);
            }

            // Range 1 means adjacent, so a normal enemy melees.
            if(range == 1 && !IsOnlyRanged && !useRangedAttackForMelee)
            {
                StartCoroutine(MeleeAttack());
            }
            else if(_buffAlliesBehaviour != null || (_healAlliesBehaviour != null && _enemyManager.NumDamagedEnemies() > 0))
            {
                StartCoroutine(RangedAttack(targetPos));
            }
            else if (range <= _enemyAttack.AttackRange && !IsOnlyRanged)
            {
                StartCoroutine(RangedAttack(targetPos));
            }
            else if (IsOnlyRanged)
            {
                StartCoroutine(RangedAttack(targetPos));
            }
        }

        /// <summary>
        /// Returns the intensity of the Strength entry, or 0. Strength has at most one entry, so
        /// this is the whole buff.
        /// </summary>
        private float GetDamageBuff()
        {
            foreach (StatusEffect buff in _statusEffects)
            {
                if (buff.EffectType == StatusEffectType.Strength)
                {
                    return buff.Intensity;
                }
            }

            return 0f;
        }

        /// <summary>
        /// Waits for contact or the clip length, then applies damage and on-hit effects, then waits
        /// for the animation to finish before ending the turn.
        /// </summary>
        protected virtual IEnumerator MeleeAttack()
        {
            CurrentlyActing = true;
            if (_enemyAttack != null)
            {
                if (!string.IsNullOrEmpty(_enemyAttack.MeleeAttackTrigger))
                    _anim.SetTrigger(_enemyAttack.MeleeAttackTrigger);
            }

            _meleeAttackMadeContact = false;

            float timer = 0f;
            AnimatorClipInfo[] clip = _anim.GetCurrentAnimatorClipInfo(0);
            if (clip != null && clip.Length > 0)
            {
                //wait until animation makes contact or animation ends
                while (!(_meleeAttackMadeContact || timer > clip[0].clip.length))
                {
                    timer += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
            }
            if (_enemySfx != null)
            {
                _audioSource?.PlayOneShot(_enemySfx.MeleeAttackClip);
            }

            // A blind miss still raises OnEnemyAttack, but with 0 damage and no status effects.
            if (MissFromBlind())
            {
                OnEnemyAttack?.Invoke(0f);
            }
            else
            {
                OnEnemyAttack?.Invoke(DamagePerMeleeAttack + GetDamageBuff());
                if (_meleeAppliedStatusEffects.Length > 0)
                {
                    PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(_meleeAppliedStatusEffects);
                }

                // The relic blinds this attacker with 10 stacks after a landed hit.
                if (_relicManager.AttemptUseRelic(RelicEffect.BLIND_WHEN_HIT))
                {
                    ApplyStatusEffect(new StatusEffect(StatusEffectType.Blind, 10));
                }
            }

            // A melee attacker that died mid-swing skips this, and PlayDamagedAnimation ends its
            // action instead.
            if (CurrentHealth > 0)
            {
                _animationHasFinished = false;
                while (!_animationHasFinished) yield return new WaitForEndOfFrame();

                if (destroyAfterAttack)
                {
                    Damage(maxHealth);
                }

                EndAction();
                OnMeleeAttackFinished?.Invoke();
            }
        }

        /// <summary>
        /// Decides between buffing allies, healing them, or firing a projectile. It plays the
        /// matching animation, waits for AnimationHasFinished or the clip length, then acts and
        /// ends the turn.
        /// </summary>
        protected virtual IEnumerator RangedAttack(Vector3 targetPos)
        {
            CurrentlyActing = true;
            // Buffing needs the buff check to pass and more enemies than numAlliesRequired.
            // Healing needs more damaged enemies than numDamagedAlliesRequired.
            bool shouldBuff = _buffAlliesBehaviour != null && _buffAlliesBehaviour.CheckForBuff() && _enemyManager.Enemies.Count > _buffAlliesBehaviour.numAlliesRequired;
            bool shouldHeal = _healAlliesBehaviour != null && _healAlliesBehaviour.CheckForHeal() && _enemyManager.NumDamagedEnemies() > _healAlliesBehaviour.numDamagedAlliesRequired;
            // A buff override animation wins. Otherwise healing uses the heal trigger, and both
            // buffing without an override and plain attacks use the ranged animation.
            string trigger = shouldHeal ? "heal" : _enemyAttack.RangedAttackAnimation;
            if (shouldBuff && !string.IsNullOrEmpty(_buffAlliesBehaviour.animOverride))
            {
                _anim.SetTrigger(_buffAlliesBehaviour.animOverride);
            }
            else
            {
                _anim.SetTrigger(trigger);
            }
            _animationHasFinished = false;

            float timer = 0f;
            AnimatorClipInfo[] clip = _anim.GetCurrentAnimatorClipInfo(0);
            if (clip != null && clip.Length > 0)
            {
                while (!_animationHasFinished && timer <= clip[0].clip.length)
                {
                    timer += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
            }

            // Buffing is checked before healing, so an enemy that qualifies for both only buffs.
            if (shouldBuff)
            {
                if (_enemySfx != null && _enemySfx.SpecialClips.Length > 0)
                {
                    _audioSource.PlayOneShot(_enemySfx.GetRandomEnemySpecialClip());
                }
                OnAllEnemiesBuffed.Invoke(_buffAlliesBehaviour.buffAmount);
            }
            else if (shouldHeal)
            {
                if (_enemySfx != null && _enemySfx.SpecialClips.Length > 0)
                {
                    _audioSource.PlayOneShot(_enemySfx.GetRandomEnemySpecialClip());
                }
                // The heal amount includes the healer's own Strength, so it grows with buffs too.
                OnEnemiesHealed.Invoke(_healAlliesBehaviour.healAmount + GetDamageBuff());
            }
            else
            {
                if (_enemySfx != null)
                {
                    _audioSource?.PlayOneShot(_enemySfx.RangedAttackClip);
                }
                // Yielding the nested coroutine keeps EndAction from running until the projectile
                // lands.
                yield return SimpleProjectileAttack(targetPos);
            }

            EndAction();
        }

        /// <summary>
        /// A damage of 0 or more overrides everything. A negative value means ranged damage plus
        /// Strength, or 0 on a blind miss. The victory-blocking operation is created before firing
        /// and resolved after the hit, so the battle can't end while the shot is airborne.
        /// </summary>
        public IEnumerator SimpleProjectileAttack(Vector3 targetPos, float damage = -1f)
        {
            Projectile proj = Instantiate(Projectile, transform.position + ProjectileStartOffset, Quaternion.identity).GetComponent<Projectile>();
            
            if (damage >= 0f)
            {
                proj.damage = damage;
            }
            else
            {
                proj.damage = MissFromBlind() ? 0f : DamagePerRangedAttack + GetDamageBuff();
            }

            if (proj.applyEnemyColour)
            {
                proj.GetComponent<SpriteRenderer>().color = _renderer.color;
            }

            _inflightProjectile = proj;
            _enemyManager.CreateVictoryBlockingOperation();
            proj.Fire(targetPos, ProjectileStartOffset);

            // Wait for projectile to hit destination
            while (!proj.HasHitDestination)
            {
                yield return new WaitForEndOfFrame();
            }

            OnEnemyAttack?.Invoke(proj.damage);

            // A projectile with zero damage, such as a blind miss, applies no status effects.
            if (proj.damage > 0f)
            {
                PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(proj.appliedStatusEffects);
            }

            Destroy(proj.gameObject);
            _enemyManager.ResolveVictoryBlockingOperation();
            _inflightProjectile = null;
        }

        private bool MissFromBlind()
        {
            // Rolls fresh on every call. The miss chance grows with Blind intensity on top of the
            // base chance.
            return HasEffect(StatusEffectType.Blind) && (UnityEngine.Random.value < StatusEffectData.BLIND_BASE_MISS_CHANCE + GetEffect(StatusEffectType.Blind).Intensity * StatusEffectData.BLIND_ADDITIONAL_PER_STAT);
        }

        private void UpdateHealthBar()
        {
            if (_healthBarSlider != null)
            {
                // Needs _healthText whenever a slider exists, and shows text such as 37/100.
                _healthBarSlider.UpdateSize(Mathf.Max(CurrentHealth / maxHealth, 0));
                _healthText.text = CurrentHealth.ToString() + "/" + maxHealth.ToString();
            }
        }

        public virtual void ToggleTargetedUI(bool on)
        {
            _targetingUI.SetTargeting(on);
        }

        public void ShakeLockedTargetUI()
        {
            // Kills any running shake first so shakes don't stack. The new shake's completion then
            // restores the Awake position.
            _targetingUI.transform.DOKill();
            _targetingUI.transform.DOShakePosition(0.18f, new Vector3(1f, 0, 0)).onComplete += ResetLockedTargetUIPosition;
        }

        private void ResetLockedTargetUIPosition()
        {
            _targetingUI.transform.position = _targetingUIInitialPosition;
        }

        public void PlaySpawningAnimation()
        {
            // Only invokes whatever callbacks were registered, and does nothing if none were.
            _cbOnSpawnAnimationEnd?.Invoke();
        }

        /// <summary>
        /// Plays the death or damaged reaction and waits up to DEATH_ANIM_TIMEOUT for
        /// AnimationHasFinished. It then waits for the audio source to go quiet before ending the
        /// action and, at zero health, announcing destruction.
        /// </summary>
        private IEnumerator PlayDamagedAnimation(float audioScale = 1f)
        {
            CurrentlyActing = true;

            if (CurrentHealth <= 0)
            {
                EffectsOnDeath();
                PlayAnimation(DEATH_ANIMATION_STATE);
                if (_audioSource != null && _enemySfx != null)
                {
                    _audioSource.PlayOneShot(_enemySfx.GetRandomEnemyDeadClip(), audioScale);
                }
            }
            else
            {
                PlayAnimation(DAMAGED_ANIMATION_STATE);
                if (_audioSource != null && _enemySfx != null)
                {
                    _audioSource.PlayOneShot(_enemySfx.GetRandomEnemyDamagedClip(), audioScale);
                }
            }

            yield return new WaitForEndOfFrame(); // After animation plays don't make enemy interactable

            //  Wait for the death animation to finish or for a fixed time before destroying the object.
            float timeSinceDeathStarted = 0f;
            while (!_animationHasFinished && timeSinceDeathStarted < DEATH_ANIM_TIMEOUT)
            {
                timeSinceDeathStarted += Time.deltaTime;
                yield return null;
            }

            if (timeSinceDeathStarted >= DEATH_ANIM_TIMEOUT)
            {
                Debug.LogWarning($"Enemy {gameObject.name} death animation timed out after {timeSinceDeathStarted}s");
            }

            // Waits for everything on this source, including other one-shots still playing.
            while (_audioSource.isPlaying)
            {
                yield return null;
            }

            _animationHasFinished = false;
            EndAction();

            // OnEnemyDestroyed fires only after the animation and sound finish, so listeners see
            // the enemy only once it is done.
            if (CurrentHealth <= 0)
            {
                OnEnemyDestroyed.Invoke(this);
            }

            _cbOnDamagedAnimationEnd?.Invoke(this);
        }

        /// <summary>
        /// The buff amount is either the component's fixed value or, when that is 0 or less, this
        /// enemy's own Strength. For example, a fixed value of 0 with Strength 4 gives every
        /// enabled enemy +4.
        /// </summary>
        private void EffectsOnDeath()
        {
            BuffAlliesOnDeath buffOnDeath = GetComponent<BuffAlliesOnDeath>();
            if (buffOnDeath != null)
            {
                int buffAmount = buffOnDeath.buffAmount > 0 ? buffOnDeath.buffAmount : (GetEffect(StatusEffectType.Strength)?.Intensity ?? 0);
                if (buffAmount > 0)
                {
                    OnAllEnemiesBuffed.Invoke(buffAmount);
                }
            }
        }

        /// <summary>
        /// Clears CurrentlyActing, and with the default endTurn it tells the turn driver this enemy
        /// is done.
        /// </summary>
        protected virtual void EndAction(bool endTurn = true)
        {
            CurrentlyActing = false;
            if (endTurn)
            { 
                OnEnemyTurnCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Sets the flag that the attack and damage coroutines poll.
        /// </summary>
        public void AnimationHasFinished()
        {
            _animationHasFinished = true;
        }

        /// <summary>
        /// Releases MeleeAttack's wait so damage lands on the contact frame.
        /// </summary>
        public void MeleeAttackMadeContact()
        {
            _meleeAttackMadeContact = true;
        }

        public void RegisterOnSpawnAnimationEnd(Action cb)
        {
            _cbOnSpawnAnimationEnd += cb;
        }

        public void UnregisterOnSpawnAnimationEnd(Action cb)
        {
            _cbOnSpawnAnimationEnd -= cb;
        }

        public void RegisterOnDamagedAnimationEnd(Action<Enemy> cb)
        {
            _cbOnDamagedAnimationEnd += cb;
        }

        public void UnregisterOnDamagedAnimationEnd(Action<Enemy> cb)
        {
            _cbOnDamagedAnimationEnd -= cb;
        }

        /// <summary>
        /// Fallback bar index for Initialize when BossHealthBarIndex is 0 or less. Initialize
        /// increments it each time it is used.
        /// </summary>
        public int currentBossIconIndex;

        /// <summary>
        /// When there is no animator, or it lacks the trigger, the finished flag is set right away
        /// so coroutines waiting on it don't stall.
        /// </summary>
        protected void PlayAnimation(string trigger)
        {

            if (_anim == null)
            {
                _animationHasFinished = true;
                return;
            }

            if (AnimatorUtils.HasParameter(_anim, trigger))
            {
                _animationHasFinished = false;
                _anim.SetTrigger(trigger);
            }
            else
            {
                // Do not wait for animation to finish whenever we don't even HAVE that animation.
                _animationHasFinished = true;
            }
        }

        public void FadeOutCanvas(float fadeDuration)
        {
            // Fades the first active CanvasGroup found on this object or its children. Inactive
            // children are skipped.
            CanvasGroup canvasGroup = GetComponentInChildren<CanvasGroup>();
            if (canvasGroup != null)
            {
                canvasGroup.DOFade(0f, fadeDuration);
            }
        }

        /// <summary>
        /// Ticks status effects once per call. Subclasses can override it to add more end-of-turn
        /// work.
        /// </summary>
        public virtual void DoEndOfTurnCleanup()
        {
            //  Do this to be safe, you don't know if the test of time will eventually show this to be appropriate to move to wherever.
            ResolveStatusEffects();
        }
    }
}

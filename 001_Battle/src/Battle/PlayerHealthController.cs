/*
 * Tracks the player's current and maximum health, which live in two shared FloatVariable assets,
 * and turns changes to them into health-bar, text, floating-number, sound, camera-shake and
 * damage-vignette feedback. OnEnable wires the component to enemy attacks, relic, deck, peg and
 * reload events and to the variables' change callbacks, and OnDisable removes the same
 * subscriptions. Incoming hits go through Damage, which applies relic reductions before
 * subtracting, and heals go through Heal, which clamps to missing health. Both then refresh the
 * bar and the vignette target, and CheckForDeathAndUpdateBar runs the game-over steps once health
 * reaches zero. Update pulses the vignette toward the target those calls set.
 */
using System;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Random = UnityEngine.Random;

namespace Battle
{
    public class PlayerHealthController : MonoBehaviour
    {
        public delegate void HealthEvent();
        public delegate void PlayerHealEvent(float healAmount);

        /// <summary>
        /// Serializable snapshot of current and maximum health, stored under KEY; the setters are
        /// protected, so outside this type and its subclasses the values are set only through the
        /// constructor.
        /// </summary>
        public class PlayerStatsSaveData : SaveObjectData
        {
            public static readonly string KEY = "PlayerHealthController";

            [SerializeField] private float _playerHealth;
            [SerializeField] private float _playerMaxHealth;

            public PlayerStatsSaveData(float playerHealth, float playerMaxHealth)
                : base(true)
            {
                PlayerHealth = playerHealth;
                PlayerMaxHealth = playerMaxHealth;
            }

            public override string Name => KEY;

            public float PlayerHealth
            {
                get => _playerHealth;
                protected set => _playerHealth = value;
            }

            public float PlayerMaxHealth
            {
                get => _playerMaxHealth;
                protected set => _playerMaxHealth = value;
            }
        }

        /// <summary>
        /// Spread for damage, miss and heal numbers: each one shifts by a random x within plus or
        /// minus this value, and by this value down and along z.
        /// </summary>
        [SerializeField] private float _floatingTextOffset = 5.0f;

        [Header("ScreenShake")]
        public float screenShakeDurationMin = 0.7f;
        public float screenShakeDurationMax = 1.1f;
        public float screenShakeIntensityBase = 1.0f;
        public float screenShakeIntensityMax = 2.5f;
        /// <summary>
        /// Damage that maps to a normalized shake of 1 before the settings multiplier; at 50 damage
        /// the shake reaches screenShakeDurationMax.
        /// </summary>
        public float screenShakeIntensityReference = 50.0f;

        [Header("Damage Vignette")]
        [SerializeField] private float _vignetteMinOffset = 0.1f;
        [SerializeField] private float _vignettePulseSpeed = 0.25f;
        /// <summary>
        /// UpdateNextVignetteTarget scales this by at most 0.9, reached at zero health.
        /// </summary>
        [SerializeField] private float _maxVignetteIntensity = 0.42f;
        
        /// <summary>
        /// Heal compares the requested amount, before clamping to missing health, against this
        /// value.
        /// </summary>
        [Tooltip("Don't show for heals less than this amount.")]
        [SerializeField] private float HealAnimThreshold = 2f;

        /// <summary>
        /// Base fraction of max health restored after a battle, before the cruciball modifier and
        /// relic bonus in endOfBattleHealPercent.
        /// </summary>
        [Header("Misc Data")]
        private float _baseEndOfBattleHealPercent = 0.20f;

        /// <summary>
        /// Static events start as empty delegates, so invoking them needs no subscriber;
        /// OnExternalHealRequested routes heals from other code to ExternalHeal while this
        /// component is enabled.
        /// </summary>
        public static PlayerHealEvent OnExternalHealRequested = delegate { };
        public static PlayerHealEvent OnPlayerHealed = delegate { };
        public static HealthEvent OnHealthDepleted = delegate { };
        
        [SerializeField] private Color _damageColor = Color.red;
        [SerializeField] private Color _neutralColor = Color.white;
        [SerializeField] private Color _healColor = Color.green;

        public float CurrentHealth => _playerHealth.Value;
        public float MaxHealth => _maxPlayerHealth.Value;

        /// <summary>
        /// Ratio of current to maximum health, e.g. 30/120 gives 0.25; with a max of 0 the float
        /// division gives infinity or NaN.
        /// </summary>
        public float playerHealthPercent => _playerHealth.Value / _maxPlayerHealth.Value;

        public float endOfBattleHealPercent
        {
            get
            {
                // The base 0.20 is first adjusted by the cruciball manager; the relic then adds a
                // fixed amount per orb in the complete deck, so a larger deck heals more.
                float percent = _cruciballManager.GetModifiedPostBattleHeal(_baseEndOfBattleHealPercent);

                if (_relicManager.RelicEffectActive(Relics.RelicEffect.ADDITIONAL_END_BATTLE_HEAL))
                {
                    percent += DeckManager.completeDeck.Count * Relics.RelicManager.ADDITIONAL_END_BATTLE_HEAL_PER_ORB;
                }

                return percent;
            }
        }

        /// <summary>
        /// Rounds max health times the percent to whole health, e.g. 0.20 of 85 gives 17.
        /// </summary>
        public int endOfBattleHealAmount => Mathf.RoundToInt(_maxPlayerHealth.Value * endOfBattleHealPercent);

        /// <summary>
        /// Hash of the animator's dead bool, computed once and set when health reaches zero.
        /// </summary>
        private static readonly int Dead = Animator.StringToHash("dead");

        /// <summary>
        /// Shared health values; other objects can change them, and the onValueChanged hooks added
        /// in OnEnable react to that.
        /// </summary>
        [Header("Player Stats")]
        [SerializeField] private FloatVariable _playerHealth;
        [SerializeField] private FloatVariable _maxPlayerHealth;

        [Header("Scene Obj Refs")]
        public GameObject GameOverObj;
        [SerializeField] private Cruciball.CruciballManager _cruciballManager;
        [SerializeField] private Relics.RelicManager _relicManager;
        [SerializeField] private GameObject _damageFloatingTextPrefab;
        [SerializeField] private RectTransform _damageFloatingTextStartPos;
        [SerializeField] private TMPro.TextMeshProUGUI _healthText;

        [SerializeField] private UpdateSlider _barScript;
        [SerializeField] private AudioSource _sfxSource;

        private Camera _camera;
        private ScreenShaker _screenShaker;
        private Canvas _playerCanvas;
        private Vignette _vignette;
        /// <summary>
        /// _currentVignetteTarget is the pulse peak in use, _nextVignetteTarget is the one computed
        /// from health and adopted at the pulse's low point, and _currentVignetteMin is the pulse
        /// floor.
        /// </summary>
        private float _currentVignetteTarget;
        private float _nextVignetteTarget;
        private float _currentVignetteMin;
        
        [Header("Particles etc")]
        [SerializeField] private GameObject HealParticleAnim;
        [SerializeField] private PlayerSfx _playerSfx;

        /// <summary>
        /// Set when a reload starts with the no-damage-on-reload relic active, and cleared only by
        /// EndRelicImmunity; while it is set, each Damage call tries to spend that relic to zero
        /// the hit.
        /// </summary>
        private bool _immuneFromReload = false;
        
        /// <summary>
        /// Counts the deck shuffles this component sees, so the first one gets no reload heal; it
        /// only ever increases.
        /// </summary>
        private int _reloadCount = 0;

        private void OnEnable()
        {
            // Canvas and vignette are looked up only once and kept across re-enables, while camera
            // and shaker are fetched on every enable.
            if (_playerCanvas == null)
            {
                _playerCanvas = GetComponentInChildren<Canvas>();
            }

            _camera = Camera.main;
            _screenShaker = _camera.GetComponent<ScreenShaker>();

            if (_vignette == null)
            {
                var postProcessVolume = _camera.GetComponent<PostProcessVolume>();
                // TryGetSettings leaves _vignette null when the profile has no vignette, and
                // Update then skips the pulse.
                postProcessVolume.profile.TryGetSettings(out _vignette);
            }

            // Only do this if it's a new game! Otherwise load the health etc
            if (_playerHealth.Value == 0 && _maxPlayerHealth.Value == 0)
            {
                // Both values at zero means nothing was loaded, so the variables go back to their
                // defaults; loaded health is kept as it is.
                _playerHealth.Reset();
                _maxPlayerHealth.Reset();
            }

            // Only a damaged or dead player needs this step: it sets the vignette target and the
            // bar, or runs the death steps if loaded health is 0 or less.
            if (_playerHealth.Value < _maxPlayerHealth.Value)
            {
                CheckForDeathAndUpdateBar();
            }

            OnExternalHealRequested += ExternalHeal;
            Relics.RelicManager.OnRelicAdded += HandleRelicAdded;
            DeckManager.onDeckShuffled += CheckForRelicOnReload;
            Peg.OnPegDestroyed += HandlePegDestroyed;
            BattleController.OnReloadStarted += CheckForRelicOnReloadStart;
            BattleController.onRefreshPotionActivated += CheckForRelicOnRefreshPotion;

            // Subscribed after the reset above, so that reset does not reach these handlers.
            _playerHealth.onValueChanged += PlayerHealthChanged;
            _maxPlayerHealth.onValueChanged += MaxHealthChanged;

            Enemies.Enemy.OnEnemyAttack += Damage;

            // The text shows the raw float values, e.g. 45/60.
            _healthText.text = _playerHealth.Value + "/" + _maxPlayerHealth.Value;
        }

        private void OnDisable()
        {
            OnExternalHealRequested -= ExternalHeal;
            Relics.RelicManager.OnRelicAdded -= HandleRelicAdded;
            DeckManager.onDeckShuffled -= CheckForRelicOnReload;
            Peg.OnPegDestroyed -= HandlePegDestroyed;
            BattleController.OnReloadStarted -= CheckForRelicOnReloadStart;
            BattleController.onRefreshPotionActivated -= CheckForRelicOnRefreshPotion;

            _playerHealth.onValueChanged -= PlayerHealthChanged;
            _maxPlayerHealth.onValueChanged -= MaxHealthChanged;

            Enemies.Enemy.OnEnemyAttack -= Damage;
        }

        private void Update()
        {
            if (_vignette != null)
            {
                // Maps the sine from -1..1 to 0..1, so one pulse takes 2π/_vignettePulseSpeed
                // seconds (about 25 s at 0.25); unscaled time keeps it pulsing while
                // Time.timeScale is 0.
                float sineValue = (Mathf.Sin(Time.unscaledTime * _vignettePulseSpeed) + 1.0f) * 0.5f;

                //Update target and min intensity values at specific oscillation values.
                if (sineValue < 0.005f && _currentVignetteTarget != _nextVignetteTarget)
                {
                    // Swapped only near the trough, where intensity is about _currentVignetteMin
                    // whatever the target, so the change shows no jump.
                    _currentVignetteTarget = _nextVignetteTarget;
                }
                else if (sineValue > 0.995f)
                {
                    // Refreshed near the peak, where intensity is about the target and the floor
                    // barely counts; e.g. a next target of 0.25 and an offset of 0.1 give a floor
                    // of 0.15.
                    _currentVignetteMin = Mathf.Max(_nextVignetteTarget - _vignetteMinOffset, 0.0f);
                }

                float menuIntensity = SettingsManager.Instance != null ?
                    SettingsManager.VignetteLevelToIntensity(SettingsManager.Instance.VignetteIntensity) : 1.0f;
                // Interpolates from floor to target by the sine, then scales by the settings
                // level, or by 1 when there is no SettingsManager.
                _vignette.intensity.value =
                    (_currentVignetteMin + sineValue * (_currentVignetteTarget - _currentVignetteMin)) * menuIntensity;
            }
        }

        private void DisplayFloatingDamageText(float damage)
        {
            var tm = Instantiate(_damageFloatingTextPrefab, _damageFloatingTextStartPos.position, Quaternion.identity,
                _playerCanvas.transform).GetComponent<FloatingText>();
            tm.transform.position += new Vector3(Random.Range(-_floatingTextOffset, _floatingTextOffset), -_floatingTextOffset, _floatingTextOffset);
            tm.SetColor(_damageColor);
            // Shows the damage truncated to an int, e.g. 7.8 as 7.
            tm.Activate(((int)damage).ToString(), true);

            // Camera shake
            if (_screenShaker == null || !_screenShaker.blocked)
            {
                // Uses this component's own shake settings, not ScreenShaker's; the shaker only
                // supplies the blocked flag, and a missing shaker still allows the shake.
                float menuIntensity = SettingsManager.Instance != null ? SettingsManager.Instance.ScreenshakeInstensity : 1.0f;
                // E.g. 25 damage at settings 1 gives normalized 0.5, duration Lerp(0.7, 1.1, 0.5)
                // = 0.9 s and strength min(1 × 0.5, 2.5) = 0.5; Lerp clamps, so duration stops
                // growing at 50 damage and strength stops at 125.
                float normalizedIntensity = (damage / screenShakeIntensityReference) * menuIntensity;
                float duration = Mathf.Lerp(screenShakeDurationMin, screenShakeDurationMax, normalizedIntensity);
                _camera.DOShakePosition(duration, Mathf.Min(screenShakeIntensityBase * normalizedIntensity, screenShakeIntensityMax));
            }
        }

        private void DisplayFloatingMissText(float damage = 0)
        {
            var tm = Instantiate(_damageFloatingTextPrefab, _damageFloatingTextStartPos.position, Quaternion.identity,
                _playerCanvas.transform).GetComponent<FloatingText>();
            tm.transform.position += new Vector3(Random.Range(-_floatingTextOffset, _floatingTextOffset), -_floatingTextOffset, _floatingTextOffset);
            tm.SetColor(_neutralColor);
            // Exactly zero shows the translated "Miss!" key; any other value, such as a negative
            // one, shows the truncated number.
            string floatingText =
                Mathf.Approximately(damage, 0) ? LocalizationManager.GetTranslation("Miss!") : ((int)damage).ToString(System.Globalization.CultureInfo.InvariantCulture);
            tm.Activate(floatingText, true);
        }

        /// <summary>
        /// Handles enemy hits and peg self-damage in order: reload immunity, then the armor branch,
        /// then two reduction relics, then subtraction and feedback. Each reduction relic is tried
        /// only while damage remains, so none is spent on a hit already at zero.
        /// </summary>
        public void Damage(float damage)
        {
            //If we're immune due to getting refreshed, make sure this damage doesn't count!
            if (_immuneFromReload && _relicManager.AttemptUseRelic(Relics.RelicEffect.NO_DAMAGE_ON_RELOAD))
            {
                damage = 0;
            }

            var armor = 0;

            var remainingDamage = damage; // can negate

            if (armor > 0)
            {
                if (armor >= damage)
                {
                    // Sound for full block by armor
                    _sfxSource.PlayOneShot(_playerSfx.ArmourBlockSfx);
                    return;
                }
                else
                {
                    remainingDamage = damage - armor;
                    _sfxSource.PlayOneShot(_playerSfx.ArmourBreakSfx);
                }
            }

            //Use Relics
            if (remainingDamage > 0 && _relicManager.AttemptUseRelic(Relics.RelicEffect.REDUCE_LOST_HEALTH))
            {
                // Takes off exactly 1: 5 becomes 4, and 1 becomes 0, which then counts as a miss.
                remainingDamage--;
            }

            if (remainingDamage > 0 && _relicManager.AttemptUseRelic(Relics.RelicEffect.PREVENT_FIRST_DAMAGE))
            {
                // Zeroes whatever remains; it is tried after the reduction relic, so a 1-damage
                // hit reduced to 0 does not spend it.
                remainingDamage = 0;
            }

            if (remainingDamage > 0)
            {
                // Health drops by the truncated amount, e.g. 4.6 removes 4, while the damage
                // return below uses the untruncated 4.6.
                _playerHealth.Subtract((int)remainingDamage);
                // Runs after the subtraction, so its alive check already sees this hit.
                AttemptDamageReturn(remainingDamage);
                DisplayFloatingDamageText(remainingDamage);
                _sfxSource.PlayOneShot(_playerSfx.PlayerHitSfx);
            }
            else
            {
                DisplayFloatingMissText(remainingDamage);
                _sfxSource.PlayOneShot(_playerSfx.PlayerDodgeSfx);
            }

            // Runs on both hit and miss, so the bar and the death check stay current.
            CheckForDeathAndUpdateBar();
        }

        private void AttemptDamageReturn(float damage)
        {
            if (_playerHealth.Value > 0 && _relicManager.AttemptUseRelic(Relics.RelicEffect.DAMAGE_RETURN))
            {
                // Sends a fraction of the damage taken to every enemy through a static event; if
                // no handler is attached, nothing happens.
                Enemies.Enemy.OnAllEnemiesDamaged?.Invoke(damage * Relics.RelicManager.DAMAGE_RETURN_MODIFIER);
            }
        }

        /// <summary>
        /// Skips immunity and every relic and subtracts the full float. The display flag hides only
        /// the hit text and sound; zero or negative damage still shows the miss text.
        /// </summary>
        public void DealUnblockableDamage(float damage, bool displayFloatingDamageText = true)
        {
            if (damage > 0)
            {
                _playerHealth.Subtract(damage);

                if (displayFloatingDamageText)
                {
                    DisplayFloatingDamageText(damage);
                    _sfxSource.PlayOneShot(_playerSfx.PlayerHitSfx);
                }
            }
            else
            {
                DisplayFloatingMissText(damage);
                _sfxSource.PlayOneShot(_playerSfx.PlayerDodgeSfx);
            }

            CheckForDeathAndUpdateBar();
        }

        public void CheckForDeathAndUpdateBar()
        {
            // Death path: empty bar, game-over object, boss streak cleared if the boss was never
            // reached, final text, dead animation, stats update, save deletion request, then
            // OnHealthDepleted for other listeners.
            if (_playerHealth.Value <= 0)
            {
                _barScript.UpdateSize(0);
                GameOverObj.SetActive(true);

                if (!StaticGameData.hasReachedBoss)
                {
                    PlayerPrefs.SetInt(GameInit.BOSS_STREAK_PREF_STRING, 0);
                }

                _healthText.text = _playerHealth.Value + "/" + _maxPlayerHealth.Value;
                GetComponent<Animator>().SetBool(Dead, true);
                SteamStatsManager.Instance?.StateChanged(StateChange.DIED);
                SaveManager.RequestDelete();
                OnHealthDepleted.Invoke();
            }
            else
            {
                // At full health the vignette target is left unchanged; Heal recomputes it after
                // each heal.
                if (_playerHealth.Value < _maxPlayerHealth.Value)
                {
                    UpdateNextVignetteTarget();
                }

                UpdateHealthBar();
            }
        }

        private void UpdateNextVignetteTarget()
        {
            // E.g. 30 of 100 health gives 0.9 − 0.3 = 0.6 and a target of 0.6 × 0.42 = 0.252; at
            // 90 percent health or more the target is 0.
            float vignetteModifier = Mathf.Max(0.0f, 0.9f - (_playerHealth.Value / _maxPlayerHealth.Value));
            _nextVignetteTarget = Mathf.Lerp(0.0f, _maxVignetteIntensity, vignetteModifier);
        }

        private void PlayerHealthChanged(float newVal, float oldVal)
        {
            // Any health change, from any source, refreshes the relics whose effect depends on
            // health.
            _relicManager.UpdateHealthDependentRelics();
        }

        private void MaxHealthChanged(float newVal, float oldVal)
        {
            // A max-health change only redraws the bar; the vignette target waits for the next
            // damage or heal.
            UpdateHealthBar();
        }

        private void UpdateHealthBar()
        {
            _barScript.UpdateSize(_playerHealth.Value / _maxPlayerHealth.Value);
            _healthText.text = _playerHealth.Value + "/" + _maxPlayerHealth.Value;
        }

        public void HealEndOfBattleAmount() => Heal(endOfBattleHealAmount);

        /// <summary>
        /// Heals only the missing amount, and does nothing at full health.
        /// </summary>
        public void HealToFull()
        {
            if (_maxPlayerHealth.Value > _playerHealth.Value)
            {
                Heal(_maxPlayerHealth.Value - _playerHealth.Value);
            }
        }

        public void ExternalHeal(float amount) => Heal(amount);

        /// <summary>
        /// Clamps the heal to missing health and returns the amount actually healed, e.g. 10
        /// requested at 95 of 100 heals 5. At full health, with a non-positive amount, or once
        /// dead, it returns 0 with no feedback.
        /// </summary>
        public float Heal(float amount)
        {
            var healAmount = Mathf.Min(amount, _maxPlayerHealth.Value - _playerHealth.Value);

            if (healAmount <= 0 || _playerHealth.Value <= 0)
            {
                return 0;
            }
            
            // Listeners get the clamped amount before health changes.
            OnPlayerHealed?.Invoke(healAmount);

            if (amount > HealAnimThreshold)
            {
                HealParticleAnim.SetActive(true);
            }

            var tm = Instantiate(_damageFloatingTextPrefab, _damageFloatingTextStartPos.position, Quaternion.identity,
                _playerCanvas.transform).GetComponent<FloatingText>();
            tm.transform.position += new Vector3(Random.Range(-_floatingTextOffset, _floatingTextOffset), -_floatingTextOffset, _floatingTextOffset);
            tm.SetColor(_healColor);
            tm.Activate(((int)healAmount).ToString(), true);
            // Added after the text is spawned; the onValueChanged handler then refreshes relics,
            // and the bar is redrawn below.
            _playerHealth.Add(healAmount);

            UpdateNextVignetteTarget();
            UpdateHealthBar();

            return healAmount;
        }

        private void HandleRelicAdded(Relics.Relic relic)
        {
            // Only the three max-health relic effects reach the call below.
            if (relic.effect == Relics.RelicEffect.MAX_HEALTH_SMALL || relic.effect == Relics.RelicEffect.MAX_HEALTH_MEDIUM ||
                relic.effect == Relics.RelicEffect.MAX_HEALTH_LARGE)
            {
                //Heal 0 in case the max health was increased so we'll update our bar.
                Heal(0);
            }
        }

        /// <summary>
        /// Called on each deck shuffle; the first shuffle is only counted, and each later one heals
        /// a fixed amount if the relic is used.
        /// </summary>
        private void CheckForRelicOnReload(int deckSize)
        {
            //If this is our first reload, skip. We know what's in our pouch.
            if (_reloadCount > 0 && _relicManager.AttemptUseRelic(Relics.RelicEffect.HEAL_ON_RELOAD))
            {
                Heal(Relics.RelicManager.HEAL_ON_RELOAD_AMOUNT);
            }

            _reloadCount++;
        }

        private void CheckForRelicOnReloadStart()
        {
            // Only marks immunity; the relic itself is spent in Damage when a hit arrives.
            if (_relicManager.RelicEffectActive(Relics.RelicEffect.NO_DAMAGE_ON_RELOAD))
            {
                _immuneFromReload = true;
            }
        }

        public void EndRelicImmunity()
        {
            _immuneFromReload = false;
        }

        /// <summary>
        /// Each destroyed peg, of any type, may heal 1 and may deal self-damage; the self-damage
        /// goes through Damage, so reload immunity and the reduction relics can lower it.
        /// </summary>
        private void HandlePegDestroyed(Peg.PegType type, Peg peg)
        {
            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.HEAL_ON_PEG_HITS))
            {
                Heal(1);
            }

            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.DOUBLE_DAMAGE_HURT_ON_PEG))
            {
                Damage(Relics.RelicManager.SKULL_WAND_SELF_DMG);
            }
        }

        /// <summary>
        /// Heals a relic-defined amount when a refresh potion is used and the relic is spent.
        /// </summary>
        private void CheckForRelicOnRefreshPotion()
        {
            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.HEAL_ON_REFRESH_POTION))
            {
                Heal(_relicManager.REFRESH_POTION_HEAL_AMOUNT);
            }
        }
    }
}

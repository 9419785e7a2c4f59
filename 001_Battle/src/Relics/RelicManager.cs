/*
 * Tracks which relics the player owns, draws new relics from per-rarity pools, and runs counters
 * for relics that fire every N uses or a limited number of times per battle. Reset copies the
 * common, rare and boss pools into working lists and clears owned state; AddRelic then removes a
 * relic from all pools, seeds its counters and applies immediate effects such as max-health gains.
 * AttemptUseRelic is the gate other code calls when a relic might trigger, and static delegates
 * broadcast adds, removals, uses and enable or disable changes. SaveRelicData and LoadRelicData
 * round-trip owned effects in acquisition order plus countdowns.
 */
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using ToolBox.Serialization;

namespace Relics {
    [CreateAssetMenu(fileName = "RelicManager", menuName = "Managers/RelicManager")]
    public class RelicManager : ScriptableObject {
        public static readonly float CHEST_RARE_CHANCE = 0.275f;
        public readonly float PEG_TO_BOMB_CHANCE = 0.07f;
        public const float BOMB_SPLASH_DISTANCE = 1.8f;
        public const float REFRESH_SPLASH_DISTANCE = 1.5f;
        public const float PEG_TO_BOMB_DAMAGE_REDUCTION = -15.0f;
        public const float BOMBS_RESPAWN_DAMAGE_REDUCTION = -15.0f;

        public const float HEAL_ON_RELOAD_AMOUNT = 6.0f;
        public const float ADDITIONAL_BOMB_DAMAGE = 10.0f;
        public const float ADDITIONAL_BOMB_DAMAGE2 = 20.0f;
        public readonly float REFRESH_POTION_HEAL_AMOUNT = 2.0f;
        /// <summary>
        /// Max-health gains for the three MAX_HEALTH relics: AddRelic adds the amount to both max
        /// and current health, for example 15 each for the small one, while RemoveRelic subtracts
        /// it from max health only.
        /// </summary>
        private const float MAX_HP_SMALL_AMOUNT = 15f;
        private const float MAX_HP_MEDIUM_AMOUNT = 25f;
        private const float MAX_HP_LARGE_AMOUNT = 50f;


        public const float INFLIGHT_DAMAGE_INTERVAL = 1.75f;

        public const float MATRYOSHKA_STRENGTH_REDUCTION = 2.0f;
        public readonly int MATRYOSHKA_MULTIBALL_LEVEL = 1;

        public const int BASIC_STONE_DAMAGE_BOOST = 1;
        public const int BASIC_STONE_CRIT_BOOST = 2;
        public const int SUPER_BOOTS_HEAL_AMOUNT = 1;

        public const float MAGNET_MIN_FORCE_THRESHOLD = 0.05f;
        public const float MAGNET_DISTANCE = 2.5f;
        public const float MAGNET_REGULAR_FORCE = 1.1f;
        public const float MAGNET_LONG_FORCE = 0.9f;
        public const float MAGNET_SPECIAL_PEG_FORCE = 6.25f;
        public const float MAGNET_FULL_STR_TIME = 4.0f;
        public const float MAGNET_WEAKENING_TIME = 8.0f;

        public const float ADDITIONAL_END_BATTLE_HEAL_PER_ORB = 0.01f;

        public const float DMG_ON_HEAL_MULT = 3.0f;

        public static float SKULL_WAND_SELF_DMG = 2.0f;
        public static float ECHO_CHAMBER_PERCENT = 0.1f;

        public static float LOW_HEALTH_DOUBLE_DAMAGE = 0.25f;

        public static float GUARANTEED_CRIT_HEALTH_PERCENT = 0.3f;

        public static float CRIT_STACK_DAMAGE_MOD = 1.3f;

        public static float ALL_ORBS_BUFF_DMG_REDUCTION = 2.0f;
        public static float ALL_ORBS_BUFF_CRIT_REDUCTION = 3f;
        public static int ALL_ORBS_BUFF_AMOUNT = 2;

        public static int ADDITIONAL_BOMB_AMOUNT = 3;
        public static readonly float RELOAD_DAMAGE = ADDITIONAL_BOMB_DAMAGE2;
        public static readonly float DAMAGE_RETURN_MODIFIER = 2.0f;

        public const float STRONG_SHOT_POWER = 2.0f;
        public const float WEAK_SHOT_POWER = 0.5f;

        /// <summary>
        /// Relics that fire on every Nth AttemptUseRelic call. With LIFESTEAL_PEG_HITS at 5,
        /// AddRelic stores 5, calls one to four leave 4, 3, 2, 1 and return false, and the fifth
        /// reaches 0, returns true and restores 5.
        /// </summary>
        public static readonly Dictionary<RelicEffect, int> relicCountdownValues = new Dictionary<RelicEffect, int> {
        {RelicEffect.APPLIES_HEALING_SLIME, 15},
        {RelicEffect.LIFESTEAL_PEG_HITS, 5},
        {RelicEffect.BOMB_FORCE_ALWAYS, 3},
        {RelicEffect.HEAL_ON_PEG_HITS, 12},
        {RelicEffect.DAMAGE_TARGETED_PEG_HITS, 2},
        {RelicEffect.DOUBLE_DAMAGE_HURT_ON_PEG, 15},
        {RelicEffect.SPAWN_BOMB_ON_PEG_HITS, 30},
        {RelicEffect.ALTERNATE_SHOT_POWER, 2},
    };
        /// <summary>
        /// Relics with a fixed number of uses per battle; AttemptUseRelic spends them and
        /// ResetBattleRelics refills them to these counts.
        /// </summary>
        public static readonly Dictionary<RelicEffect, int> relicUsesPerBattleCounts = new Dictionary<RelicEffect, int> {
        { RelicEffect.FREE_RELOAD, 1},
        { RelicEffect.PREVENT_FIRST_DAMAGE, 1},
        { RelicEffect.START_WITH_STR, 1}
    };
        /// <summary>
        /// Acquisition index for each owned effect, taken from _orderCounter; saved with the relic
        /// so LoadRelicData can re-add relics in the order they were gained.
        /// </summary>
        private Dictionary<RelicEffect, int> _orderOfRelicsObtained = new();
        #region Management Actions
        /// <summary>
        /// Every event below starts as an empty lambda, so calling Invoke without a null check
        /// still works when nobody has subscribed.
        /// </summary>
        public delegate void RelicManagement(Relic relic);
        public static RelicManagement OnRelicsReset = relic => { };
        public static RelicManagement OnRelicAdded = relic => { };
        public static RelicManagement OnRelicRemoved = relic => { };
        public static RelicManagement OnRelicUsed = relic => { };
        public static RelicManagement OnRelicEnabled = relic => { };
        public static RelicManagement OnRelicDisabled = relic => { };

        /// <summary>
        /// Raised with the count left after a countdown step that did not fire, and for each owned
        /// relic when countdowns are loaded.
        /// </summary>
        public delegate void CountdownRelicEvent(Relic relic, int remainingCountdown);
        public static CountdownRelicEvent OnCountdownDecremented = (relic, countdown) => { };
        #endregion

        #region References
        [Header("References")]
        [SerializeField] private DeckManager _deckManager;
        #endregion

        #region Relic Information
        [Header("Relic Information")]
        [Tooltip("These will be included when initialized in a debug build.")][SerializeField]
        private RelicSet _debugRelics;
        [SerializeField] private RelicSet _commonRelicPool;

        /// <summary>
        /// Working copies of the pools that shrink as relics are gained; they are not serialized,
        /// so they stay null until Reset fills them.
        /// </summary>
        [System.NonSerialized] private List<Relic> _availableCommonRelics;

        [SerializeField] private RelicSet _rareRelicPool;
        [System.NonSerialized] private List<Relic> _availableRareRelics;

        [SerializeField] private RelicSet _bossRelicPool;
        [System.NonSerialized] private List<Relic> _availableBossRelics;
        /// <summary>
        /// Searched only by LoadRelicData when matching saved effects; the draw methods never pick
        /// from it.
        /// </summary>
        [SerializeField] private RelicSet _rareScenarioRelics;
        /// <summary>
        /// Returned alone by GetMultipleRelicsOfRarity when the common pool is empty.
        /// </summary>
        public Relic consolationPrize;
        #endregion

        #region Modifiable Stats
        [Header("Modifiable Stats")]
        [SerializeField] private FloatVariable _playerHealth;
        [SerializeField] private FloatVariable _maxPlayerHealth;
        #endregion

        /// <summary>
        /// Owned relics keyed by effect, so only one relic per effect can be held; relics whose
        /// effect is NONE are never stored. Null until Reset runs.
        /// </summary>
        private Dictionary<RelicEffect, Relic> _ownedRelics;
        /// <summary>
        /// Steps left before each countdown relic fires next.
        /// </summary>
        private Dictionary<RelicEffect, int> _relicRemainingCountdowns;
        /// <summary>
        /// Uses left this battle for each per-battle relic.
        /// </summary>
        private Dictionary<RelicEffect, int> _relicRemainingUsesPerBattle;
        private int _orderCounter;

        /// <summary>
        /// Starts a fresh state: clears owned relics, counters and acquisition order, then copies
        /// the three pool assets into new working lists, so later AddRelic calls shrink only the
        /// copies.
        /// </summary>
        public void Reset() {
            _ownedRelics = new Dictionary<RelicEffect, Relic>();
            _relicRemainingCountdowns = new Dictionary<RelicEffect, int>();
            _relicRemainingUsesPerBattle = new Dictionary<RelicEffect, int>();
            _orderOfRelicsObtained.Clear();
            _orderCounter = 0;

            // Listeners receive null here, so an OnRelicsReset handler must not read its argument.
            OnRelicsReset.Invoke(null);

            _availableCommonRelics = new List<Relic>(_commonRelicPool.relics);
            _availableRareRelics = new List<Relic>(_rareRelicPool.relics);
            _availableBossRelics = new List<Relic>(_bossRelicPool.relics);

            // Debug relics are added only after the working lists exist, because AddRelic removes
            // each relic from them; _ownedRelics is already set, so AddRelic does not call Reset
            // again.
            if (_debugRelics != null && Debug.isDebugBuild) {
                foreach (Relic relic in _debugRelics.relics) {
                    AddRelic(relic);
                }
            }
        }

        /// <summary>
        /// Draws with fallback on: an empty common pool falls to rare, an empty rare pool to
        /// common, and an empty boss pool to rare then common; when every step is empty, or the
        /// rarity is unknown, the result is null.
        /// </summary>
        public Relic GetRelicOfRarity(RelicRarity rarity) {
            switch (rarity) {
                case RelicRarity.COMMON:
                    return GetCommonRelic(true);
                case RelicRarity.RARE:
                    return GetRareRelic(true);
                case RelicRarity.BOSS:
                    return GetBossRelic(true);
                default:
                    return null;
            }
        }

        /// <summary>
        /// In debug builds only, calls Reset when the given list is null or empty and nothing is
        /// owned, so draws work without a normal start; elsewhere Reset must already have run
        /// before any draw.
        /// </summary>
        private void CheckForDebugReset(List<Relic> listToCheck) {
            if (Debug.isDebugBuild && (listToCheck == null || listToCheck.Count == 0) && (_ownedRelics == null || _ownedRelics.Count == 0)) {
                Debug.LogWarning("Warning: Relic Manager Resetting/Initing itself for debug!");
                Reset();
            }
        }

        /// <summary>
        /// Returns a random pool entry without removing it, so repeated calls can give the same
        /// relic until AddRelic takes it out. The fallback asks GetRareRelic without fallback,
        /// which keeps the two methods from calling each other forever.
        /// </summary>
        public Relic GetCommonRelic(bool fallback = false) {
            CheckForDebugReset(_availableCommonRelics);

            if (_availableCommonRelics.Count > 0) {
                int index = Random.Range(0, _availableCommonRelics.Count);
                return _availableCommonRelics[index];
            } else if (fallback) {
                return GetRareRelic();
            } else {
                return null;
            }
        }

        /// <summary>
        /// Mirrors GetCommonRelic: a random rare entry, or with fallback one common draw that
        /// itself has no fallback.
        /// </summary>
        public Relic GetRareRelic(bool fallback = false) {
            CheckForDebugReset(_availableRareRelics);

            if (_availableRareRelics.Count > 0) {
                int index = Random.Range(0, _availableRareRelics.Count);
                return _availableRareRelics[index];
            } else if (fallback) {
                return GetCommonRelic();
            } else {
                return null;
            }
        }

        /// <summary>
        /// Falls back to GetRareRelic with fallback on, so an empty boss pool can still end in a
        /// common relic.
        /// </summary>
        public Relic GetBossRelic(bool fallback = false) {
            CheckForDebugReset(_availableBossRelics);

            if (_availableBossRelics.Count > 0) {
                int index = Random.Range(0, _availableBossRelics.Count);
                return _availableBossRelics[index];
            } else if (fallback) {
                return GetRareRelic(true);
            } else {
                return null;
            }
        }

        /// <summary>
        /// Publishes ownership of two effects as DialogueLua variables so dialogue scripts can
        /// branch on them.
        /// </summary>
        public void PopulateDialogueOwnedRelics() {
            //Currently Garden Gloves and Ingot only.
            DialogueLua.SetVariable("garden_gloves",
                                 RelicEffectActive(RelicEffect.DAMAGE_BONUS_PLANT_FLAT));
            DialogueLua.SetVariable("infernal_ingot",
                                 RelicEffectActive(RelicEffect.LIFESTEAL_PEG_HITS));
        }

        /// <summary>
        /// Draws up to number distinct relics of one rarity. Only the common list is checked for a
        /// debug reset, whatever rarity is asked.
        /// </summary>
        public Relic[] GetMultipleRelicsOfRarity(int number, RelicRarity rarity, bool fallback = true) {
            CheckForDebugReset(_availableCommonRelics);

            List<Relic> relics = new();
            List<Relic> relicsOfRarity;
            switch (rarity) {
                case RelicRarity.COMMON:
                    relicsOfRarity = _availableCommonRelics;
                    break;
                case RelicRarity.RARE:
                    relicsOfRarity = _availableRareRelics;
                    break;
                default:
                    relicsOfRarity = _availableBossRelics;
                    break;

            }

            // A pool holding exactly the asked number is returned whole and in pool order without
            // random picks; this also turns a request for 0 from an empty pool into an empty
            // array.
            if (relicsOfRarity.Count == number) {
                return relicsOfRarity.ToArray();
            } else if (rarity == RelicRarity.COMMON && relicsOfRarity.Count == 0) {
                return new Relic[] { consolationPrize };
            }

            // A short pool is topped up from the rarity one lower by enum value; for example 1
            // rare left with 3 asked gives that rare plus 2 from the next lower rarity. A short
            // common pool has nothing lower and gives what is left.
            if (relicsOfRarity.Count < number && fallback) {
                List<Relic> relicsWithFallback = relicsOfRarity.ToList();
                if (rarity > RelicRarity.COMMON) relicsWithFallback.AddRange(GetMultipleRelicsOfRarity(number - relicsOfRarity.Count, (RelicRarity)((int)rarity - 1)));

                return relicsWithFallback.ToArray();
            } else {
                // Reached when the pool holds more than asked, or fewer with fallback off, which
                // gives what is left.
                while (relics.Count < Mathf.Min(number, relicsOfRarity.Count)) {
                    Relic relic = relicsOfRarity[Random.Range(0, relicsOfRarity.Count)];
                    if (!relics.Contains(relic))
                        relics.Add(relic);
                }

                return relics.ToArray();
            }
        }

        /// <summary>
        /// Gains a relic: initializes lazily on first use, records its acquisition order, seeds its
        /// countdown or per-battle count at full value, removes it from every working pool since it
        /// could sit in any of them, applies immediate effects, then raises OnRelicAdded. A relic
        /// whose effect is NONE skips all bookkeeping but still raises the event.
        /// </summary>
        public void AddRelic(Relic relic) {
            if (_ownedRelics == null) {
                Reset();
            }

            if (relic.effect != RelicEffect.NONE) {
                // A second relic with an owned effect is rejected before any state changes and
                // without raising OnRelicAdded.
                if (_ownedRelics.ContainsKey(relic.effect)) {
                    Debug.LogWarning($"RelicManager::AddRelic():{relic.effect} already exists in _ownedRelics, most likely because of debug relic data. Skipping...");
                    return;
                }

                _ownedRelics.Add(relic.effect, relic);
                _orderOfRelicsObtained.Add(relic.effect, _orderCounter);
                _orderCounter++;

                if (relicCountdownValues.ContainsKey(relic.effect)) {
                    _relicRemainingCountdowns[relic.effect] = relicCountdownValues[relic.effect];
                }

                if (relicUsesPerBattleCounts.ContainsKey(relic.effect)) {
                    _relicRemainingUsesPerBattle[relic.effect] = relicUsesPerBattleCounts[relic.effect];
                }

                _availableCommonRelics.Remove(relic);
                _availableRareRelics.Remove(relic);
                _availableBossRelics.Remove(relic);

                // Immediate effects: max-health relics raise max and current health by the same
                // amount, and ADD_ORBS_AND_UPGRADE hands the relic to the deck manager.
                switch (relic.effect) {
                    case RelicEffect.MAX_HEALTH_SMALL:
                        _maxPlayerHealth.Add(MAX_HP_SMALL_AMOUNT);
                        _playerHealth.Add(MAX_HP_SMALL_AMOUNT);
                        break;
                    case RelicEffect.MAX_HEALTH_MEDIUM:
                        _maxPlayerHealth.Add(MAX_HP_MEDIUM_AMOUNT);
                        _playerHealth.Add(MAX_HP_MEDIUM_AMOUNT);
                        break;
                    case RelicEffect.MAX_HEALTH_LARGE:
                        _maxPlayerHealth.Add(MAX_HP_LARGE_AMOUNT);
                        _playerHealth.Add(MAX_HP_LARGE_AMOUNT);
                        break;
                    case RelicEffect.ADD_ORBS_AND_UPGRADE:
                        _deckManager.RelicModifyDeck(relic);
                        break;
                }
            }

            OnRelicAdded.Invoke(relic);
        }

        /// <summary>
        /// Refills every per-battle count, including effects not owned, and raises OnRelicEnabled
        /// only for owned ones. Reset must have run, since both dictionaries are read directly.
        /// </summary>
        public void ResetBattleRelics() {
            foreach (RelicEffect effect in relicUsesPerBattleCounts.Keys) {
                _relicRemainingUsesPerBattle[effect] = relicUsesPerBattleCounts[effect];
                if (_ownedRelics.ContainsKey(effect)) {
                    OnRelicEnabled?.Invoke(_ownedRelics[effect]);
                }
            }
        }

        /// <summary>
        /// Returns -1 when no per-battle count is stored for the effect; after ResetBattleRelics
        /// all three per-battle effects have entries, owned or not.
        /// </summary>
        public int RemainingUsesPerBattle(RelicEffect effect) {
            if (_relicRemainingUsesPerBattle.ContainsKey(effect)) {
                return _relicRemainingUsesPerBattle[effect];
            }
            return -1;
        }

        /// <summary>
        /// Compares current over max health with two thresholds and raises enable or disable on
        /// every call, not only on change. For example 28 of 100 is 0.28: the guaranteed-crit
        /// relic, at 0.3, is enabled while the damage relic, at 0.25, is disabled; 25 of 100
        /// enables both because the checks use &lt;=.
        /// </summary>
        public void UpdateHealthDependentRelics() {
            float healthPercent = _playerHealth.Value / _maxPlayerHealth.Value;

            if (_ownedRelics.ContainsKey(RelicEffect.LOW_HEALTH_GUARANTEED_CRIT)) {
                if (healthPercent <= GUARANTEED_CRIT_HEALTH_PERCENT) {
                    OnRelicEnabled?.Invoke(_ownedRelics[RelicEffect.LOW_HEALTH_GUARANTEED_CRIT]);
                } else {
                    OnRelicDisabled?.Invoke(_ownedRelics[RelicEffect.LOW_HEALTH_GUARANTEED_CRIT]);
                }
            }

            if (_ownedRelics.ContainsKey(RelicEffect.LOW_HEALTH_INCREASED_DAMAGE)) {
                if (healthPercent <= LOW_HEALTH_DOUBLE_DAMAGE) {
                    OnRelicEnabled?.Invoke(_ownedRelics[RelicEffect.LOW_HEALTH_INCREASED_DAMAGE]);
                } else {
                    OnRelicDisabled?.Invoke(_ownedRelics[RelicEffect.LOW_HEALTH_INCREASED_DAMAGE]);
                }
            }
        }

        /// <summary>
        /// Raises OnRelicEnabled or OnRelicDisabled for the confusion relic on every call,
        /// following the flag passed in.
        /// </summary>
        public void UpdateStatusDependentRelics(bool negativeStatusEffectActive) {
            if (_ownedRelics.ContainsKey(RelicEffect.CONFUSION_RELIC)) {
                if (negativeStatusEffectActive) {
                    OnRelicEnabled?.Invoke(_ownedRelics[RelicEffect.CONFUSION_RELIC]);
                } else {
                    OnRelicDisabled?.Invoke(_ownedRelics[RelicEffect.CONFUSION_RELIC]);
                }
            }
        }

        /// <summary>
        /// Load-time counterpart of AddRelic: same ownership and pool bookkeeping and the same
        /// duplicate rule, but it seeds no counters and applies no max-health or deck change.
        /// </summary>
        private void LoadRelicFromSaveFile(Relic relic) {
            if (_ownedRelics == null) {
                Reset();
            }

            if (relic.effect != RelicEffect.NONE) {
                if (_ownedRelics.ContainsKey(relic.effect)) {
                    Debug.LogWarning($"RelicManager::AddRelic():{relic.effect} already exists in _ownedRelics, most likely because of debug relic data. Skipping...");
                    return;
                }

                _ownedRelics.Add(relic.effect, relic);
                _orderOfRelicsObtained.Add(relic.effect, _orderCounter);
                _orderCounter++;

                _availableCommonRelics.Remove(relic);
                _availableRareRelics.Remove(relic);
                _availableBossRelics.Remove(relic);
            }

            OnRelicAdded.Invoke(relic);
        }

        /// <summary>
        /// Each saved entry leaves the effect's remaining count at the saved value, even for an
        /// effect not owned; owned effects also raise OnCountdownDecremented with that value so
        /// listeners see it.
        /// </summary>
        private void LoadRelicCountdownsFromSaveFile(RelicCountdownStatus[] countdowns) {
            foreach (RelicCountdownStatus status in countdowns) {
                RelicEffect effect = (RelicEffect)status.RelicEffect;
                if (relicCountdownValues.ContainsKey(effect)) {
                    _relicRemainingCountdowns[effect] = relicCountdownValues[effect];
                }
                _relicRemainingCountdowns[effect] = status.RelicCountdown;

                if(_ownedRelics.ContainsKey(effect)) {
                    OnCountdownDecremented?.Invoke(_ownedRelics[effect], status.RelicCountdown);
                }
            }
        }

        /// <summary>
        /// Drops an owned relic and raises OnRelicRemoved before undoing max-health gains, which
        /// lowers max health only. The relic is not returned to any pool and its stored counters
        /// stay. An effect that is not owned changes nothing.
        /// </summary>
        public void RemoveRelic(RelicEffect effect) {
            if (_ownedRelics.ContainsKey(effect)) {
                Relic relic = _ownedRelics[effect];
                _ownedRelics.Remove(effect);
                _orderOfRelicsObtained.Remove(effect);

                OnRelicRemoved.Invoke(relic);

                switch (relic.effect) {
                    case RelicEffect.MAX_HEALTH_SMALL:
                        _maxPlayerHealth.Subtract(MAX_HP_SMALL_AMOUNT);
                        _playerHealth.Add(0);
                        break;
                    case RelicEffect.MAX_HEALTH_MEDIUM:
                        _maxPlayerHealth.Subtract(MAX_HP_MEDIUM_AMOUNT);
                        _playerHealth.Add(0);
                        break;
                    case RelicEffect.MAX_HEALTH_LARGE:
                        _maxPlayerHealth.Subtract(MAX_HP_LARGE_AMOUNT);
                        _playerHealth.Add(0);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns false before Reset has run instead of reading a null dictionary.
        /// </summary>
        public bool RelicEffectActive(RelicEffect effect) {
            return _ownedRelics != null && _ownedRelics.ContainsKey(effect);
        }

        /// <summary>
        /// The owned relic with this effect, or null when none is owned.
        /// </summary>
        public Relic GetFirstRelicWithEffect(RelicEffect effect) {
            if (_ownedRelics != null && _ownedRelics.TryGetValue(effect, out Relic relic)) {
                return relic;
            }
            return null;
        }

        /// <summary>
        /// Asks whether an owned relic fires now, in one of three ways: countdown relics fire on
        /// every Nth call, per-battle relics fire while uses remain, and all other owned relics
        /// fire every time. Firing raises OnRelicUsed; an effect that is not owned returns false.
        /// </summary>
        public bool AttemptUseRelic(RelicEffect effect) {
            if (_ownedRelics == null) {
                Reset();
            }

            if (_ownedRelics.ContainsKey(effect)) {
                if (relicCountdownValues.ContainsKey(effect)) {
                    // A missing stored count is treated as full, for example for a relic loaded
                    // from a save with no countdown entry.
                    int currentRemainingCounts = _relicRemainingCountdowns.ContainsKey(effect) ? _relicRemainingCountdowns[effect] : relicCountdownValues[effect];

                    currentRemainingCounts--;

                    // On reaching 0 the countdown restarts at its full value, so the next firing
                    // needs another full cycle.
                    if (currentRemainingCounts <= 0) {
                        OnRelicUsed?.Invoke(_ownedRelics[effect]);
                        _relicRemainingCountdowns[effect] = relicCountdownValues[effect];
                        return true;
                    } else {
                        _relicRemainingCountdowns[effect] = currentRemainingCounts;
                        OnCountdownDecremented(_ownedRelics[effect], currentRemainingCounts);
                        return false;
                    }

                } else if (relicUsesPerBattleCounts.ContainsKey(effect)) {
                    // With FREE_RELOAD at 1: the first call goes 1 to 0, fires, stores 0 and
                    // raises OnRelicDisabled; a later call goes 0 to -1 and returns false without
                    // storing, so the count stays 0 until ResetBattleRelics.
                    int currentRemainingCounts = _relicRemainingUsesPerBattle.ContainsKey(effect) ? _relicRemainingUsesPerBattle[effect] : relicUsesPerBattleCounts[effect];

                    currentRemainingCounts--;

                    if (currentRemainingCounts >= 0) {
                        OnRelicUsed?.Invoke(_ownedRelics[effect]);
                        _relicRemainingUsesPerBattle[effect] = currentRemainingCounts;
                        if (currentRemainingCounts == 0) {
                            OnRelicDisabled?.Invoke(_ownedRelics[effect]);
                        }
                        return true;
                    } else {
                        return false;
                    }
                } else {
                    Relic relic = _ownedRelics[effect];
                    OnRelicUsed.Invoke(relic);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches only the working pools in common, rare, boss order, so a relic already owned
        /// has left them and yields null with a warning. Union keeps the first of any repeated
        /// relic.
        /// </summary>
        public Relic GetRelicForEffect(RelicEffect effect) {
            if (_availableCommonRelics == null || _availableRareRelics == null || _availableBossRelics == null) {
                Reset();
            }

            List<Relic> allRelics = _availableCommonRelics.Union(_availableRareRelics).Union(_availableBossRelics).ToList();

            foreach (Relic relic in allRelics) {
                if (effect == relic.effect) {
                    return relic;
                }
            }

            Debug.LogWarning($"RelicManager::GetRelicForEffect(): Relic for effect {effect} not found.");
            return null;
        }

        /// <summary>
        /// Saves each owned effect as an int with its acquisition index, plus all countdowns;
        /// per-battle uses are not written. Nothing is saved before Reset has run.
        /// </summary>
        public void SaveRelicData() {
            if (_ownedRelics == null) {
                Debug.LogWarning($"SaveRelicData(): Owned Relics is null. This shouldn't happen when requesting a save. Skipping save...");
                return;
            }

            List<RelicSaveObject> relicSaveObjects = new();
            foreach (RelicEffect effect in _ownedRelics.Keys) {
                RelicSaveObject saveObj = new((int)effect, _orderOfRelicsObtained[effect]);
                relicSaveObjects.Add(saveObj);
            }

            List<RelicCountdownStatus> countdowns = CreateRelicCountdownsForSave();

            RelicManagerSaveData data = new(relicSaveObjects.ToArray(), countdowns.ToArray());
            data.Save();
        }

        /// <summary>
        /// Restores a save on top of the current state without calling Reset: saved effects are
        /// sorted by acquisition index and each is matched against all four pool assets, scenario
        /// relics included, then countdowns are applied. Missing save data leaves everything as it
        /// is.
        /// </summary>
        public void LoadRelicData() {
            RelicManagerSaveData data = (RelicManagerSaveData)DataSerializer.Load<SaveObjectData>(RelicManagerSaveData.KEY);
            if (data != null) {
                List<RelicSaveObject> loadedRelics = data.Relics.OrderBy(x => x.OrderOfAcquisition).ToList();

                RelicSet[] relicPools = new RelicSet[] {
                    _commonRelicPool,
                    _rareRelicPool,
                    _bossRelicPool,
                    _rareScenarioRelics
                };

                for (int i = 0; i < loadedRelics.Count; i++) {
                    foreach (RelicSet set in relicPools) {
                        // An effect present in more than one set is loaded once, since the
                        // duplicate check in LoadRelicFromSaveFile skips later matches. Each
                        // loaded relic gets a fresh index from _orderCounter, so the saved order
                        // is kept but not the saved numbers.
                        foreach (Relic relic in set.relics) {
                            if (relic.effect == (RelicEffect)loadedRelics[i].RelicEffect) {
                                LoadRelicFromSaveFile(relic);
                            }
                        }
                    }
                }

                LoadRelicCountdownsFromSaveFile(data.RelicCountdowns);
            }
        }

        /// <summary>
        /// Scales the 0.01 per-orb fraction by 100 and floors the result, giving about one point
        /// per orb in the deck.
        /// </summary>
        public static int GetDeckSizeHealValue() {
            return Mathf.FloorToInt(DeckManager.DeckSize * ADDITIONAL_END_BATTLE_HEAL_PER_ORB * 100);
        }

        /// <summary>
        /// Only countdown entries are written, each keyed by its effect cast to int.
        /// </summary>
        private List<RelicCountdownStatus> CreateRelicCountdownsForSave() {
            List<RelicCountdownStatus> countdowns = new();

            foreach (KeyValuePair<RelicEffect, int> kvp in _relicRemainingCountdowns) {
                RelicCountdownStatus status = new((int)kvp.Key, kvp.Value);
                countdowns.Add(status);
            }

            return countdowns;
        }
        #region Save Class

        /// <summary>
        /// Save record stored under KEY and read back by LoadRelicData through DataSerializer.
        /// </summary>
        private class RelicManagerSaveData : SaveObjectData {
            public static readonly string KEY = "RelicManager";
            public override string Name => KEY;

            [SerializeField] private RelicSaveObject[] _relics;
            public RelicSaveObject[] Relics => _relics;

            [SerializeField] private RelicCountdownStatus[] _relicCountdowns;
            public RelicCountdownStatus[] RelicCountdowns => _relicCountdowns;

            public RelicManagerSaveData(RelicSaveObject[] relics, RelicCountdownStatus[] relicCountdowns) : base(true) {
                _relics = relics;
                _relicCountdowns = relicCountdowns;
            }
        }

        /// <summary>
        /// One countdown entry: the effect as an int and the steps remaining.
        /// </summary>
        private class RelicCountdownStatus : ISerializable {
            public int RelicEffect;
            public int RelicCountdown;

            public RelicCountdownStatus(int relicId, int relicCountdown) {
                RelicEffect = relicId;
                RelicCountdown = relicCountdown;
            }
        }

        /// <summary>
        /// One owned effect as an int with the index at which it was gained.
        /// </summary>
        private class RelicSaveObject : ISerializable {
            public int RelicEffect;
            public int OrderOfAcquisition;

            public RelicSaveObject(int relicEffect, int orderOfAcquisition) {
                RelicEffect = relicEffect;
                OrderOfAcquisition = orderOfAcquisition;
            }
        }
        #endregion
    }
}

using System.Collections.Generic;
using System.Linq;
using Relics;
using UnityEngine;

namespace Battle.StatusEffects
{
    /// <summary>
    /// Controls the status effects on the player, including applying them, tracking them, and resolving them.
    /// </summary>
    public class PlayerStatusEffectController : MonoBehaviour
    {
        #region Events
        /// <summary>
        /// Any subscriber can raise this static event; every enabled controller then applies the
        /// same batch to its own player.
        /// </summary>
        public delegate void AddStatusEffects(StatusEffect[] statusEffects);
        public static AddStatusEffects OnStatusEffectsAdded;
        #endregion
        #region Fields
        private List<StatusEffect> _statusEffects;
        private BattleController _battleController;
        private StatusEffectIconManager _statusEffectUI;
        private PegManager _pegManager;
        private RelicManager _relicManager;
        
        private StatusEffectType[] _negativeStatusEffects =
        {
            StatusEffectType.Blind, StatusEffectType.Confusion, StatusEffectType.Stunned
        };
        #endregion
        #region MonoBehaviour Methods
        private void OnEnable()
        {
            // Subscribed only while enabled, so effects broadcast while the object is disabled are
            // dropped rather than queued.
            OnStatusEffectsAdded += ApplyStatusEffects;
        }
        private void OnDisable()
        {
            OnStatusEffectsAdded -= ApplyStatusEffects;
        }
        
        #endregion
        #region Public Methods
        public void Init(BattleController battleController, RelicManager relicManager, StatusEffectData statusEffectData, PegManager pegManager)
        {
            // Init must run before any effect is applied, since the list and the other references
            // are only created here.
            _statusEffects = new List<StatusEffect>();
            _statusEffectUI = GetComponentInChildren<StatusEffectIconManager>();
            if(_statusEffectUI != null)
                _statusEffectUI.EffectData = statusEffectData;
            
            _battleController = battleController;
            _pegManager = pegManager;
            _relicManager = relicManager;

            // This effect goes through the normal stacking path, so it adds to any Strength
            // already present.
            if (_relicManager.AttemptUseRelic(RelicEffect.START_WITH_STR))
            {
                ApplyStatusEffect(new StatusEffect(StatusEffectType.Strength, 1));
            }
        }

        private void Start()
        {
            // This relies on Init having already set _relicManager; if Start runs first the field
            // is still null.
            if (_relicManager.AttemptUseRelic(RelicEffect.CONFUSION_RELIC))
            {
                ApplyStatusEffect(new StatusEffect(StatusEffectType.Confusion, 4));
            }
        }

        /// <summary>
        /// Given an array of status effects, will apply them (or adjust their intensity, if already present) to the player.
        /// </summary>
        /// <param name="statusEffects">An array of status effects to add</param>
        public void ApplyStatusEffects(StatusEffect[] statusEffects)
        {
            foreach (StatusEffect effect in statusEffects)
            {
                ApplyStatusEffect(effect);
            }
        }

        /// <summary>
        /// Adds a new status effect to the player. If the status is already present, adds the given intensity to the
        /// existing status.
        /// </summary>
        /// <param name="statusEffect">The status effect to add</param>
        public void ApplyStatusEffect(StatusEffect statusEffect)
        {
            // The None placeholder (the constructor default) is ignored and never stored.
            if (statusEffect.EffectType == StatusEffectType.None)
            {
                return;
            }

            switch (statusEffect.EffectType)
            {
                // Slimed and Webbed are never stored on the player; their intensity becomes the
                // amount passed to the peg manager.
                case StatusEffectType.Slimed:
                    _pegManager.ApplyEnemySlimeToPegs(Peg.SlimeType.Slow, statusEffect.Intensity);
                    break;
                case StatusEffectType.Webbed:
                    _pegManager.ApplyEnemySlimeToPegs(Peg.SlimeType.Web, statusEffect.Intensity);
                    break;
                default:
                {
                    foreach (StatusEffect effect in _statusEffects)
                    {
                        // At most one entry per type is kept: a repeat adds its intensity to the
                        // stored entry and is not stored itself. For example, Strength 1 followed
                        // by Strength 2 leaves one Strength 3.
                        if (effect.EffectType == statusEffect.EffectType)
                        {
                            // A negative intensity can lower the total to zero or below, but the
                            // entry stays until ResolveStatusEffects removes it.
                            effect.Intensity += statusEffect.Intensity;
                            // Unlike ResolveStatusEffects, this assumes an icon manager was found
                            // in Init.
                            _statusEffectUI.UpdateStatusEffects(_statusEffects.ToArray());
                            UpdateRelicManagerOnStatus();
                            return;
                        }
                    }

                    _statusEffects.Add(new StatusEffect(statusEffect.EffectType, statusEffect.Intensity));
                    _statusEffectUI.UpdateStatusEffects(_statusEffects.ToArray());
                    UpdateRelicManagerOnStatus();
                    break;
                }
            }
        }

        /// <summary>
        /// Checks to see if the player has the given status effect.
        /// </summary>
        /// <param name="type">The type of status effect to check for</param>
        /// <returns>True if the effect was found</returns>
        public bool HasEffect(StatusEffectType type)
        {
            // An entry with zero or negative intensity counts as absent.
            return EffectStrength(type) > 0;
        }
        
        /// <summary>
        /// True only when a Blind, Confusion or Stunned entry has positive intensity.
        /// </summary>
        public bool HasNegativeStatusEffect()
        {
            foreach (StatusEffect effect in _statusEffects)
            {
                if (_negativeStatusEffects.Contains(effect.EffectType) && effect.Intensity > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the strength of a given status effect on the player.
        /// </summary>
        /// <param name="type">The type of effect to search for</param>
        /// <returns>If the effect is present, returns the strength of the effect. Otherwise, returns 0.</returns>
        public int EffectStrength(StatusEffectType type)
        {
            foreach (StatusEffect effect in _statusEffects)
            {
                if (type == effect.EffectType)
                {
                    return effect.Intensity;
                }
            }

            return 0;
        }

        /// <summary>
        /// At the end of the Peglin's turn, resolves perishable status effects by decrementing the intensity by 1.
        /// If the intensity of an effect reaches 0, it is removed.
        /// </summary>
        public void ResolveStatusEffects()
        {
            // Keep track of the effects to remove
            List<StatusEffect> effectsToRemove = new List<StatusEffect>();

            // Reduce the intensity of perishable effects
            foreach (StatusEffect effect in _statusEffects)
            {
                // Only Reflect, Stunned, Confusion and Thorned decay. Other effects, such as Strength,
                // keep their intensity until something else changes them.
                if (StatusEffect.IsStatusEffectPerishable(effect.EffectType))
                {
                    // The decrement happens before the check, so an effect at intensity 1 reaches
                    // 0 and is removed on this pass.
                    if (--effect.Intensity <= 0)
                    {
                        effectsToRemove.Add(effect);
                    }
                }
            }
            
            // Update the UI with the new intensities
            if(_statusEffectUI != null)
                _statusEffectUI.UpdateStatusEffects(_statusEffects.ToArray());
            // Remove the effects
            foreach (StatusEffect effect in effectsToRemove)
            {
                // Removal runs after the loop, because removing from a List while enumerating it
                // throws.
                _statusEffects.Remove(effect);
            }
            UpdateRelicManagerOnStatus();
        }
        #endregion

        #region Private / Helper Methods

        private void UpdateRelicManagerOnStatus()
        {
            // Runs after every stored change, so status-dependent relics see the negative-effect
            // state after the change.
            _relicManager.UpdateStatusDependentRelics(HasNegativeStatusEffect());
        }
        #endregion
    }

    #region Data Structures

    /// <summary>
    /// A data structure for a status effect. Status effects have a type, which represents, well, the effect
    /// the status has, as well as an intensity value that denotes the 'strength' of the effect.
    ///
    /// For example, a status effect of type 'Strength' with intensity 3 would provide +3 damage on attacks.
    /// </summary>
    [System.Serializable]
    public class StatusEffect
    {
        /// <summary>
        /// The type of effect
        /// </summary>
        public StatusEffectType EffectType;
        /// <summary>
        /// The amount of the effect applied. E.g. 3 would apply '3' worth of effect (damage, speed, etc)
        /// </summary>
        public int Intensity;

        /// <summary>
        /// Inits the status effect
        /// </summary>
        /// <param name="effectType">The type of status effect this represents</param>
        /// <param name="intensity">The intensity of the effect</param>
        public StatusEffect(StatusEffectType effectType = StatusEffectType.None, int intensity = 1)
        {
            EffectType = effectType;
            Intensity = intensity;
        }
        
        /// <summary>
        /// Returns if the status effect is perishable (i.e., it will decrement every turn and eventually be removed).
        /// </summary>
        /// <param name="type">Type of status effect to check for</param>
        /// <returns></returns>
        public static bool IsStatusEffectPerishable(StatusEffectType type)
        {
            // Perishable effects lose 1 intensity each time ResolveStatusEffects runs.
            if (type == StatusEffectType.Reflect || type == StatusEffectType.Stunned || type == StatusEffectType.Confusion || type == StatusEffectType.Thorned)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Returns if the status effect is ephemeral.
        /// </summary>
        /// <param name="type">Type of status effect to check for</param>
        /// <returns></returns>
        public static bool IsStatusEffectEphemeral(StatusEffectType type)
        {
            if (type == StatusEffectType.Blind || type == StatusEffectType.Slimed)
            {
                return true;
            }
            return false;
        }
    }
    #endregion
}

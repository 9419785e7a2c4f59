using System.Collections.Generic;
using Battle.Enemies;
using MoreMountains.Tools;
using UnityEngine;

namespace Battle.StatusEffects
{
    /// <summary>
    /// Class that is responsible for creating and managing the UI icons for each status effect attached to the player.
    /// </summary>
    public class StatusEffectIconManager : MonoBehaviour
    {
        [field: SerializeField] public StatusEffectData EffectData { get; set; }
        
        [SerializeField] private GameObject _statusEffectIconPrefab;
        
        /// <summary>
        /// Holds one icon per effect type, matching the player list's one-entry-per-type rule.
        /// </summary>
        private readonly Dictionary<StatusEffectType, StatusEffectIcon> _iconDictionary =
            new Dictionary<StatusEffectType, StatusEffectIcon>();

        private void Awake()
        {
            // Removes placeholder children from the prefab so that only icons created by this
            // class are shown.
            transform.MMDestroyAllChildren();
        }

        /// <summary>
        /// Given a set of status effects, updates them accordingly. Will add new icons for new status effects, update
        /// the intensity of the icon for existing status effects, and remove status effects that are no longer present.
        /// </summary>
        /// <param name="statusEffects">The status effects to update with</param>
        public void UpdateStatusEffects(StatusEffect[] statusEffects)
        {
            Enemy enemy = GetComponent<Enemy>();

            // Enemies without EffectData skip updates. On a player without EffectData, a new icon
            // throws at GetStatusEffectIcon.
            if (EffectData == null && enemy != null)
            {
                Debug.LogWarning("Attempting to assign status effect to Enemy with no access to EffectData. Enemy: "+GetComponentInParent<Enemy>().gameObject.name);
                return;
            }

            foreach (StatusEffect effect in statusEffects)
            {
                if (_iconDictionary.ContainsKey(effect.EffectType))
                {
                    StatusEffectIcon icon = _iconDictionary[effect.EffectType];
                    // Entries at zero or below lose their icon. Because this method is called
                    // before those entries are removed, this is how their icons disappear.
                    if (effect.Intensity <= 0)
                    {
                        Destroy(icon.gameObject);
                        _iconDictionary.Remove(effect.EffectType);
                    } else
                    {
                        icon.SetData(effect.Intensity);
                    }
                }
                else if (effect.Intensity > 0)
                {
                    // A type seen for the first time gets a new icon only while its intensity is
                    // above zero.
                    StatusEffectIcon statusEffectIcon = Instantiate(_statusEffectIconPrefab, transform)
                        .GetComponent<StatusEffectIcon>();
                    
                    statusEffectIcon.SetData(EffectData.GetStatusEffectIcon(effect.EffectType), effect.Intensity);
                    Canvas.ForceUpdateCanvases(); //needed for Horizontal Layout on frame window vs screens
                    
                    _iconDictionary.Add(effect.EffectType, statusEffectIcon);
                }
            }   
        }
    }
}

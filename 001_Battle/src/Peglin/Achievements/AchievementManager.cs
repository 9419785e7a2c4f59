/*
 * Holds a static achievement manager instance, kept across scene loads, and passes unlock requests
 * to an unlocker component added to its GameObject. The instance is set by Awake or created on
 * demand by the Instance getter, and both run InternalInitialize, which adds the unlocker only
 * when none exists yet. Requests are dropped while the static AchievementsOn flag is off or the
 * achievement is already unlocked.
 */
using UnityEngine;

namespace Peglin.Achievements {
    public class AchievementManager : MonoBehaviour {
        public static bool AchievementsOn = true;
        public IAchievementUnlocker Unlocker => _unlocker;
        private IAchievementUnlocker _unlocker;

        private static AchievementManager _instance;

        /// <summary>
        /// The latest Awake replaces any earlier instance.
        /// </summary>
        private void Awake() {
            _instance = this;

            InternalInitialize();
        }

        public static AchievementManager Instance {
            get {
                if (_instance == null) {
                    _instance = new GameObject("AchievementManager").AddComponent<AchievementManager>();
                    _instance.InternalInitialize();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Only reports a missing unlocker; it creates nothing.
        /// </summary>
        public void Initialize() {
            if (_unlocker == null) {
                Debug.LogError("We failed initializing the AchievementsManager");
            }
        }

        public void UnlockAchievement(Achievement a) {
            if (AchievementsOn && !a.Unlocked) {
                _unlocker.UnlockAchievement(a);
            }
        }

        /// <summary>
        /// Called by both Awake and the lazy getter; only the first call adds an unlocker to the
        /// GameObject.
        /// </summary>
        public void InternalInitialize() {
            if (_unlocker != null) {
                return;
            }

            DontDestroyOnLoad(this);

            _unlocker = gameObject.AddComponent<SteamStatsManager>();
            _unlocker.SetupAchievementData();
        }
    }
}

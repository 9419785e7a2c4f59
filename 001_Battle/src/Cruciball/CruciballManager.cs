/*
 * Holds the challenge level and player class for the current run and turns that level into
 * gameplay modifiers. SetRunCruciballLevelAndClass starts a run. Each modifier query compares
 * currentCruciballLevel with a threshold from the private level enum and returns either a penalty
 * or the caller's default. CruciballVictoryAchieved raises the best level per class kept in
 * PersistentPlayerData when this run's level beats it. SaveCruciballData and LoadCruciballData
 * carry the level and class through CruciballManagerSaveData.
 */
using Peglin.ClassSystem;
using Saving;
using ToolBox.Serialization;
using UnityEngine;

namespace Cruciball
{
    [CreateAssetMenu(fileName = "CruciballManager", menuName = "Managers/Cruciball")]
    public class CruciballManager : ScriptableObject
    {
        /// <summary>
        /// Starts at -1, below every enum threshold, so until a level is set or loaded every
        /// modifier query returns its off value.
        /// </summary>
        public int currentCruciballLevel = -1;

        public Class currentClass;
        public PachinkoBall stonePrefab;

        public const int NUM_CRUCIBALL_LEVELS = 20;
        /// <summary>
        /// Evaluates to 7, the level of BOSSES_INCREASED_HEALTH; AtMaxCruciballLevel compares
        /// against it.
        /// </summary>
        public const int AVAILABLE_CRUCIBALL_LEVELS = (int)CruciballLevels.BOSSES_INCREASED_HEALTH;
        public const int NUM_STONES_TO_ADD = 1;
        public const int WEAK_STONE_DMG_REDUCTION = 0;
        public const int WEAK_STONE_CRIT_REDUCTION = -1;
        public const float ELITE_BATTLE_CHANCE = 0.09f;
        public const float INCREASED_NAV_DAMAGE = 5f;
        public const float CRUCIBALL_POST_BATTLE_HEAL = 0.15f;


        /// <summary>
        /// Values count up from NONE = 0, so each name's value is the level at which it applies:
        /// ADDITIONAL_STONES is 1, REDUCED_POST_BATTLE_HEAL is 6.
        /// </summary>
        private enum CruciballLevels
        {
            NONE = 0,
            ADDITIONAL_STONES,
            ELITES_IN_SCENARIO,
            REGULAR_ENEMIES_INCREASED_HEALTH,
            INCREASED_MISNAVIGATION_DAMAGE,
            FEWER_SPECIAL_PEGS,
            REDUCED_POST_BATTLE_HEAL,
            BOSSES_INCREASED_HEALTH,
            STORE_PRICE_INCREASE,
            UNDISCARDABLE_DUD_ORB,
            DOUBLE_ENEMY_RELOAD_TURNS,
            REDUCED_BOMB_DAMAGE,
            REGULAR_ENEMIES_INCREASED_DAMAGE,
            BOSSES_INCREASED_DAMAGE,
            UNREMOVABLE_DUD_ORB,
            POST_BATTLE_UPGRADE_PRICE_INCREASE,
            LOWER_MAX_HEALTH,
            START_DAMAGED,
            /// <summary>
            /// Shares the value 17 with START_DAMAGED, so both names cast to the same level.
            /// </summary>
            LESS_HEALING_FROM_BOSSES = START_DAMAGED,
            SOMETHING_CRAZY = 20
        }


        private bool _cruciballVictoryThisRun = false;
        public bool CruciballVictoryThisRun => _cruciballVictoryThisRun;

        public void SetRunCruciballLevelAndClass(int level, Class playerClass)
        {
            currentCruciballLevel = level;
            currentClass = playerClass;

            // Cleared here so a victory flag from an earlier run does not carry into the new one.
            _cruciballVictoryThisRun = false;
        }

        public void CruciballVictoryAchieved()
        {
            PersistentPlayerData persistentPlayerData = PersistentPlayerData.Instance;

            // Only a strictly higher level is recorded and saved; a win at or below the stored
            // best leaves both the stored level and the flag unchanged.
            if (persistentPlayerData.CruciballLevels[currentClass] < currentCruciballLevel)
            {
                persistentPlayerData.CruciballLevels[currentClass] = currentCruciballLevel;

                persistentPlayerData.SaveCruciballLevels();

                _cruciballVictoryThisRun = true;
            }
        }

        /// <summary>
        /// Uses equality rather than &gt;=, so only level 7 counts as the maximum.
        /// </summary>
        public bool AtMaxCruciballLevel() => currentCruciballLevel == AVAILABLE_CRUCIBALL_LEVELS;

        // Cruciball 1
        public int AdditionalStarterStones()
        {
            if (currentCruciballLevel >= (int)CruciballLevels.ADDITIONAL_STONES)
            {
                return NUM_STONES_TO_ADD;
            }
            else
            {
                return 0;
            }
        }

        public bool WeakStones()
        {
            // Turns on at level 1, the same threshold as the extra starter stone.
            return currentCruciballLevel >= (int)CruciballLevels.ADDITIONAL_STONES;
        }

        //Cruciball 2
        public float GetUnknownMapEliteChance()
        {
            if (currentCruciballLevel >= (int)CruciballLevels.ELITES_IN_SCENARIO)
            {
                return ELITE_BATTLE_CHANCE;
            }
            else
            {
                return 0f;
            }
        }

        // Cruciball 3
        public bool EnemyShouldUseImprovedHealth(bool boss = false, bool miniboss = false)
        {
            // Bosses need level 7 and other enemies level 3, so at level 5 a regular enemy gets
            // improved health but a boss does not.
            if (boss)
            {
                return currentCruciballLevel >= (int)CruciballLevels.BOSSES_INCREASED_HEALTH;
            }
            else
            {
                return currentCruciballLevel >= (int)CruciballLevels.REGULAR_ENEMIES_INCREASED_HEALTH;
            }
        }



        // Cruciball 4
        public float GetModifiedMisnavigationDamage(float defaultDamage)
        {
            if (currentCruciballLevel >= (int)CruciballLevels.INCREASED_MISNAVIGATION_DAMAGE)
            {
                // Replaces the default instead of adding to it: at level 4 or above the result is
                // 5 whatever defaultDamage was.
                return INCREASED_NAV_DAMAGE;
            }
            else
            {
                return defaultDamage;
            }
        }

        // Cruciball 6
        public float GetModifiedPostBattleHeal(float defaultHeal)
        {
            if (currentCruciballLevel >= (int)CruciballLevels.REDUCED_POST_BATTLE_HEAL)
            {
                // From level 6 upward the heal becomes the fixed 0.15 in place of the caller's
                // value.
                return CRUCIBALL_POST_BATTLE_HEAL;
            }
            else
            {
                return defaultHeal;
            }
        }

        // Cruciball 5
        public bool FewerSpecialPegs()
        {
            return currentCruciballLevel >= (int)CruciballLevels.FEWER_SPECIAL_PEGS;
        }

        public void SaveCruciballData()
        {
            CruciballManagerSaveData saveData = new CruciballManagerSaveData(currentCruciballLevel, currentClass);

            saveData.Save();
        }


        public void LoadCruciballData()
        {
            // Reads under KEY, the same string the save object returns as its Name.
            CruciballManagerSaveData saveData = (CruciballManagerSaveData)DataSerializer.Load<SaveObjectData>(CruciballManagerSaveData.KEY);

            // When nothing is found, the current level and class stay as they are.
            if (saveData != null)
            {
                currentCruciballLevel = saveData.CruciballLevel;
                currentClass = saveData.Class;
            }
        }
    }


    internal class CruciballManagerSaveData : SaveObjectData
    {
        public static readonly string KEY = "CruciballManager";

        [SerializeField]
        private int _cruciballLevel;
        public int CruciballLevel => _cruciballLevel;

        /// <summary>
        /// The class is stored as an int and cast back to Class when read.
        /// </summary>
        [SerializeField]
        private int _class;
        public Class Class => (Class)_class;

        public override string Name => KEY;

        public CruciballManagerSaveData(int level, Class playerClass) : base(true)
        {
            _cruciballLevel = level;
            _class = (int)playerClass;
        }
    }
}

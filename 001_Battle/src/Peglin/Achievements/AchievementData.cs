/*
 * Defines the achievement ids and one static dictionary that maps each id to its shared
 * Achievement object. Other classes look an achievement up by id here and pass that same object to
 * the manager, so an Unlocked flag set on it is seen by every later lookup. Each of the fifteen
 * enum values has exactly one entry whose Id matches its key, which is the rule the debug unlocker
 * checks at setup.
 */
using System.Collections.Generic;

namespace Peglin.Achievements
{
    public class AchievementData
    {
        /// <summary>
        /// A new value here needs a matching dictionary entry, because callers index the dictionary
        /// directly and a missing key throws KeyNotFoundException.
        /// </summary>
        public enum AchievementId
        {
            DEFEAT_MOLE_BOSS,
            DEFEAT_SLIME_BOSS,
            DEFEAT_WALL_BOSS,
            DEFEAT_BALLISTA_BOSS,
            DEFEAT_ANY_BOSS_FIRST_TURN,
            DIE_IN_TEXT_SCENARIO,
            DEAL_EXACTLY_ONE_DAMAGE,
            DEAL_X_DAMAGE_IN_ONE_SHOT,
            DEAL_EXACT_DAMAGE_TO_ENEMY,
            CLEAR_PEGBOARD,
            HIT_X_PEGS_IN_ONE_SHOT,
            LEAVE_ENEMY_WITH_ONE_HEALTH,
            BRAMBLE_ENEMY_FOR_X_TURNS,
            DEFEAT_MOLE_TREE,
            DEFEAT_BRICK_BOSS,
        }

        /// <summary>
        /// Built once, when the class is first used; the key and the Id passed to each constructor
        /// must be the same value, and callers share these objects rather than copies.
        /// </summary>
        public static Dictionary<AchievementId, Achievement> Achievements = new Dictionary<AchievementId, Achievement>()
        {
            {AchievementId.DEFEAT_MOLE_BOSS, new Achievement(AchievementId.DEFEAT_MOLE_BOSS, "Defeat Mole Boss", "")},
            {AchievementId.DEFEAT_SLIME_BOSS, new Achievement(AchievementId.DEFEAT_SLIME_BOSS, "Defeat Slime Boss", "")},
            {AchievementId.DEFEAT_WALL_BOSS, new Achievement(AchievementId.DEFEAT_WALL_BOSS, "Defeat Wall Boss", "")},
            {AchievementId.DEFEAT_BALLISTA_BOSS, new Achievement(AchievementId.DEFEAT_BALLISTA_BOSS, "Defeat Ballista Boss", "")},
            {AchievementId.DEFEAT_ANY_BOSS_FIRST_TURN, new Achievement(AchievementId.DEFEAT_ANY_BOSS_FIRST_TURN, "Defeat any boss on the first turn", "")},
            {AchievementId.DIE_IN_TEXT_SCENARIO, new Achievement(AchievementId.DIE_IN_TEXT_SCENARIO, "Die in a Text Scenario", "")},
            {AchievementId.DEAL_EXACTLY_ONE_DAMAGE, new Achievement(AchievementId.DEAL_EXACTLY_ONE_DAMAGE, "Deal exactly one damage", "")},
            {AchievementId.DEAL_X_DAMAGE_IN_ONE_SHOT, new Achievement(AchievementId.DEAL_X_DAMAGE_IN_ONE_SHOT, "Deal X damage in one shot", "")},
            {AchievementId.DEAL_EXACT_DAMAGE_TO_ENEMY, new Achievement(AchievementId.DEAL_EXACT_DAMAGE_TO_ENEMY, "Deal the exact damage to kill the enemy", "")},
            {AchievementId.CLEAR_PEGBOARD, new Achievement(AchievementId.CLEAR_PEGBOARD, "Clear a pegboard", "")},
            {AchievementId.HIT_X_PEGS_IN_ONE_SHOT, new Achievement(AchievementId.HIT_X_PEGS_IN_ONE_SHOT, "Hit X pegs in one shot", "")},
            {AchievementId.LEAVE_ENEMY_WITH_ONE_HEALTH, new Achievement(AchievementId.LEAVE_ENEMY_WITH_ONE_HEALTH, "Leave an enemy with just 1 health point", "")},
            {AchievementId.BRAMBLE_ENEMY_FOR_X_TURNS, new Achievement(AchievementId.BRAMBLE_ENEMY_FOR_X_TURNS, "Bramble the enemy for X turns", "")},
            {AchievementId.DEFEAT_MOLE_TREE, new Achievement(AchievementId.DEFEAT_MOLE_TREE, "Wood you kindly?", "")},
            {AchievementId.DEFEAT_BRICK_BOSS, new Achievement(AchievementId.DEFEAT_BRICK_BOSS, "Four is a party", "")},
        };
    }
}

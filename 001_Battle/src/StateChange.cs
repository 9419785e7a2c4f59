/// <summary>
/// Fifteen state changes, numbered 0 to 14 in declaration order, so inserting a member renumbers
/// every member after it.
/// </summary>
public enum StateChange
{
    ENCOUNTER_BEATEN,
    LEVEL_1_BEATEN,
    LEVEL_2_BEATEN,
    ENEMY_BEATEN,
    DIED,
    BRAMBLE_ORB_ADDED,
    CRIT_ORB_ADDED,
    FIRE_ORB_ADDED,
    GHOST_ORB_ADDED,
    HEALING_ORB_ADDED,
    ICE_ORB_ADDED,
    LIGHTNING_ORB_ADDED,
    SKIPPED_ORBS,
    MATRYOSHKA_ORB_ADDED,
    RUBBER_ORB_ADDED
}

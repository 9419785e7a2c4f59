/*
 * Base asset type for actions; ActionExecutor switches on the type each subclass reports.
 */
using UnityEngine;

public abstract class ModifyStateAction : ScriptableObject
{
    public enum ActionType { CHANGE_STAT, ADD_BALL, REMOVE_BALL, UPGRADE_BALL, OFFER_ORB, ADD_RELIC }
    public abstract ActionType GetActionType();
}

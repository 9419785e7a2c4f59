/*
 * Action asset removing a deck orb: a random one unless random is cleared and an orb is set.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Action", menuName = "Actions/RemoveOrbAction")]
public class RemoveOrbAction : ModifyStateAction
{
    public GameObject orbToRemove;
    public bool random = true;

    public override ActionType GetActionType()
    {
        return ActionType.REMOVE_BALL;
    }
}

/*
 * Action asset for upgrading a ball; with BallToUpgrade empty, the executor upgrades a random orb.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Action", menuName = "Actions/UpgradeBallAction")]
public class UpgradeBallAction : ModifyStateAction
{
    public GameObject BallToUpgrade;

    public override ActionType GetActionType()
    {
        return ActionType.UPGRADE_BALL;
    }
}

/*
 * Action asset that upgrades one orb and removes another; both orbs are set at runtime, not saved
 * with the asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Action", menuName = "Actions/OfferOrbAction")]
public class OfferOrbAction : ModifyStateAction
{
    [System.NonSerialized]
    public GameObject orbToRemove;
    [System.NonSerialized]
    public GameObject orbToUpgrade;

    public override ActionType GetActionType()
    {
        return ActionType.OFFER_ORB;
    }
}

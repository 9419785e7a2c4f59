/*
 * Applies a list of ModifyStateAction assets in list order, switching on each action's reported
 * type and casting it to the matching subclass to read its fields. Deck changes go through the
 * DeckManager and relic grants through the RelicManager, so both references must be assigned on
 * this asset before those action types run.
 */
using System.Collections.Generic;
using Relics;
using UnityEngine;

[CreateAssetMenu(fileName = "ActionExecutor", menuName = "Managers/ActionExecutor")]
public class ActionExecutor : ScriptableObject
{
    public DeckManager deckManager;
    public RelicManager relicManager;

    public void ExecuteActions(List<ModifyStateAction> actions)
    {

        foreach (var action in actions)
        {
            // Each cast below depends on GetActionType matching the concrete class; each subclass
            // returns one fixed value.
            switch (action.GetActionType())
            {
                case ModifyStateAction.ActionType.CHANGE_STAT:
                    ChangeStatAction chosenAction = action as ChangeStatAction;
                    chosenAction.variableToAffect.Add(chosenAction.amount);
                    break;

                case ModifyStateAction.ActionType.ADD_BALL:
                    AddBallAction addBallAction = action as AddBallAction;
                    deckManager.AddOrbToDeck(addBallAction.ballToAdd);
                    break;

                case ModifyStateAction.ActionType.REMOVE_BALL:
                    RemoveOrbAction removeOrbAction = action as RemoveOrbAction;
                    // A specific orb is removed only when random is false and an orb is set;
                    // otherwise, including the default random = true, a random orb goes.
                    if (removeOrbAction.random || removeOrbAction.orbToRemove == null)
                    {
                        deckManager.RemoveRandomOrbFromDeck();
                    }
                    else
                    {
                        deckManager.RemoveSpecifiedOrbFromDeck(removeOrbAction.orbToRemove);
                    }
                    break;

                case ModifyStateAction.ActionType.UPGRADE_BALL:
                    UpgradeBallAction upgradeBallAction = action as UpgradeBallAction;
                    if (upgradeBallAction.BallToUpgrade == null)
                    {
                        deckManager.UpgradeRandomOrb();
                    }
                    else
                    {
                        GameObject orbToUpgrade = upgradeBallAction.BallToUpgrade;
                        Attack attack = orbToUpgrade.GetComponent<Attack>();
                    }
                    break;

                case ModifyStateAction.ActionType.OFFER_ORB:
                    OfferOrbAction offerOrb = action as OfferOrbAction;
                    // The kept orb is upgraded before the offered orb is removed; both fields are
                    // filled in at runtime because they are not serialized.
                    deckManager.UpgradeSpecificOrb(offerOrb.orbToUpgrade);
                    deckManager.RemoveSpecifiedOrbFromDeck(offerOrb.orbToRemove);
                    break;

                case ModifyStateAction.ActionType.ADD_RELIC:
                    AddRelic addRelic = action as AddRelic;
                    // An assigned relic is used as is; otherwise the RelicManager supplies one of
                    // the configured rarity.
                    relicManager.AddRelic(addRelic.relic != null ? addRelic.relic : relicManager.GetRelicOfRarity(addRelic.rarity));
                    break;

                default:
                    Debug.LogWarning("ACTION TYPE " + action.GetActionType() + " NOT YET IMPLEMENTED.");
                    break;
            }

        }
    }
}

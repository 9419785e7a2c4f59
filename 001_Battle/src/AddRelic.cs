/*
 * Action asset that grants the assigned relic, or, when none is assigned, one the relic manager
 * picks at the chosen rarity.
 */
using Relics;
using UnityEngine;

[CreateAssetMenu(fileName = "New Action", menuName = "Actions/AddRelicAction")]
public class AddRelic : ModifyStateAction
{
    [Tooltip("If null, we'll roll one with the given options.")]
    public Relic relic;
    [Header("Random Parameters")]
    public RelicRarity rarity;

    public override ActionType GetActionType()
    {
        return ActionType.ADD_RELIC;
    }
}

/*
 * Builds the minigame's relic prizes: each call replaces Rewards with one RelicReward for each
 * relic returned at the configured rarity, and each reward shares the relic manager and tooltip
 * prefab.
 */
using System.Collections.Generic;
using Relics;
using UnityEngine;

namespace Peglin.PegMinigame
{
    [CreateAssetMenu(fileName = "New PegMinigameRelics", menuName = "Scenarios/PegMinigameRelics")]
    public class MapDataPegMinigameRelics : MapDataPegMinigame
    {
        public RelicManager relicManager;
        public RelicRarity rarity;
        public GameObject relicInfoWidget;
        public int numberOfRewards = 3;

        public override void PopulateRewards()
        {
            Rewards = new List<Reward>();

            // As with orbs, the reward count follows the returned array rather than
            // numberOfRewards.
            Relic[] relics = relicManager.GetMultipleRelicsOfRarity(numberOfRewards, rarity, true);

            foreach (Relic relic in relics)
            {
                RelicReward reward = new RelicReward(relic, relicManager, relicInfoWidget);
                Rewards.Add(reward);
            }
        }
    }
}

/*
 * Builds the minigame's orb prizes: each call replaces Rewards with one OrbReward for each random
 * orb the pool returns, and each reward shares the deck manager and tooltip prefab.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Peglin.PegMinigame
{
    [CreateAssetMenu(fileName = "New PegMinigameOrbPrize", menuName = "Scenarios/PegMinigameOrbPrize")]
    public class MapDataPegMinigameOrbs : MapDataPegMinigame
    {
        public OrbPool orbPool;
        public DeckManager deckManager;
        public GameObject orbInfoWidget;

        public int numberOfRewards = 3;

        public override void PopulateRewards()
        {
            Rewards = new List<Reward>();

            // The list length follows the returned array, not numberOfRewards itself.
            GameObject[] rewards = orbPool.GetRandomOrbs(numberOfRewards);

            foreach (GameObject reward in rewards)
            {
                Rewards.Add(new OrbReward(reward, deckManager, orbInfoWidget));
            }
        }
    }
}

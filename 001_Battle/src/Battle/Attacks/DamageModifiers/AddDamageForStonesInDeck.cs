/*
 * Adds flat damage for each stone orb in the deck, and can also count boulders and orbelisks. The
 * battle deck is counted only when it is non-empty and has no null entries; otherwise the static
 * complete deck is used. Each matching orb adds damagePerStone, or critPerStone when critCount is
 * non-zero.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    public class AddDamageForStonesInDeck : AttackBaseDamageModifier
    {
        public override float GetDamageMod(DeckManager deckManager, Relics.RelicManager relicManager, int critCount = 0)
        {
            // With no deck manager the modifier adds nothing.
            if (deckManager == null)
            {
                return 0f;
            }

            var stoneDamage = 0f;
            List<GameObject> deck;
            // A single null entry rejects the whole battle deck, not just that orb.
            var useBattleDeck = true;
            if (deckManager.battleDeck == null || deckManager.battleDeck.Count == 0)
            {
                useBattleDeck = false;
            }
            else
            {
                foreach (var orb in deckManager.battleDeck)
                {
                    if (orb == null)
                    {
                        useBattleDeck = false;
                        break;
                    }
                }
            }

            if (useBattleDeck)
            {
                deck = deckManager.battleDeck;
            }
            else
            {
                deck = DeckManager.completeDeck;
            }

            // If the complete deck is also null, the result stays 0.
            if (deck != null)
            {
                foreach (var orb in deck)
                {
                    if (orb != null)
                    {
                        var attack = orb.GetComponent<Attack>();
                        if (attack != null && (attack.IsStone ||
                                               (includeBoulder && attack.IsBoulder) ||
                                               (includeOrbelisk && attack.IsOrbelisk)))
                        {
                            // Example: three stones with the defaults give 3 on a normal hit and 6
                            // when critCount is 1 or more.
                            stoneDamage += critCount == 0 ? damagePerStone : critPerStone;
                        }
                    }
                }
            }

            return stoneDamage;
        }

        private void SetLocParams()
        {
            _paramsManager.SetParameterValue("STONE_BONUS_DMG", damagePerStone.ToString(), true);
            _paramsManager.SetParameterValue("STONE_BONUS_CRIT", critPerStone.ToString(), true);
        }

        public int damagePerStone = 1;

        public int critPerStone = 2;

        public bool includeBoulder;

        public bool includeOrbelisk;

        private LocalizationParamsManager _paramsManager;
    }
}

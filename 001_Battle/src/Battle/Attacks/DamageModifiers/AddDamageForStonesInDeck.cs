using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    public class AddDamageForStonesInDeck : AttackBaseDamageModifier
    {
        /// <summary>
        /// Adds damagePerStone for each stone in the deck, or critPerStone for each when critCount
        /// is nonzero. Example: 3 stones with the defaults give 3 normally and 6 on a crit.
        /// </summary>
        public override float GetDamageMod(DeckManager deckManager, Relics.RelicManager relicManager, int critCount = 0)
        {
            if (deckManager == null)
            {
                return 0f;
            }

            var num = 0f;
            List<GameObject> list;
            var flag = true;
            // Uses the battle deck only when it is non-empty and holds no destroyed entries;
            // otherwise it falls back to the complete deck.
            if (deckManager.battleDeck == null || deckManager.battleDeck.Count == 0)
            {
                flag = false;
            }
            else
            {
                foreach (var gameObject in deckManager.battleDeck)
                {
                    if (gameObject == null)
                    {
                        flag = false;
                        break;
                    }
                }
            }

            if (flag)
            {
                list = deckManager.battleDeck;
            }
            else
            {
                list = DeckManager.completeDeck;
            }

            if (list != null)
            {
                foreach (var gameObject2 in list)
                {
                    if (gameObject2 != null)
                    {
                        var component = gameObject2.GetComponent<Attack>();
                        // Boulders and orbelisks count only when their flags are set; a match on
                        // any one of the three counts once.
                        if (component != null && (component.IsStone ||
                                                  (includeBoulder && component.IsBoulder) ||
                                                  ((includeOrbelisk && component.IsOrbelisk))))
                        {
                            num += critCount == 0 ? damagePerStone : critPerStone;
                        }
                    }
                }
            }

            return num;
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

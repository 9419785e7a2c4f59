/*
 * Keeps the battle board's pegs sorted into lists: every peg, a pool of plain pegs that can still
 * be converted, and the current crit and refresh pegs. Special pegs are drawn at random from the
 * pool, and how many are drawn depends on relics and the cruciball setting. Converting a peg takes
 * it out of the pool, while shuffles and board resets put plain pegs back. A static peg-destroyed
 * event keeps the lists current and records the last refresh peg hit, which the next ResetPegs
 * skips. Unsubscribe has to be called when the battle ends so the static event drops this
 * instance.
 */
using System;
using System.Collections.Generic;
using Peglin.Achievements;
using UnityEngine;
using Relics;
using Cruciball;
using MoreMountains.Tools;

namespace Battle
{
    // Manages special pegs and getting statistics about pegs in general.
    public class PegManager
    {
        // Pegs that refresh the board.
        protected List<Peg> _resetPegs = new List<Peg>();
        // Pegs that crit.
        protected List<Peg> _critPegs = new List<Peg>();
        // Pegs that are capable of being converted into something useful (Reg, Sped, Gold)
        protected List<Peg> _nonSpecialPegs = new List<Peg>();
        // Pegs that player has cleared - we don't want these revived.
        protected List<Peg> _clearedPegs = new List<Peg>();
        // All pegs
        protected List<Peg> _allPegs;
        // All bombs
        protected List<Bomb> _bombs;
        // Manager handling various relic operations.
        protected RelicManager _relicManager;
        // Last refresh peg hit; it is skipped on the next board reset.
        protected Peg _lastHitResetPeg;
        private BattleController _battleController;

        private Achievement achClearPegboard = AchievementData.Achievements[AchievementData.AchievementId.CLEAR_PEGBOARD];

        // Manages bomb CRUCIBALL-related effects
        private CruciballManager _cruciballManager;
        
        public PegManager(List<Peg> allPegs, Bomb[] bombs, RelicManager relicManager, CruciballManager cruciballManager, BattleController battleController)
        {
            // The incoming list and array are copied, so later AddPeg, AddPegs and AddBomb calls
            // change only this manager's lists and not the caller's.
            _allPegs = new List<Peg>(allPegs);
            _bombs = new List<Bomb>(bombs);
            _cruciballManager = cruciballManager;
            _relicManager = relicManager;
            _battleController = battleController;
            
            // All are non special pegs to begin with.
            _nonSpecialPegs.AddRange(allPegs);

             // Subscribes to a static event, so this instance is kept alive for as long as it
             // stays subscribed; Unsubscribe ends that when the battle is destroyed.
             Peg.OnPegDestroyed += HandlePegDestruction;
        }

        public void Unsubscribe()
        {
            Peg.OnPegDestroyed -= HandlePegDestruction;
        }

        /// <summary>
        /// A new peg joins both the full list and the conversion pool. Nothing checks for
        /// duplicates, so adding the same peg twice puts it in both lists twice.
        /// </summary>
        public void AddPeg(Peg peg)
        {
            _allPegs.Add(peg);
            _nonSpecialPegs.Add(peg);
        }
        
        public void AddPegs(List<Peg> newPegs)
        {
            _allPegs.AddRange(newPegs);
            _nonSpecialPegs.AddRange(newPegs);
        }

        public void AddBomb(Bomb bomb)
        {
            _bombs.Add(bomb);
        }

        #region Shuffling
        
        // Makes special pegs move to different locations on the board.
        public void ShuffleSpecialPegs(bool forceRefresh = false)
        {
            // Crit pegs are reshuffled on every call. Refresh pegs move only when forced or when
            // the shuffle-refresh relic is active.
            ShufflePegs(_critPegs, Peg.PegType.CRIT);
            if (forceRefresh || _relicManager.RelicEffectActive(RelicEffect.SHUFFLE_REFRESH_PEG))
            {
                ShufflePegs(_resetPegs, Peg.PegType.RESET);
            }
        }

        public void CreateRefreshPegs()
        {
            // Existing live refresh pegs count toward the target, so only the shortfall is
            // created. For example, with a target of 2 and one live refresh peg left, one new peg
            // is converted.
            CreateSpecialPegs(_resetPegs, Peg.PegType.RESET);
        }
        
        // When shuffling pegs, we want to keep the origin special peg from before.
        protected void ShufflePegs(List<Peg> pegsToShuffle, Peg.PegType type)
        {
            // The old special pegs are copied aside before the list is cleared. They are not in
            // the pool, because CreateSpecialPeg removed them, so the new picks always land on
            // other pegs.
            List<Peg> currentSpecialPegs = new List<Peg>();
            currentSpecialPegs.AddRange(pegsToShuffle.ToArray());
            pegsToShuffle.Clear();
            CreateSpecialPegs(pegsToShuffle, type);
            
            // Now revert all the non chosen ones to be alive and normal again.
            foreach (Peg peg in currentSpecialPegs)
            {
                // An old special peg that is still alive and not already pooled goes back to being
                // a normal peg, using the current crit state, and rejoins the pool. One that has
                // died stays out of the pool and is dropped from the new list if it is there.
                if (peg.pegType != Peg.PegType.DESTROYED && !peg.IsDisabled() && !_nonSpecialPegs.Contains(peg))
                {
                    peg.Reset(BattleController.criticalActive);
                    _nonSpecialPegs.Add(peg);
                }
                else if (pegsToShuffle.Contains(peg))
                {
                    pegsToShuffle.Remove(peg);
                }
            }
        }

        public void ApplyEnemySlimeToPegs(Peg.SlimeType slimeType, int numToSlime)
        {
            // The slimed pegs are chosen by walking a shuffled copy, which picks them at random
            // without reordering _allPegs.
            List<Peg> unslimedPegs = new List<Peg>(_allPegs);
            unslimedPegs.MMShuffle();

            foreach (Peg peg in unslimedPegs)
            {
                if (!peg.IsDisabled() && peg.SupportsPegType(Peg.PegType.SLIME_ONLY, Peg.SlimeType.Slow))
                {
                    peg.ApplySlimeToPeg(slimeType);
                    // The count is checked only after a peg has been slimed, so a numToSlime of 0
                    // or less still slimes the first eligible peg. If too few pegs are eligible,
                    // every eligible one is slimed.
                    if (--numToSlime <= 0)
                    {
                        return;
                    }
                }
            }
        }
        
        // When creating special pegs initially, we have less to choose from
        protected void CreateSpecialPegs(List<Peg> specialPegs, Peg.PegType type, int count = -1)
        {
            // A negative count means the count comes from GetPegCount, which applies the relic and
            // cruciball modifiers.
            if (count < 0)
            {
                count = GetPegCount(type);
            }

            // For refresh pegs, each live peg already in the list lowers the number to create.
            // ShufflePegs clears the list beforehand, so there it creates the full count.
            if (type == Peg.PegType.RESET)
            {
                foreach (var peg in specialPegs)
                {
                    if (!peg.IsDisabled())
                    {
                        count--;
                    }
                }
            }
            
            for (int i = 0; i < count; i++)
            {
                // Pegs are always drawn from _nonSpecialPegs. A null result means the pool ran
                // dry, so fewer pegs than count may be created.
                Peg peg = CreateSpecialPeg(_nonSpecialPegs, type);
                
                if (peg != null)
                {
                    specialPegs.Add(peg);
                }
            }
        }

        protected int GetPegCount(Peg.PegType type)
        {
            // The base is 2, or 1 when the cruciball asks for fewer special pegs. Example: base 2
            // with ADDITIONAL_CRIT1 and CRIT_PIT gives 5 crit pegs, and REDUCE_CRIT makes it 4.
            // Other peg types skip the base and get 1.
            int count = _cruciballManager != null && _cruciballManager.FewerSpecialPegs() ? 1 : 2;

            switch (type)
            {
                case Peg.PegType.CRIT:
                    if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_CRIT1))
                    {
                        count++;
                    }

                    if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_CRIT2))
                    {
                        count += 2;
                    }

                    if (_relicManager.RelicEffectActive(RelicEffect.CRIT_PIT))
                    {
                        count += 2;
                    }
                    
                    if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_CRIT3))
                    {
                        count += 3;
                    }

                    if (_relicManager.RelicEffectActive(RelicEffect.REDUCE_CRIT))
                    {
                        count--;
                    }
                    
                    return count;
                case Peg.PegType.RESET:
                    if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_REFRESH1))
                    {
                        count++;
                    }

                    if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_REFRESH2))
                    {
                        count += 2;
                    }
                    
                    if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_REFRESH3))
                    {
                        count += 3;
                    }

                    if (_relicManager.RelicEffectActive(RelicEffect.REDUCE_REFRESH))
                    {
                        count--;
                    }
                    
                    return count;
            }
            return 1;
        }

        // Statically used in CRUCIBALL manager.
        protected static Peg CreateSpecialPeg(List<Peg> validPegs, Peg.PegType type)
        {
            // Both cleanups remove pegs from the caller's list for good. A peg that cannot take
            // this type is dropped from the pool even for later draws of other types.
            ClearDeadPegsFromList(validPegs);
            ClearInvalidConversionsFromList(validPegs, type);
            if (validPegs.Count == 0)
            {
                return null;
            }
            // The upper bound of the int Random.Range is exclusive, so any index of the filtered
            // list can be chosen. The chosen peg leaves the pool before it is converted.
            Peg peg = validPegs[UnityEngine.Random.Range(0, validPegs.Count)];
            validPegs.Remove(peg);
            peg.ConvertPegToType(type);
            return peg;
        }
        
        /// <summary>
        /// Dead pegs are gathered first and removed in a second pass, because removing from a List
        /// while iterating over it with foreach throws.
        /// </summary>
        protected static void ClearDeadPegsFromList(List<Peg> pegs)
        {
            List<Peg> deadPegs = new List<Peg>();
            foreach (Peg checkPeg in pegs)
            {
                if (checkPeg.IsDisabled())
                {
                    deadPegs.Add(checkPeg);
                }
            }
            foreach (Peg removePeg in deadPegs)
            {
                pegs.Remove(removePeg);
            }
        }
        
        /// <summary>
        /// Uses the same two-pass removal as ClearDeadPegsFromList, here for pegs that do not
        /// support the requested type with no slime.
        /// </summary>
        protected static void ClearInvalidConversionsFromList(List<Peg> pegs, Peg.PegType type)
        {
            List<Peg> invalidPegs = new List<Peg>();
            foreach (Peg checkPeg in pegs)
            {
                if (!checkPeg.SupportsPegType(type, Peg.SlimeType.None))
                {
                    invalidPegs.Add(checkPeg);
                }
            }
            foreach (Peg removePeg in invalidPegs)
            {
                pegs.Remove(removePeg);
            }
        }
        
        #endregion

        // Resets all the pegs on the board.
        public void ResetPegs(bool crit)
        {
            int numReanimated = 0;
            foreach (Peg peg in _allPegs)
            {
                // The refresh peg (or, with CRIT_ALSO_REFRESH, the crit peg) that set off this
                // reset stays cleared for this reset.
                if (peg == _lastHitResetPeg)
                {
                    continue;
                }
                
                if (ResetPeg(peg, crit))
                {
                    numReanimated++;
                }

                // Live regular pegs that are missing from the pool are added back, so pegs that
                // were reset become eligible for conversion again.
                if (peg.pegType == Peg.PegType.REGULAR && !_nonSpecialPegs.Contains(peg) && !peg.IsDisabled())
                {
                    _nonSpecialPegs.Add(peg);
                }
            }
            
            // Bomb respawns and the damage relic both add to numReanimated. With
            // REFRESH_DAMAGES_PEG_COUNT, the targeted enemy takes damage equal to that total.
            if (_relicManager.AttemptUseRelic(RelicEffect.BOMBS_RESPAWN))
            {
                foreach (Bomb bomb in _bombs)
                {
                    if (bomb.CanResetBomb())
                    {
                        // Not a globfin reset, we can trigger visual.
                        bomb.Reset(false);
                        numReanimated++;
                    }
                }
            }

            if (numReanimated > 0 && _relicManager.AttemptUseRelic(RelicEffect.REFRESH_DAMAGES_PEG_COUNT))
            {
                TargetingManager.OnDamageTargetedEnemy?.Invoke(numReanimated);
            }
            // Cleared after every reset so the skipped peg is revived by the next one.
            _lastHitResetPeg = null;
        }

        public void BombsThrown()
        {
            foreach (Bomb bomb in _bombs)
            {
                bomb.BombsThrown();
            }
        }

        // Returns whether the peg was brought back.
        protected bool ResetPeg(Peg peg, bool crit)
        {
            // A disabled peg that is not DESTROYED is revived. With PEG_TO_BOMB, a successful roll
            // turns it into a bomb instead and returns false, so that peg does not count as
            // reanimated.
            if (peg.IsDisabled() && peg.pegType != Peg.PegType.DESTROYED)
            {
                if (_relicManager.RelicEffectActive(RelicEffect.PEG_TO_BOMB) && peg.SupportsPegType(Peg.PegType.BOMB, Peg.SlimeType.None))
                {
                    if (UnityEngine.Random.value < _relicManager.PEG_TO_BOMB_CHANCE)
                    {
                        _relicManager.AttemptUseRelic(RelicEffect.PEG_TO_BOMB);
                        peg.ConvertPegToType(Peg.PegType.BOMB);
                    }
                    else
                    {
                        peg.Reset(crit);
                        return true;
                    }
                } 
                else
                {
                    // The peg's GameObject may have been deactivated when the peg was cleared, so
                    // it is re-enabled before the reset.
                    if (!peg.gameObject.activeInHierarchy)
                    {
                        peg.gameObject.SetActive(true);
                    }
                    peg.Reset(crit);
                    return true;
                }
            } 
            else if (peg.IsDelayedDeath() && peg.pegType != Peg.PegType.CRIT && peg.pegType != Peg.PegType.RESET)
            {
                // Pegs waiting on a delayed death are always reset, but they count as revived only
                // if they were not DESTROYED or DULL and were still waiting to die.
                bool revived = peg.pegType != Peg.PegType.DESTROYED && peg.pegType != Peg.PegType.DULL && peg.IsWaitingForDeath();
                peg.Reset(crit);
                return revived;
            }

            return false;
        }

        // Converts random non special pegs into bombs, optionally rigged.
        public void ConvertPegsToBombs(int numToConvert, bool rigged = false)
        {
            // Capped at the pool pegs that can become a bomb, e.g. asking for 5 with 3 such pegs
            // converts 3.
            int numBombsConverted = Mathf.Min(numToConvert, _nonSpecialPegs.FindAll(peg => peg.SupportsPegType(Peg.PegType.BOMB, Peg.SlimeType.None)).Count);
            // The loop keeps drawing random pool pegs and skips any that cannot become bombs. The
            // cap set above guarantees there are enough convertible ones for the loop to end.
            while (numBombsConverted > 0)
            {
                // Get random non special peg.
                Peg pegToConvert = _nonSpecialPegs[UnityEngine.Random.Range(0, _nonSpecialPegs.Count)];
                if (pegToConvert.SupportsPegType(Peg.PegType.BOMB, Peg.SlimeType.None))
                {
                    pegToConvert.ConvertPegToType(Peg.PegType.BOMB);
                    if (rigged)
                    {
                        // As bomb is disabled, we have to get the component by hand
                        pegToConvert.GetComponentInChildren<Bomb>().ConvertToRigged();
                    }
                    _nonSpecialPegs.Remove(pegToConvert);
                    numBombsConverted--;
                }
            }
        }
        
        /// <summary>
        /// Counts only live pegs of the given type across the whole board, not just those in the
        /// special lists.
        /// </summary>
        public int CountSpecialPegsOnBoard(Peg.PegType pegType)
        {
            int count = 0;
            foreach (Peg peg in _allPegs)
            {
                if (peg.pegType == pegType && !peg.IsDisabled())
                {
                    count++;
                }
            }

            return count;
        }
        
        // Called when a peg is destroyed and used to keep the peg lists up to date.
        protected void HandlePegDestruction(Peg.PegType type, Peg peg)
        {
            // Types not listed here leave the lists unchanged. Removing each peg keeps destroyed
            // pegs out of later draws and shuffles.
            switch (type)
            {
                case Peg.PegType.REGULAR:
                    if (_nonSpecialPegs.Contains(peg))
                    {
                        _nonSpecialPegs.Remove(peg);
                    }
                    break;
                case Peg.PegType.CRIT:
                    if (_relicManager.RelicEffectActive(RelicEffect.CRIT_ALSO_REFRESH))
                    {
                        // With CRIT_ALSO_REFRESH, a destroyed crit peg is also recorded, so the
                        // next ResetPegs skips it just like a refresh peg.
                        _lastHitResetPeg = peg;
                    }
                    if (_critPegs.Contains(peg))
                    {
                        _critPegs.Remove(peg);
                    }
                    break;
                case Peg.PegType.RESET:
                    _lastHitResetPeg = peg;
                    if (_resetPegs.Contains(peg))
                    {
                        _resetPegs.Remove(peg);
                    }
                    break;
            }
        }
    }
}

/*
 * Keeps the player's orb deck in three layers: completeDeck, a static list of orb clones parented
 * under a persistent container; battleDeck, fresh clones made for a battle; and shuffledDeck, the
 * stack that DrawBall takes from. InstantiateDeck must run before most other calls, because
 * AddOrbToDeckSilent adds only once the complete-deck container exists and many methods read
 * completeDeck. LoadDeckData reaches InstantiateDeck by turning saved names back into prefabs.
 * ShuffleCompleteDeck rebuilds battleDeck and the stack from completeDeck, while ShuffleBattleDeck
 * reshuffles the existing battle clones. The Dialogue methods write orb names into Dialogue System
 * Lua variables and remember the chosen orbs under string keys, so a later call can upgrade or
 * remove them.
 */
using System.Collections.Generic;
using Battle.Attacks.Interfaces;
using Data;
using Data.Deck;
using MoreMountains.Tools;
using PixelCrushers.DialogueSystem;
using Relics;
using ToolBox.Serialization;
using UnityEngine;

public class DeckManager : ScriptableObject
{
    public delegate void BallDrawn(GameObject ball);

    public delegate void BallUpgraded(GameObject previous, GameObject post);

    public delegate void DeckEmpty();

    public delegate void Shuffled(int deckSize);

    /// <summary>
    /// Save record holding only the prefab names of completeDeck; SaveDeckData writes one and
    /// LoadDeckData reads it back under KEY.
    /// </summary>
    private class DeckManagerSaveData : SaveObjectData
    {
        public static readonly string KEY = "DeckManager";

        [SerializeField] private string[] _prefabNames;

        public DeckManagerSaveData(string[] prefabNames) : base(true)
        {
            _prefabNames = prefabNames;
        }

        public override string Name => KEY;

        public string[] PrefabNames
        {
            get { return _prefabNames; }
            set { _prefabNames = value; }
        }
    }

    [Header("References")] public CompleteDeckOrbContainer completeDeckOrbContainerPrefab;

    /// <summary>
    /// Made once by InstantiateDeck; every completeDeck orb is a clone parented under it, and it is
    /// kept across scene loads.
    /// </summary>
    private CompleteDeckOrbContainer completeDeckOrbContainerInstance;

    public BattleDeckOrbContainer battleDeckOrbContainerPrefab;

    /// <summary>
    /// Created lazily by ShuffleCompleteDeck; unlike the complete-deck container it is not marked
    /// DontDestroyOnLoad.
    /// </summary>
    private BattleDeckOrbContainer battleDeckOrbContainerInstance;

    /// <summary>
    /// Pool used by RelicModifyDeck; the dialogue methods take their pool as an argument instead.
    /// </summary>
    public OrbPool OrbPool;

    [Header("Debug Fields")] [SerializeField]
    private DeckData _debugDeck;

    /// <summary>
    /// Per-battle clones of completeDeck, rebuilt on each full shuffle; ModifyStatsOnFire changes
    /// these, so battle-only stat changes are gone after the next full shuffle.
    /// </summary>
    [Header("Runtime Values")] [NaughtyAttributes.ReadOnly]
    public List<GameObject> battleDeck;

    /// <summary>
    ///     Maps a symbol to an <see cref="Attack" />, used for personalized dialogue.
    /// </summary>
    private Dictionary<string, GameObject> _dialogueOrbMapping;

    /// <summary>
    /// The drawable bag: the last orb pushed is the first one drawn.
    /// </summary>
    [field: System.NonSerialized] public Stack<GameObject> shuffledDeck = new Stack<GameObject>();

    /// <summary>
    ///     Event fired when a Ball prefab is drawn from the deck.
    ///     Subscribe to this event to react to the action.
    /// </summary>
    public static BallDrawn onBallDrawn = delegate { };

    /// <summary>
    /// Each delegate starts with an empty handler, so DrawBall and ShuffleCompleteDeck can invoke
    /// them with no subscribers; being static, they are shared by every DeckManager asset.
    /// </summary>
    public static BallDrawn onBallUsed = delegate(GameObject ball) { };

    public static BallUpgraded onBallUpgraded = delegate(GameObject previous, GameObject post) { };

    /// <summary>
    ///     Event fired when the deck is empty.
    /// </summary>
    public static DeckEmpty onDeckEmpty = delegate { };

    public static Shuffled onDeckShuffled = delegate(int a) { };

    public static System.Action onDeckSizeChanged = delegate { };

    /// <summary>
    /// Static, so all DeckManager assets share one complete deck; it is null until InstantiateDeck
    /// first runs, and SaveDeckData and LoadDeckData check for that.
    /// </summary>
    public static List<GameObject> completeDeck = null;

    public static int DeckSize
    {
        get
        {
            if (completeDeck != null) return completeDeck.Count;
            return 0;
        }
    }

    /// <summary>
    /// Resets completeDeck and battleDeck, creates the complete-deck container the first time or
    /// empties it later, then clones each given prefab into it. The container must exist before the
    /// loop, since AddOrbToDeckSilent skips orbs while it is missing. Size-change listeners are not
    /// notified.
    /// </summary>
    public void InstantiateDeck(List<GameObject> orbs)
    {
        if (completeDeck == null) completeDeck = new List<GameObject>();
        else completeDeck.Clear();

        if (battleDeck == null) battleDeck = new List<GameObject>();
        else battleDeck.Clear();

        if (completeDeckOrbContainerInstance == null)
        {
            completeDeckOrbContainerInstance = Instantiate(completeDeckOrbContainerPrefab);
            // Keeps the complete deck's orb clones alive across scene loads.
            DontDestroyOnLoad(completeDeckOrbContainerInstance);
        }
        else
            completeDeckOrbContainerInstance.transform.MMDestroyAllChildren();

        foreach (var t in orbs)
            AddOrbToDeckSilent(t);
    }


    /// <summary>
    /// Builds the debug deck only when completeDeck is null; an existing but empty deck is left as
    /// it is.
    /// </summary>
    public void SafeDebugInstantiateDeck()
    {
        if (completeDeck == null) InstantiateDeck(_debugDeck.Balls);
        if (battleDeck == null) battleDeck = new List<GameObject>();
    }

    /// <summary>
    ///     Initialize the shuffled, drawable deck by shuffling the complete deck
    ///     (or the battle deck) randomly.
    /// </summary>
    /// <param name="fromComplete"></param>
    public void ShuffleCompleteDeck(bool fromComplete = true)
    {
        //If we don't have a completeDeck, (from a debug condition)
        //make a debug deck. This might cause blank pachinko sometimes though.
        if (completeDeck == null || completeDeck.Count == 0)
            if (Debug.isDebugBuild)
            {
                Debug.Log("ShuffleCompleteDeck called without any deck information. Using DebugDeck. " + completeDeck +
                          " len: " + completeDeck?.Count);
                InstantiateDeck(_debugDeck.Balls);
            }

        // Only this array copy is shuffled, so the order of the source list is unchanged.
        var unShuffledDeck = fromComplete ? completeDeck.ToArray() : battleDeck.ToArray();

        //Add some variability against the seed hack
        for (int i = unShuffledDeck.Length, j = 0; j < i - 1; j++)
        {
            // Random.Range on ints excludes the upper bound, so swapIndex runs from j to i - 1.
            // For three orbs: j = 0 swaps with an index in 0..2, j = 1 swaps with 1..2, and the
            // loop stops at j = 2 because the last slot has nothing left to swap with.
            var swapIndex = j + Random.Range(0, i - j);
            (unShuffledDeck[swapIndex], unShuffledDeck[j]) = (unShuffledDeck[j], unShuffledDeck[swapIndex]);
        }

        shuffledDeck.Clear();

        // A full shuffle destroys the old battle clones and clones every shuffled complete-deck
        // orb again, so changes made to battle clones do not carry over. The battle-deck path
        // reuses the existing clones.
        if (fromComplete)
        {
            if (battleDeck == null)
                battleDeck = new List<GameObject>();

            if (battleDeckOrbContainerInstance == null)
                battleDeckOrbContainerInstance = Instantiate(battleDeckOrbContainerPrefab);

            var battleDeckOrbContainer = battleDeckOrbContainerInstance.transform;
            battleDeckOrbContainer.transform.MMDestroyAllChildren();
            battleDeck.Clear();

            foreach (var orb in unShuffledDeck)
            {
                var pachinkoBall = Instantiate(orb, battleDeckOrbContainer);
                battleDeck.Add(pachinkoBall);
                PushOrbToShuffleDeck(pachinkoBall, fromComplete);
            }
        }
        else
        {
            foreach (var ball in unShuffledDeck)
                PushOrbToShuffleDeck(ball, fromComplete);
        }

        // Reports the stack size, which can be smaller than the deck when a copy orb found nothing
        // to copy.
        onDeckShuffled(shuffledDeck.Count);
    }

    /// <summary>
    /// Pushes one orb onto the bag. An orb with CopyOrbOnReload is replaced by a fresh clone of
    /// some other random non-copy orb from the chosen deck, and the clone gets a new id. If 20
    /// random picks all land on copy orbs, nothing is pushed. Persistent orbs have their
    /// persistence reset before the push.
    /// </summary>
    private void PushOrbToShuffleDeck(GameObject orb, bool useCompleteDeck)
    {
        var pachinkoBall = orb;
        //Handle orbs with modifiers
        if (orb.GetComponent<Battle.Pachinko.BallBehaviours.CopyOrbOnReload>())
        {
            GameObject copyOrb = null;

            //Try 20 times to find a non-CopyOrb ball in your deck, otherwise your deck must be all mirrorballs.
            for (int i = 20; copyOrb == null && i > 0; i--)
            {
                // Picks are made with replacement, so in a deck of mostly copy orbs all 20 tries
                // can miss the few other orbs.
                var testOrb = useCompleteDeck
                    ? completeDeck[Random.Range(0, completeDeck.Count)]
                    : battleDeck[Random.Range(0, battleDeck.Count)];

                if (!testOrb.GetComponent<Battle.Pachinko.BallBehaviours.CopyOrbOnReload>())
                    copyOrb = testOrb;
            }

            if (copyOrb == null)
            {
                Debug.LogWarning("Unable to copy an orb, maybe the user has only Mirrorbs?");
                return;
            }

            // The clone goes under the battle container, which a full shuffle creates before it
            // gets here; on the battle-deck path the container comes from an earlier full shuffle.
            pachinkoBall = Instantiate(copyOrb, battleDeckOrbContainerInstance.transform);
            pachinkoBall.GetComponent<Attack>().SetId();
        }

        //Reset persistent orbs
        var persistent = pachinkoBall.GetComponent<Battle.Pachinko.PersistentOrb>();
        if (persistent != null)
            persistent.ResetPersistenceLevel();

        shuffledDeck.Push(pachinkoBall);
    }

    /// <summary>
    ///     As opposed to <c>ShuffleCompleteDeck</c>, this function
    ///     uses the battle deck rather than the complete deck.
    /// </summary>
    /// <remarks>
    ///     <see cref="ShuffleCompleteDeck" />
    /// </remarks>
    public void ShuffleBattleDeck()
    {
        ShuffleCompleteDeck(false);
    }

    /// <summary>
    /// When the given persistent orb has been drawn but still has charges (0 &lt;= remaining &lt;
    /// modifiedPersistLevel), pops the top of the bag and resets that orb's persistence; DrawBall
    /// leaves such an orb on top while it has charges. An orb that has not been drawn yet, or is
    /// already spent, is left alone.
    /// </summary>
    public void ClearCurrentPersistCharges(Battle.Pachinko.PersistentOrb currentPersist)
    {
        if (currentPersist == null) return;
        if (shuffledDeck.Count > 0)
        {
            var remainingPersist = currentPersist.remainingPersistence;
            var current = currentPersist.modifiedPersistLevel;

            if (remainingPersist >= 0 && remainingPersist < current)
            {
                var persistentBall = shuffledDeck.Pop().GetComponent<Battle.Pachinko.PersistentOrb>();
                persistentBall.ResetPersistenceLevel();
            }
        }
    }

    /// <summary>
    ///     Pulling a ball from the shuffled deck.
    /// </summary>
    /// <returns>The next ball prefab</returns>
    public GameObject DrawBall()
    {
        if (shuffledDeck == null || shuffledDeck.Count == 0)
            return null;

        // Peeks rather than pops, since a persistent orb stays on top for several draws.
        var drawnBall = shuffledDeck.Peek();

        //Manage persistent ball logic
        var persistentOrb = drawnBall.GetComponent<Battle.Pachinko.PersistentOrb>();
        // A persistent orb fires onBallUsed only on its first draw, while remaining still equals
        // its level. It leaves the bag only once its remaining count drops below zero, and until
        // then each DrawBall returns the same object. Orbs without persistence, or with a negative
        // count, fire onBallUsed and are popped at once.
        if (persistentOrb != null && persistentOrb.remainingPersistence >= 0)
        {
            if (persistentOrb.remainingPersistence == persistentOrb.modifiedPersistLevel)
                onBallUsed?.Invoke(drawnBall);

            persistentOrb.DecreasePersistenceLevel();
            if (persistentOrb.remainingPersistence < 0) shuffledDeck.Pop();
        }
        else
        {
            onBallUsed?.Invoke(drawnBall);
            shuffledDeck.Pop();
        }

        onBallDrawn?.Invoke(drawnBall);

        // Raised after onBallDrawn, so listeners hear about the last ball before the empty notice.
        if (shuffledDeck.Count == 0) onDeckEmpty();

        return drawnBall;
    }

    /// <summary>
    /// Public form of AddOrbToDeckSilent that also raises onDeckSizeChanged.
    /// </summary>
    public void AddOrbToDeck(GameObject orbPrefab)
    {
        AddOrbToDeckSilent(orbPrefab);
        onDeckSizeChanged?.Invoke();
    }

    /// <summary>
    /// Stores a clone, not the prefab, under the complete-deck container and gives it a new id
    /// through SetId; it does nothing until InstantiateDeck has created the container.
    /// </summary>
    private void AddOrbToDeckSilent(GameObject orbPrefab)
    {
        if (completeDeckOrbContainerInstance != null)
        {
            var newOrb = Instantiate(orbPrefab, completeDeckOrbContainerInstance.transform);
            newOrb.GetComponent<Attack>().SetId();
            completeDeck.Add(newOrb);
        }
    }
    
    /// <summary>
    /// Soft remove the specified orb from the deck, but not the bag (shuffled deck). Useful for orb drops that should return to the bag.
    /// </summary>
    /// <param name="orb"></param>
    /// <param name="deepRemove"> if true, we also remove from the bag (shuffled) orb. </param>
    public void SoftRemoveSpecifiedOrbFromDeck(GameObject orb, bool deepRemove = false)
    {
        //Handle cases (oranges) where another orb might be removed and preferred to 'fling it away'
        if (deepRemove)
        {
            RemoveSpecifiedOrbFromDeck(orb);
            return;
        }
        
        // Removes only this exact object, unlike RemoveSpecifiedOrbFromDeck, and tells listeners
        // only when something was removed; the bag is not touched.
        if (completeDeck.Remove(orb))
        {
            CheckCompleteDeckEmpty();
            onDeckSizeChanged?.Invoke();
        }
    }
    
    
    /// <summary>
    /// Removes the exact object if it is in completeDeck. Otherwise it removes the first orb that
    /// Attack.IsEquivalent matches, which is how battle or bag clones map back to their
    /// complete-deck entry. If nothing matches, a warning is logged and onDeckSizeChanged still
    /// fires.
    /// </summary>
    public void RemoveSpecifiedOrbFromDeck(GameObject orb)
    {
        if (!completeDeck.Remove(orb))
        {
            //We couldn't remove exactly this Attack, search for a match
            var attack = orb.GetComponent<Attack>();
            foreach (var candidate in completeDeck)
            {
                if (Attack.IsEquivalent(candidate.GetComponent<Attack>(), attack))
                {
                    // Removing during the foreach works only because the method returns right
                    // after.
                    completeDeck.Remove(candidate);
                    onDeckSizeChanged?.Invoke();
                    return;
                }
            }

            Debug.LogWarning("Attempt to remove " + attack.GetNameWithLevel() + " from completeDeck failed.");
        }

        CheckCompleteDeckEmpty();
        onDeckSizeChanged?.Invoke();
    }

    /// <summary>
    /// Removes the first equivalent orb from battleDeck, breaking right after the removal so the
    /// enumerator never sees the changed list; the bag is not changed.
    /// </summary>
    public void RemoveOrbFromBattleDeck(GameObject orb)
    {
        foreach (var battleOrb in battleDeck)
        {
            var battleAttack = battleOrb.GetComponent<Attack>();
            var orbAttack = orb.GetComponent<Attack>();
            if (Attack.IsEquivalent(battleAttack, orbAttack))
            {
                battleDeck.Remove(battleOrb);
                CheckBattleDeckEmpty();
                break;
            }
        }
    }

    
    #region OnFire Stats
    
    /// <summary>
    /// Applies stat modifications to the battle and complete decks based on the fired ball.
    /// </summary>
    public void ModifyStatsOnFire(GameObject ballFired)
    {
        Attack firedAttack = ballFired.GetComponent<Attack>();
        GameObject targetOrb = null;

        // Matches by Attack.id, not by reference, so the fired ball can be a different object from
        // the deck entry.
        foreach (var battleDeckOrb in battleDeck)
        {
            Attack battleDeckOrbAttack = battleDeckOrb.GetComponent<Attack>();
            if (firedAttack.id == battleDeckOrbAttack.id)
            {
                targetOrb = battleDeckOrb;
                break;
            }
        }

        if (targetOrb != null)
        {
            ApplyAllFireStatModsToOrb(targetOrb);
        }

        // targetOrb is not reset before this search, so when no complete-deck orb has the id, the
        // permanent modifiers below run on the battle-deck match found above.
        foreach (var completeOrb in completeDeck)
        {
            Attack completeDeckOrbAttack = completeOrb.GetComponent<Attack>();
            if (firedAttack.id == completeDeckOrbAttack.id)
            {
                targetOrb = completeOrb;
                break;
            }
        }

        if (targetOrb != null)
        {
            // Permanent modifiers are read from the orb's own components only, while
            // ApplyAllFireStatModsToOrb also includes children.
            var permanentStatModifiers = targetOrb.GetComponents<IModifiesPermanentStats>();
            if (permanentStatModifiers != null && permanentStatModifiers.Length > 0)
            {
                foreach (var statsModScript in permanentStatModifiers)
                {
                    statsModScript.ModifyStatsOnFire();
                }
            }
        }
    }

    private void ApplyAllFireStatModsToOrb(GameObject orb)
    {
        IModifiesBattleStats[] battleStatModifiers =
            orb.GetComponentsInChildren<IModifiesBattleStats>();

        if (battleStatModifiers != null && battleStatModifiers.Length > 0)
        {
            foreach (var modifier in battleStatModifiers)
            {
                modifier.ModifyStatsOnFire();
            }
        }
    }

    #endregion

    /// <summary>
    /// An orb counts as upgradeable when its Attack has a NextLevelPrefab; orbs with no Attack are
    /// skipped by the null-conditional.
    /// </summary>
    public List<GameObject> GetUpgradeableOrbs()
    {
        var upgradeableOrbs = new List<GameObject>();
        foreach (var orb in completeDeck)
            if (orb.GetComponent<Attack>()?.NextLevelPrefab != null)
                upgradeableOrbs.Add(orb);
        return upgradeableOrbs;
    }


    /// <summary>
    /// Same test over the bag, in pop order; these are battle clones, not completeDeck entries.
    /// </summary>
    public List<GameObject> GetShuffledUpgradeableOrbs()
    {
        var upgradeableOrbs = new List<GameObject>();
        foreach (var orb in shuffledDeck)
            if (orb.GetComponent<Attack>()?.NextLevelPrefab != null)
                upgradeableOrbs.Add(orb);
        return upgradeableOrbs;
    }

    /// <summary>
    /// Returns the upgraded prefab, or null when nothing in completeDeck can be upgraded.
    /// </summary>
    public GameObject UpgradeRandomOrb()
    {
        var upgradeableOrbs = GetUpgradeableOrbs();
        if (upgradeableOrbs.Count > 0)
        {
            var orbToUpgrade = upgradeableOrbs[Random.Range(0, upgradeableOrbs.Count)];
            return UpgradeSpecificOrb(orbToUpgrade);
        }

        return null;
    }

    /// <summary>
    /// Adds a clone of the next-level prefab first and then removes the old orb, so the deck size
    /// is unchanged. It returns the prefab rather than the new clone, and DialogueUpgradeOrb reads
    /// its Attack from that prefab. An orb taken from the bag is removed through the equivalence
    /// search in RemoveSpecifiedOrbFromDeck.
    /// </summary>
    public GameObject UpgradeSpecificOrb(GameObject toUpgrade)
    {
        var upgradedBallPrefab = toUpgrade.GetComponent<Attack>().NextLevelPrefab;
        var upgradedBallObject =
            Instantiate(upgradedBallPrefab, completeDeckOrbContainerInstance.transform);

        upgradedBallObject.GetComponent<Attack>().SetId();

        completeDeck.Add(upgradedBallObject);

        RemoveSpecifiedOrbFromDeck(toUpgrade);
        return upgradedBallPrefab;
    }

    public void DuplicateAllOrbs()
    {
        // The shuffle runs before duplication, so the battle deck and the bag hold only the old
        // orbs.
        ShuffleCompleteDeck();
        // ToArray takes a snapshot, so the loop does not run over the orbs it adds; each orb gains
        // one copy, and 5 orbs become 10.
        foreach (var orb in completeDeck.ToArray())
            AddOrbToDeck(orb);
    }

    public void RemoveHalfOrbs()
    {
        // Rounds down: 7 orbs lose 3, and a single orb loses none.
        var halfSize = Mathf.FloorToInt(completeDeck.Count * .5f);
        for (var i = 0; i < halfSize; i++)
            RemoveRandomOrbFromDeck();
    }

    public int GetNumberOfStonesInDeck()
    {
        var stoneCount = 0;
        foreach (var orb in completeDeck)
        {
            var attack = orb.GetComponent<Attack>();
            if (attack != null && attack.IsStone)
                stoneCount++;
        }

        return stoneCount;
    }

    /// <summary>
    /// Expects a non-empty deck: with zero orbs Random.Range(0, 0) returns 0 and RemoveAt(0)
    /// throws.
    /// </summary>
    public void RemoveRandomOrbFromDeck()
    {
        var idx = Random.Range(0, completeDeck.Count);
        completeDeck.RemoveAt(idx);
        CheckCompleteDeckEmpty();
        onDeckSizeChanged?.Invoke();
    }

    #region Deck Checks

    private void CheckBattleDeckEmpty()
    {
    }

    private void CheckCompleteDeckEmpty()
    {
    }

    #endregion

    #region Dialogue Population Helper Functions

    // Populate values for dialogue reactions/failure.

    private void ClearDialogueOrbMapping()
    {
        // Called at the start of each populate method, so keys from an earlier choice do not
        // linger.
        if (_dialogueOrbMapping == null)
            _dialogueOrbMapping = new Dictionary<string, GameObject>();
        else
            _dialogueOrbMapping.Clear();
    }
    
    /// <summary>
    /// Sets the Lua variable player_has_egg, so a conversation can branch on whether any
    /// completeDeck orb is an egg.
    /// </summary>
    public void DialoguePopulatePlayerOwnsEgg()
    {
        var playerHasEgg = false;
        foreach (var orb in completeDeck)
        {
            var attack = orb.GetComponent<Attack>();
            if (attack.IsEgg)
            {
                playerHasEgg = true;
                break;
            }
        }

        DialogueLua.SetVariable("player_has_egg", playerHasEgg);
    }

    /// <summary>
    /// Removes the first egg from the player deck.
    /// This should be normally the <b>only</b> egg.
    /// </summary>
    public void DialogueRemoveFirstEgg()
    {
        // Removing inside the foreach works only because the loop breaks at once; size listeners
        // are not notified.
        foreach (var orb in completeDeck)
        {
            var attack = orb.GetComponent<Attack>();
            if (attack.IsEgg)
            {
                completeDeck.Remove(orb);
                break;
            }
        }
    }
    
    /// <summary>
    /// Stores up to numChosen stones as randomOrb0, randomOrb1 and so on. It takes all level 1
    /// stones first, then level 2, then level 3, and ignores stones of other levels. Order within a
    /// level follows completeDeck, which the shuffle leaves unchanged because it works on a copy.
    /// For numChosen 3 with two level 1 and two level 2 stones, both level 1 stones and the first
    /// level 2 stone are chosen.
    /// </summary>
    public void DialoguePopulateLowestStones(int numChosen)
    {
        ClearDialogueOrbMapping();
        ShuffleCompleteDeck();
        //Gather orbs of each stone level
        var ls1Stones = new List<GameObject>();
        var ls2Stones = new List<GameObject>();
        var ls3Stones = new List<GameObject>();
        foreach (var orb in completeDeck)
        {
            var attack = orb.GetComponent<Attack>();
            if (attack == null || !attack.IsStone) continue;

            switch (attack.Level)
            {
                case 1:
                    ls1Stones.Add(orb);
                    break;
                case 2:
                    ls2Stones.Add(orb);
                    break;
                case 3:
                    ls3Stones.Add(orb);
                    break;
                default:
                    continue;
            }
        }

        var count = 0;
        foreach (var orb in ls1Stones)
        {
            var key = "randomOrb" + count;
            _dialogueOrbMapping[key] = orb;
            DialogueLua.SetVariable(key, orb.GetComponent<Attack>().GetNameWithLevel());
            count++;
            if (count >= numChosen) return;
        }

        foreach (var orb in ls2Stones)
        {
            var key = "randomOrb" + count;
            _dialogueOrbMapping[key] = orb;
            DialogueLua.SetVariable(key, orb.GetComponent<Attack>().GetNameWithLevel());
            count++;
            if (count >= numChosen) return;
        }

        foreach (var orb in ls3Stones)
        {
            var key = "randomOrb" + count;
            _dialogueOrbMapping[key] = orb;
            DialogueLua.SetVariable(key, orb.GetComponent<Attack>().GetNameWithLevel());
            count++;
            if (count >= numChosen) return;
        }
    }

    /// <summary>
    /// The top of the freshly shuffled bag is a random battle clone, and AddOrbToDeck clones it
    /// again into the complete deck; Stack.Peek throws if the bag is empty.
    /// </summary>
    public void DialogueDuplicateRandomOrb()
    {
        ClearDialogueOrbMapping();

        ShuffleCompleteDeck();
        var chosen = shuffledDeck.Peek();
        DialogueLua.SetVariable("orb0", chosen.GetComponent<Attack>().GetNameWithLevel());
        AddOrbToDeck(shuffledDeck.Peek());
    }

    /// <summary>
    /// Clearing the list leaves the old clones under the container; each pool orb is then added
    /// once and named in orb0, orb1 and so on.
    /// </summary>
    public void DialogueRemoveAllOrbsAndAddNew(OrbPool orbPool)
    {
        ClearDialogueOrbMapping();

        completeDeck.Clear();

        int i = 0;
        foreach (GameObject randomOrb in orbPool.AvailableOrbs)
        {
            AddOrbToDeck(randomOrb);

            DialogueLua.SetVariable("orb" + i, randomOrb.GetComponent<Attack>().GetNameWithLevel());
            i++;
        }
    }

    public void DialogueAddOrb(GameObject orbToAdd)
    {
        AddOrbToDeck(orbToAdd);
        DialogueLua.SetVariable("addedOrb", orbToAdd.GetComponent<Attack>().GetNameWithLevel());
    }

    public void DialogueRemoveOrb(GameObject orbToRemove)
    {
        RemoveSpecifiedOrbFromDeck(orbToRemove);
        DialogueLua.SetVariable("lostOrb", orbToRemove.GetComponent<Attack>().GetNameWithLevel());
    }

    /// <summary>
    /// Adds every pool orb once on top of the existing deck, naming them orb0, orb1 and so on.
    /// </summary>
    public void DialogueAddMultipleOrbs(OrbPool orbPool)
    {
        ClearDialogueOrbMapping();

        int i = 0;
        foreach (var randomOrb in orbPool.AvailableOrbs)
        {
            AddOrbToDeck(randomOrb);

            DialogueLua.SetVariable("orb" + i, randomOrb.GetComponent<Attack>().GetNameWithLevel());
            i++;
        }
    }

    public void AddRandomOrbFromPool(OrbPool orbPool)
    {
        ClearDialogueOrbMapping();

        var randomOrbIndex = Random.Range(0, orbPool.AvailableOrbs.Length);
        var randomOrb = orbPool.AvailableOrbs[randomOrbIndex];
        AddOrbToDeck(randomOrb);
        DialogueLua.SetVariable("orb0", randomOrb.GetComponent<Attack>().GetNameWithLevel());
    }

    /// <summary>
    /// Three independent picks, so the same pool orb can be added more than once.
    /// </summary>
    public void AddThreeRandomOrbsFromPool(OrbPool orbPool)
    {
        ClearDialogueOrbMapping();

        for (var i = 0; i < 3; i++)
        {
            var randomOrbIndex = Random.Range(0, orbPool.AvailableOrbs.Length);
            var randomOrb = orbPool.AvailableOrbs[randomOrbIndex];
            AddOrbToDeck(randomOrb);

            DialogueLua.SetVariable("orb" + i, randomOrb.GetComponent<Attack>().GetNameWithLevel());
        }
    }

    /// <summary>
    /// Takes the first numChosen upgradeable orbs from the freshly shuffled bag, capped by how many
    /// exist, and stores them under keys randomOrb0 onward.
    /// </summary>
    public void DialoguePopulateUpgradableOrbs(int numChosen)
    {
        ClearDialogueOrbMapping();

        //Shuffle deck for variability
        ShuffleCompleteDeck();

        var upgradableOrbs = GetShuffledUpgradeableOrbs();
        numChosen = Mathf.Min(numChosen, upgradableOrbs.Count);

        for (var i = 0; i < numChosen; i++)
        {
            var key = "randomOrb" + i;
            var orb = upgradableOrbs[i];
            _dialogueOrbMapping[key] = orb;
            DialogueLua.SetVariable(key, orb.GetComponent<Attack>().GetNameWithLevel());
        }
    }

    /// <summary>
    /// Pops the chosen orbs, so they are distinct and leave the bag; a later upgrade or removal
    /// finds their complete-deck entry by equivalence.
    /// </summary>
    public void DialoguePopulateRandomOrbs(int numChosen)
    {
        ClearDialogueOrbMapping();

        //Shuffle deck for variability
        ShuffleCompleteDeck();

        numChosen = Mathf.Min(numChosen, shuffledDeck.Count);

        for (var i = 0; i < numChosen; i++)
        {
            var key = "randomOrb" + i;
            var orb = shuffledDeck.Pop();
            _dialogueOrbMapping[key] = orb;
            DialogueLua.SetVariable(key, orb.GetComponent<Attack>().GetNameWithLevel());
        }
    }

    /// <summary>
    /// The key must come from a populate call made since the last ClearDialogueOrbMapping, or the
    /// dictionary lookup throws KeyNotFoundException.
    /// </summary>
    public void DialogueUpgradeOrb(string orbKey)
    {
        var toUpgrade = _dialogueOrbMapping[orbKey];
        toUpgrade = UpgradeSpecificOrb(toUpgrade);
        var upgradedAttack = toUpgrade.GetComponent<Attack>();
        DialogueLua.SetVariable("upgradedOrb", upgradedAttack.Name);
        DialogueLua.SetVariable("upgradedOrbVerbose", upgradedAttack.GetNameWithLevel());
        DialogueLua.SetVariable("upgradedLevel", upgradedAttack.Level);
    }

    public void DialogueRemoveOrb(string orbKey)
    {
        var toRemove = _dialogueOrbMapping[orbKey];
        RemoveSpecifiedOrbFromDeck(toRemove);
        DialogueLua.SetVariable("lostOrb", toRemove.GetComponent<Attack>().GetNameWithLevel());
    }

    #endregion

    #region DataPersistence

    /// <summary>
    /// Saves names rather than objects; LoadDeckData turns each one back into a prefab path under
    /// Prefabs/Orbs.
    /// </summary>
    public void SaveDeckData()
    {
        if (completeDeck == null)
        {
            Debug.LogError("DeckManager::SaveDeckData(): Attempted to save a deck, but completeDeck was null. Bailing.");
            return;
        }

        string[] prefabNames = new string[completeDeck.Count];
        for (int i = 0; i < completeDeck.Count; i++)
        {
            string prefabName = completeDeck[i].name;
            /* For some reason, unity will set the name of the created object to name + "(Clone)", so strip that off for all orbs */
            if (prefabName.EndsWith("(Clone)"))
            {
                // Unity names a clone as the prefab name plus (Clone), so a saved Stone(Clone)
                // becomes Stone and matches the prefab file.
                prefabName = prefabName.Replace("(Clone)", "");
            }

            prefabNames[i] = prefabName;
        }

        DeckManagerSaveData saveData = new DeckManagerSaveData(prefabNames);
        saveData.Save();
    }

    /// <summary>
    /// Needs completeDeck to exist already, then rebuilds the whole deck through InstantiateDeck
    /// from the saved names.
    /// </summary>
    public void LoadDeckData()
    {
        if (completeDeck == null)
        {
            Debug.LogError("DeckManager::LoadDeckData(): Attempted to load a deck, but completeDeck was null. Bailing.");
            return;
        }

        // The cast assumes the record under KEY was written by SaveDeckData.
        DeckManagerSaveData loadData = (DeckManagerSaveData)DataSerializer.Load<SaveObjectData>(DeckManagerSaveData.KEY);

        List<GameObject> orbs = new List<GameObject>();
        foreach (var prefabName in loadData.PrefabNames)
        {
            var orbPrefab = Resources.Load<GameObject>("Prefabs/Orbs/" + prefabName);
            // A missing prefab is logged and left out, so the rest of the deck still loads.
            if (orbPrefab == null)
            {
                Debug.LogError("Prefab/Orbs/" + prefabName + ".prefab not found when loading deck!");
                continue;
            }

            orbs.Add(orbPrefab);
        }

        InstantiateDeck(orbs);
    }

    #endregion

    #region Relics

    // ReSharper disable Unity.PerformanceAnalysis
    public void RelicModifyDeck(Relic relic)
    {
        // Only ADD_ORBS_AND_UPGRADE changes the deck. It adds two random pool orbs, possibly the
        // same one, then runs four random upgrades, which may pick the new orbs or upgrade one orb
        // twice. An upgrade does nothing when no orb is upgradeable.
        RelicEffect relicEffect = relic.effect;

        if (relicEffect == RelicEffect.ADD_ORBS_AND_UPGRADE)
        {
            for (int i = 0; i < 2; i++)
            {
                GameObject orbPrefab = OrbPool.AvailableOrbs[Random.Range(0, OrbPool.AvailableOrbs.Length)];
                AddOrbToDeck(orbPrefab);
            }

            for (int i = 0; i < 4; i++)
            {
                UpgradeRandomOrb();
            }
        }
    }

    #endregion
}

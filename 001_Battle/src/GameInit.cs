/*
 * Sets up a new run on Start. It resets the player health variables and relics, builds the deck
 * from the initial deck plus any extra stones the cruciball manager grants, and clears some static
 * run data. For a new game it fades in the relic-choice canvas and the persistent UI and shows
 * three common relics. Otherwise it shows the UI at once and loads the map scene. ChooseRelic and
 * SkipRelic are the canvas callbacks, and both end by fading the canvas out and loading the map
 * scene when the fade completes.
 */
using System.Collections.Generic;
using DG.Tweening;
using UI.ControllerSupport;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameInit : MonoBehaviour
{
    [SerializeField] private float _chooseRelicCanvasFadeInTime = 2f;
    [SerializeField] private float _chooseRelicCanvasFadeOutTime = 1f;
    
    public static string BOSS_STREAK_PREF_STRING = "ReachedBossStreak";

    [Header("Player SO Vars")]
    public FloatVariable playerHealth;
    public FloatVariable maxPlayerHealth;

    [Header("Managers")]
    [SerializeField] private Cruciball.CruciballManager _cruciballManager;
    [SerializeField] private DeckData _initialDeck;
    [SerializeField] private DeckManager _deckManager;
    [SerializeField] private Relics.RelicManager _relicManager;

    [Header("SceneObjects")]
    [SerializeField] private GameObject _chooseRelicCanvas;
    [SerializeField] private RelicIcon[] _chooseRelicIcons;

    [Header("Load Data")]
    [SerializeField] private LoadMapData LoadData;

    private List<Relics.Relic> _chosenRelics;
    
    private bool _relicsAvailable = true;        // place to modify behavior of relic acquisition

    public bool debugGrantRelic = false;

    void Start()
    {

        // The null-conditional calls let a scene without these variables assigned skip the reset.
        playerHealth?.Reset();
        maxPlayerHealth?.Reset();

        _deckManager.InstantiateDeck(_initialDeck.Balls);

        _relicManager.Reset();

        var additionalStartingBalls = _cruciballManager.AdditionalStarterStones();

        // One extra stone orb is added for each count returned, e.g. 2 adds two stones.
        for (int i = 0; i < additionalStartingBalls; i++)
        {
            _deckManager.AddOrbToDeck(_cruciballManager.stonePrefab.gameObject);
        }

        PopulateSuggestionOrbs.ShouldForceNewOrb = true;

        // Requires an object tagged PersistentUI to exist when Start runs.
        var persistentUICanvasGroup = GameObject.FindGameObjectWithTag("PersistentUI").GetComponent<CanvasGroup>();

        StaticGameData.hasReachedBoss = false;
        StaticGameData.specificNodeOverride = null;
        StaticGameData.relicRarityOverride = Relics.RelicRarity.NONE;
        if (LoadData.NewGame)
        {
            // don't load map scene
            // let player choose from 3 common relics

            _chooseRelicCanvas.GetComponent<CanvasGroup>().DOFade(1f, _chooseRelicCanvasFadeInTime);

            // fade persistent ui here
            persistentUICanvasGroup.DOFade(1f, _chooseRelicCanvasFadeInTime).From(0f);
            
            // The icon loop below is bounded by the number of relics returned, so any icons beyond
            // that count are left unchanged.
            _chosenRelics = new List<Relics.Relic>(_relicManager.GetMultipleRelicsOfRarity(3, Relics.RelicRarity.COMMON, true));

            for (int i = 0; i < _chosenRelics.Count; i++)
            {
                _chooseRelicIcons[i].SetRelic(_chosenRelics[i]);
            }
        }
        else
        {
            persistentUICanvasGroup.alpha = 1f;
            LoadMapScene();
        }
    }

    public void ChooseRelic(int chosenIndex = 0)
    {
        if (_relicsAvailable)
        {
            // chosenIndex indexes _chosenRelics, so 0 picks the first icon's relic.
            _relicManager.AddRelic(_chosenRelics[chosenIndex]);
            SkipRelic();
        }
    }

    public void SkipRelic()
    {
        RelicIcon.HideTooltip(false);
        // Clearing this makes any later ChooseRelic call do nothing, so only one relic can be
        // added.
        _relicsAvailable = false;
        var canvasGroup = _chooseRelicCanvas.GetComponent<CanvasGroup>();
        // Disabling the raycaster stops further clicks from reaching the icons while the canvas
        // fades out.
        canvasGroup.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = false;
        // The scene loads only after the fade-out tween completes.
        canvasGroup.DOFade(0f, _chooseRelicCanvasFadeOutTime).onComplete += LoadMapScene;
    }

    void LoadMapScene()
    {
        SceneManager.LoadScene(LoadData.SceneToLoad);
    }
}

// The treasure room's driver: sets up the room from its MapDataTreasure, offers the chest's relic when the chest is opened, then returns to the map.
using Relics;
using Scenarios;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChestScenarioController : MonoBehaviour
{
    private const string FALLBACK_MAP_SCENE = "ForestMap";

    /// <summary>
    /// Bomb chests opened this run; the map saves and restores it.
    /// </summary>
    public static int bombChestsOpened;

    [Tooltip("Used when the scene is started without treasure data from the map.")]
    [SerializeField] private MapDataTreasure _debugData;
    [SerializeField] private RelicManager _relicManager;
    [Tooltip("Offers the relic (accept or skip); when missing, the relic is given at once.")]
    [SerializeField] private TextScenarioInteractions _relicOffer;
    [SerializeField] private float _fadeTime = 0.6f;

    private MapDataTreasure _data;
    private bool _opened;
    private bool _leaving;

    private void OnEnable()
    {
        TextScenarioInteractions.OnInteractionComplete += HandleRewardTaken;
    }

    private void OnDisable()
    {
        TextScenarioInteractions.OnInteractionComplete -= HandleRewardTaken;
    }

    private void Start()
    {
        _data = StaticGameData.dataToLoad as MapDataTreasure;
        if (_data == null)
        {
            _data = _debugData;
        }
        if (_data != null)
        {
            if (_data.background != null)
            {
                Instantiate(_data.background);
            }
            if (_data.pegboardFrame != null)
            {
                Instantiate(_data.pegboardFrame);
            }
            foreach (GameObject doodad in _data.scenarioDoodads ?? new GameObject[0])
            {
                if (doodad != null)
                {
                    Instantiate(doodad);
                }
            }
        }
        CurtainFade.Fade(1f, 0f, _fadeTime, null);
    }

    /// <summary>
    /// Called by the chest's button. Rare with the room's rareChance (RelicManager.CHEST_RARE_CHANCE
    /// without room data), common otherwise.
    /// </summary>
    public void OpenChest()
    {
        if (_opened || _leaving)
        {
            return;
        }
        _opened = true;

        float rareChance = _data != null ? _data.rareChance : RelicManager.CHEST_RARE_CHANCE;
        RelicRarity rarity = Random.value < rareChance ? RelicRarity.RARE : RelicRarity.COMMON;
        Relic relic = _relicManager != null ? _relicManager.GetRelicOfRarity(rarity) : null;
        if (relic == null && _relicManager != null)
        {
            relic = _relicManager.consolationPrize;
        }

        if (relic == null)
        {
            Debug.LogWarning("ChestScenarioController: no relic to give.");
            ReturnToMap();
        }
        else if (_relicOffer != null)
        {
            _relicOffer.gameObject.SetActive(true);
            _relicOffer.OfferSpecificRelic(relic);
        }
        else
        {
            _relicManager.AddRelic(relic);
            ReturnToMap();
        }
    }

    /// <summary>
    /// Called by a bomb chest's button: counted for the run, then opened like any chest.
    /// </summary>
    public void OpenBombChest()
    {
        if (_opened || _leaving)
        {
            return;
        }
        bombChestsOpened++;
        OpenChest();
    }

    private void HandleRewardTaken()
    {
        if (_opened)
        {
            ReturnToMap();
        }
    }

    /// <summary>
    /// No navigation shot here: the map goes on to the current node's first child.
    /// </summary>
    private void ReturnToMap()
    {
        if (_leaving)
        {
            return;
        }
        _leaving = true;
        StaticGameData.dataToLoad = null;
        StaticGameData.chosenNextNodeIndex = 0;
        CurtainFade.Fade(0f, 1f, _fadeTime, LoadMapScene);
    }

    private void LoadMapScene()
    {
        string mapScene = string.IsNullOrEmpty(StaticGameData.activeMapScene) ? FALLBACK_MAP_SCENE : StaticGameData.activeMapScene;
        SceneManager.LoadScene(mapScene);
    }
}

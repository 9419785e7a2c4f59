/*
 * Fills a before/after panel of stat text with an optional title and tints the before text by a
 * ratio. Initialize writes raw strings. InitializeWithLocKey sets I2 Localize terms instead and
 * blanks any field whose key is null or empty. In both, a ratio above 1 gives upgradedColor, below
 * 1 gives downgradedColor, and exactly 1 restores the colour the before text had at Awake.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class UpgradeDetails : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] private TMP_Text _titleText;
    [SerializeField] protected TMP_Text _beforeText;
    [SerializeField] protected TMP_Text _afterText;

    [Header("Colours")]
    private Color regularColor = Color.white;
    [SerializeField]
    protected Color upgradedColor = Color.green;
    [SerializeField]
    protected Color downgradedColor = Color.red;

    private void Awake()
    {
        if(_beforeText != null)
        {
            regularColor = _beforeText.color;
        }
    }

    /// <summary>
    /// Example: a beforeBaseToModRatio of 1.2 tints the before text upgradedColor, and 0.8 tints it
    /// downgradedColor. The after text keeps whatever colour it had.
    /// </summary>
    public void Initialize(string title, string before, string after, float beforeBaseToModRatio = 1f, float afterBaseToModRatio = 1f)
    {
        if (_titleText != null)
        {
            _titleText.text = title;
        }
        
        _beforeText.text = before;
        if (beforeBaseToModRatio > 1f)
        {
            _beforeText.color = upgradedColor;
        }
        else if (beforeBaseToModRatio < 1f)
        {
            _beforeText.color = downgradedColor;
        }
        else
        {
            _beforeText.color = regularColor;
        }
        _afterText.text = after;
    }

    public void InitializeWithLocKey(string titleLocKey, string beforeLocKey, string afterLocKey, float beforeBaseToModRatio = 1f, float afterBaseToModRatio = 1f)
    {
        if(_titleText != null && !string.IsNullOrEmpty(titleLocKey))
        {
            // When a key is given, the target text must carry a Localize component, and its text
            // comes from that term rather than being set here.
            _titleText.GetComponent<Localize>().Term = titleLocKey;
        }
        else if (_titleText != null)
        {
            _titleText.text = "";
        }
        
        if (!string.IsNullOrEmpty(beforeLocKey))
        {
            _beforeText.GetComponent<Localize>().Term = beforeLocKey;

        }
        else
        {
            // An empty key clears the text instead of leaving the text from an earlier term.
            _beforeText.text = "";
        }
        if (beforeBaseToModRatio > 1f)
        {
            _beforeText.color = upgradedColor;
        }
        else if (beforeBaseToModRatio < 1f)
        {
            _beforeText.color = downgradedColor;
        }
        else
        {
            _beforeText.color = regularColor;
        }

        if (!string.IsNullOrEmpty(afterLocKey))
        {
            _afterText.GetComponent<Localize>().GetComponent<Localize>().Term = afterLocKey;
        }
        else
        {
            _afterText.text = "";
        }
    }
}

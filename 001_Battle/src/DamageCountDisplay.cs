/*
 * Shows floating damage, heal and crit labels drawn from an object pool and parented to a UI
 * canvas. CreateText fades each label out with a tween after a fully opaque period. It dims the
 * previous label while that label is still active, and steps a shared z offset so labels created
 * in a row get distinct depths. The static offset and previous label are shared by all instances.
 */
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class DamageCountDisplay : MonoBehaviour
{
    [SerializeField]
    private float textFullOpacityTime = 0.25f;

    [SerializeField]
    private Canvas _uiCanvas;

    [SerializeField]
    private ObjectPool _damageLabelPool;

    [SerializeField]
    private Color critTextColor = Color.yellow;

    [SerializeField]
    private Color healTextColor = Color.green;

    private static float runningZOffset = 0f;

    private static TMPro.TMP_Text _previous;

    private void OnEnable()
    {
        // Adds a pool component when none is assigned, so CreateText has a pool to draw from.
        if (_damageLabelPool == null)
        {
            _damageLabelPool = gameObject.AddComponent<ObjectPool>();
        }
    }

    public void DisplayDamage(float damage, Vector2 position)
    {
        CreateText(damage.ToString(), position, Color.white);
    }

    public void DisplayHeal(float damage, Vector2 position)
    {
        CreateText(damage.ToString(), position, healTextColor);
    }

    public void DisplayCritText(int critCount, Vector2 position, bool allowMulticrit = false)
    {
        // Uses multi_crit only when multicrit is allowed and there is more than one crit. The
        // count fills the CRIT_COUNT parameter.
        var key = (allowMulticrit && critCount > 1) ? "multi_crit" : "Crit!";
        FloatingText floatingText = CreateText(key, position, critTextColor, true);
        if (floatingText != null)
        {
            LocalizationParamsManager locParams = floatingText.GetComponent<LocalizationParamsManager>();
            if (locParams != null)
            {
                locParams.SetParameterValue("CRIT_COUNT", critCount.ToString());
            }
        }
    }

    public FloatingText CreateText(string textOrLocKey, Vector2 position, Color color, bool localize = false)
    {
        FloatingText pooledObject = _damageLabelPool.GetPooledObject<FloatingText>();
        if (pooledObject != null)
        {
            pooledObject.gameObject.SetActive(true);
            // Example: timeToFade 1 and an opaque time of 0.25 give 0.25 s at full alpha, then a
            // 0.75 s fade to zero. If the previous label is still active it is dimmed to 0.85
            // alpha; otherwise the z offset restarts at 0.
            if (pooledObject.timeToFade > textFullOpacityTime) {
                var cachedTextUI = pooledObject.GetComponent<TMPro.TMP_Text>();
                Color textColor = color;
                textColor.a = 1f;
                cachedTextUI.color = textColor;
                cachedTextUI.DOFade(0f, pooledObject.timeToFade - textFullOpacityTime).SetDelay(textFullOpacityTime);

                if(_previous && _previous.isActiveAndEnabled) {
                    textColor = _previous.color;
                    textColor.a = 0.85f;
                    _previous.color = textColor;
                } else {
                    runningZOffset = 0f;
                }

                _previous = cachedTextUI;
            }
            pooledObject.transform.SetParent(_uiCanvas.transform);
            pooledObject.transform.position = new Vector3(position.x, position.y, runningZOffset);
            // Each label sits 0.001 lower in z than the one before.
            runningZOffset -= 0.001f;
            if (localize)
            {
                pooledObject.ActivateLocalized(textOrLocKey);
            }
            else
            {
                pooledObject.Activate(textOrLocKey);
            }

            return pooledObject;
        }

        // An empty pool yields null, which DisplayCritText checks for.
        return null;
    }
}

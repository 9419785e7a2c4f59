/*
 * Keeps a row of relic icons under this object in step with static relic events, and shows relic
 * tooltips. Each effect maps to one tracked icon; add, remove, use, enable, disable and countdown
 * events find that icon by effect and change it. Fire, reload and battle-end events drive the echo
 * damage counter and a localisation parameter, and deck-size changes update a second parameter.
 * Tooltip events from relic icons and from the peg minigame reward place one shared RelicTooltip
 * inside the parent canvas. Hide events deactivate it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using Relics;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class RelicUI : MonoBehaviour
{
	public GameObject relicIconPrefab;

	public GameObject clockIconPrefab;

	public RelicTooltip relicTooltip;

	public LocalizationParamsManager relicDescParams;

	/// <summary>
	/// Keyed by RelicEffect. A second relic with the same effect still gets a visible icon, but
	/// every lookup by effect reaches only the first one.
	/// </summary>
	private Dictionary<RelicEffect, RelicIcon> icons;

	private AudioSource _audioSource;

	/// <summary>
	/// Created in Awake, which runs before OnEnable, so the dictionary exists before any event can
	/// arrive.
	/// </summary>
	private void Awake()
	{
		icons = new Dictionary<RelicEffect, RelicIcon>();
		_audioSource = GetComponent<AudioSource>();
	}

	/// <summary>
	/// All of these are static events, so OnDisable removes each handler; a disabled or destroyed
	/// UI then stops receiving them.
	/// </summary>
	private void OnEnable()
	{
		RelicManager.OnRelicsReset += RemoveAll;
		RelicManager.OnRelicAdded += AddRelic;
		RelicManager.OnRelicRemoved += RemoveRelic;
		RelicManager.OnRelicsReset += RemoveAll;
		RelicManager.OnRelicUsed += UseRelic;
		RelicManager.OnRelicEnabled += EnableRelic;
		RelicManager.OnRelicDisabled += DisableRelic;
		RelicManager.OnCountdownDecremented += UpdateRelicCountdown;
		AttackManager.OnFireComplete += FireComplete;
		DeckManager.onDeckSizeChanged += UpdateDeckSizeParam;
		BattleController.OnReloadStarted += ReloadStarted;
		BattleController.OnBattleEnded += BattleEnded;
		RelicIcon.ShowTooltip += ShowTooltip;
		RelicIcon.HideTooltip += HideTooltip;
		Peglin.PegMinigame.RelicReward.ShowTooltipWorldPos += ShowTooltipWorldPos;
		Peglin.PegMinigame.RelicReward.HideTooltip += HideTooltip;
	}

	private void OnDisable()
	{
		RelicManager.OnRelicsReset -= RemoveAll;
		RelicManager.OnRelicAdded -= AddRelic;
		RelicManager.OnRelicRemoved -= RemoveRelic;
		RelicManager.OnRelicsReset -= RemoveAll;
		RelicManager.OnRelicUsed -= UseRelic;
		RelicManager.OnRelicEnabled -= EnableRelic;
		RelicManager.OnRelicDisabled -= DisableRelic;
		RelicManager.OnCountdownDecremented -= UpdateRelicCountdown;
		AttackManager.OnFireComplete -= FireComplete;
		DeckManager.onDeckSizeChanged -= UpdateDeckSizeParam;
		BattleController.OnBattleEnded -= BattleEnded;
		BattleController.OnReloadStarted -= ReloadStarted;
		RelicIcon.ShowTooltip -= ShowTooltip;
		RelicIcon.HideTooltip -= HideTooltip;
		Peglin.PegMinigame.RelicReward.ShowTooltipWorldPos -= ShowTooltipWorldPos;
		Peglin.PegMinigame.RelicReward.HideTooltip -= HideTooltip;
	}

	/// <summary>
	/// The optional parameter is never read. Icons are destroyed in the loop and the dictionary is
	/// cleared afterwards, because removing entries during enumeration would throw.
	/// </summary>
	private void RemoveAll(Relic none = null)
	{
		foreach (RelicIcon value in icons.Values)
		{
			UnityEngine.Object.Destroy(value.gameObject);
		}
		icons.Clear();
	}

	private void AddRelic(Relic toAdd)
	{
		// Relics with the INFLIGHT_DAMAGE effect use the clock prefab; every other effect uses the
		// standard icon prefab.
		GameObject iconObject = UnityEngine.Object.Instantiate(toAdd.effect switch
		{
			RelicEffect.INFLIGHT_DAMAGE => clockIconPrefab, 
			_ => relicIconPrefab, 
		});
		RelicIcon icon = iconObject.GetComponent<RelicIcon>();
		icon.SetRelic(toAdd);
		if (!icons.ContainsKey(toAdd.effect))
		{
			icons.Add(toAdd.effect, icon);
		}
		// Passing worldPositionStays false keeps the prefab's local layout under this object
		// instead of its world position.
		iconObject.transform.SetParent(gameObject.transform, worldPositionStays: false);
		// DOTween fades the icon image from fully transparent to opaque over half a second.
		iconObject.GetComponent<Image>().DOFade(1f, 0.5f).From(0f);
	}

	private void RemoveRelic(Relic toRemove)
	{
		// The effect must already be a key, because the indexer throws KeyNotFoundException
		// otherwise. The icon's Remove runs before the key is dropped.
		RelicIcon relicIcon = icons[toRemove.effect];
		if (relicIcon != null)
		{
			relicIcon.Remove();
		}
		icons.Remove(toRemove.effect);
	}

	/// <summary>
	/// The sound plays whenever the relic has a use clip, even when no icon is tracked for its
	/// effect.
	/// </summary>
	private void UseRelic(Relic relic)
	{
		if (icons.ContainsKey(relic.effect))
		{
			icons[relic.effect].Flash();
			// Only effects that have a countdown entry get their countdown text reset after the
			// flash.
			if (RelicManager.relicCountdownValues.ContainsKey(relic.effect))
			{
				icons[relic.effect].ResetCountdownText();
			}
		}
		if (relic.useSfx != null)
		{
			_audioSource.PlayOneShot(relic.useSfx);
		}
	}

	private void EnableRelic(Relic relic)
	{
		// The grayscale flag is checked so the change happens only on a real state switch;
		// DisableRelic mirrors this.
		if (icons.ContainsKey(relic.effect) && icons[relic.effect].grayScaleActive)
		{
			icons[relic.effect].RemoveGrayscale();
		}
	}

	private void DisableRelic(Relic relic)
	{
		if (icons.ContainsKey(relic.effect) && !icons[relic.effect].grayScaleActive)
		{
			icons[relic.effect].ApplyGrayscale();
		}
	}

	private void FireComplete()
	{
		if (icons.ContainsKey(RelicEffect.ALL_ATTACKS_ECHO))
		{
			// Takes the floor of the previous attack damage times the echo percent; for example, a
			// product of 12.7 shows as 12.
			int echoDamage = Mathf.FloorToInt(AttackManager.PreviousAttackDamage * RelicManager.ECHO_CHAMBER_PERCENT);
			icons[RelicEffect.ALL_ATTACKS_ECHO].SetCountdownText(echoDamage.ToString());
		}
		if (relicDescParams != null)
		{
			// Outside a battle, or after a zero-damage attack, the parameter becomes an empty
			// string, so the description shows no bonus.
			if (BattleController.BattleActive && AttackManager.PreviousAttackDamage > 0f)
			{
				relicDescParams.SetParameterValue("ECHO_CURRENT_DMG", "(+" + Mathf.FloorToInt(Mathf.FloorToInt(AttackManager.PreviousAttackDamage * RelicManager.ECHO_CHAMBER_PERCENT)) + ")");
			}
			else
			{
				relicDescParams.SetParameterValue("ECHO_CURRENT_DMG", "");
			}
		}
	}

	private void UpdateDeckSizeParam()
	{
		if (relicDescParams != null)
		{
			// Recomputed from RelicManager on every deck-size change and written into the
			// description parameters.
			relicDescParams.SetParameterValue("DECK_SIZE_HEAL_TOTAL", RelicManager.GetDeckSizeHealValue().ToString());
		}
	}

	private void ReloadStarted()
	{
		ClearEchoCounter();
	}

	private void BattleEnded()
	{
		ClearEchoCounter();
	}

	/// <summary>
	/// Reload start and battle end both hide the echo counter, so the figure set in FireComplete
	/// lasts only until one of them fires.
	/// </summary>
	private void ClearEchoCounter()
	{
		if (icons.ContainsKey(RelicEffect.ALL_ATTACKS_ECHO))
		{
			icons[RelicEffect.ALL_ATTACKS_ECHO].HideCountdownText();
		}
	}

	private void UpdateRelicCountdown(Relic relic, int countdown)
	{
		if (icons.ContainsKey(relic.effect))
		{
			icons[relic.effect].SetCountdownText(countdown.ToString());
		}
	}

	private void ShowTooltip(Relic relic, RectTransform iconRect, Vector2 anchorPoint)
	{
		relicTooltip.gameObject.SetActive(true);
		// Bounds come from the parent canvas rect. The tooltip is first moved onto the icon's
		// world position, and that anchored position is saved.
		Rect canvasArea = GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect;
		RectTransform tooltipTransform = relicTooltip.GetComponent<RectTransform>();
		Rect tooltipArea = tooltipTransform.rect;
		Rect iconArea = iconRect.rect;
		tooltipTransform.position = iconRect.transform.position;
		Vector2 anchoredPosition = tooltipTransform.anchoredPosition;
		Vector2 offset = Vector2.zero;
		Vector2 pivot = iconRect.pivot;
		// An anchor coordinate below 0.5 sends the tooltip left or down, above 0.5 right or up,
		// and exactly 0.5 keeps that axis centred on the icon. Example: icon width 20 and tooltip
		// width 200, both with pivot 0.5, and anchor x 0.8 give offset x = 10 + 100 = 110.
		if (anchorPoint.x < 0.5f)
		{
			offset.x = -(iconArea.width * pivot.x + tooltipArea.width * tooltipTransform.pivot.x);
		}
		else if (anchorPoint.x > 0.5f)
		{
			offset.x = iconArea.width * pivot.x + tooltipArea.width * tooltipTransform.pivot.x;
		}
		if (anchorPoint.y < 0.5f)
		{
			offset.y = -(iconArea.height * pivot.y + tooltipArea.height * tooltipTransform.pivot.y);
		}
		else if (anchorPoint.y > 0.5f)
		{
			offset.y = iconArea.height * pivot.y + tooltipArea.height * tooltipTransform.pivot.y;
		}
		tooltipTransform.anchoredPosition += offset;
		// These bounds are in anchored coordinates. Both Y bounds are negative, so the space runs
		// downward from the top edge, and each bound keeps the tooltip's pivot-scaled size inside
		// the canvas.
		float minX = tooltipArea.width * tooltipTransform.pivot.x;
		float maxX = canvasArea.width - tooltipTransform.sizeDelta.x * (1f - tooltipTransform.pivot.x);
		float minY = -(canvasArea.height - tooltipTransform.sizeDelta.y * tooltipTransform.pivot.y);
		float maxY = -tooltipTransform.sizeDelta.y * (1f - tooltipTransform.pivot.y);
		Vector2 shiftedPosition = tooltipTransform.anchoredPosition;
		Vector2 overflowOffset = offset;
		if (shiftedPosition.x < minX)
		{
			overflowOffset.x = -(iconArea.width * pivot.x + tooltipArea.width * tooltipTransform.pivot.x);
		}
		else if (shiftedPosition.x > maxX)
		{
			overflowOffset.x = iconArea.width * pivot.x + tooltipArea.width * tooltipTransform.pivot.x;
		}
		if (shiftedPosition.y < minY)
		{
			overflowOffset.y = -(iconArea.height * pivot.y + tooltipArea.height * tooltipTransform.pivot.y);
		}
		else if (shiftedPosition.y > maxY)
		{
			overflowOffset.y = iconArea.height * pivot.y + tooltipArea.height * tooltipTransform.pivot.y;
		}
		if (overflowOffset != offset)
		{
			tooltipTransform.anchoredPosition = anchoredPosition + offset;
		}
		anchoredPosition = tooltipTransform.anchoredPosition;
		// The final clamp keeps the anchored position within those bounds, whatever offset was
		// applied before.
		tooltipTransform.anchoredPosition = new Vector2(Mathf.Clamp(anchoredPosition.x, minX, maxX), Mathf.Clamp(anchoredPosition.y, minY, maxY));
		relicTooltip.SetupTooltip(relic);
	}

	private void ShowTooltipWorldPos(Relic relic, Vector2 worldAnchorPosition, Vector2 anchorPoint)
	{
		relicTooltip.gameObject.SetActive(true);
		Rect canvasArea = GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect;
		RectTransform tooltipTransform = relicTooltip.GetComponent<RectTransform>();
		Rect tooltipArea = tooltipTransform.rect;
		// Only the fixed 12 by 12 size of this rect is used below. Unlike in ShowTooltip, the full
		// width and height are added without pivot scaling.
		Rect iconArea = new Rect(worldAnchorPosition, new Vector2(12f, 12f));
		tooltipTransform.position = worldAnchorPosition;
		Vector2 anchoredPosition = tooltipTransform.anchoredPosition;
		Vector2 offset = Vector2.zero;
		if (anchorPoint.x < 0.5f)
		{
			offset.x = -(iconArea.width + tooltipArea.width * tooltipTransform.pivot.x);
		}
		else if (anchorPoint.x > 0.5f)
		{
			offset.x = iconArea.width + tooltipArea.width * tooltipTransform.pivot.x;
		}
		if (anchorPoint.y < 0.5f)
		{
			offset.y = -(iconArea.height + tooltipArea.height * tooltipTransform.pivot.y);
		}
		else if (anchorPoint.y > 0.5f)
		{
			offset.y = iconArea.height + tooltipArea.height * tooltipTransform.pivot.y;
		}
		tooltipTransform.anchoredPosition += offset;
		float minX = tooltipArea.width * tooltipTransform.pivot.x;
		float maxX = canvasArea.width - tooltipTransform.sizeDelta.x * (1f - tooltipTransform.pivot.x);
		float minY = -(canvasArea.height - tooltipTransform.sizeDelta.y * tooltipTransform.pivot.y);
		float maxY = -tooltipTransform.sizeDelta.y * (1f - tooltipTransform.pivot.y);
		Vector2 shiftedPosition = tooltipTransform.anchoredPosition;
		Vector2 overflowOffset = offset;
		if (shiftedPosition.x < minX)
		{
			overflowOffset.x = -(iconArea.width + tooltipArea.width * tooltipTransform.pivot.x);
		}
		else if (shiftedPosition.x > maxX)
		{
			overflowOffset.x = iconArea.width + tooltipArea.width * tooltipTransform.pivot.x;
		}
		if (shiftedPosition.y < minY)
		{
			overflowOffset.y = -(iconArea.height + tooltipArea.height * tooltipTransform.pivot.y);
		}
		else if (shiftedPosition.y > maxY)
		{
			overflowOffset.y = iconArea.height + tooltipArea.height * tooltipTransform.pivot.y;
		}
		if (overflowOffset != offset)
		{
			tooltipTransform.anchoredPosition = anchoredPosition + offset;
		}
		anchoredPosition = tooltipTransform.anchoredPosition;
		tooltipTransform.anchoredPosition = new Vector2(Mathf.Clamp(anchoredPosition.x, minX, maxX), Mathf.Clamp(anchoredPosition.y, minY, maxY));
		relicTooltip.SetupTooltip(relic);
	}

	/// <summary>
	/// The onDisable flag is never read. The null check uses Unity's overloaded comparison, which
	/// is also true for a destroyed tooltip.
	/// </summary>
	private void HideTooltip(bool onDisable = false)
	{
		if (relicTooltip != null)
		{
			relicTooltip.gameObject.SetActive(false);
		}
	}
}

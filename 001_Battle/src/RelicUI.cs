using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using Relics;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one icon per relic effect, kept in step with RelicManager events, and owns the shared
/// relic tooltip.
/// </summary>
public class RelicUI : MonoBehaviour
{
	public GameObject relicIconPrefab;

	public GameObject clockIconPrefab;

	public RelicTooltip relicTooltip;

	public LocalizationParamsManager relicDescParams;

	private Dictionary<RelicEffect, RelicIcon> icons;

	private AudioSource _audioSource;

	private void Awake()
	{
		icons = new Dictionary<RelicEffect, RelicIcon>();
		_audioSource = GetComponent<AudioSource>();
	}

	private void OnEnable()
	{
		// OnRelicsReset is subscribed twice here and removed twice in OnDisable, so the counts
		// stay equal.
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
	/// The parameter only makes the method fit the reset event's signature.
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
		// The in-flight damage relic uses the clock icon prefab.
		GameObject gameObject = UnityEngine.Object.Instantiate(toAdd.effect switch
		{
			RelicEffect.INFLIGHT_DAMAGE => clockIconPrefab, 
			_ => relicIconPrefab, 
		});
		RelicIcon component = gameObject.GetComponent<RelicIcon>();
		component.SetRelic(toAdd);
		// An icon is created for every add, but only the first per effect is tracked. Extra icons
		// are never reached by RemoveAll or RemoveRelic.
		if (!icons.ContainsKey(toAdd.effect))
		{
			icons.Add(toAdd.effect, component);
		}
		gameObject.transform.SetParent(base.gameObject.transform, worldPositionStays: false);
		gameObject.GetComponent<Image>().DOFade(1f, 0.5f).From(0f);
	}

	private void RemoveRelic(Relic toRemove)
	{
		// The indexer throws if the effect has no icon, so a remove must come after its add.
		RelicIcon relicIcon = icons[toRemove.effect];
		if (relicIcon != null)
		{
			relicIcon.Remove();
		}
		icons.Remove(toRemove.effect);
	}

	private void UseRelic(Relic relic)
	{
		if (icons.ContainsKey(relic.effect))
		{
			icons[relic.effect].Flash();
			// Only relics with countdowns reset their counter text on use.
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
		// The grayscale flag checks keep the enable and disable calls idempotent.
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
			// The echo counter shows the floored share of the last attack's damage, for example 37
			// damage at 0.5 shows 18.
			int num = Mathf.FloorToInt(AttackManager.PreviousAttackDamage * RelicManager.ECHO_CHAMBER_PERCENT);
			icons[RelicEffect.ALL_ATTACKS_ECHO].SetCountdownText(num.ToString());
		}
		if (relicDescParams != null)
		{
			// The description parameter is cleared outside battle or when no damage was dealt, so
			// the text shows no stale bonus.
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

	/// <summary>
	/// Moves the tooltip beside the icon on the side given by anchorPoint; a component of exactly
	/// 0.5 means no shift on that axis. The bounds assume a canvas anchored at the top-left, so y
	/// runs from 0 down to minus the height.
	/// </summary>
	private void ShowTooltip(Relic relic, RectTransform iconRect, Vector2 anchorPoint)
	{
		relicTooltip.gameObject.SetActive(value: true);
		Rect rect = GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect;
		RectTransform component = relicTooltip.GetComponent<RectTransform>();
		Rect rect2 = component.rect;
		Vector3 position = iconRect.transform.position;
		Rect rect3 = iconRect.rect;
		component.position = position;
		Vector2 anchoredPosition = component.anchoredPosition;
		Vector2 zero = Vector2.zero;
		Vector2 pivot = iconRect.pivot;
		if (anchorPoint.x < 0.5f)
		{
			zero.x = 0f - (rect3.width * pivot.x + rect2.width * component.pivot.x);
		}
		else if (anchorPoint.x > 0.5f)
		{
			zero.x = rect3.width * pivot.x + rect2.width * component.pivot.x;
		}
		if (anchorPoint.y < 0.5f)
		{
			zero.y = 0f - (rect3.height * pivot.y + rect2.height * component.pivot.y);
		}
		else if (anchorPoint.y > 0.5f)
		{
			zero.y = rect3.height * pivot.y + rect2.height * component.pivot.y;
		}
		component.anchoredPosition += zero;
		float num = rect2.width * component.pivot.x;
		float num2 = rect.width - component.sizeDelta.x * (1f - component.pivot.x);
		float num3 = 0f - (rect.height - component.sizeDelta.y * component.pivot.y);
		float num4 = (0f - component.sizeDelta.y) * (1f - component.pivot.y);
		Vector2 anchoredPosition2 = component.anchoredPosition;
		Vector2 zero2 = zero;
		if (anchoredPosition2.x < num)
		{
			zero2.x = 0f - (rect3.width * pivot.x + rect2.width * component.pivot.x);
		}
		else if (anchoredPosition2.x > num2)
		{
			zero2.x = rect3.width * pivot.x + rect2.width * component.pivot.x;
		}
		if (anchoredPosition2.y < num3)
		{
			zero2.y = 0f - (rect3.height * pivot.y + rect2.height * component.pivot.y);
		}
		else if (anchoredPosition2.y > num4)
		{
			zero2.y = rect3.height * pivot.y + rect2.height * component.pivot.y;
		}
		// If the overflow checks pick a different side, the result is reset to the first shift
		// with the same offset, so no side actually flips. Only the clamp that follows keeps the
		// tooltip inside the canvas.
		if (zero2 != zero)
		{
			component.anchoredPosition = anchoredPosition + zero;
		}
		anchoredPosition = component.anchoredPosition;
		component.anchoredPosition = new Vector2(Mathf.Clamp(anchoredPosition.x, num, num2), Mathf.Clamp(anchoredPosition.y, num3, num4));
		relicTooltip.SetupTooltip(relic);
	}

	/// <summary>
	/// Same placement as ShowTooltip, but the anchor is a world point treated as a 12×12 box, with
	/// no pivot scaling.
	/// </summary>
	private void ShowTooltipWorldPos(Relic relic, Vector2 worldAnchorPosition, Vector2 anchorPoint)
	{
		relicTooltip.gameObject.SetActive(value: true);
		Rect rect = GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect;
		RectTransform component = relicTooltip.GetComponent<RectTransform>();
		Rect rect2 = component.rect;
		Vector2 vector = worldAnchorPosition;
		Rect rect3 = new Rect(vector, new Vector2(12f, 12f));
		component.position = vector;
		Vector2 anchoredPosition = component.anchoredPosition;
		Vector2 zero = Vector2.zero;
		if (anchorPoint.x < 0.5f)
		{
			zero.x = 0f - (rect3.width + rect2.width * component.pivot.x);
		}
		else if (anchorPoint.x > 0.5f)
		{
			zero.x = rect3.width + rect2.width * component.pivot.x;
		}
		if (anchorPoint.y < 0.5f)
		{
			zero.y = 0f - (rect3.height + rect2.height * component.pivot.y);
		}
		else if (anchorPoint.y > 0.5f)
		{
			zero.y = rect3.height + rect2.height * component.pivot.y;
		}
		component.anchoredPosition += zero;
		float num = rect2.width * component.pivot.x;
		float num2 = rect.width - component.sizeDelta.x * (1f - component.pivot.x);
		float num3 = 0f - (rect.height - component.sizeDelta.y * component.pivot.y);
		float num4 = (0f - component.sizeDelta.y) * (1f - component.pivot.y);
		Vector2 anchoredPosition2 = component.anchoredPosition;
		Vector2 zero2 = zero;
		if (anchoredPosition2.x < num)
		{
			zero2.x = 0f - (rect3.width + rect2.width * component.pivot.x);
		}
		else if (anchoredPosition2.x > num2)
		{
			zero2.x = rect3.width + rect2.width * component.pivot.x;
		}
		if (anchoredPosition2.y < num3)
		{
			zero2.y = 0f - (rect3.height + rect2.height * component.pivot.y);
		}
		else if (anchoredPosition2.y > num4)
		{
			zero2.y = rect3.height + rect2.height * component.pivot.y;
		}
		if (zero2 != zero)
		{
			component.anchoredPosition = anchoredPosition + zero;
		}
		anchoredPosition = component.anchoredPosition;
		component.anchoredPosition = new Vector2(Mathf.Clamp(anchoredPosition.x, num, num2), Mathf.Clamp(anchoredPosition.y, num3, num4));
		relicTooltip.SetupTooltip(relic);
	}

	/// <summary>
	/// The flag is unused; it only makes the method match both hide events.
	/// </summary>
	private void HideTooltip(bool onDisable = false)
	{
		if (relicTooltip != null)
		{
			relicTooltip.gameObject.SetActive(value: false);
		}
	}
}

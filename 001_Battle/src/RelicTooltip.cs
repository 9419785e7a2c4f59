using I2.Loc;
using PeglinUI.OrbDisplay;
using Relics;
using TMPro;
using UnityEngine;

public class RelicTooltip : MonoBehaviour
{
	public TMP_Text headerText;

	public TMP_Text descriptionText;

	/// <summary>
	/// The description goes through a Localize term so it follows language changes; the keyword
	/// helper is given the English text whatever the current language.
	/// </summary>
	public void SetupTooltip(Relic relic)
	{
		headerText.text = LocalizationManager.GetTranslation(relic.nameKey);
		descriptionText.GetComponent<Localize>().Term = relic.descKey;
		TooltipKeywordDescriptions componentInChildren = GetComponentInChildren<TooltipKeywordDescriptions>();
		if (componentInChildren != null)
		{
			string translation = LocalizationManager.GetTranslation(relic.descKey, true, 0, true, true, null, "English");
			componentInChildren.UpdateString(translation);
		}
	}

	/// <summary>
	/// Places the tooltip at targetPos plus offset, pushed by its own size along the offset
	/// direction. If it overflows the main camera's orthographic view on an axis, that offset axis
	/// is mirrored and the placement is repeated once. There is no further check after that.
	/// </summary>
	public void MoveToPosition(Vector3 targetPos, Vector2 offset)
	{
		RectTransform component = GetComponent<RectTransform>();
		Rect rect = component.rect;
		Vector2 pivot = component.pivot;
		Vector2 normalized = offset.normalized;
		Vector3 vector = new Vector3(normalized.x * rect.width * pivot.x, normalized.y * rect.height * pivot.y);
		base.transform.position = targetPos + (Vector3)offset + vector;
		Camera main = Camera.main;
		if ((bool)main)
		{
			Vector2 vector2 = main.transform.position;
			float orthographicSize = main.orthographicSize;
			// Half the view width, as orthographicSize times aspect; vector3 is the top-left
			// corner of the view and vector4 the bottom-right.
			float num = orthographicSize * main.aspect;
			Vector2 vector3 = vector2 + new Vector2(0f - num, orthographicSize);
			Vector2 vector4 = vector2 + new Vector2(num, 0f - orthographicSize);
			bool flag = false;
			Vector3 position = base.transform.position;
			if (position.x + rect.width * (1f - pivot.x) > vector4.x || position.x - rect.width * pivot.x < vector3.x)
			{
				flag = true;
				offset.x *= -1f;
			}
			if (position.y + rect.height * (1f - pivot.y) > vector3.y || position.y - rect.height * pivot.y < vector4.y)
			{
				flag = true;
				offset.y *= -1f;
			}
			if (flag)
			{
				normalized = offset.normalized;
				vector = new Vector3(normalized.x * rect.width * pivot.x, normalized.y * rect.height * pivot.y);
				base.transform.position = targetPos + (Vector3)offset + vector;
			}
		}
	}
}

/*
 * Fills a relic tooltip's header and description and places the tooltip beside a world-space
 * point. SetupTooltip translates the relic name directly and hands the description key to a
 * Localize component. It also feeds an English translation to an optional keyword-description
 * child. MoveToPosition pushes the tooltip off the target along the offset direction by its
 * pivot-scaled size. It then flips the offset on any axis where the rect leaves the main camera's
 * orthographic view and places the tooltip again.
 */
using I2.Loc;
using PeglinUI.OrbDisplay;
using Relics;
using TMPro;
using UnityEngine;

public class RelicTooltip : MonoBehaviour
{
	public TMP_Text headerText;

	public TMP_Text descriptionText;

	public void SetupTooltip(Relic relic)
	{
		headerText.text = LocalizationManager.GetTranslation(relic.nameKey);
		// Setting the term lets the Localize component fill the description text itself.
		descriptionText.GetComponent<Localize>().Term = relic.descKey;
		TooltipKeywordDescriptions keywordDescriptions = GetComponentInChildren<TooltipKeywordDescriptions>();
		if (keywordDescriptions != null)
		{
			// Passes English as the language argument, so the keyword lookup always works on the
			// English text.
			string translation = LocalizationManager.GetTranslation(relic.descKey, true, 0, true, true, null, "English");
			keywordDescriptions.UpdateString(translation);
		}
	}

	public void MoveToPosition(Vector3 targetPos, Vector2 offset)
	{
		RectTransform rectTransform = GetComponent<RectTransform>();
		Rect rect = rectTransform.rect;
		Vector2 pivot = rectTransform.pivot;
		Vector2 direction = offset.normalized;
		// Example: width 100, pivot x 0.5 and offset (10, 0) give direction (1, 0), a shift of 50,
		// and a final x of target + 60.
		Vector3 sizeShift = new Vector3(direction.x * rect.width * pivot.x, direction.y * rect.height * pivot.y);
		transform.position = targetPos + (Vector3)offset + sizeShift;
		Camera main = Camera.main;
		// Without a main camera the first placement stands unchecked.
		if ((bool)main)
		{
			Vector2 cameraPosition = main.transform.position;
			float orthographicSize = main.orthographicSize;
			// Half the view width, as orthographicSize times aspect; topLeft is the top-left
			// corner of the view and bottomRight the bottom-right.
			float halfWidth = orthographicSize * main.aspect;
			Vector2 topLeft = cameraPosition + new Vector2(-halfWidth, orthographicSize);
			Vector2 bottomRight = cameraPosition + new Vector2(halfWidth, -orthographicSize);
			bool overflows = false;
			Vector3 position = transform.position;
			// The edges come from the pivot: the right edge is x + width*(1-pivot) and the left
			// edge is x - width*pivot; the same holds vertically.
			if (position.x + rect.width * (1f - pivot.x) > bottomRight.x || position.x - rect.width * pivot.x < topLeft.x)
			{
				overflows = true;
				offset.x *= -1f;
			}
			if (position.y + rect.height * (1f - pivot.y) > topLeft.y || position.y - rect.height * pivot.y < bottomRight.y)
			{
				overflows = true;
				offset.y *= -1f;
			}
			if (overflows)
			{
				direction = offset.normalized;
				sizeShift = new Vector3(direction.x * rect.width * pivot.x, direction.y * rect.height * pivot.y);
				transform.position = targetPos + (Vector3)offset + sizeShift;
			}
		}
	}
}

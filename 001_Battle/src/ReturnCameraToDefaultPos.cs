/*
 * Remembers a default camera position and tweens the object back to it on request, then raises
 * onCameraFinishedLerp.
 */
using DG.Tweening;
using UnityEngine;

public class ReturnCameraToDefaultPos : MonoBehaviour
{
	public delegate void CameraFinishLerp();

	/// <summary>
	/// Starts as an empty delegate, so it is never null unless it is reassigned.
	/// </summary>
	public CameraFinishLerp onCameraFinishedLerp = delegate
	{
	};

	private Vector3 _initialPosition = Vector3.zero;

	public bool freeCameraMoving;

	public Vector3 initialPosition => _initialPosition;

	private void Awake()
	{
		_initialPosition = transform.position;
	}

	public void SetNewDefaultPosition()
	{
		_initialPosition = transform.position;
	}

	/// <summary>
	/// Z is kept from the current position. A zero duration snaps and calls back at once, even
	/// during free movement. A negative duration becomes half the distance capped at 1, so a
	/// distance of 1 gives 0.5. While freeCameraMoving is set, no tween or callback happens; force
	/// clears the flag first.
	/// </summary>
	public void ReturnToDefault(float duration = 1f, bool force = false)
	{
		if (force)
		{
			freeCameraMoving = false;
		}
		Vector3 targetPosition = initialPosition;
		targetPosition.z = transform.position.z;
		if (Mathf.Approximately(duration, 0f))
		{
			transform.position = targetPosition;
			LerpComplete();
		}
		else
		{
			if (duration < 0f)
			{
				duration = Mathf.Min(1f, (transform.position - targetPosition).magnitude / 2f);
			}
			if (!freeCameraMoving)
			{
				transform.DOMove(targetPosition, duration).onComplete += LerpComplete;
			}
		}
	}

	private void LerpComplete()
	{
		onCameraFinishedLerp?.Invoke();
	}
}

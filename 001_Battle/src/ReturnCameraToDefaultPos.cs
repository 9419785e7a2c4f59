using DG.Tweening;
using UnityEngine;

/// <summary>
/// Remembers the camera's resting position and tweens back to it, keeping the current z.
/// </summary>
public class ReturnCameraToDefaultPos : MonoBehaviour
{
	public delegate void CameraFinishLerp();

	public CameraFinishLerp onCameraFinishedLerp = delegate
	{
	};

	private Vector3 _initialPosition = Vector3.zero;

	public bool freeCameraMoving;

	public Vector3 initialPosition => _initialPosition;

	private void Awake()
	{
		_initialPosition = base.transform.position;
	}

	public void SetNewDefaultPosition()
	{
		_initialPosition = base.transform.position;
	}

	/// <summary>
	/// A duration of 0 snaps at once and always reports completion. A negative duration means half
	/// the distance, capped at 1 second, so a move of 1.2 units takes 0.6 s. While freeCameraMoving
	/// is set the tween is skipped and no completion fires, unless force clears the flag first.
	/// </summary>
	public void ReturnToDefault(float duration = 1f, bool force = false)
	{
		if (force)
		{
			freeCameraMoving = false;
		}
		Vector3 initialPosition = this.initialPosition;
		initialPosition.z = base.transform.position.z;
		if (Mathf.Approximately(duration, 0f))
		{
			base.transform.position = initialPosition;
			LerpComplete();
		}
		else
		{
			if (duration < 0f)
			{
				duration = Mathf.Min(1f, (base.transform.position - initialPosition).magnitude / 2f);
			}
			if (!freeCameraMoving)
			{
				base.transform.DOMove(initialPosition, duration).onComplete += LerpComplete;
			}
		}
	}

	private void LerpComplete()
	{
		onCameraFinishedLerp?.Invoke();
	}
}

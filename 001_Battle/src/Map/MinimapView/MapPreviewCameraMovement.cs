/*
 * Lets the player open a map preview, move the camera to the player's height on the map, and then
 * scroll it up and down until the map button closes it again. A private state runs Closed,
 * Panning, FreeMove, Closing and back to Closed. Closing waits for ReturnCameraToDefaultPos to
 * raise onCameraFinishedLerp, which CloseLerpComplete handles by hiding the preview UI. In
 * FreeMove, drag, mouse wheel or controller input pushes the camera's Rigidbody2D in FixedUpdate,
 * and the camera bounces back when it passes either vertical bound. If no object tagged
 * MapController exists, the map button and the preview are disabled.
 */
using DG.Tweening;
using PeglinUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Battle;
using Rewired;

namespace Map.MinimapView
{
	public class MapPreviewCameraMovement : MonoBehaviour
	{
		[SerializeField]
		public Button mapButton;

		public float mouseDragDecaySpeed = 30f;

		public float mouseDragMult = 3f;

		public float mouseScrollMult = 1f;

		public float cameraMoveSpeed = 60f;

		public float cameraBounceAmount = 0.6f;

		public float bossIconOffset = 5f;

		public bool disabled;

		[SerializeField]
		private ReturnCameraToDefaultPos _returnCamera;

		[SerializeField]
		private MapPreviewState _state;

		/// <summary>
		/// Upper camera y bound; Start replaces it with the return camera's initial y.
		/// </summary>
		private float _maxY = 3f;

		private Worldmap.MapController _mapController;

		private float _parchmentXPos;

		[SerializeField]
		private MapPreviewOpenClose _mapPreviewOpenClose;

		private Transform _peglinTransform;

		private Player _player;

		/// <summary>
		/// Lower camera y bound, set to the boss icon's y plus bossIconOffset; a boss icon at -40
		/// with offset 5 gives -35.
		/// </summary>
		private float _minY;

		/// <summary>
		/// Screen position that a drag is measured from; it is set on press and then eased toward
		/// the mouse, so a drag that is held still loses its force.
		/// </summary>
		private Vector3 _mouseDragOrigin;

		private bool _instantPan = true;

		private Camera _camera;

		private Rigidbody2D _cameraRigidbody;

		private ScreenShaker _screenShaker;

		private void Start()
		{
			_camera = Camera.main;
			_cameraRigidbody = _camera.GetComponent<Rigidbody2D>();
			_screenShaker = _camera.GetComponent<ScreenShaker>();
			_mapController = GameObject.FindWithTag("MapController")?.GetComponent<Worldmap.MapController>();
			// With no controller, Start stops here, so the return-camera callback is never
			// subscribed, and the disabled flag makes MapButtonPressed ignore every press.
			if (_mapController == null)
			{
				if (mapButton != null)
				{
					mapButton.interactable = false;
				}
				disabled = true;
				return;
			}
			Canvas parchmentCanvas = _mapController.GetComponentInChildren<Canvas>();
			if (parchmentCanvas != null)
			{
				_parchmentXPos = parchmentCanvas.transform.position.x;
			}
			_mapPreviewOpenClose = _mapController.GetComponent<MapPreviewOpenClose>();
			_returnCamera = GetComponent<ReturnCameraToDefaultPos>();
			// The handler is removed again in OnDisable so the return camera keeps no reference to
			// a disabled component.
			_returnCamera.onCameraFinishedLerp += CloseLerpComplete;
			_player = ReInput.players.GetPlayer(0);
			CameraFollowPoint followPoint = _mapController.GetComponent<CameraFollowPoint>();
			_minY = followPoint.bossIconTransform.position.y + bossIconOffset;
			_maxY = _returnCamera.initialPosition.y;
			_peglinTransform = followPoint.targetTransform;
		}

		private void OnDisable()
		{
			if (_returnCamera != null && _returnCamera.onCameraFinishedLerp != null)
			{
				_returnCamera.onCameraFinishedLerp -= CloseLerpComplete;
			}
		}

		public void MapButtonPressed()
		{
			if (PauseMenu.Paused || PauseMenu.PauseBlock || disabled)
			{
				return;
			}
			// Opening is only allowed from Closed with no blocking window open, and closing only
			// from FreeMove, so presses during Panning or Closing do nothing.
			if (_state == MapPreviewState.Closed && !GameBlockingWindow.windowOpen)
			{
				PanToPlayer();
			}
			else if (_state == MapPreviewState.FreeMove)
			{
				StopFreeMove();
			}
		}

		private void PanToPlayer()
		{
			_mapPreviewOpenClose.Open();
			_returnCamera.SetNewDefaultPosition();
			_returnCamera.freeCameraMoving = true;
			_camera.DOKill();
			if (_screenShaker != null)
			{
				// Screen shake stays blocked while the preview is open and is released in
				// CloseLerpComplete.
				_screenShaker.blocked = true;
			}
			if (_instantPan)
			{
				Vector3 position = transform.position;
				position.x = _parchmentXPos;
				// x snaps to the parchment canvas and y follows Peglin within the bounds; Peglin
				// at y 10 with bounds -35 to 3 places the camera at y 3.
				position.y = Mathf.Clamp(_peglinTransform.position.y, _minY, _maxY);
				transform.position = position;
				StartFreeMove();
			}
			else
			{
				_state = MapPreviewState.Panning;
				Vector3 targetPosition = transform.position;
				targetPosition.y = Mathf.Clamp(_peglinTransform.position.y, _minY, _maxY);
				// Duration is the distance divided by 1.25, capped at one second: a distance of
				// 0.5 takes 0.4 s, and a distance of 5 takes 1 s.
				float duration = Mathf.Min(1f, Mathf.Abs((transform.position.y - targetPosition.y) / 1.25f));
				transform.DOMove(targetPosition, duration, snapping: false).SetDelay(0.1f).onComplete += StartFreeMove;
			}
		}

		private void StartFreeMove()
		{
			_state = MapPreviewState.FreeMove;
		}

		private void StopFreeMove()
		{
			if (_state == MapPreviewState.FreeMove)
			{
				_state = MapPreviewState.Closing;
				// The camera's drift is stopped so physics does not keep moving it during the
				// return.
				_cameraRigidbody.velocity = Vector2.zero;
				float overrideSpeed = ((!_instantPan) ? (-1f) : 0f);
				_returnCamera.ReturnToDefault(overrideSpeed, true);
			}
		}

		private void CloseLerpComplete()
		{
			// The lerp callback can fire for other returns too, so the UI is only closed when this
			// component started the close.
			if (_state == MapPreviewState.Closing)
			{
				_mapPreviewOpenClose.Close();
				_state = MapPreviewState.Closed;
				if (_screenShaker != null)
				{
					_screenShaker.blocked = false;
				}
			}
		}

		private void Update()
		{
			// A press is caught here because GetMouseButtonDown is true for a single frame only,
			// and FixedUpdate can miss it.
			if (_state == MapPreviewState.FreeMove && Input.GetMouseButtonDown(0))
			{
				_mouseDragOrigin = Input.mousePosition;
			}
		}

		private void FixedUpdate()
		{
			if (_state != MapPreviewState.FreeMove)
			{
				return;
			}
			float verticalInput = 0f;
			if (Input.GetMouseButton(0))
			{
				// With a full-screen camera, dragging up by a tenth of the screen height with
				// mouseDragMult 3 gives -0.3, which pushes the camera down.
				verticalInput = -_camera.ScreenToViewportPoint(Input.mousePosition - _mouseDragOrigin).y * mouseDragMult;
				// The origin moves toward the mouse at mouseDragDecaySpeed pixels per unscaled
				// second, so a held drag fades to no force.
				_mouseDragOrigin = Vector3.MoveTowards(_mouseDragOrigin, Input.mousePosition, mouseDragDecaySpeed * Time.unscaledDeltaTime);
			}
			else if (Input.mouseScrollDelta.magnitude > 0.02f)
			{
				verticalInput = Input.mouseScrollDelta.y * mouseScrollMult;
			}
			else
			{
				verticalInput = _player.GetAxis("UIVertical");
			}
			float velocityY = _cameraRigidbody.velocity.y;
			// Past a bound and still moving outward, the velocity is reversed and scaled, so 4
			// becomes -2.4 at 0.6, and input is skipped for this step; moving back inward only
			// drops input that points outward.
			if (transform.position.y > _maxY)
			{
				if (velocityY > 0f)
				{
					_cameraRigidbody.velocity *= -cameraBounceAmount;
					return;
				}
				if (verticalInput > 0f)
				{
					verticalInput = 0f;
				}
			}
			else if (transform.position.y < _minY)
			{
				if (velocityY < 0f)
				{
					_cameraRigidbody.velocity *= -cameraBounceAmount;
					return;
				}
				if (verticalInput < 0f)
				{
					verticalInput = 0f;
				}
			}
			// Inputs of 0.02 or less are ignored as noise.
			if (Mathf.Abs(verticalInput) > 0.02f)
			{
				_cameraRigidbody.AddForce(Vector2.up * (verticalInput * cameraMoveSpeed));
			}
		}

		private enum MapPreviewState
		{
			Closed,
			Panning,
			FreeMove,
			Closing
		}
	}
}

/*
 * Shows and hides the map preview's contents and background, and reports its state through static
 * flags and the onMapPreviewToggled event. Open remembers the current UI selection and then
 * selects the close button. Close restores that selection at the end of the frame and clears
 * wasOpenThisFrame at the same time, so code that runs later in the closing frame still sees the
 * preview as open this frame.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Map.MinimapView
{
	public class MapPreviewOpenClose : MonoBehaviour
	{
		public delegate void MapPreviewToggle(bool open);

		/// <summary>
		/// Starting with an empty handler means invoking the event needs no subscribers.
		/// </summary>
		public static MapPreviewToggle onMapPreviewToggled = delegate
		{
		};

		public GameObject mapContents;

		public GameObject mapPreviewBackground;

		public GameObject closeButton;

		/// <summary>
		/// The flags are static and shared by all instances, and OnDisable resets them.
		/// </summary>
		public static bool isOpen = false;

		public static bool wasOpenThisFrame = false;

		private RewiredEventSystem _rewiredEventSystem;

		private GameObject _previouslySelected;

		private void OnDisable()
		{
			isOpen = false;
			wasOpenThisFrame = false;
		}

		public void CloseButtonPressed()
		{
			// The close button goes through the camera component, so the camera returns before the
			// UI is hidden.
			MapPreviewCameraMovement cameraMovement = Camera.main.GetComponent<MapPreviewCameraMovement>();
			if (cameraMovement != null)
			{
				cameraMovement.MapButtonPressed();
			}
		}

		public void Open()
		{
			// Without mapContents, Open does nothing and isOpen stays false.
			if (!(mapContents == null))
			{
				isOpen = true;
				wasOpenThisFrame = true;
				onMapPreviewToggled?.Invoke(isOpen);
				_rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
				_previouslySelected = _rewiredEventSystem.currentSelectedGameObject;
				_rewiredEventSystem.SetSelectedGameObject(closeButton);
				mapContents.SetActive(true);
				mapPreviewBackground.SetActive(true);
			}
		}

		public void Close(bool instant = false)
		{
			isOpen = false;
			onMapPreviewToggled?.Invoke(isOpen);
			StartCoroutine(MarkClosedAtEndOfFrame());
			mapContents.SetActive(false);
			mapPreviewBackground.SetActive(false);
		}

		private IEnumerator MarkClosedAtEndOfFrame()
		{
			yield return new WaitForEndOfFrame();
			wasOpenThisFrame = false;
			if (_previouslySelected!=null)
				_rewiredEventSystem.SetSelectedGameObject(_previouslySelected);
		}

		/// <summary>
		/// Unlike Close, this raises no event and leaves mapContents active.
		/// </summary>
		public void CloseMapUI()
		{
			isOpen = false;
			mapPreviewBackground.SetActive(false);
		}
	}
}

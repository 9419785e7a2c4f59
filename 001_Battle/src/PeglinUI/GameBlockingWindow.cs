/*
 * Combines the static open flags of the inventory, map preview, text scenario and tutorial
 * windows. This lets callers ask whether any blocking window is open, or was open during this
 * frame.
 */
using MinimapView = Map.MinimapView;
using Scenarios;
using Tutorial;

namespace PeglinUI
{
public static class GameBlockingWindow
{
	public static bool windowOpen
	{
		get
		{
			return InventoryViewController.isOpen || MinimapView.MapPreviewOpenClose.isOpen || TextScenarioInteractions.isOpen || TutorialWindow.isOpen;
		}
	}

    public static bool wasOpenThisFrame
    {
        get
        {
			return InventoryViewController.wasOpenThisFrame || MinimapView.MapPreviewOpenClose.wasOpenThisFrame || TextScenarioInteractions.isOpen || TutorialWindow.wasOpenThisFrame;
		}
	}
}
}

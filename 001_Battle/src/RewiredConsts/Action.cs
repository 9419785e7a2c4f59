/*
 * Gives the integer ids for input actions, the action category and players as named constants, so
 * code can pass a name instead of a raw number. Each attribute pairs an id with a category and a
 * display name. Being const, these values are copied into calling code at compile time, so
 * changing a number means rebuilding every caller.
 */
using System;
using Rewired;
using Rewired.Dev;

namespace RewiredConsts {
	public static class Action {
		
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Confirm")]
		public const int Confirm = 0;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Back")]
		public const int Back = 1;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Horizontal")]
		public const int Horizontal = 2;

		/// <summary>
		/// Ids are not in declaration order. The slow axes take 19 and 20, after TargetRight's 17,
		/// and no constant in this class uses 18.
		/// </summary>
		[ActionIdFieldInfo(categoryName="Default", friendlyName="HorizontalSlow")]
		public const int HorizontalSlow = 19;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Vertical")]
		public const int Vertical = 3;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="VerticalSlow")]
		public const int VerticalSlow = 20;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Pause")]
		public const int Pause = 4;

		/// <summary>
		/// The friendly name differs from the constant name. Code refers to this action as
		/// RelicInfo, but the attribute labels it "ViewRelics".
		/// </summary>
		[ActionIdFieldInfo(categoryName="Default", friendlyName="ViewRelics")]
		public const int RelicInfo = 5;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="View the active orb details")]
		public const int OrbInfo = 6;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Menu - Horizontal")]
		public const int UIHorizontal = 7;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Menu - Vertical")]
		public const int UIVertical = 8;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Menu Confirm")]
		public const int UISubmit = 9;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Menu Cancel")]
		public const int UICancel = 10;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Left Mouse Click")]
		public const int MouseClick = 11;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Pause Menu")]
		public const int PauseMenu = 12;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Map Button")]
		public const int MapButton = 13;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Deck Button")]
		public const int DeckButton = 14;

		/// <summary>
		/// The friendly name "Action0" here does not match the constant name MouseMove.
		/// </summary>
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int MouseMove = 15;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Change Target Left")]
		public const int TargetLeft = 16;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Change Target Right")]
		public const int TargetRight = 17;

		/// <summary>
		/// Ids resume at 21, after VerticalSlow's 20, and run up to Speedup's 24.
		/// </summary>
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Swap Tab Left")]
		public const int MenuTabLeft = 21;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Swap Tab Right")]
		public const int MenuTabRight = 22;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="CruciballToggle")]
		public const int CruciballToggle = 23;

		[ActionIdFieldInfo(categoryName="Default", friendlyName="Speedup")]
		public const int Speedup = 24;
	}
	
	/// <summary>
	/// Holds the single category id, 0, which goes with the categoryName "Default" carried by every
	/// action above.
	/// </summary>
	public static class Category {
		
		public const int Default = 0;
	}

	public static class Player {

		/// <summary>
		/// The system player gets a large fixed id, far from Player0's 0.
		/// </summary>
		[PlayerIdFieldInfo(friendlyName="System")]
		public const int System = 9999999;

		[PlayerIdFieldInfo(friendlyName="Player")]
		public const int Player0 = 0;
	}
}

/*
 * Names the kinds of map room, with NONE as the zero default.
 */
namespace Worldmap
{
	public enum RoomType
	{
		NONE,
		BATTLE,
		MINI_BOSS,
		TREASURE,
		STORE,
		SCENARIO,
		UNKNOWN,
		BOSS,
		PEG_MINIGAME
	}
}

/*
 * Names the kinds of map node content, with UNKNOWN as the zero default.
 */
namespace Worldmap
{
	public enum MapDataType
	{
		UNKNOWN,
		EASY_BATTLE,
		RANDOM_BATTLE,
		ELITE_BATTLE,
		BOSS,
		RANDOM_SCENARIO,
		TREASURE,
		PEG_MINIGAME,
		SPECIFIED
	}
}

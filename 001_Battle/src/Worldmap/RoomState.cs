/*
 * Lists the states a map room can be in, with HIDDEN as the zero default.
 */
using UnityEngine;

namespace Worldmap
{
	public enum RoomState
	{
		HIDDEN,
		TRAVERSED,
		PREVIOUS,
		NEXT,
		UPCOMING,
		FUTURE_CHILDREN,
		UNAVAILABLE
	}
}

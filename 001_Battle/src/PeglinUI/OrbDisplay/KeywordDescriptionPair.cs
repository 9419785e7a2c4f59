/*
 * Serializable pair of a Keyword string and a DescriptionLoc string, so Unity can store it in
 * fields.
 */
using System;

namespace PeglinUI.OrbDisplay
{
	[Serializable]
	public struct KeywordDescriptionPair
	{
		public string Keyword;
		public string DescriptionLoc;
	}
}

/*
 * Two skew span modes for text tweens; Default is the zero value.
 */
namespace DG.Tweening
{
	public enum TMPSkewSpanMode
	{
		Default,
		AsMaxSkewFactor
	}
}

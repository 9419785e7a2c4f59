/*
 * Lists the sound cues a button can play, from Click to Close.
 */
namespace UI
{
	public enum ButtonSfx
	{
		Click,
		Confirm,
		Back,
		Open,
		Close
	}
}

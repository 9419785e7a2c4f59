/*
 * Names the kinds of input device, with None as the zero default.
 */
namespace UI
{
	public enum InputType
	{
		None,
		Controller,
		Mouse,
		Keyboard,
		Touch
	}
}

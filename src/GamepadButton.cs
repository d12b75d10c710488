/// <summary>
/// Button state for one frame. The | operator merges two states field by field.
/// WithSingleFrameValuesCleared clears pressed and released but keeps held.
/// </summary>
public struct GamepadButton
{
	public bool pressed;
	public bool held;
	public bool released;
	
	public static readonly GamepadButton Zero = new GamepadButton();
	
	public GamepadButton WithSingleFrameValuesCleared()
	{
		pressed = false;
		released = false;
		return this;
	}
	
	public static GamepadButton operator| (GamepadButton lhs, GamepadButton rhs)
	{
		return new GamepadButton {
			pressed = lhs.pressed || rhs.pressed,
			held = lhs.held || rhs.held,
			released = lhs.released || rhs.released
		};
	}
}

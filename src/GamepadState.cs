/// <summary>
/// Holds one frame of controller input as two sticks and seven buttons. Because it is a struct, the
/// With methods change the value they are called on and also return it, so callers assign the
/// result back. The | operator combines two sources by OR-ing each button and taking both sticks
/// from the right operand.
/// </summary>
public struct GamepadState
{
	public GamepadStick leftStick;
	public GamepadStick rightStick;
	public GamepadButton jump;
	public GamepadButton switchCharacter;
	public GamepadButton itemMenu;
	public GamepadButton debug;
	public GamepadButton pause;
	public GamepadButton interact;
	public GamepadButton attack;

	/// <summary>
	/// Every field is left at its default, and readers return this when there is no input.
	/// </summary>
	public static readonly GamepadState Zero = new GamepadState();

	public enum DigitalInput
	{
		Left,
		Right,
		Jump,
		SwitchCharacter,
		ItemMenu,
		Debug,
		Pause,
		Interact,
		Attack
	}

	public GamepadState WithDigitalInput(DigitalInput inp, GamepadButton val)
	{
		switch (inp)
		{
			// Left and Right only set leftStick.x while held. An unheld call leaves the earlier
			// value, so x = -1 from a held Left stays -1 after a later unheld Left.
			case DigitalInput.Left: leftStick.x = val.held ? -1f : leftStick.x; break;
			case DigitalInput.Right: leftStick.x = val.held ? 1f : leftStick.x; break;
			case DigitalInput.Jump: jump = val; break;
			case DigitalInput.SwitchCharacter: switchCharacter = val; break;
			case DigitalInput.ItemMenu: itemMenu = val; break;
			case DigitalInput.Debug: debug = val; break;
			case DigitalInput.Pause: pause = val; break;
			case DigitalInput.Interact: interact = val; break;
			case DigitalInput.Attack: attack = val; break;
		}
		return this;
	}

	public GamepadState WithSingleFrameValuesCleared()
	{
		// Sticks are untouched here; only the seven buttons go through their own clearing.
		jump = jump.WithSingleFrameValuesCleared();
		switchCharacter = switchCharacter.WithSingleFrameValuesCleared();
		itemMenu = itemMenu.WithSingleFrameValuesCleared();
		debug = debug.WithSingleFrameValuesCleared();
		pause = pause.WithSingleFrameValuesCleared();
		interact = interact.WithSingleFrameValuesCleared();
		attack = attack.WithSingleFrameValuesCleared();
		return this;
	}

	/// <summary>
	/// Order matters for sticks: a | b keeps b's sticks even when they are zero, while buttons from
	/// either side survive.
	/// </summary>
	public static GamepadState operator |(GamepadState lhs, GamepadState rhs)
	{
		return new GamepadState
		{
			leftStick = rhs.leftStick,
			rightStick = rhs.rightStick,
			jump = lhs.jump | rhs.jump,
			switchCharacter = lhs.switchCharacter | rhs.switchCharacter,
			itemMenu = lhs.itemMenu | rhs.itemMenu,
			debug = lhs.debug | rhs.debug,
			pause = lhs.pause | rhs.pause,
			interact = lhs.interact | rhs.interact,
			attack = lhs.attack | rhs.attack
		};
	}
}

/*
 * Reads a controller through Unity's named input axes and buttons. Both stick Y axes are negated,
 * so an axis reading of 0.5 becomes -0.5. itemMenu and pause are never set and keep their
 * defaults.
 */
using UnityEngine;

public class Gamepad_PC360 : GamepadMonitor
{
	private static GamepadButton getButton(string keyCode) {
		return new GamepadButton {
			pressed = Input.GetButtonDown (keyCode),
			held = Input.GetButton (keyCode),
			released = Input.GetButtonUp (keyCode)
		};
	}

	protected override bool stillConnected() {
		return true;
	}

	protected override GamepadState computeGamepadState() {
		GamepadState state = new GamepadState();

		state.leftStick.x = Input.GetAxis ("LeftX");
		state.leftStick.y = -Input.GetAxis ("LeftY");
		state.rightStick.x = Input.GetAxis ("RightX");
		state.rightStick.y = -Input.GetAxis ("RightY");

		state.jump = getButton ("A");
		state.switchCharacter = getButton ("B");
		state.debug = getButton ("Start");
		state.interact = getButton ("Y");
		state.attack = getButton ("X");

		return state;
	}
}

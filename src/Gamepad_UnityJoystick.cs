/*
 * Reads the controller numbered GamepadID through Unity's named input entries, whose names end in
 * an underscore and a 1-based index. Each stick reads an X and a Y axis, with Y negated when
 * InvertYAxis is set. itemMenu is the OR of the RB and TriggersR entries, so either one triggers
 * it.
 */
using UnityEngine;

public class Gamepad_UnityJoystick : GamepadMonitor
{
	public int GamepadID;
	public bool InvertYAxis;

	private GamepadButton getButton(string inputCode) {
		return new GamepadButton {
			pressed = Input.GetButtonDown (inputCode),
			held = Input.GetButton (inputCode),
			released = Input.GetButtonUp (inputCode)
		};
	}

	private GamepadStick getStick(string inputCodeX, string inputCodeY) {
		return new GamepadStick {
			x = Input.GetAxis (inputCodeX),
			y = InvertYAxis ? -Input.GetAxis (inputCodeY) : Input.GetAxis (inputCodeY)
		};
	}

	/// <summary>
	/// Appends the 1-based pad number: with GamepadID 0, "A" becomes "A_1".
	/// </summary>
	private string formatInputCode(string inputCodeWithoutIndex) {
		return inputCodeWithoutIndex + "_" + (GamepadID + 1);
	}
	
	protected override bool stillConnected() {
		return true;
	}
	
	protected override GamepadState computeGamepadState() {
		return new GamepadState {
			leftStick = getStick( formatInputCode ("L_XAxis"), formatInputCode ("L_YAxis") ),
			rightStick = getStick( formatInputCode ("R_XAxis"), formatInputCode ("R_YAxis") ),
			jump = getButton( formatInputCode ("A") ),
			switchCharacter = getButton( formatInputCode ("B") ),
			itemMenu = getButton( formatInputCode ("RB") ) | getButton( formatInputCode ("TriggersR") ),
			pause = getButton( formatInputCode ("RS") ),
			debug = getButton( formatInputCode ("Start") ),
			interact = getButton( formatInputCode ("Y") ),
			attack = getButton( formatInputCode ("X") )
		};
	}
}

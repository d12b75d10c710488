/*
 * Maps keyboard keys to a GamepadState for desktop play. Arrows drive the left stick and WASD the
 * right stick, each axis giving -1, 0 or 1. Left and up win when opposite keys are both held. Each
 * button comes from a single key, such as Space for jump.
 */
using UnityEngine;

public class Gamepad_PCKeys : GamepadMonitor
{
	/// <summary>
	/// Builds a button from the key's per-frame down, held and up flags.
	/// </summary>
	private static GamepadButton getButton(KeyCode keyCode) {
		return new GamepadButton {
			pressed = Input.GetKeyDown (keyCode),
			held = Input.GetKey (keyCode),
			released = Input.GetKeyUp (keyCode)
		};
	}

	protected override bool stillConnected() {
		return true;
	}

	protected override GamepadState computeGamepadState() {
		return new GamepadState {
			leftStick = { 
				x = Input.GetKey (KeyCode.LeftArrow) ? -1f : ( Input.GetKey(KeyCode.RightArrow) ? 1f : 0f ),
				y = Input.GetKey (KeyCode.UpArrow) ? 1f : (Input.GetKey (KeyCode.DownArrow) ? -1f : 0f)
			},
			rightStick = {
				x = Input.GetKey (KeyCode.A) ? -1f : ( Input.GetKey(KeyCode.D) ? 1f : 0f ),
				y = Input.GetKey (KeyCode.W) ? 1f : (Input.GetKey (KeyCode.S) ? -1f : 0f)
			},
			jump = getButton (KeyCode.Space),
			switchCharacter = getButton (KeyCode.Z),
			itemMenu = getButton (KeyCode.LeftShift),
			debug = getButton (KeyCode.Alpha0),
			pause = getButton (KeyCode.Escape),
			interact = getButton (KeyCode.X),
			attack = getButton (KeyCode.C)
		};
	}
}

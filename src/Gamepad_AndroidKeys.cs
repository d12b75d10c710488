/*
 * Turns keyboard keys into a GamepadState for a device that is never reported disconnected. Arrows
 * and WASD drive the left stick, IJKL the right stick, and number-row keys and Escape the buttons.
 * Where two keys feed one button, such as 5 and 6 for switchCharacter, their states are OR-ed
 * together.
 */
using UnityEngine;

public class Gamepad_AndroidKeys : GamepadMonitor
{                                             
	/// <summary>
	/// Reads the key's down, held and up flags for the current frame from Unity's Input.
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

	/// <summary>
	/// On the right stick J beats L, and K (+1) beats I (-1) when both are held.
	/// </summary>
	protected override GamepadState computeGamepadState() {
		// Arrows and WASD share the left stick; left wins over right and up over down when both
		// are held.
		return new GamepadState {
			leftStick = {
				x = Input.GetKey (KeyCode.LeftArrow) || Input.GetKey (KeyCode.A) ? -1f : (
						Input.GetKey (KeyCode.RightArrow) || Input.GetKey (KeyCode.D) ? 1f : 0f ),
				y = Input.GetKey (KeyCode.UpArrow) || Input.GetKey (KeyCode.W) ? 1f : (
						Input.GetKey (KeyCode.DownArrow) || Input.GetKey (KeyCode.S) ? -1f : 0f )
			},
			rightStick = {
				x = Input.GetKey (KeyCode.J) ? -1f : ( Input.GetKey(KeyCode.L) ? 1f : 0f ),
				y = Input.GetKey (KeyCode.K) ? 1f : (Input.GetKey (KeyCode.I) ? -1f : 0f)
			},
			jump = getButton (KeyCode.Alpha1),
			switchCharacter = getButton (KeyCode.Alpha5) | getButton (KeyCode.Alpha6),
			itemMenu = getButton (KeyCode.Alpha7) | getButton (KeyCode.Alpha8),
			debug = getButton (KeyCode.Alpha0),
			pause = getButton (KeyCode.Escape),
			interact = getButton (KeyCode.Alpha4),
			attack = getButton (KeyCode.Alpha3)
		};
	}
}

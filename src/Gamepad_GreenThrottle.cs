/*
 * Reads one of up to four controllers, chosen by GamepadID, from the GreenThrottle singleton's
 * state arrays. Button arrays are indexed as [kind, pad, button], with 0 held, 1 pressed and 2
 * released. Analog arrays are indexed as [axis, pad, stick] and divided by 127, so a raw 127
 * becomes 1.0.
 */
using UnityEngine;

public class Gamepad_GreenThrottle : GamepadMonitor
{
	public int GamepadID;

	private GamepadButton getButton(int buttonId) {
		return new GamepadButton {
			pressed = GreenThrottle.Instance.buttonState[1, GamepadID, buttonId],
			held = GreenThrottle.Instance.buttonState[0, GamepadID, buttonId],
			released = GreenThrottle.Instance.buttonState[2, GamepadID, buttonId]
		};
	}

	private GamepadStick getStick(int stickId) {
		return new GamepadStick {
			x = GreenThrottle.Instance.analogState[0, GamepadID, stickId]/127f,
			y = GreenThrottle.Instance.analogState[1, GamepadID, stickId]/127f
		};
	}
	
	protected override bool stillConnected() {
		return GreenThrottle.Instance.isServiceActive && GreenThrottle.Instance.connectedState[GamepadID];
	}
	
	protected override GamepadState computeGamepadState() {
		// A stopped service, an ID outside 0–3 or a disconnected pad each give an empty state. The
		// range check has to come before connectedState is indexed.
		if (!GreenThrottle.Instance.isServiceActive) return GamepadState.Zero;
		if (GamepadID < 0 || GamepadID > 3) return GamepadState.Zero;
		if (!GreenThrottle.Instance.connectedState[GamepadID]) return GamepadState.Zero;

		return new GamepadState {
			leftStick = getStick(0),
			rightStick = getStick(1),
			jump = getButton(0),
			switchCharacter = getButton(9) | getButton(8),
			itemMenu = getButton(12) | getButton(11),
			pause = getButton(23),
			debug = getButton(13),
			interact = getButton(2),
			attack = getButton(3)
		};
	}
}

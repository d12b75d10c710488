/*
 * Supplies the on-screen controls' accumulated virtual gamepad, emptying it on each read.
 */
using UnityEngine;

public class Gamepad_TouchScreen : GamepadMonitor
{
	protected override GamepadState computeGamepadState() {
		return NGUIControlHandler.ReadVirtualGamepadStateAndFlush ();
	}

	protected override bool stillConnected() {
		return true;
	}
}

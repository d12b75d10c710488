// Stand-in for the Green Throttle gamepad service: a device, inactive with no pad connected until a test sets its
// public state (or replaces Instance); SetButton holds a button and raises ButtonStateChange as a pad would.
using System;

public class GreenThrottle
{
    public static GreenThrottle Instance { get; set; } = new GreenThrottle();

    public static event Action<int, int, bool> ButtonStateChange;

    public bool isServiceActive;
    public bool[] connectedState = new bool[4];
    public bool[,,] buttonState = new bool[3, 4, 32];   // [0 held, 1 pressed, 2 released; controller; button]
    public int[,,] analogState = new int[2, 4, 2];      // [0 x, 1 y; controller; 0 left, 1 right stick], -127..127

    public void SetButton(int button, int controller, bool down)
    {
        buttonState[0, controller, button] = down;
        if (ButtonStateChange != null) ButtonStateChange(button, controller, down);
    }
}

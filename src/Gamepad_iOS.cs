using UnityEngine;
using System;
#if UNITY_IOS || UNITY_ANDROID

public abstract class GamepadMonitor : MonoBehaviour
{
	public static bool BlockInput = false;
	
	public bool Enabled = false;
	
	private GamepadState _gamepadStateUpdate;
		// The state computed during the latest regular Unity Update().
		
	private GamepadState _gamepadStateAcc;
		// Accumulated pressed states of game pad during a pass of Updates.
		// Accumulates state spanning multiple Update() calls.
		// It is computed by accumulating pressed states during successive Update() calls
		// until a FixedUpdate() occurs.
		// At that point, _latestGamepadState is made that state
		// and _gamepadStateAcc is reset to all up.

	private GamepadState _latestGamepadState;
		// Latest state, as of the last FixedUpdate(), with any accumulation.
		
	private bool _accumulated;
		// Whether _gamepadStateAcc is "live" with respect to values.
		
	/// <summary>
	/// Computes state of gamepad after last Unity Update(). Does not apply _accumulated or _latestGamepadState.  
	/// </summary>
	protected abstract GamepadState computeGamepadState();

	protected abstract bool stillConnected();
	// Return true if still connected. 

	protected GamepadMonitor(){
	}
			
	
	/// <summary>
	/// Disabled input. Set from state of overall system.
	/// </summary>
	private bool checkDisabled()
	{
		// If GamepadMonitor is disabled. But can't disable FixedUpdate! Must set disable state for CurrentState/CurrentUpdateState.
        return (!Enabled) ||
            (BlockInput && !_gamepadStateUpdate.itemMenu.pressed);
	}
	
	public GamepadState CurrentUpdateState{
		get {return checkDisabled()? GamepadState.Zero : _gamepadStateUpdate;}
    }

	public GamepadState CurrentState {
		get {
			return checkDisabled()? GamepadState.Zero : _latestGamepadState;
		}
	} 
	
	protected virtual void Update(){
		if (Enabled) {
			_gamepadStateUpdate = computeGamepadState();
			_gamepadStateAcc |= _gamepadStateUpdate;
			_accumulated = true;
		}
	}
		
	protected virtual void FixedUpdate(){
		if (_accumulated) {
			_latestGamepadState = _gamepadStateAcc;
			_gamepadStateAcc = GamepadState.Zero;
			_accumulated = false;
		} else {
			_latestGamepadState = _latestGamepadState.WithSingleFrameValuesCleared();
		}
    }

    public static Type MonitorTypeForGamepadInput()
    {
        if (Globals.useGT && GreenThrottle.Instance.isServiceActive)
        {
            return typeof(Gamepad_GreenThrottle);
        }
        return null;
    }
	
}

public struct GamepadStick
{
    public float x;
    public float y;
	
	public static readonly GamepadStick Zero = default(GamepadStick);

}

#endif

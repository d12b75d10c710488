/*
 * Simulates gamepad input for a menu hero. On each poll, two countdown timers pick a random run
 * direction and speed and toggle jumping, and the x-bounds check steers the hero back toward its
 * start.
 */
using System;
using UnityEngine;

public class MenuHeroInputs : GamepadMonitor
{
    //locked to x-axis, go ~7 units in either direction
    private const float X_BOUNDS_RADIUS = 7;

    private float _runStateCounter;
    private float _jumpStateCounter;
    private float _runState;
    private bool _jumpState;
    private bool _prevJumpState;
    private Vector3 _initialPosition;

    private void Start()
	{
        // Without a hero on this object, every ActorPlayerChar gets its own copy and this one
        // removes itself.
        if (this.gameObject.GetComponent<ActorPlayerChar>() == null)
        {
            //deal with MainMenu testing scene
            Array.ForEach(FindObjectsOfType(typeof(ActorPlayerChar)) as ActorPlayerChar[], x => { x.gameObject.AddComponent<MenuHeroInputs>(); });
            DestroyImmediate(this);
            return;
        }

        // The ±7 unit running bounds are centred on this starting x.
        _initialPosition = transform.position;
        Enabled = true;
    }

    protected override bool stillConnected()
    {
        return true;
    }

    protected override GamepadState computeGamepadState(){
        // Saved before the toggle so pressed and released are true for only one poll.
        _prevJumpState = _jumpState;

        //running
        _runStateCounter -= Time.deltaTime;
        _jumpStateCounter -= Time.deltaTime;

        if (_runStateCounter < 0)
        {
            //selecting new run states
            var temp = UnityEngine.Random.value;
            // For example, temp 0.5 gives right (1), and a second value of 0.5 scales it to 0.8.
            // Above 0.66 gives left, and 0.33 or below idles.
            _runState = temp > 0.66f ? -1 : (temp > 0.33f ? 1 : 0);
            _runState *= 0.6f + 0.4f* UnityEngine.Random.value;

            _runStateCounter = 1f + UnityEngine.Random.value;
        }

        //jumping
        if (_jumpStateCounter < 0)
        {
            //toggle jump state and return a jump state for a period of time
            _jumpState = !_jumpState;
            // A jump is held for 0.1–0.3 s, then released for 2–7 s.
            _jumpStateCounter = _jumpState ? 0.1f + 0.2f * UnityEngine.Random.value : 2f + 5 * UnityEngine.Random.value;
        }

        //check x-axis bounds
        if (_runState < 0 && transform.position.x < _initialPosition.x - X_BOUNDS_RADIUS)
        {
            //force right direction
            _runState = Mathf.Abs(_runState);
        }
        else if (_runState > 0 && transform.position.x > _initialPosition.x + X_BOUNDS_RADIUS)
        {
            //force left direction
            _runState = -Mathf.Abs(_runState);
        }

        var state = new GamepadState();
        state.jump.pressed = _jumpState && !_prevJumpState;
        state.jump.held = _jumpState;
        state.jump.released = !_jumpState && _prevJumpState;
        state.leftStick.x = _runState;
        return state;
    }
}

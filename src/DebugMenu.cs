/*
 * This is a debug tool, not for use in the production code.
 */

using UnityEngine;
using System;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// Debug overlay of labeled actions drawn with immediate-mode GUI; choosing any option runs its
/// action and then closes the screen through GUIScreen.
/// </summary>
public class DebugMenu : GUIScreen
{
	private List<MenuOption> _options;
	private int _gamepadMenuIndex;
	private bool _gamepadSelect, _gamepadSelectHeld;
	private bool _gamepadUp, _gamepadDown;

    private Camera guiCamera;

	void Start ()
	{
        guiCamera = GameObject.Find("UI Root (2D)").GetComponentInChildren<Camera>();
		_options = new List<MenuOption> ();
        PlayerInputManager pim = PlayerInputManager.Instance;
        int numControllers = pim.CountControllers();
		_options.Add (new MenuOption () {
			label = "Resume",
			action = () => { }
		});
		_options.Add (new MenuOption () {
			label = "Enable Fly Mode",
			action = () => {
				pim.FlyMode = true;
			}
		});
		_options.Add (new MenuOption() { 
			label = "1 Player Default",
			action = () => {
				pim.UsingTouchScreen = false;
			}
		});
		_options.Add (new MenuOption() { 
			label = "1 Player Touch Override",
			action = () => {
				pim.UsingTouchScreen = true;
			}
		});
		_options.Add (new MenuOption () {
			label = "Clear All Achievement Progress",
			action = () => {
				Singleton<AchievementsManager>.GetInstance.ClearAllAchievementProgress();
			}
		});
        _options.Add(new MenuOption()
        {
            label = "Quit to Menu",
            action = () => {
                CloseScreen();
                Singleton<SceneLoadManager>.GetInstance.LoadLevel(LevelName.MainMenu);
            }
        });
        _options.Add(new MenuOption()
        {
             label = "Toggle GUI On/Off",
             action = () => 
             {
                 guiCamera.enabled = !guiCamera.enabled;
             }
        });

        // An index of -1 means touch mode, with no gamepad highlight or selection; otherwise the
        // highlight starts on the first option.
        _gamepadMenuIndex = PlayerInputManager.Instance.UsingTouchScreen ? -1 : 0;
	}

	private class MenuOption
	{
		public string label;
		public Action action;
	}

	private void OnGUI ()
	{
		if (_gamepadMenuIndex >= 0) {
			readGamepadState();
		}
		renderAndProcessMenu();
	}

	private void readGamepadState ()
	{
		GamepadState state = PlayerInputManager.Instance.GetActiveGamepadState();

		// Select fires only on the call where jump goes from released to held, so holding the
		// button runs one action rather than one per OnGUI call.
		_gamepadSelect = false;
		if (state.jump.held) {
			if (!_gamepadSelectHeld) {
				_gamepadSelect = true;
				_gamepadSelectHeld = true;
			}
		} else {
			_gamepadSelectHeld = false;
		}

		// Pushing down past -0.5 moves one step and wraps, for example from index 6 of 7 options
		// back to 0; moving up from 0 wraps to the last index.
		if (state.leftStick.y < -0.5f && !_gamepadDown) {
			_gamepadDown = true;
			_gamepadMenuIndex = (_gamepadMenuIndex + 1) % _options.Count;
		}
		if (state.leftStick.y > 0.5f && !_gamepadUp) {
			_gamepadUp = true;
			_gamepadMenuIndex = (_gamepadMenuIndex == 0) ? (_options.Count - 1) : (_gamepadMenuIndex - 1);
		}

		// Each direction re-arms only after the stick comes back inside ±0.2, so a stick resting
		// near 0.5 does not keep stepping.
		if (state.leftStick.y > -0.2f && _gamepadDown) {
			_gamepadDown = false;
		}

		if (state.leftStick.y < 0.2f && _gamepadUp) {
			_gamepadUp = false;
		}
	}

	private void renderAndProcessMenu ()
	{
		// The menu fills the right quarter of the screen, and each row is the screen height
		// divided by option count plus one, with the title taking the first row; for example,
		// 1280x720 with 7 options gives x 960, width 320 and rows 90 high.
		float buttonX = Screen.width / 4, buttonX0 = Screen.width - buttonX;
		float buttonH = Screen.height / (_options.Count + 1);
		GUI.Box(new Rect(buttonX0, 0, buttonX, buttonH), "Debug Menu");

		for (int ii = 0; ii < _options.Count; ii++) {
			if (GUI.Button(new Rect(buttonX0, (ii+1) * buttonH, buttonX, buttonH), _options[ii].label)) {
				_options[ii].action();
				CloseScreen();
			}
		}

		if (_gamepadMenuIndex >= 0) {
			// A 100-pixel box just left of the highlighted row marks the gamepad selection.
			GUI.Box(new Rect(buttonX0 - 100, (_gamepadMenuIndex+1) * buttonH, 100, buttonH), GUIContent.none);

			if (_gamepadSelect) {
				_options[_gamepadMenuIndex].action();
				CloseScreen();
			}
		}
	}
}

/*
 * Turns one on-screen UI control into one digital input of a shared static virtual gamepad, which
 * the touch-screen monitor reads and clears. Presses and releases come from UI press events, or,
 * with DetectThumbSlide on, from raycasting every touch against this control's collider, so a
 * thumb sliding onto it also counts. Both paths only queue flags. Update turns them into the
 * button's per-frame state and writes it into the shared gamepad.
 */
using UnityEngine;

public sealed class NGUIControlHandler : VALVAVELBehaviour
{                                       
	static GamepadState s_virtualGamepadState;

	public GamepadState.DigitalInput GameButton;
	GamepadButton _buttonState;
	bool _queuePress;
	bool _queueRelease;

	public bool DetectThumbSlide;
	bool _thumbWasOn;

	Camera _uiCamera;
	BoxCollider _collider;
	
	/// <summary>
	/// Every handler writes into the same static state, so one read collects all controls at once.
	/// </summary>
	public static GamepadState ReadVirtualGamepadStateAndFlush() {
		GamepadState state = s_virtualGamepadState;   
		s_virtualGamepadState = GamepadState.Zero;
		return state;
	}

	public static void NotifyControlsClose() {
		s_virtualGamepadState = GamepadState.Zero;
	}

	void OnPress(bool pressed) {
		if (DetectThumbSlide) return;

		if (pressed) {
			_queuePress = true;
		} else if (!pressed) {
			_queueRelease = true;
		}
	}
	
	void Update () {
		if (DetectThumbSlide) updateThumbSlideDetection();

		// pressed and released last a single frame. held lasts until a release, or until no finger
		// is on the screen.
		_buttonState.pressed = false;
		_buttonState.released = false;
		if (_queuePress) {
			_buttonState.pressed = true;
			_buttonState.held = true;
			_queuePress = false;
		} else if (_queueRelease) {
			_buttonState.released = true;
			_buttonState.held = false;
			_queueRelease = false;
		} else if (Input.touchCount < 1) {
			_buttonState.held = false;
		}
			
		s_virtualGamepadState = s_virtualGamepadState.WithDigitalInput(GameButton, _buttonState);
	}

	void Start() {
		_uiCamera = (FindObjectOfType (typeof(UICamera)) as UICamera).GetComponent<Camera>();
		_collider = GetComponent<BoxCollider> ();
	}

	void updateThumbSlideDetection() {
		bool isThumbOn = false;

		foreach (Touch t in Input.touches) {
			Ray ray = _uiCamera.ScreenPointToRay(t.position);
			ray.direction *= 10000f;
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, Mathf.Infinity, UnityTool.LayerMaskFromNames("GUI"))) {
				if (hit.collider == _collider) {
					isThumbOn = true;
					break;
				}
			}
		}

		// Only changes queue events: sliding on queues a press, and sliding off queues a release.
		if (isThumbOn && !_thumbWasOn) {
			_queuePress = true;
		} else if (!isThumbOn && _thumbWasOn) {
			_queueRelease = true;
		}
		_thumbWasOn = isThumbOn;
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A puzzle room's door. Once every player character is inside its trigger, or trigger() is
/// called (the puzzle summary's retry does), its child "Slider" slides by SlideOffset, shutting
/// the door behind them, and OnTrigger is raised. It triggers once.
/// </summary>
[RequireComponent(typeof(Collider))]
public class AirlockDoor : VALVAVELBehaviour {
	public Vector3 SlideOffset = new Vector3(0f, -3f, 0f);
	public float SlideSpeed = 3f;

	public event EventHandler OnTrigger;

	private List<ActorPlayerChar> _inside = new List<ActorPlayerChar>();
	private Transform _slider;
	private Vector3 _sliderTarget;
	private bool _triggered;

	private void Start() {
		_slider = transform.FindChild("Slider");
		if (_slider == null) {
			UnityTool.Fail("AirlockDoor '" + name + "' has no child named Slider!", this);
		}
	}

	private void OnTriggerEnter(Collider col) {
		ActorPlayerChar pc = col.GetComponent<ActorPlayerChar>();
		if (pc == null || _inside.Contains(pc)) {
			return;
		}
		_inside.Add(pc);
		_inside.RemoveAll(x => x == null);
		if (_inside.Count >= FindObjectsOfType(typeof(ActorPlayerChar)).Length) {
			trigger();
		}
	}

	private void OnTriggerExit(Collider col) {
		ActorPlayerChar pc = col.GetComponent<ActorPlayerChar>();
		if (pc != null) {
			_inside.Remove(pc);
		}
	}

	public void trigger() {
		if (_triggered) {
			return;
		}
		_triggered = true;
		if (_slider == null) {
			_slider = transform.FindChild("Slider");
		}
		if (_slider != null) {
			_sliderTarget = _slider.position + SlideOffset;
		}
		Debug.Log("AirlockDoor '" + name + "' triggered");
		if (OnTrigger != null) {
			OnTrigger(this, EventArgs.Empty);
		}
	}

	private void FixedUpdate() {
		if (_triggered && _slider != null) {
			_slider.position = Vector3.MoveTowards(_slider.position, _sliderTarget, SlideSpeed * Time.fixedDeltaTime);
		}
	}
}

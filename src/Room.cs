/*
 * Shows or hides a room's child objects by a viewer count: the first NotifyEnterRoom enables them,
 * and after the last NotifyExitRoom the room waits five seconds in limbo before raising
 * OnBeforeRoomDisable and disabling them. Enter and exit calls must be paired, and re-entering
 * during limbo cancels the countdown without reactivating.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(Bounds2D))]
public class Room : VALVAVELBehaviour {
	private enum ActiveState { Disabled, Limbo, Enabled }
	private const float LIMBO_TIME = 5.0f;

	public bool LoadOnStart;

	public event EventHandler OnBeforeRoomDisable;

	private ActiveState _activeState = ActiveState.Disabled;
	private float _limboCooldown = 0.0f;
	private int _viewers = 0;

	private Bounds2D[] _allBounds = null;
	/// <summary>
	/// Cached on first use, so Bounds2D components added later are not seen.
	/// </summary>
	private Bounds2D[] allBounds {
		get {
			if (_allBounds == null) {
				_allBounds = GetComponents<Bounds2D>();
			}
			return _allBounds;
		}
	}

	public bool Contains(Vector2 pt) {
		foreach(Bounds2D b in allBounds) {
			if (b.Contains(pt)) {
				return true;
			}
		}
		return false;
	}

	public bool Intersect(Bounds2D bounds) {
		foreach(Bounds2D b in allBounds) {
			if (b.Intersect(bounds)) {
				return true;
			}
		}
		return false;
	}

	public bool RoomActive {
		get { return _activeState != ActiveState.Disabled; }
	}

	public void NotifyEnterRoom() {
		_viewers++;
		if (_viewers == 1) {
			if (_activeState == ActiveState.Disabled) {
				setRoomActive(true);
			}
			_activeState = ActiveState.Enabled;
		}
	}

	public void NotifyExitRoom() {
		_viewers--;
		if (_viewers == 0) {
			_activeState = ActiveState.Limbo;
			_limboCooldown = LIMBO_TIME;
		} else if (_viewers < 0) {
			Debug.LogError("Too many calls to NotifyExitRoom!");
		}
	}

	void FixedUpdate() {
		if (_activeState != ActiveState.Limbo || _limboCooldown <= 0.0f) { return; }
		_limboCooldown -= Time.fixedDeltaTime;
		if (_limboCooldown <= 0.0f) {
			_activeState = ActiveState.Disabled;
			setRoomActive(false);
		}
	}

	void Start() {
		// Without LoadOnStart the children start inactive and the state stays Disabled.
		if (!LoadOnStart) {
			setRoomActive(false);
		} else {
			_activeState = ActiveState.Enabled;
		}
	}

	void setRoomActive(bool enabled) {
		// Listeners run while the children are still active.
		if (!enabled && OnBeforeRoomDisable != null) {
			OnBeforeRoomDisable(this, null);
		}
		foreach (Transform child in this.transform) {
			child.gameObject.SetActive(enabled);
		}
	}
}

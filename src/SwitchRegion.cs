/*
 * Trigger volume that switches its Targets on while at least one relevant object is inside and off
 * when the last one leaves. careAbout decides which objects are relevant, and those are tracked in
 * _objectsInRange. With Sticky, the region locks once it turns on and ignores triggers until this
 * switchable is itself switched on, which turns the targets off and unlocks it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SwitchRegion : Switchable {
	public Switchable[] Targets;
	public GameObject[] LimitSources;
	public bool ReverseLimitSources;
	public bool Sticky;
	public bool SimpleCaseyOrSphynx;
	public bool CaseyCanUse;
	public bool SphynxCanUse;

	private List<GameObject> _objectsInRange;
	private bool _on;
	private bool _switchRegionStuck;

	public bool On {
		get {
			return _on;
		}
	}
	
	/// <summary>
	/// Setting _on first makes updateState treat the call as a change, so Targets are sent off even
	/// when already off.
	/// </summary>
	public void HACK_ForceOff() {
		_on = true;
		updateState(false);
	}

	private void Awake() {
		_objectsInRange = new List<GameObject>();
	}

	private bool careAbout(GameObject go) {
		bool careAbout;
		if (SimpleCaseyOrSphynx) {
			careAbout =
				(go == ActorSphynx.currInstance.gameObject && SphynxCanUse) ||
				(go == ActorCasey.currInstance.gameObject && CaseyCanUse);
		} else {
			// A null or empty LimitSources accepts every object.
			careAbout = LimitSources == null	||
						LimitSources.Length == 0	||
						LimitSources.Contains(go);
		}


		// ReverseLimitSources inverts the result; for example, with an empty list no object is
		// accepted.
		return !(ReverseLimitSources == careAbout);
	}

	private void OnTriggerEnter(Collider col) {
		if (_switchRegionStuck || !careAbout(col.gameObject)) {
			return;
		}

		if (!_objectsInRange.Contains(col.gameObject)) {
			_objectsInRange.Add(col.gameObject);
		}

		if (_objectsInRange.Count > 0) {
			updateState(true);
		}
	}

	private void OnTriggerExit(Collider col) {
		if (_switchRegionStuck || !careAbout(col.gameObject)) {
			return;
		}

		if (_objectsInRange.Contains(col.gameObject)) {
			_objectsInRange.Remove(col.gameObject);
		}

		if (_objectsInRange.Count == 0) {
			updateState(false);
		}
	}

	private void updateState(bool nowOn) {
		if (nowOn == _on) {
			return;
		}
		
		System.Array.ForEach(Targets, x => x.Switch(this.gameObject, nowOn));
		_switchRegionStuck |= nowOn && Sticky;
		_on = nowOn;
	}

	protected override void onSwitchedStateChange() {
		if (SwitchedOn && _switchRegionStuck) {
			updateState(false);
			_switchRegionStuck = false;
		}
	}

	protected override void OnDrawGizmos() {
		Gizmos.color = _switchRegionStuck ? Color.yellow : _on ? Color.green : Color.red;
		Gizmos.DrawSphere(transform.position, 0.25f);
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the Targets whose colliders are inside this object's trigger.
/// </summary>
[RequireComponent(typeof(Collider))]
public class TargetTrigger : VALVAVELBehaviour {
	private List<Target> _targets = new List<Target>();

	/// <summary>
	/// A copy, without destroyed targets.
	/// </summary>
	public List<Target> TargetsInContextArea {
		get {
			_targets.RemoveAll(t => t == null);
			return new List<Target>(_targets);
		}
	}

	private void OnTriggerEnter(Collider col) {
		Target t = col.GetComponent<Target>();
		if (t != null && !_targets.Contains(t)) {
			_targets.Add(t);
		}
	}

	private void OnTriggerExit(Collider col) {
		Target t = col.GetComponent<Target>();
		if (t != null) {
			_targets.Remove(t);
		}
	}
}

/*
 * Keeps this object parented under the active room that contains its position, rechecking every
 * physics step and when its current room is about to be disabled. Only the room in _curParent has
 * its OnBeforeRoomDisable subscribed, and cleanup removes that subscription before a switch,
 * disable or destroy.
 */
using UnityEngine;

public class RoomChild : VALVAVELBehaviour {
	private Room _curParent;

	private void switchParentRoom(Room newParent) {
		if (newParent == null) {
			return;
		}
		if (newParent == _curParent) {
			return;
		}
		cleanup();
		newParent.OnBeforeRoomDisable += curParent_OnBeforeRoomDisable;
		transform.parent = newParent.transform;
		_curParent = newParent;
	}

	private void findParent(bool findNewParent) {
		if (SceneLevelRoot.Instance == null || SceneLevelRoot.Instance.AllRooms == null) {
			return;
		}

		foreach (Room r in SceneLevelRoot.Instance.AllRooms) {
			if (!r.RoomActive) {
				continue;
			}
			// When the current room is closing, it is skipped so that another containing room is
			// chosen.
			if (findNewParent && _curParent == r) {
				continue;
			}
			if (r.Contains(transform.position)) {
				switchParentRoom(r);
				break;
			}
		}
	}

	private void FixedUpdate() {
		findParent(false);
	}

	private void curParent_OnBeforeRoomDisable(object target, System.EventArgs unused) {
		findParent(true);
	}


	private void OnDisable() {
		cleanup();
		// Forgotten, so that once enabled again FixedUpdate finds the room and subscribes anew.
		_curParent = null;
	}

	private void OnDestroy() {
		cleanup();
	}

	private void cleanup() {
		if (_curParent != null) {
			_curParent.OnBeforeRoomDisable -= curParent_OnBeforeRoomDisable;
		}
	}
}

/*
 * Detector whose computeBounds override is empty, so bounds are left untouched.
 */
using UnityEngine;

public class RoomDetectorObject : AbstractRoomDetector {
	protected override void computeBounds() {
	}
}

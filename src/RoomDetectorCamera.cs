/*
 * Derives the detector bounds from the camera view's corners at a distance of minus z plus
 * DetectionDepth.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class RoomDetectorCamera : AbstractRoomDetector {
	public float DetectionDepth;

	protected override void computeBounds() {
		Vector3 min = camera.ViewportToWorldPoint(new Vector3(0f, 0f, -transform.position.z + DetectionDepth));
		Vector3 max = camera.ViewportToWorldPoint(new Vector3(1f, 1f, -transform.position.z + DetectionDepth));

		// FIRST PARAM IS *LEFT* or MIN X!
		bounds.SetFromWorldCoords(min.x, max.y, max.x, min.y);
	}
}

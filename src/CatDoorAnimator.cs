using UnityEngine;

/// <summary>
/// Added by CatDoor to its animation trigger. While the Sphynx is inside, the door's block is
/// swung open about z, away from the side the cat came from; it closes when the cat leaves.
/// </summary>
public class CatDoorAnimator : VALVAVELBehaviour {
	private const float SWING_ANGLE = 90f;

	private GameObject _block;
	private Quaternion _closedRotation;

	public void init(GameObject blockToFlip) {
		_block = blockToFlip;
		if (_block != null) {
			_closedRotation = _block.transform.localRotation;
		}
	}

	private void OnTriggerEnter(Collider col) {
		if (_block == null || col.GetComponent<ActorSphynx>() == null) {
			return;
		}
		// A cat coming from the left pushes the bottom of the block to the right.
		float angle = col.transform.position.x < transform.position.x ? SWING_ANGLE : -SWING_ANGLE;
		_block.transform.localRotation = _closedRotation * Quaternion.Euler(0f, 0f, angle);
	}

	private void OnTriggerExit(Collider col) {
		if (_block == null || col.GetComponent<ActorSphynx>() == null) {
			return;
		}
		_block.transform.localRotation = _closedRotation;
	}
}

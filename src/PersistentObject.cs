/*
 * Keeps its GameObject across scene loads, removing itself if the object holds another
 * PersistentObject.
 */
using UnityEngine;

public class PersistentObject : VALVAVELBehaviour {

	void Awake() {
		if (this.gameObject.GetComponents<PersistentObject>().Length > 1) {
			DestroyImmediate(this);
			return;
		}
		DontDestroyOnLoad(this.gameObject);
	}
}

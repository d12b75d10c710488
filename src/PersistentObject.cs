using UnityEngine;

public class PersistentObject : VALVAVELBehaviour {

	void Awake() {
		if (this.gameObject.GetComponents<PersistentObject>().Length > 1) {
			DestroyImmediate(this);
		}
		DontDestroyOnLoad(this.gameObject);
	}
}

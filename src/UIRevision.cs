using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UIRevision : VALVAVELBehaviour {

	// Use this for initialization
	void Start () {
        // Set once at start; the label does not update later.
        GetComponent<UILabel>().text = HALUtils.GetRevisionNo();
    }
} // -- class

/*
 * Draws a white sphere at the object and a wire box around its renderer bounds as gizmos, and
 * removes itself on Start.
 */
using UnityEngine;

public class EditorRenderer : VALVAVELBehaviour {
	
    // Use this for initialization
    void Start () {
        Destroy(this);
    }
	
	protected override void OnDrawGizmos() {
		Gizmos.color = Color.white;
		Gizmos.DrawSphere(transform.position, 0.25f);
		
		if (renderer != null)
			Gizmos.DrawWireCube(renderer.bounds.center, renderer.bounds.size);
	}
	
} // -- class

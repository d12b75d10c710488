/*
 * Destroys its GameObject after TimeToLive seconds of fixed-timestep time.
 */
using UnityEngine;

public class AutoDestruct : MonoBehaviour {
	public float TimeToLive = 10f;
	
	void FixedUpdate() {
		TimeToLive -= Time.fixedDeltaTime;
		if(TimeToLive <= 0f)
		{
			Destroy(gameObject);
		}
	}
} // -- class

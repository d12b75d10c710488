/*
 * Once any collider enters, fades the alpha of every fog renderer's material to zero over two
 * seconds of real time, then destroys the fogs and this object.
 */
using UnityEngine;

public class FogOfWarTrigger : VALVAVELBehaviour {
	private const float FADE_TIME = 2.0f;

	public Renderer[] Fogs;

	private bool _triggered = false;
	private float _timeSinceTrigger = 0.0f;

	void OnTriggerEnter(Collider c) {
		_triggered = true;
		_timeSinceTrigger = Time.realtimeSinceStartup;
	}

	void FixedUpdate() {
		if (!_triggered) { return; }
		// Mathf.Lerp clamps t, so one second in gives 0.5.
		float alpha = Mathf.Lerp(1.0f, 0.0f, (Time.realtimeSinceStartup - _timeSinceTrigger)/FADE_TIME);
		foreach (Renderer fog in Fogs) {
			Color c = fog.material.color;
			c.a = alpha;
			fog.material.color = c;
		}
		
		if (Time.realtimeSinceStartup - _timeSinceTrigger > FADE_TIME) {
			Destroy(gameObject);
			foreach (Renderer fog in Fogs) {
				Destroy(fog.gameObject);
			}
		}
	}
}

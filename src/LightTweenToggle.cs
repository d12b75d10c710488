using System.Collections;
using UnityEngine;

/// <summary>
/// Fades the Light on this object in or out over FadeTime seconds, between 0 and the intensity it
/// had when first toggled.
/// </summary>
[RequireComponent(typeof(Light))]
public class LightTweenToggle : VALVAVELBehaviour
{
	public float FadeTime = 0.5f;

	private float _fullIntensity = -1f;

	public void SetLightEnabled(bool on)
	{
		Light lamp = GetComponent<Light>();
		if (_fullIntensity < 0f)
			_fullIntensity = lamp.intensity;

		StopAllCoroutines();
		// An inactive object runs no coroutine, so the light is switched at once.
		if (FadeTime <= 0f || !gameObject.activeInHierarchy)
		{
			lamp.intensity = on ? _fullIntensity : 0f;
			lamp.enabled = on;
			return;
		}
		StartCoroutine(fade(lamp, on));
	}

	private IEnumerator fade(Light lamp, bool on)
	{
		if (on)
		{
			if (!lamp.enabled)
				lamp.intensity = 0f;
			lamp.enabled = true;
		}
		float from = lamp.intensity;
		float to = on ? _fullIntensity : 0f;
		for (float t = 0f; t < FadeTime; t += Time.deltaTime)
		{
			lamp.intensity = Mathf.Lerp(from, to, t / FadeTime);
			yield return null;
		}
		lamp.intensity = to;
		lamp.enabled = on;
	}
}

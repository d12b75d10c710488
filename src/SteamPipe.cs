using UnityEngine;

/// <summary>
/// Represents a hit with a stream pipe. For Casey Level 2!
/// </summary>
[RequireComponent(typeof(Attackable))]
public class SteamPipe : Switchable
{
	private const float STEAM_DELAY_WHEN_HIT = 5.0f;
	public GameObject SteamLeak;

	private float _timeSinceSteamStopped;

	protected override void Start()
	{
		base.Start();

		GetComponent<Attackable>().OnAttack += OnAttack;
	}

	private void FixedUpdate()
	{
		// While switched on, any leak is hidden at once.
		if (SteamLeak.activeSelf && SwitchedOn)
			SteamLeak.SetActive(false);

		if (!SteamLeak.activeSelf && !SwitchedOn)
		{
			// leak time until it's bg up
			_timeSinceSteamStopped += Time.deltaTime;
			// Leak returns 5 seconds after the last hit, timed with deltaTime inside FixedUpdate.
			if (_timeSinceSteamStopped > STEAM_DELAY_WHEN_HIT)
				SteamLeak.SetActive(true);
		}
	}

	private void OnAttack(Attackable.AttackInfo attackInfo)
	{
		if (SteamLeak != null)
		{
			SteamLeak.SetActive(false);
			// Restarts the delay, so repeated hits keep the leak off.
			_timeSinceSteamStopped = 0;
		}

		if (audio != null)
		{
			audio.Play();
		}
	}
}

/*
 * Once collected, this progress item runs a battery-style light each frame. In the dark it drains
 * power and shines, calling Illuminate on any IGhost among the detected targets; in light, or
 * after running empty, it recharges. Each on/off change toggles extra objects and plays a sound,
 * and the HUD gets the state every frame.
 */
using System.Collections.Generic;
using UnityEngine;

using LightType = UnityEngine.LightType;

public class Flashlight : ProgressItem
{
	public bool isSpent;
	public float secondsToDrain;
	public float secondsToRecharge = 4f;
	/// <summary>
	/// Runs from 0 to 1. It drains over secondsToDrain while lit, where 0 means no drain, and
	/// refills over secondsToRecharge otherwise, so the default of 4 refills an empty light in
	/// about four seconds.
	/// </summary>
	protected float powerPercentage;
	public Light lightRef;

	public GameObject lightModel;
	public GameObject[] toggleObjects;
	
	/// <summary>
	/// Lets the toggle objects and sound fire only on the frame the light changes state.
	/// </summary>
	private bool _lightOnLastFrame;

	protected override void EquipItem ()
	{
		base.EquipItem();
		
		if (this.usableOnlyVersion)
		{
			// The usable-only version just shows its light model when its progress has been
			// collected.
			NGUITools.SetActive(lightModel, this.isAvailable);
		}
		else
		{
			// Whoever picks it up, the light it unlocks is Casey's.
			ActorCasey.currInstance.flashLight.Equip(ActorCasey.currInstance);
		}
	}

	protected override void Update ()
	{
		if (!isAvailable)
        { return; }

		bool isOn = false;

		// A spent light stays off until fully recharged, even in the dark; the next frame turns it
		// on if it is dark.
		if (isSpent)
		{
			if (powerPercentage >= 1)
			{
				powerPercentage = 1;
				isSpent = false;
				isOn = false;
			}
			else
			{
				powerPercentage += Time.deltaTime / secondsToRecharge;
				isOn = false;
			}
		}
		else
		{
			if (actor != null && actor.GetComponent<DarkSensitive>().isDark)
			{
				if (powerPercentage <= 0)
				{
					powerPercentage = 0;
					isSpent = true;
					isOn = false;
				}
				else
				{
					powerPercentage -= (secondsToDrain != 0) ? Time.deltaTime / secondsToDrain : 0;
					isOn = true;
				}
			}
			else
			{
				if (powerPercentage >= 1)
				{
					powerPercentage = 1;
					isSpent = false;
				}
				else
				{
					powerPercentage += Time.deltaTime / secondsToRecharge;
				}
				
				isOn = false;
			}
		}

		lightRef.enabled = isOn;

		if (isOn)
		{ Illuminate(); }

		if ((isOn && !_lightOnLastFrame) || (!isOn && _lightOnLastFrame))
		{
			foreach (GameObject go in toggleObjects)
			{
				go.SetActive(isOn);	
			}
			SoundSystem.GetInstance.Play("FlashlightToggle");
		}

		_lightOnLastFrame = isOn;

		var hud = HUDPanel.GetInstance;
		if (hud != null)
		{
			HUDPanel.GetInstance.SetFlashlight(lightRef.enabled, isSpent, powerPercentage);
		}
	}
	
	private void Illuminate ()
	{
		if (null == useCenter)
		{
			useCenter = transform;
		}

		List<Target> targets = DetectTargets(useCenter);
					
		foreach (var target in targets)
		{
			var ghost = target.gameObject.GetComponentI<IGhost>();

			if (ghost == null)
            { continue; }

			ghost.Illuminate();
		}
	}
}

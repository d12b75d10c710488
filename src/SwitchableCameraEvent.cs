/*
 * When switched on, it pushes itself as GameCamera's transient controller and blocks gamepad
 * input. Each fixed step it eases the game camera toward this object's disabled camera. Its
 * targets are switched on once the camera is close and SpecificDelay has passed. After TimeAlive
 * seconds it switches any targets still pending, unblocks input, destroys itself and returns
 * false.
 */
using UnityEngine;

/// Not currently in use, but taking the camera through a corridor would enable this.
[RequireComponent(typeof(Camera))]
public class SwitchableCameraEvent : Switchable, ICameraController
{
	/// <summary>
	/// Squared distance, so the switch triggers within 2 units.
	/// </summary>
	private const float DIST_SWITCH_THRESH_SQ = 4.0f;
	
	public Switchable[] SwitchTargets;

	private bool _targetsSwitched;
	private float _startTime;
	public float TimeAlive = 3f;
	/// <summary>
	/// The default of -1 lets any lifetime pass the delay check.
	/// </summary>
	public float SpecificDelay = -1f;
	
	#region CameraController Implementation
	
	bool ICameraController.FixedUpdateWithCamera(Camera c)
	{
		c.SmoothMoveTo(camera, 10f);
		
		float lifetime = (Time.realtimeSinceStartup - _startTime);
		
		if (!_targetsSwitched)
		{
			if ((c.transform.position - camera.transform.position).sqrMagnitude <= DIST_SWITCH_THRESH_SQ && lifetime > SpecificDelay)
			{
				_targetsSwitched = true;
				
				switchTargetsOn();
			}
		}
		
		bool dead = lifetime >= TimeAlive;
		
		if (dead)
		{
			if (!_targetsSwitched)
			{
				switchTargetsOn();
			}
			
			GamepadMonitor.BlockInput = false;
			Destroy(this);
		}
		
		return !dead;
	}
	
	#endregion CameraController Implementation
	
	
	#region Initializing

	protected override void Start()
	{
		base.Start();
		
		// Kept only as a pose to move toward, not to render.
		camera.enabled = false;
		
		_targetsSwitched = false;
	}
		
	protected override void onSwitchedStateChange()
	{
		if (!SwitchedOn)
		{
			return;
		}
		
		_startTime = Time.realtimeSinceStartup;
		
		Singleton<GameCamera>.GetInstance.PushTransientController(this);
		GamepadMonitor.BlockInput = true;
	}
	
	#endregion Initializing
	
	private void switchTargetsOn()
	{
		foreach (Switchable switchable in SwitchTargets)
		{
			switchable.Switch(gameObject, true);
		}
	}
}

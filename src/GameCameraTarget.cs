using UnityEngine;


/// Scripts that wish to manipulate the camera position add themselves as targets.
/// The camera moves to a point between the highest-priority targets, 
/// and zooms in/out based on their distance.
public class GameCameraTarget : VALVAVELBehaviour
{
	public int Priority;
	public bool Exclusive;
	public float AutoDisableCountdown;
	/// <summary>
	/// Not read by GameCamera; zoom comes from the distance between targets.
	/// </summary>
	public float CameraDistance = 15.0f;
	public bool Enabled = true;
	
	private void Start()
	{	
		GameCamera.NotifyNewTarget(this);
	}
	
	private void FixedUpdate()
	{
		if (!Enabled)
		{
			return;
		}
		
		// A countdown of 0 or less means the target never disables itself.
		if (AutoDisableCountdown > 0f)
		{
			AutoDisableCountdown -= Time.fixedDeltaTime;
			
			if (AutoDisableCountdown <= 0f)
			{
				AutoDisableCountdown = 0f;
				
				// Stays disabled; nothing here turns it back on.
				Enabled = false;
			}
		}
	}
}

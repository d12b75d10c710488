/*
 * A trigger volume that acts as a priority-2 camera target while an enabled character is inside
 * it. OnTriggerStay sets the inside flags, and FixedUpdate reads them and then clears them. A
 * character that leaves therefore stops counting on the next step.
 */
using UnityEngine;


[RequireComponent(typeof(Collider))]
public class GameCameraZoomTrigger : GameCameraTarget
{
	private GameObject _casey;
	private GameObject _sphynx;
	
	private bool _caseyIn;
	private bool _sphynxIn;
	
	private void Start()
	{
		_casey  = GameObject.Find("Casey");
		_sphynx = GameObject.Find("Sphynx");
		
		_caseyIn = _sphynxIn = false;
		
		Priority  = 2;
		// Starts disabled, so the camera ignores it until a character is inside.
		Enabled   = false;
		
		GameCamera.NotifyNewTarget(this);
	}
	
	private void FixedUpdate()
	{
		updateLookTarget();
		
		_caseyIn = _sphynxIn = false;
	}
	
	// Depends on the fact that when a character is destroyed, its collider is too
	private void OnTriggerStay(Collider col)
	{
		if (col.gameObject == _casey)
		{
			_caseyIn = true;
		}
		else if (col.gameObject == _sphynx)
		{
			_sphynxIn = true;
		}
	}
	
	private void updateLookTarget()
	{
		// && binds tighter than ||, so either character alone enables this target.
		Enabled = _caseyIn && _casey.GetComponent<GameCameraTarget>().Enabled
			   ||  _sphynxIn && _sphynx.GetComponent<GameCameraTarget>().Enabled;
	}
}

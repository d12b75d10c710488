/*
 * Moves a platform to TargetPosition once both Casey and Sphynx stand inside this trigger and the
 * lock is off. Enter and exit events track who is inside, and a switched-on state clears Locked.
 * Both paths call tryTrigger, so the two conditions can be met in either order. Triggering shows
 * JailObject, switches on every TargetSwitchable and starts the loop sound. FixedUpdate then moves
 * the platform until it arrives, then stops the loop, plays the ding, hides the jail and removes
 * this component.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class LockElevator : Switchable {
	
	public bool				Locked;
	public Rigidbody 		Platform;
	public GameObject 		JailObject;
	public Transform		TargetPosition;
	public float			Speed;
	public Switchable[] 	TargetSwitchables;
	public string			LoopMovingSound;
	public string			DingSound;
	
	private bool 	_sphynxIn;
	private bool 	_caseyIn;
	private float 	_frameSpeed;
	private bool	_switched;
	
	protected override void Start ()
	{
		base.Start();
		JailObject.SetActive(false);
		// Distance moved per physics step, fixed at Start: Speed 3 with fixedDeltaTime 0.02 gives
		// 0.06 units per step.
		_frameSpeed = Speed * Time.fixedDeltaTime;
	}
	
	void OnTriggerEnter(Collider c) {

		// After triggering, occupancy is frozen, so leaving the trigger no longer matters.
		if (_switched)
			return;

		if (c.gameObject.GetComponent<ActorCasey>())
			_caseyIn = true;

		if(c.gameObject.GetComponent<ActorSphynx>())
			_sphynxIn = true;

		tryTrigger ();
	}

	void OnTriggerExit(Collider c) {

		if (_switched)
			return;

		if (c.gameObject.GetComponent<ActorCasey>())
			_caseyIn = false;

		if(c.gameObject.GetComponent<ActorSphynx>())
			_sphynxIn = false;
	}

	protected override void onSwitchedStateChange ()
	{
		// Only a switch to on before triggering clears the lock; switching off never sets it
		// again.
		if (_switched || !SwitchedOn)
			return;
		
		Locked = false;
		tryTrigger ();
	}
	
	private void tryTrigger() {
		if (!_caseyIn || !_sphynxIn || Locked )
			return;
		
		
		JailObject.SetActive(true);
		
		foreach(var switchable in TargetSwitchables) {
			switchable.Switch(this.gameObject, true);
		}
		_switched = true;
		Singleton<SoundSystem>.GetInstance.PlayLoop(LoopMovingSound);
	}
	
	void FixedUpdate() {
		if (_switched == false)
			return;
		
		var pos = TargetPosition.position - Platform.transform.position;
		// Squared distances are compared so no square root is needed. Within one step the platform
		// snaps to the target instead of overshooting: 0.05 left with a 0.06 step lands it
		// exactly.
		if (pos.sqrMagnitude <= _frameSpeed*_frameSpeed) {
			Platform.transform.position = TargetPosition.position;
			Singleton<SoundSystem>.GetInstance.StopLoop(LoopMovingSound);
			Singleton<SoundSystem>.GetInstance.Play(DingSound);
			JailObject.SetActive(false);
			// Only this component is destroyed; the platform stays at the target and FixedUpdate
			// stops running.
			Destroy (this);
			return;
		}
		
		Platform.MovePosition(Platform.transform.position + _frameSpeed*pos.normalized);
		
	}
}

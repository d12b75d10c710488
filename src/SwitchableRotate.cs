/*
 * Rotates the object between its starting rotation and a fixed on rotation whenever its switched
 * state changes, stepping a 0-to-1 blend each physics tick. With AutoSwitchOff, an on switch
 * starts a timer that animates it back to off after ASODelay seconds.
 */
using System;
using System.Collections;
using UnityEngine;

internal class SwitchableRotate : Switchable
{
	public bool AutoSwitchOff;

	public float ASODelay;

	private bool _asoLock;

	private Quaternion _onRot;

	private Quaternion _offRot;

	private float _animTime;

	private bool _animInc;

	public Vector3 rotationWhenOn = Vector3.zero;

	public float AnimationSpeed = 0.17f;

	protected override void Start()
	{
		base.Start();
		this._offRot = base.transform.rotation;
		// rotationWhenOn is an absolute world rotation, not an offset from the starting rotation.
		this._onRot = Quaternion.Euler(this.rotationWhenOn);
	}

	protected override void onSwitchedStateChange()
	{
		// While an auto switch-off is pending, switches are ignored.
		if (this._asoLock)
		{
			return;
		}
		// Each change restarts from the far end, so reversing mid-animation snaps to the opposite
		// end first.
		this._animTime = ((!base.SwitchedOn) ? 1 : 0);
		this._animInc = base.SwitchedOn;
		if (base.SwitchedOn && this.AutoSwitchOff)
		{
			this._asoLock = true;
			base.StartCoroutine(this.asoCoroutine());
		}
	}

	private IEnumerator asoCoroutine()
	{
		yield return new WaitForSeconds(this.ASODelay);
		this._animTime = 1f;
		this._animInc = false;
		this._asoLock = false;
		yield break;
	}

	private void OnDestroy()
	{
		base.StopCoroutine("asoCoroutine");
	}

	private void FixedUpdate()
	{
		if ((!this._animInc && this._animTime <= 0f) || (this._animInc && this._animTime >= 1f))
		{
			return;
		}
		// With AnimationSpeed 0.17 the blend passes 0.17, 0.34 up to 1.02, so a full turn takes
		// six ticks and ends clamped to the on rotation.
		this._animTime += ((!this._animInc) ? (-this.AnimationSpeed) : this.AnimationSpeed);
		Action<Quaternion> action = delegate(Quaternion q)
		{
			// A rigidbody is rotated through MoveRotation so physics follows the move; otherwise
			// the transform is set.
			if (base.rigidbody != null)
			{
				base.rigidbody.MoveRotation(q);
			}
			else
			{
				base.transform.rotation = q;
			}
		};
		if (this._animTime <= 0f)
		{
			action(this._offRot);
		}
		else if (this._animTime >= 1f)
		{
			action(this._onRot);
		}
		else
		{
			action(Quaternion.Lerp(this._offRot, this._onRot, this._animTime));
		}
	}
}

/*
 * Shows an indicator on the screen border, in the direction from the active character to the
 * inactive one, while the inactive one is outside the camera's Bounds2D. doFixedUpdate positions
 * and rotates this transform each physics step and returns whether ShowHideObject should be
 * active. A missing camera or input manager, or a player count other than one, hides it.
 */
using UnityEngine;

public class OffscreenPlayerIndicator : VALVAVELBehaviour
{
	public GameObject ShowHideObject;
	public float DistanceFromCamera = 0;

	void Start()
	{
		if(ShowHideObject == null)
		{
			UnityTool.Fail("OffscreenPlayerIndicator must provide a ShowHideObject");
			return;
		}
	}

	void FixedUpdate()
	{
		ShowHideObject.SetActive( doFixedUpdate() );
	}

	bool doFixedUpdate()
	{
		if(Camera.main == null)
		{
			return false;
		}

		PlayerInputManager playerInput = PlayerInputManager.Instance;
		if(playerInput == null)
		{
			return false;
		}

		if(playerInput.NumberOfPlayers != 1)
		{
			return false;
		}

		Vector3 midToPlayer = playerInput.InactiveChar.transform.position - playerInput.ActiveChar.transform.position;

		if(Camera.main.GetComponent<Bounds2D>().Contains(playerInput.InactiveChar.transform.position))
		{
			return false;
		}

		float r = Mathf.Atan2(midToPlayer.y, midToPlayer.x);

		float distToScreenEdge = -Camera.main.transform.position.z + transform.position.z;
		Vector3 v0 = Camera.main.ViewportToWorldPoint(new Vector3(0,0,distToScreenEdge));
		Vector3 v1 = Camera.main.ViewportToWorldPoint(new Vector3(1,1,distToScreenEdge));

		// Visible world area at this object's depth, shrunk by half a unit on every side, so the
		// radial point lands just inside the screen edge.
		Rect scrRect = new Rect(v0.x + 0.5f, v0.y + 0.5f, v1.x - v0.x - 1, v1.y - v0.y - 1);

		// Scales inversely with field of view: at 40 degrees the depth is DistanceFromCamera, at
		// 80 degrees half of it.
		float distFromCamera = this.DistanceFromCamera * 40 / Camera.main.fieldOfView;

		Vector2 newPos = VALVAVELMath.RadialPoint(scrRect, r);

		transform.position = new Vector3(newPos.x, newPos.y, Camera.main.transform.position.z + distFromCamera);
		transform.rotation = Quaternion.Euler(0, 0, r * 180 / 3.1415926535897931f);

		return true;
	}
}

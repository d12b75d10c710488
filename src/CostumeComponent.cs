using UnityEngine;

public class CostumeComponent : VALVAVELBehaviour
{
	public bool OnlySetOnce;
	private bool _haveSetOnce;

	public CostumeID ID;

	public bool Enabled { get; private set; }


	/// <summary>
	/// Receives the costume broadcast sent by SetActiveCostume and shows this part only for the
	/// matching costume.
	/// </summary>
	private void changeCostumeBroadcast( CostumeID costumeID )
	{
		if ( OnlySetOnce && _haveSetOnce ) return;	//< Costume change only allowed once, and this is a second try.

		if ( ID.Actor != costumeID.Actor ) return;	//< This is a costume for the wrong actor - Casey doesn't get to wear the Crown.

		if ( ID.CostumeCode == costumeID.CostumeCode ) {
			Enabled = true;
			toggleMeshRenderer( true );
		}	//< This costume change activates something wearable
		else {
			Enabled = false;
			toggleMeshRenderer( false );
		}	//< This costume change deactivates something wearable

		_haveSetOnce = true;	//< One attempt has been made to change this costume.
	}

	private void toggleMeshRenderer( bool enabled )	//< Enables or disables the MeshRenderer (or SkinnedMeshRenderer) attached to this object.
	{
		MeshRenderer mr = GetComponent<MeshRenderer>();
		if ( mr != null ) { mr.enabled = enabled; return; }

		SkinnedMeshRenderer smr = GetComponent<SkinnedMeshRenderer>();
		if ( smr != null ) { smr.enabled = enabled; return; }

		UnityTool.Fail("There should be either a SkinnedMeshRenderer or MeshRenderer on this GameObject - please attach this CostumeComponent to a GameObject with one of those or remove the component.", this);
	}
}

/*
 * On a costume broadcast for Casey, sets this renderer's material to the body material of Casey's
 * matching costume. With OnlySetOnce, only the first broadcast applies.
 */
using UnityEngine;

public class CaseyCorpseCostumeMaterial : VALVAVELBehaviour
{
	public bool OnlySetOnce;
	private bool _haveSetOnce;

	private void changeCostumeBroadcast( CostumeID costumeID )
	{
		if ( OnlySetOnce && _haveSetOnce ) return;

		foreach ( CostumeMaterial costume in ActorCasey.currInstance.CostumeMaterials )
		{
			// A broadcast for another actor returns here without using up the single allowed
			// change.
			if ( costumeID.Actor != QuipActor.Casey ) return;

			if ( costume.CostumeCode != costumeID.CostumeCode ) continue;

			renderer.material = costume.BodyMaterial;

		}

		_haveSetOnce = true;
	}
}

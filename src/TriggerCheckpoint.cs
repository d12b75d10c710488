/*
 * Records a checkpoint when a player character enters. It moves both characters' respawn points to
 * externalRespawnPoint and stores the ID in progress. It can also select an idol, move Sphynx
 * there, report the ID and refill Casey's lives to nine.
 */
using UnityEngine;

public class TriggerCheckpoint : VALVAVELBehaviour
{
	public int checkpointID = 0;
	public bool enablePuzzleMode = false;
	public Transform externalRespawnPoint = null;
	public CatIdol CatIdol;
	public bool RestoreLives = true;
	public bool reportThis = false;

	/// <summary>
	/// Hash code of the checkpoint entered last, shared by all instances. Re-entering that
	/// checkpoint does nothing, but entering another one and coming back runs it again.
	/// </summary>
	private static int lastCheckPoint = 0;
	
	void Awake()
	{
		if (null == externalRespawnPoint)
		{
			externalRespawnPoint = transform;
		}
		
		// Removes the renderer so the trigger volume is invisible during play.
		Destroy(this.renderer);
	}
	
	void OnTriggerEnter(Collider col)
	{
		// I noticed a chance for the checkpoint to be restored to a non -vis location
		if (col.GetComponent<ActorPlayerChar>() == null)
			return;
		
		// This is an optimization
		if (TriggerCheckpoint.lastCheckPoint == this.GetHashCode())
			return;
		TriggerCheckpoint.lastCheckPoint = this.GetHashCode();
		
		if (null != ActorCasey.currInstance)
		{
			ActorCasey.currInstance.ResetPosition = this.externalRespawnPoint.position;
		}
		
		if (null != ActorSphynx.currInstance)
		{
			ActorSphynx.currInstance.InjuryResetPosition = externalRespawnPoint.position;
		}
		
		if (null != Singleton<ProgressManager>.GetInstance)
		{
			Singleton<ProgressManager>.GetInstance.SetCheckpointID(checkpointID);
		}
		
		if (this.CatIdol != null)
		{
			this.CatIdol.SelectIdol();
		}

		if (this.enablePuzzleMode)
		{
			ActorSphynx.currInstance.transform.position = this.externalRespawnPoint.position;
		}
		
		if (reportThis)
		{
			Singleton<ReportingManager>.GetInstance.ReportCheckpoint(checkpointID);
		}

		if (RestoreLives)
		{
			ActorCasey.currInstance.SetLives(9);
		}
	}
}

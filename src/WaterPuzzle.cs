/// <summary>
/// Base for puzzle controllers notified by crate breakers and crate stack regions.
/// </summary>
public abstract class WaterPuzzle : VALVAVELBehaviour
{
	public abstract void NotifyCrateWasBroken();

	public virtual void NotifyCrateReachedGoal()
	{
	}
}

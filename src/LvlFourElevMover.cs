using UnityEngine;

/// <summary>
/// Alternates the elevator's route each time it arrives at SwitchPoint. The first visit hides the
/// trap door and routes to SetOneNode. The next visit shows the trap door and routes both points to
/// SetTwoNode, then restores Points to SetBaseNode and SetOneNode six seconds later. Points needs
/// at least two entries.
/// </summary>
public class LvlFourElevMover : SwitchableMover
{
	public bool bSetOne = true;
	
	public Transform SetOneNode;
	public Transform SetTwoNode;
	public Transform SetBaseNode;
	
	public Transform SwitchPoint;
	public GameObject TrapDoor;

	//*************************
	//Once arriving at a platform
	//*************************
	public override void OnArrive(Transform CurrentPos)
	{
		base.OnArrive(CurrentPos);
		
	// Transform equality here is identity, so only the SwitchPoint object itself matches.
	if( CurrentPos.Equals(SwitchPoint) )
	{
		if(bSetOne == true)
		{
			SwitchSetOne();
		}
		else 
		{
			NextTarget = SetTwoNode;
			SwitchSetTwo(); 
		}
		
	// Flipping after either branch makes visits alternate one, two, one, and so on.
	bSetOne = !bSetOne;
	
	}
	}
	
	protected void SwitchSetOne ()
	{
		print ("Set Switch One");
		TrapDoor.SetActive (false);
		Points[0] = SetOneNode;
		NextTarget = SetOneNode;
	}
	protected void SwitchSetTwo () 
	{
		print ("Set Switch Two");
		TrapDoor.SetActive (true);
		Points[0] = SetTwoNode;
		Points[1] = SetTwoNode;
		NextTarget = SetTwoNode;
		Invoke("ReturnToNeutral", 6.0f);
	}
	protected void ReturnToNeutral() 
	{
		Points[0] = SetBaseNode;
		Points[1] = SetOneNode;
	}
}

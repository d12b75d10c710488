using UnityEngine;

/// <summary>
/// A script for incrementing the "current gems" display
/// Used on both level and inventory "current number of gems" labels
/// Will increment to the next gem target value within 'updateChangeRate' seconds
/// up until 'updateChangeDuration' runs out
/// </summary>
[RequireComponent(typeof(UILabel))]
public class UIGemUpdate : VALVAVELBehaviour {
    private int count = 1; //for testing
    
	
	//configurable properties
	[SerializeField] private bool forInventory; //if not, assumes it's for the game panel
	public float updateChangeDuration = 1.1f; //a maximum duration to update the value for
	public float updateChangeRate = 0.03f;
	
	private int currentGems;
	private int targetGems;
	private float durationRemaining;
	private float updateTime;
	private bool updating;
	
	
	// Use this for initialization
	void Start() {
		// Seeded to a single step, so the first pass settles and stops.
		durationRemaining = updateChangeRate;
		updateTime = updateChangeRate + Time.realtimeSinceStartup;
		updating = true;
		if (forInventory) {
			Singleton<InventoryManager>.GetInstance.OnInventoryUpdate +=
				OnInventoryUpdate;
			targetGems = Singleton<InventoryManager>.GetInstance.GetCount(InventoryCode.Gems);
		} else {
			Singleton<ProgressManager>.GetInstance.OnCollected += OnProgressUpdate;
			targetGems = Singleton<ProgressManager>.GetInstance.GetLevelProgressValue(ProgressCode.Gems);
		}
		
		// Shows the starting count at once, with no counting animation.
		SetWidgetValue(targetGems);
	}

	/// <summary>
	/// Unsubscribes from the same source as Start, so forInventory must not change in between.
	/// </summary>
	void OnDestroy() {	
		if (forInventory) {
			Singleton<InventoryManager>.GetInstance.OnInventoryUpdate -=
				OnInventoryUpdate;
		} else {
			Singleton<ProgressManager>.GetInstance.OnCollected -= OnProgressUpdate;
		}
	}

	void OnInventoryUpdate(InventoryCode inventoryCode, int currNumber) {
		if (inventoryCode != InventoryCode.Gems) return;
		SetGemTarget(currNumber);
	}
	
	void OnProgressUpdate(ProgressCode progressCode, int currNumber) {
		if (progressCode != ProgressCode.Gems) return;
		SetGemTarget(currNumber);
	}
	void SetGemTarget(int currNumber) {
        // A new target restarts the full duration from the value currently shown.
        durationRemaining = updateChangeDuration;
		updateTime = updateChangeRate + Time.realtimeSinceStartup;
		targetGems = currNumber;
		updating = true;
	}
	
	
	// Update is called once per frame
	void Update () {
		if (!updating) return;
		// Uses real time, so counting still runs when timeScale is 0.
		if (Time.realtimeSinceStartup < updateTime) return;
		
		
		// Example: 1.1 / 0.03 gives 36 steps left. When it reaches 0, the label snaps to the exact
		// target.
		int numOfIterationsLeft = Mathf.FloorToInt(durationRemaining/updateChangeRate);
		if (1>numOfIterationsLeft) {
			updating = false;
			SetWidgetValue(targetGems);
			return;
		}
		
		// Integer division truncates, e.g. 100 over 36 steps is 2. The final snap covers the
		// remainder.
		int numGemsToUpdateThisRefreshCycle = (targetGems - currentGems)/(numOfIterationsLeft);
        
		SetWidgetValue(currentGems + numGemsToUpdateThisRefreshCycle);

		durationRemaining -= updateChangeRate;
		updateTime = updateChangeRate + Time.realtimeSinceStartup;
	}
	
	public void SetWidgetValue(int thisManyGems) {
		currentGems = thisManyGems;
		GetComponent<UILabel>().text = Globals.CURRENCY_SYMBOL + " x " + thisManyGems;
	}
}

/// <summary>
/// Codes naming inventory entries, from Flare and Taser to Gems.
/// </summary>
public enum InventoryCode
{
	Flare,
	Taser,
	Crowbar,
	GoldAnkh,
	UpgradedBaton,
	Digging,
	Hanging,
	BronzeAnkh,
	Gems
}

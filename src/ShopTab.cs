/// <summary>
/// Shop tabs for currency, Casey costumes, inventory and Sphynx costumes.
/// </summary>
public enum ShopTab
{
	Currency,
	CaseyCostumes,
	Inventory,
	SphynxCostumes
}

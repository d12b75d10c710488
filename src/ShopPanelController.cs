using UnityEngine;

/// <summary>
/// The shop: one page per ShopTab, of which the current tab's page shows.
/// </summary>
public class ShopPanelController : PanelController
{
    /// <summary>
    /// The tab pages, in the order of ShopTab.
    /// </summary>
    public GameObject[] tabPages = new GameObject[0];

    private ShopTab shopTab;

    /// <summary>
    /// Setting it while the shop is open switches the page at once.
    /// </summary>
    public ShopTab currentShopTab
    {
        get { return shopTab; }
        set
        {
            shopTab = value;
            if (isPanelOpen)
                ShowTab();
        }
    }

    public override bool EnablePanel()
    {
        if (!base.EnablePanel())
            return false;
        ShowTab();
        return true;
    }

    private void ShowTab()
    {
        for (int i = 0; i < tabPages.Length; i++)
        {
            NGUITools.SetActive(tabPages[i], i == (int)shopTab);
        }
    }
}

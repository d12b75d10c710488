/*
 * Builds the row of item buttons shown when the radial menu opens. Load walks every InventoryCode
 * value, and for each item that belongs to the opening character and is not only counted it
 * instantiates a button under the grid and links it left and right to the previous button for key
 * navigation, starting the chain at the deselect button. The grid is then shifted so the row is
 * centred. Unload destroys the buttons created by Load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RadialMenuPanel : VALVAVELBehaviour
{
    public UITweener tween;
    public UIGrid buttonParent;
    public GameObject RadialButtonPrefab;
    public ItemButton deselectInventory;
    BetterList<ItemButton> radialButtons;

    public void Load(ActorPlayerChar openedBy)
    {
        InventoryManager invmgr = Singleton<InventoryManager>.GetInstance;
        // The deselect button is set up first and heads the left-to-right navigation chain.
        deselectInventory.InitializeUsing(openedBy.unequippedItem, openedBy);
        radialButtons = new BetterList<ItemButton>();
        int i = 0;
        UIDraggingKeys previousDraggable = deselectInventory.GetComponent<UIDraggingKeys>();
        foreach (InventoryCode code in System.Enum.GetValues(typeof(InventoryCode)))
        {
            InventoryItem item = invmgr.GetInventoryItem(code);
            if (null == item)
            {
                // Codes with no item are logged and get no button.
                Debug.LogWarning("There is no item prefab for " + code +
                    "...consider making one");
            }
            else if (openedBy.quipActor != item.usedBy)
            {
                continue;
            }
            else if (item.isOnlyCounted)
            {
                continue;
            }
            else
            {
                ItemButton button = ((GameObject)Instantiate(RadialButtonPrefab)).
                    GetComponent<ItemButton>();
                // Kept inactive while being set up and activated only after it is parented and
                // linked.
                NGUITools.SetActive(button.gameObject, false);
                ++i;
                // Names are numbered in creation order, starting at 1 and followed by the code.
                button.name = i.ToString() + code.ToString();
                button.InitializeUsing(item, openedBy);
                button.transform.parent = buttonParent.transform;
                button.transform.localScale = Vector3.one;
                button.transform.localPosition = Vector3.zero;

                UIDraggingKeys draggable = button.GetComponent<UIDraggingKeys>();
                if (null != previousDraggable)
                {
                    draggable.selectOnLeft = previousDraggable;
                    previousDraggable.selectOnRight = draggable;
                }
                previousDraggable = draggable;

                radialButtons.Add(button);
                NGUITools.SetActive(button.gameObject, true);
                // Enabled unless the item is passive and already owned; the value is applied at
                // the end of the frame by the coroutine.
                StartCoroutine(DeferTheFuckingColliders(button.GetComponent<UIButton>(),
                    !(item.isPassive &&
						Singleton<InventoryManager>.GetInstance.HaveInventory(item.code))));
            }
        }

        deselectInventory.GetComponent<UIButton>().isEnabled = true;

        buttonParent.repositionNow = true;
        Vector3 localPosition = buttonParent.transform.localPosition;
        // Centres the row: with cellWidth 100 and 4 buttons, x becomes -200.
        localPosition.x = (buttonParent.cellWidth * radialButtons.size) * -0.5f;
        buttonParent.transform.localPosition = localPosition;
    }

    /// <summary>
    /// Waits until the end of the current frame before setting the button's enabled state.
    /// </summary>
    private IEnumerator DeferTheFuckingColliders(UIButton button, bool toEnabled)
    {
        yield return new WaitForEndOfFrame();

        button.isEnabled = toEnabled;
    }

    public void Unload()
    {
        // Null until the first Load; the list is not cleared here, so the next Load replaces it.
        if (null != radialButtons)
        {
            foreach (ItemButton button in radialButtons)
            {
                Destroy(button.gameObject);
            }
        }
    }
}

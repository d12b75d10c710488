/*
 * An InventoryItem that adds no behaviour to its base class.
 */
using UnityEngine;

public class BackpackItem : InventoryItem
{
}

/*
 * Serializable pair of an inventory code and an integer amount.
 */
using System;

[Serializable]
public class InventoryItemPrice
{
    public InventoryCode code;
    public int amount;
}

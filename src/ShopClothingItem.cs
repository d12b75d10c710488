/*
 * Behaviour with only an empty constructor and no other members.
 */
using UnityEngine;

public class ShopClothingItem : VALVAVELBehaviour
{
    public ShopClothingItem()
    { 
    }
}

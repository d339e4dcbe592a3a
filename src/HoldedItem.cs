/*
 * Inventory slot view that stores a PickupItem and shows its icon on both the base and lower
 * images.
 */
using UnityEngine;
using UnityEngine.UI;

public class HoldedItem : MonoBehaviour
{
    public Image baseI;
    public Image lower;
    public PickupItem it;
    
    public void GiveItem(PickupItem item)
    {
        it = item;
        baseI.sprite = it.itemIcon;
        lower.sprite = it.itemIcon;
    }
    
    public void Clicked()
    {
    }
}

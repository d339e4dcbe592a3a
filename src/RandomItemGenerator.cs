/*
 * Builds a weighted pool from baseItems and draws from it without repeats: each draw removes every
 * copy sharing the chosen item's name, and an emptied pool is rebuilt by rerunning Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomItemGenerator : MonoBehaviour
{
    public List<PickupItem> weightedItems = new List<PickupItem>();
    public PickupItem[] baseItems;

    /// <summary>
    /// Copy counts set the odds: one Common (4 copies) plus one Legendary (1) gives the Common a
    /// 4/5 chance. Other rarities add nothing.
    /// </summary>
    void Start()
    {
        for (int i = 0; i < baseItems.Length; i++)
        {
            if (baseItems[i].rarity.ToString()== "Legendary")
            {
                weightedItems.Add(baseItems[i]);
            }
            if (baseItems[i].rarity.ToString() == "Epic")
            {
                weightedItems.Add(baseItems[i]);
                weightedItems.Add(baseItems[i]);
            }
            if (baseItems[i].rarity.ToString() == "Rare")
            {
                weightedItems.Add(baseItems[i]);
                weightedItems.Add(baseItems[i]);
                weightedItems.Add(baseItems[i]);
            }
            if (baseItems[i].rarity.ToString() == "Common")
            {
                weightedItems.Add(baseItems[i]);
                weightedItems.Add(baseItems[i]);
                weightedItems.Add(baseItems[i]);
                weightedItems.Add(baseItems[i]);
            }
            
        }
    }
    public PickupItem SelectItem()
    {
        if(weightedItems.Count<= 0)
        {
            // Start appends to the list, so this refills cleanly only because the list is empty
            // here.
            Start();
        }
        PickupItem selectedItem = weightedItems[Random.Range(0, weightedItems.Count)];
        weightedItems.Remove(selectedItem);
        for (int i = 0; i < weightedItems.Count; i++)
        {
            if (selectedItem.itemName== weightedItems[i].itemName)
            {
                weightedItems.Remove(weightedItems[i]);
                // Step back so the entry that slid into index i after the removal is also checked.
                i--;
            }
        }
        return selectedItem;
    }
}

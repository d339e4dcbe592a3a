/*
 * Rebuilds the inventory display from pm.pickupItems, creating one HoldedItem prefab per item, in
 * list order, under itemOutput.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemLoader : MonoBehaviour
{

    public List<GameObject> gui = new List<GameObject>();
    public PlayerMovement pm;

    public GameObject itemPrefab;
    public Transform itemOutput;
    public void Load()
    {
        for (int i = 0; i < gui.Count; i++)
        {
            Destroy(gui[i]);
        }
        // Destroy is deferred, so clearing the list leaves gui tracking only the new entries.
        gui.Clear();

        for (int i = 0; i < pm.pickupItems.Count; i++)
        {
            GameObject itemObject = Instantiate(itemPrefab,itemOutput);
            itemObject.GetComponent<HoldedItem>().GiveItem(pm.pickupItems[i]);
            gui.Add(itemObject);
        }
    }
}

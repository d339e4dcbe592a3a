/*
 * On start, takes an item from the scene's RandomItemGenerator, shows its icon and gives that same
 * item to the pickup script.
 */
using UnityEngine;

public class ItemDisplayer : MonoBehaviour
{
    public PickupItem itemSelected;
    public SpriteRenderer item;
    public PickupScript ps;
    
    private void Start()
    {
        itemSelected = GameObject.Find("RandomItemGenerator").GetComponent<RandomItemGenerator>().SelectItem();
        item.sprite = itemSelected.itemIcon;
        ps.item = itemSelected;
    }

}

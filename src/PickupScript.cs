/*
 * World pickup that shows overlay while the player is within distance. While E is held there, it
 * adds item to the player's PlayerMovement, recalculates stats and shows a notification. A
 * non-null blocker turns all of this off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PickupScript : MonoBehaviour
{
    public GameObject overlay;
    public PickupItem item;
    public float distance;
    private Transform player;
    public GameObject blocker;

    public float distanceCheck;

    private void Start()
    {
        player = GameObject.Find("Player").transform;
    }

    void Buy()
    {
        PlayerMovement pm = player.GetComponent<PlayerMovement>();
        pm.pickupItems.Add(item);
        pm.CalculateNewStats();
        // Destroy is deferred to the end of the frame, so the rest of Buy still runs and Update
        // cannot buy again.
        Destroy(this.gameObject);
        // Copies the Canvas's first child as a template, activates the copy and removes it after 5
        // seconds; its first child must hold a TextMeshProUGUI.
        var notification = Instantiate(GameObject.Find("Canvas").transform.GetChild(0).gameObject, GameObject.Find("Canvas").transform);
        notification.SetActive(true);
        Destroy(notification, 5);
        notification.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().SetText(item.itemName + " : " + item.description);
    }

    private void Update()
    {

        if(blocker != null)
        {
            overlay.SetActive(false);
            return;
        }

        float distanceToPlayer = Vector2.Distance(player.position, this.transform.position);
        distanceCheck = distanceToPlayer;
        if (distanceToPlayer <= distance)
        {
            overlay.SetActive(true);
            if (Input.GetKey("e"))
            {
                Buy();
            }
        }
        else
        {
            overlay.SetActive(false);
        }

    }

}

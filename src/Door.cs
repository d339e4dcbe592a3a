/*
 * Animates a door, using direction as a 0-to-1 progress value. While enabled, direction rises
 * toward 1, the bulb turns lockedColour and the Down trigger fires once. Otherwise direction falls
 * to 0, the bulb turns unlockedColour and the Up trigger fires once. A collision with the object
 * named Player calls parent.Exit with dirs only while the door is not enabled.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

public class Door : MonoBehaviour
{
    public bool enabled;
    public SpriteRenderer lightBulb;
    public float movementSpeed;
    public float direction;
    public Animator anim;
    public bool up;
    public Room parent;
    public Vector3 dirs;

    [Header("DoorColours")]
    public Color lockedColour;
    public Color unlockedColour;

    public void OnCollisionEnter2D(Collision2D col)
    {
        if (col.gameObject == GameObject.Find("Player"))
        {
            if (!enabled)
            {
                parent.Exit(dirs, transform.position);
            }
        }
    }

    void Start()
    {
        if (enabled == true)
        {
            direction = 1;
        }
        else
        {
            direction = 0;
        }
    }
    void Update()
    {
        if (enabled == true && direction <= 1)
        {
            direction += Time.deltaTime * movementSpeed;
        }
        if (enabled == false && direction >= 0)
        {
            direction -= Time.deltaTime * movementSpeed;
        }

        if(direction <= 0) {
            lightBulb.color = unlockedColour;
            if(!up && anim != null) {
                anim.SetTrigger("Up");
            }
            up = true;
            // Clamping at 0 stops the fall, while the rise simply stops once direction passes 1.
            direction = 0;
        }


        if(direction >= 1) {
            lightBulb.color = lockedColour;
            if(up && anim != null) {
                anim.SetTrigger("Down");
            }
            up = false;
        }
    }
}

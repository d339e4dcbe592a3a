/*
 * Each frame either points this object's local x axis at the target or, with justRotate, spins the
 * target itself about z by degPerSec. With Player set, the target is the object named Player.
 */
using UnityEngine;

public class RotateTowards : MonoBehaviour
{
    public float degPerSec;

    public Transform target;

    public bool Player;
    public bool justRotate;
    void Start()
    {
        if (Player)
        {
            target = GameObject.Find("Player").transform;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (target == null)
        {
            return;
        }
        if (justRotate)
        {
            target.eulerAngles += new Vector3(0, 0, degPerSec * Time.deltaTime);

        }
        else
        {
            transform.right = target.position - transform.position;

        }
    }
}

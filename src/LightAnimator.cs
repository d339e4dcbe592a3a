/*
 * Cycles gfx through the spr frames, moving one frame on each timeInterval and wrapping to the
 * first.
 */
using UnityEngine;

public class LightAnimator : MonoBehaviour
{
    public SpriteRenderer gfx;
    public int counter;
    public Sprite[] spr;

    public float timeInterval;
    private float delay;
    private void Update()
    {

        delay -= Time.deltaTime;
        if (delay <= 0)
        {
            // Adding the negative remainder keeps the pace: with interval 0.1 and delay -0.03, the
            // next wait is 0.07.
            delay = timeInterval + delay;
            counter += 1;

            if (counter >= spr.Length)
            {
                counter = 0;
            }
            gfx.sprite = spr[counter];
        }

    }
}

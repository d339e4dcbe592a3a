/*
 * Breakable prop that spawns a particle burst on each Damage call, steps through spritePhases, and
 * destroys itself after the last phase.
 */
using UnityEngine;

public class Object : MonoBehaviour
{
    public SpriteRenderer spr;
    public Sprite[] spritePhases;
    public float damageMult = 1;
    public int phase;

    public GameObject brokenParticles;
    public void Damage()
    {
        GameObject particles = Instantiate(brokenParticles, transform.position, Quaternion.identity);
        particles.GetComponent<ParticleSystem>().Play();
        Destroy(particles, 3f);
        // The step is truncated: damageMult 1.5 adds 1 and damageMult 0.5 adds 0.
        phase += (int)(1 * damageMult);
        if (phase >= spritePhases.Length)
        {
            Destroy(this.gameObject);
        }
        try
        {
            spr.sprite = spritePhases[phase];
        }
        catch (System.Exception) { }

    }


}

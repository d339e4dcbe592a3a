using Pathfinding;
using UnityEngine;

/// <summary>
/// Damage comes from a per-frame overlap check. Physics collisions with anything other than the
/// player destroy it.
/// </summary>
public class Projectile : MonoBehaviour
{
    [Header("Destruction")]
    [SerializeField] public GameObject particleDestroy;
    [Header("Player Detection & Damage")]
    [SerializeField] public float r = .5f;
    [SerializeField] public LayerMask playerLayerMask = 1; // Layer mask for player detection
    [SerializeField] public float damage = 10f; // Damage to deal to player
    
    private bool hasDealtDamage = false; // Flag to prevent multiple damage instances



    void Update()
    {
        CheckForPlayerCollision();
       

         
    }

    public void OnCollisionEnter2D(Collision2D col)
    {
        // Exact, case-sensitive name match. A hit on the player is handled by the overlap check
        // instead.
        if (col.gameObject.name != "Player")
        {
            Destroy();
        }
     
    }

    private void CheckForPlayerCollision()
    {
        // Destroy is deferred to frame end. The flag stops a second hit before then.
        if (hasDealtDamage) return; // Already dealt damage, don't check again

        // Check for player in range
        Collider2D playerCollider = Physics2D.OverlapCircle(transform.position, r, playerLayerMask);
        
        if (playerCollider != null)
        {
            // Try to get the PlayerMovement component to deal damage
            PlayerMovement playerMovement = playerCollider.GetComponent<PlayerMovement>();
            if (playerMovement != null)
            {
                playerMovement.TakeDamage(damage);
                hasDealtDamage = true; // Prevent multiple damage instances
                Destroy(); // Destroy the dart after hitting the player
            }
        }
    }



    public void Destroy()
    {
        // particleDestroy must be assigned and carry a ParticleSystem. The effect object is
        // removed after 3 seconds.
        GameObject part = Instantiate(particleDestroy, transform.position, transform.rotation);
        part.GetComponent<ParticleSystem>().Play();
        Destroy(part,3f);
        Destroy(this.gameObject);
    }
}

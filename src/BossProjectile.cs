/*
 * Damages the player once on contact and expires after lifetime seconds. Each frame, Update probes
 * a circle of radius r on playerLayerMask. If the collider found has a PlayerMovement, that player
 * takes damage and the projectile is removed through the overridable DestroyProjectile.
 */
using UnityEngine;

public class BossProjectile : MonoBehaviour
{
    [Header("Projectile Settings")]
    [SerializeField] private float damage = 10f;
    [SerializeField] private float lifetime = 10f;
    
    [Header("Player Detection & Damage")]
    [SerializeField] private float r = 0.5f;
    /// <summary>
    /// A mask value of 1 selects only layer 0.
    /// </summary>
    [SerializeField] private LayerMask playerLayerMask = 1;
    /// <summary>
    /// Protected so that subclasses share the one-hit guard.
    /// </summary>
    protected bool hasDealtDamage = false;

    private void Start()
    {
        // Destroy projectile after lifetime expires
        Destroy(gameObject, lifetime);
    }

    private void Update()
    {
        // Check for player collision every frame
        CheckForPlayerCollision();
    }

    private void CheckForPlayerCollision()
    {
        if (hasDealtDamage) return; // Don't damage player multiple times

        Collider2D hit = Physics2D.OverlapCircle(transform.position, r, playerLayerMask);
        if (hit != null)
        {
            // If the overlapped collider has no PlayerMovement, nothing happens that frame.
            PlayerMovement player = hit.GetComponent<PlayerMovement>();
            if (player != null)
            {
                player.TakeDamage(damage);
                hasDealtDamage = true;
                DestroyProjectile();
            }
        }
    }

    // Public methods for setting projectile properties
    public void SetDamage(float newDamage)
    {
        damage = newDamage;
    }

    public float GetDamage()
    {
        return damage;
    }

    protected virtual void DestroyProjectile()
    {
        Destroy(gameObject);
    }
}

using UnityEngine;

/// <summary>
/// Bounces by manual overlap tests in FixedUpdate and reflects the velocity saved from the previous
/// step, since the current velocity may already be changed by physics.
/// </summary>
public class BouncingBossProjectile : BossProjectile
{
    [Header("Bouncing Settings")]
    [SerializeField] private float bounceDamping = 0.8f;
    [SerializeField] private int maxBounces = 10;
    [SerializeField] private bool isUnparryable = true;

    [SerializeField] private float bounceDetectionRadius = 0.5f;
    [SerializeField] private LayerMask bounceLayerMask = -1;
    /// <summary>
    /// These hide the base class fields of the same name, so the base's r and playerLayerMask are
    /// unused by this class.
    /// </summary>
    [SerializeField] private LayerMask playerLayerMask = 1;

    [Header("Player Detection & Damage")]
    [SerializeField] private float r = 0.5f;

    private int bounceCount = 0;
    private Rigidbody2D rb;
    private CircleCollider2D projectileCollider;
    private Vector2 lastPosition;
    private Vector2 lastVelocity;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }

        projectileCollider = GetComponent<CircleCollider2D>();
        if (projectileCollider == null)
        {
            projectileCollider = gameObject.AddComponent<CircleCollider2D>();
        }

        // Trigger collider keeps the physics engine from resolving contacts itself; bouncing is
        // handled entirely in code.
        projectileCollider.isTrigger = true;
        rb.gravityScale = 0f;
        lastPosition = transform.position;
    }

    private void FixedUpdate()
    {
        // Check for collisions and handle player damage
        CheckForCollisions();
        lastPosition = transform.position;
        // Stored after the checks so the next step reflects the velocity from before any contact.
        lastVelocity = rb.velocity;
    }

    private void CheckForCollisions()
    {
        // Check for player collision first
        CheckForPlayerCollision();

        // Manual collision detection using Physics2D.OverlapCircle at current position
        Collider2D[] overlaps = Physics2D.OverlapCircleAll(transform.position, bounceDetectionRadius, bounceLayerMask);

        foreach (Collider2D overlap in overlaps)
        {
            // Skip self-collision and non-bounceable objects
            if (overlap == projectileCollider || 
                overlap.CompareTag("Player") || 
                overlap.CompareTag("Projectile") ||
                overlap.CompareTag("Boss"))
                continue;

            // Process bounce immediately when overlap is detected
            HandleBounceWithOverlap(overlap);
            // One bounce per step avoids reflecting twice off two overlapping colliders and
            // reversing back into the wall.
            break; // Only handle one bounce per frame
        }
    }

    private void CheckForPlayerCollision()
    {
        if (hasDealtDamage) return; // Don't damage player multiple times

        Collider2D hit = Physics2D.OverlapCircle(transform.position, r, playerLayerMask);
        if (hit != null)
        {
            PlayerMovement player = hit.GetComponent<PlayerMovement>();
            if (player != null)
            {
                player.TakeDamage(GetDamage());
                hasDealtDamage = true;
                DestroyProjectile();
            }
        }
    }

    private void HandleBounceWithOverlap(Collider2D hitCollider)
    {
        // With maxBounces 10 the projectile is destroyed on the tenth contact, so it bounces only
        // nine times.
        bounceCount++;

        // Check if we've reached max bounces
        if (bounceCount >= maxBounces)
        {
            DestroyProjectile();
            return;
        }

        // Calculate bounce direction
        Vector2 collidingPoint = hitCollider.ClosestPoint(transform.position);
        Vector2 collisionNormal = ((Vector2)transform.position - collidingPoint).normalized;

        // Make sure we have a valid normal
        if (collisionNormal.magnitude < 0.1f)
        {
            collisionNormal = -lastVelocity.normalized;
        }

        Vector2 newVelocity = Vector2.Reflect(lastVelocity, collisionNormal);

        // Apply bouncing with damping
        rb.velocity = newVelocity * bounceDamping;

        // Move projectile slightly away from collision point to prevent sticking
        transform.position = (Vector2)transform.position + collisionNormal * (bounceDetectionRadius + 0.1f);
    }

    // Public methods for setting projectile properties
    public void Launch(Vector2 direction, float speed)
    {
        if (rb != null)
        {
            rb.velocity = direction.normalized * speed;
            // Set here too so a bounce before the first FixedUpdate still reflects the launch
            // velocity.
            lastVelocity = rb.velocity;
        }
    }

    public bool IsUnparryable()
    {
        return isUnparryable;
    }

    private void OnDrawGizmosSelected()
    {
    }
}

using UnityEngine;

/// <summary>
/// Same bounce logic as the boss version but run in Update, reading the live velocity, and only
/// bouncing off objects tagged as walls or on the Object layer.
/// </summary>
public class BouncingProjectile : BossProjectile
{
    [Header("Bouncing Settings")]
    [SerializeField] private float bounceDamping = 0.8f;
    [SerializeField] private int maxBounces = 10;
    [SerializeField] private string wallTag = "Wall";
    [SerializeField] private bool isUnparryable = true;
    
    [SerializeField] private float bounceDetectionRadius = 0.5f;
    [SerializeField] private LayerMask wallLayerMask = -1;
    
    [Header("Player Detection & Damage")]
    [SerializeField] private float r = 0.5f;
    [SerializeField] private LayerMask playerLayerMask = 1;
    private bool hasDealtDamage = false;

    private int bounceCount = 0;
    private Rigidbody2D rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        rb.gravityScale = 0f;
    }

    private void Update()
    {
        // Check for player collision every frame
        CheckForPlayerCollision();
        CheckForWallCollisions();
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

    private void CheckForWallCollisions()
    {
        // Check for wall collision using circle overlap
        Collider2D[] overlaps = Physics2D.OverlapCircleAll(transform.position, bounceDetectionRadius, wallLayerMask);

        foreach (Collider2D overlap in overlaps)
        {
            // Skip self-collision and player collision
            if (overlap.gameObject == gameObject || overlap.CompareTag("Player")) continue;

            // Check if it's a wall
            if (overlap.CompareTag(wallTag) || overlap.gameObject.layer == LayerMask.NameToLayer("Object"))
            {
                HandleWallBounceWithOverlap(overlap);
                // One wall per frame so corners do not reflect twice in one step.
                break; // Only bounce off one wall per frame
            }
        }
    }

    private void HandleWallBounceWithOverlap(Collider2D hitCollider)
    {
        bounceCount++;

        // Check if we've reached max bounces
        if (bounceCount >= maxBounces)
        {
            DestroyProjectile();
            return;
        }

        Vector2 collidingPoint = hitCollider.ClosestPoint(transform.position);
        
        // Calculate bounce direction
        Vector2 collisionNormal = ((Vector2)transform.position - collidingPoint).normalized;
        
        // Make sure we have a valid normal
        if (collisionNormal.magnitude < 0.1f)
        {
            // A zero normal occurs when the centre is inside the wall; reversing the current
            // velocity is used instead.
            collisionNormal = -rb.velocity.normalized;
        }

        Vector2 newVelocity = Vector2.Reflect(rb.velocity, collisionNormal);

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
        }
    }

    public bool IsUnparryable()
    {
        return isUnparryable;
    }
}

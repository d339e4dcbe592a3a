using UnityEngine;

/// <summary>
/// Spawns boss projectiles in three patterns: full rings around this object, one aimed shot, and a
/// jittered fan toward the player. Every projectile gets the same speed, damage and layer.
/// </summary>
public class RingShooter : MonoBehaviour
{
    [Header("Projectile Settings")]
    [SerializeField] public GameObject projectilePrefab;
    [SerializeField] public float projectileSpeed = 5f;
    [SerializeField] public float projectileDamage = 10f;
    [SerializeField] public string projectileLayer = "Projectile";
    [SerializeField] public bool rotateProjectilesWithDirection = true;
    
    [Header("Ring Settings")]
    [SerializeField] public int defaultProjectileCount = 36;
    [SerializeField] public float ringRadius = 0.5f;
    [SerializeField] public float angleOffsetPerRing = 15f;
    [SerializeField] public bool useRandomOffset = false;
    /// <summary>
    /// Angle in degrees added to every projectile of the next ring. UpdateRingOffset advances it
    /// after each ShootRing, so consecutive rings interleave instead of overlapping.
    /// </summary>
    public float currentRingOffset = 0f;
    
    [Header("Single Shot Settings")]
    [SerializeField] public string playerTag = "Player";
    [SerializeField] public float singleShotSpawnDistance = 0.5f;
    
    /// <summary>
    /// Each spread projectile gets its own random angle error of up to this many degrees either
    /// side.
    /// </summary>
    [Header("Spread Shot Settings")]
    [SerializeField] public float inaccuracyRange = 5f;
    
    /// <summary>
    /// Cached on first success and looked up by the object name "Player", not by playerTag.
    /// </summary>
    private Transform playerTransform;
    
    void Start()
    {
        FindPlayer();
    }
    
    void FindPlayer()
    {
        // Matching is by exact object name, so renaming the player leaves playerTransform null and
        // aimed shots do nothing.
        GameObject player = GameObject.Find("Player");
        if (player != null)
        {
            playerTransform = player.transform;
        }
    }
    
    /// <summary>
    /// Uses and then advances the shared ring offset, so repeated calls rotate the pattern.
    /// </summary>
    public void Shoot()
    {
        // Default to shooting at the current ring angle
        ShootRing(defaultProjectileCount);
    }
    
    public void ShootAtPlayer()
    {
        if (playerTransform == null)
        {
            FindPlayer();
            // With no player found the shot is skipped instead of fired in a default direction.
            if (playerTransform == null) return;
        }
        
        // Calculate direction to player
        Vector3 directionToPlayer = (playerTransform.position - transform.position).normalized;
        
        // Calculate spawn position with offset
        Vector3 spawnPosition = transform.position + directionToPlayer * singleShotSpawnDistance;
        
        // Calculate rotation to face the projectile in its direction of travel
        Quaternion rotation = Quaternion.identity;
        // Atan2 gives the travel angle. For example, a player straight above gives direction (0,1)
        // and angle 90, so the sprite's +X axis points up.
        if (rotateProjectilesWithDirection)
        {
            // Calculate angle between x and y in degrees
            float angle = Mathf.Atan2(directionToPlayer.y, directionToPlayer.x) * Mathf.Rad2Deg;
            rotation = Quaternion.Euler(0f, 0f, angle);
        }

        // Create projectile at spawn position
        GameObject projectile = Instantiate(projectilePrefab, spawnPosition, rotation);
        // Forces the configured layer whatever the prefab uses, so collision filtering depends on
        // projectileLayer naming a layer defined in the project.
        if (projectile.layer != LayerMask.NameToLayer(projectileLayer))
        {
            projectile.layer = LayerMask.NameToLayer(projectileLayer);
        }
        
        // Apply velocity
        Rigidbody2D rb = projectile.GetComponent<Rigidbody2D>();
        // A prefab without Rigidbody2D stays where it spawns. If the player sits exactly on this
        // object, the direction is zero and so is the velocity.
        if (rb != null)
        {
            rb.velocity = directionToPlayer * projectileSpeed;
        }
        
        // Initialize projectile damage
        BossProjectile projectileComponent = projectile.GetComponent<BossProjectile>();
        if (projectileComponent != null)
        {
            projectileComponent.SetDamage(projectileDamage);
        }
    }
    
    /// <summary>
    /// angleBetween is in degrees between neighbouring shots. The fan is centred on the player
    /// direction before jitter.
    /// </summary>
    public void ShootAtPlayerSpread(int projectileCount, float angleBetween)
    {
        if (playerTransform == null)
        {
            FindPlayer();
            if (playerTransform == null) return;
        }
        
        // Calculate direction to player
        Vector3 directionToPlayer = (playerTransform.position - transform.position).normalized;
        
        // Calculate angle between x and y in degrees
        float angle = Mathf.Atan2(directionToPlayer.y, directionToPlayer.x) * Mathf.Rad2Deg;
        
        // Calculate starting angle for the spread (centered on player direction)
        float totalSpreadAngle = (projectileCount - 1) * angleBetween;
        // Example: 5 shots 10 degrees apart span 40 degrees, so with the player at 90 they run
        // from 70 to 110. A count of 1 gives a single shot at the aim angle.
        float startAngle = angle - totalSpreadAngle / 2f;
        
        // Shoot multiple projectiles in a spread pattern
        for (int i = 0; i < projectileCount; i++)
        {
            // Calculate current projectile angle with slight inaccuracy
            float currentAngle = startAngle + (i * angleBetween) + Random.Range(-inaccuracyRange, inaccuracyRange);
            
            // Calculate direction for this projectile
            Vector3 direction = new Vector3(
                Mathf.Cos(currentAngle * Mathf.Deg2Rad),
                Mathf.Sin(currentAngle * Mathf.Deg2Rad),
                0
            ).normalized;
            
            // Calculate spawn position with offset
            Vector3 spawnPosition = transform.position + direction * singleShotSpawnDistance;
            
            // Calculate rotation to face the projectile in its direction of travel
            Quaternion rotation = Quaternion.identity;
            if (rotateProjectilesWithDirection)
            {
                // Uses the jittered angle so the sprite matches the direction the shot actually
                // travels.
                rotation = Quaternion.Euler(0f, 0f, currentAngle);
            }

            // Create projectile at spawn position
            GameObject projectile = Instantiate(projectilePrefab, spawnPosition, rotation);
            if (projectile.layer != LayerMask.NameToLayer(projectileLayer))
            {
                projectile.layer = LayerMask.NameToLayer(projectileLayer);
            }
            
            // Apply velocity
            Rigidbody2D rb = projectile.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                rb.velocity = direction * projectileSpeed;
            }
            
            // Initialize projectile damage
            BossProjectile projectileComponent = projectile.GetComponent<BossProjectile>();
            if (projectileComponent != null)
            {
                projectileComponent.SetDamage(projectileDamage);
            }
        }
    }
    
    /// <summary>
    /// Fires with the current offset first and only then advances it, so this ring uses the value
    /// set before the call.
    /// </summary>
    public void ShootRing(int projectileCount)
    {
        ShootRingWithOffset(projectileCount, currentRingOffset);
        UpdateRingOffset();
    }
    
    public void ShootRingWithOffset(int projectileCount, float angleOffset)
    {
        // Example: 36 projectiles give a 10-degree step. A count of zero or less fires nothing
        // because the loop never runs.
        float angleStep = 360f / projectileCount;
        
        for (int i = 0; i < projectileCount; i++)
        {
            float angle = i * angleStep + angleOffset;
            
            // Calculate direction vector for projectile (outward from center)
            Vector3 direction = new Vector3(
                Mathf.Cos(angle * Mathf.Deg2Rad),
                Mathf.Sin(angle * Mathf.Deg2Rad),
                0
            );
            
            // Calculate spawn position on the ring (outer edge)
            Vector3 spawnPosition = transform.position + direction * ringRadius;
            
            // Calculate rotation to face the projectile in its direction of travel
            Quaternion rotation = Quaternion.identity;
            if (rotateProjectilesWithDirection)
            {
                rotation = Quaternion.LookRotation(Vector3.forward, direction);
                // Subtracting 90 aligns the sprite's +Y axis with travel, whereas aimed shots
                // align +X. For example, angle 0 (to the right) gives a rotation of -90.
                rotation = Quaternion.Euler(0f, 0f, angle - 90);
            }

            // Create projectile at adjusted position
            GameObject projectile = Instantiate(projectilePrefab, spawnPosition, rotation);
            if (projectile.layer != LayerMask.NameToLayer(projectileLayer))
            {
                projectile.layer = LayerMask.NameToLayer(projectileLayer);
            }
            
            // Apply velocity
            Rigidbody2D rb = projectile.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                rb.velocity = direction * projectileSpeed;
            }
            
            // Initialize projectile damage
            BossProjectile projectileComponent = projectile.GetComponent<BossProjectile>();
            if (projectileComponent != null)
            {
                projectileComponent.SetDamage(projectileDamage);
            }
        }
    }
    
    /// <summary>
    /// delayBetweenRings is in seconds. Each ring advances the shared offset through ShootRing.
    /// </summary>
    public void ShootMultipleRings(int ringCount, int projectilesPerRing, float delayBetweenRings)
    {
        StartCoroutine(ShootMultipleRingsCoroutine(ringCount, projectilesPerRing, delayBetweenRings));
    }
    
    private System.Collections.IEnumerator ShootMultipleRingsCoroutine(int ringCount, int projectilesPerRing, float delay)
    {
        for (int i = 0; i < ringCount; i++)
        {
            ShootRing(projectilesPerRing);
            
            // No wait after the last ring, so the coroutine ends as soon as the final ring is
            // fired. It also stops if this object is disabled or destroyed.
            if (i < ringCount - 1)
            {
                yield return new WaitForSeconds(delay);
            }
        }
    }
    
    public void UpdateRingOffset()
    {
        if (useRandomOffset)
        {
            // Random mode ignores angleOffsetPerRing completely.
            currentRingOffset = UnityEngine.Random.Range(0f, 360f);
        }
        else
        {
            currentRingOffset += angleOffsetPerRing;
            // A single subtraction keeps the value in [0, 360) only when the step is below 360 and
            // the offset is not negative. Values from SetAngleOffset are not wrapped until this
            // point.
            if (currentRingOffset >= 360f)
            {
                currentRingOffset -= 360f;
            }
        }
    }
    
    // Method to reset the ring offset back to 0
    public void ResetRingOffset()
    {
        currentRingOffset = 0f;
    }
    
    // Method to set a specific angle offset directly
    public void SetAngleOffset(float offset)
    {
        currentRingOffset = offset;
    }
}

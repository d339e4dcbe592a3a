using UnityEngine;
using System.Collections;

/// <summary>
/// Three-phase boss: health thresholds pick the phase, a coroutine picks an attack per phase every
/// attackCooldown seconds, and death only raises OnBossDefeated.
/// </summary>
public class EnidBossController : MonoBehaviour
{
    [Header("Health Settings")]
    [SerializeField] private float maxHealth = 100f;
    [SerializeField] private float currentHealth;
    
    [Header("Phase Settings")]
    [SerializeField] private int currentPhase = 1;
    [SerializeField] private int maxPhases = 3;
    /// <summary>
    /// Fractions of max health (0–1), matching GetHealthPercentage; a later entry that also matches
    /// overrides an earlier one.
    /// </summary>
    [SerializeField] private float[] phaseHealthThresholds = new float[] { 0.66f, 0.33f, 0f };
    
    [Header("Combat Settings")]
    [SerializeField] private string weaponTag = "Weapon"; // Tag to check for weapon hits
    /// <summary>
    /// Hits within this window of the last accepted hit are ignored entirely, not reduced.
    /// </summary>
    [SerializeField] private float invulnerabilityDuration = 0.1f; // Prevents multiple hits in a single frame
    private float lastDamageTime;
    
    [SerializeField] private Transform[] randomPositions;
    [SerializeField] private Transform centerPosition;
    [Header("Movement Settings")]
    [SerializeField] private float moveSpeed = 3f;
    
    [Header("Attack Settings")]
    [SerializeField] private RingShooter ringShooter;
    [SerializeField] private float bouncingProjectileSpeed = 8f;
    [SerializeField] private float bouncingProjectileDamage = 50f;
    [SerializeField] private GameObject bouncingProjectilePrefab;
    [SerializeField] private float attackCooldown = 2f;
    
    [Header("Events")]
    public UnityEngine.Events.UnityEvent<int> OnPhaseChanged;
    public UnityEngine.Events.UnityEvent OnBossDefeated;
    public UnityEngine.Events.UnityEvent<float> OnHealthChanged;
        [Header("Damage Display")]
    public DamageIndicator damageIndicator;
    
    private bool isDead = false;
    private bool isInvulnerable = false;
    private bool isAttacking = false;
    private Vector3 targetPosition;
    
    private void Start()
    {
        // Initialize health
        currentHealth = maxHealth;
        OnHealthChanged?.Invoke(GetHealthPercentage());
        
        // Find ring shooter if not assigned
        if (ringShooter == null)
        {
            ringShooter = GetComponent<RingShooter>();
        }
        
        // Initialize target position
        targetPosition = transform.position;
        
        // Start attack cycle
        StartCoroutine(AttackRoutine());
    }
    
    void Update()
    {
        // Reset invulnerability after duration has passed
        if (isInvulnerable && Time.time - lastDamageTime >= invulnerabilityDuration)
        {
            isInvulnerable = false;
        }
        
        // Moves toward the target an attack sets; the attack waits until the boss arrives
        if (!isDead)
        {
            MoveTowardsTarget();
        }
    }

    

    private void MoveTowardsTarget()
    {
        // Move toward the target position
        if (Vector3.Distance(transform.position, targetPosition) > 0.1f)
        {
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, moveSpeed * Time.deltaTime);
        }
    }
    
    // Simple damage method with no custom damage value
    public void TakeDamage(float damage)
    {
        TakeDamage(damage, false);
    }
    
    // Method for weapons to call to deal damage with crit info
    public void TakeDamage(float damage, bool isCrit)
    {
        if (isDead || isInvulnerable) return;
        
        currentHealth -= damage;
        // Clamping keeps health at 0 so the percentage and the threshold test never go negative.
        currentHealth = Mathf.Clamp(currentHealth, 0f, maxHealth);
        
        // Display damage indicator with crit status
        if (damageIndicator != null)
        {
            damageIndicator.Display(damage, isCrit ? 1 : 0);
        }
        
        lastDamageTime = Time.time;
        // Set before the phase and death checks, so damage raised from those events cannot land
        // again this frame.
        isInvulnerable = true;
        
        // Update health UI
        OnHealthChanged?.Invoke(GetHealthPercentage());
        
        // Check for phase transitions
        CheckPhaseTransition();
        
        // Check if dead
        if (currentHealth <= 0)
        {
            Die();
        }
    }
    
    private void CheckPhaseTransition()
    {
        if (isDead) return;
        
        float healthPercentage = GetHealthPercentage();
        int newPhase = currentPhase;
        
        // Determine current phase based on health percentage
        for (int i = 0; i < phaseHealthThresholds.Length; i++)
        {
            if (healthPercentage <= phaseHealthThresholds[i])
            {
                newPhase = i + 2; // Phases are 1-indexed (first phase is default)
            }
        }
        
        // If phase has changed, update and trigger event
        if (newPhase != currentPhase && newPhase <= maxPhases)
        {
            currentPhase = newPhase;
            OnPhaseChanged?.Invoke(currentPhase);
        }
    }
    
    private IEnumerator AttackRoutine()
    {
        // Wait for initial cooldown
        while (!isDead)
        {
            // The cooldown starts only after the previous attack was chosen, not after it ended; a
            // choice made while an attack runs is skipped.
            yield return new WaitForSeconds(attackCooldown);
            
            if (!isDead)
            {
                ChooseAttack();
            }
        }
    }
    
    private void ChooseAttack()
    {
        if (isDead || isAttacking) return;
        
        // Select attack based on current phase
        if (currentPhase == 1)
        {
            StartCoroutine(Attack1_RandomPositionRingShot());
        }
        else if (currentPhase == 2)
        {
            StartCoroutine(Attack2_CenterTripleRing());
        }
        else if (currentPhase == 3)
        {
            StartCoroutine(Attack3_BouncingProjectiles());
        }
    }
    
    // Phase 1 - Random position with a ring shot
    private IEnumerator Attack1_RandomPositionRingShot()
    {
        isAttacking = true;
        
        // Move to random position
        if (randomPositions != null && randomPositions.Length > 0)
        {
            targetPosition = randomPositions[Random.Range(0, randomPositions.Length)].position;
            
            // Wait until boss reaches position
            yield return new WaitUntil(() => 
                Vector3.Distance(transform.position, targetPosition) < 0.2f);
                
            // Brief pause before attack
            yield return new WaitForSeconds(0.3f);
        }
        
        // Fire ring
        if (ringShooter != null)
        {
            ringShooter.Shoot();
        }
        
        yield return new WaitForSeconds(0.5f);
        isAttacking = false;
    }
    
    // Phase 2 - Center position with triple ring shot
    private IEnumerator Attack2_CenterTripleRing()
    {
        isAttacking = true;
        
        // Move to center position
        if (centerPosition != null)
        {
            targetPosition = centerPosition.position;
            
            // Wait until boss reaches position
            yield return new WaitUntil(() => 
                Vector3.Distance(transform.position, targetPosition) < 0.2f);
                
            // Brief pause before attack
            yield return new WaitForSeconds(0.3f);
        }
        
        // Fire triple ring with same arc positions
        if (ringShooter != null)
        {
            ringShooter.ShootMultipleRings(3, 12, 0.5f);
        }
        
        yield return new WaitForSeconds(2f);
        isAttacking = false;
    }
    
    // Phase 3 - Center position with bouncing projectiles
    private IEnumerator Attack3_BouncingProjectiles()
    {
        isAttacking = true;
        
        // Four bounce shots 0.2 s apart, then a 1 s pause, so the attack holds isAttacking for
        // about 1.8 s.
        for (int i = 0; i < 4; i++)
        {
            // Random direction between each shot
            Vector2 randomDirection = Random.insideUnitCircle.normalized;
            
            // Create a projectile
            GameObject projectile = Instantiate(bouncingProjectilePrefab, transform.position, Quaternion.identity);
            // NameToLayer returns -1 when the layer is absent, and assigning that fails.
            projectile.layer = LayerMask.NameToLayer("Projectile");
            
            BouncingProjectile bouncingProjectile = projectile.GetComponent<BouncingProjectile>();
            
            if (bouncingProjectile != null)
            {
                        // Make sure damage is preserved
                bouncingProjectile.SetDamage(bouncingProjectileDamage);
                bouncingProjectile.Launch(randomDirection, bouncingProjectileSpeed);
            }
            
            // Destroy after 10 seconds as a safeguard
            Destroy(projectile, 10f);
            
            // Wait between each projectile
            yield return new WaitForSeconds(0.2f);
        }
        
        // Long pause for player to react
        yield return new WaitForSeconds(1f);
        isAttacking = false;
    }
    
    /// <summary>
    /// Only flags death and raises the event; the boss object stays in the scene, and AttackRoutine
    /// ends at its next check.
    /// </summary>
    private void Die()
    {
        if (isDead) return;
        
        isDead = true;

        OnBossDefeated?.Invoke();
    }
    
    // Method to get current health percentage (0-1)
    public float GetHealthPercentage()
    {
        return currentHealth / maxHealth;
    }
    
    // Method to get current phase
    public int GetCurrentPhase()
    {
        return currentPhase;
    }
    
    // Method to check if boss is dead
    public bool IsDead()
    {
        return isDead;
    }
    
    // Handle direct damage from weapons
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag(weaponTag))
        {

        // Weapons without a WeaponController deal 10 and never crit.
        float playerDamage = 10f; // Default damage if no weapon controller
        bool isCrit = false;
        
        // Get damage from weapon controller if available
        WeaponController weaponController = other.GetComponent<WeaponController>();
        if (weaponController != null)
        {
            playerDamage = weaponController.GetDamage();
            isCrit = weaponController.WasLastHitCrit();
        }
        
        TakeDamage(playerDamage, isCrit);
        }
    }
    
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag(weaponTag))
        {
            float playerDamage = 10f; // Default damage if no weapon controller
            
            // Get damage from weapon controller if available
            WeaponController weaponController = collision.gameObject.GetComponent<WeaponController>();
            if (weaponController != null)
            {
                playerDamage = weaponController.GetDamage();
            }
            
            TakeDamage(playerDamage);
        }
    }
    
    // Method to adjust phase thresholds in editor
    private void OnValidate()
    {
        // Ensure phase arrays have the correct size
        if (phaseHealthThresholds.Length != maxPhases - 1)
        {
            System.Array.Resize(ref phaseHealthThresholds, maxPhases - 1);
        }
    }
    
    // Public method to force a specific phase change (for testing or special scenarios)
    public void ForcePhaseChange(int newPhase)
    {
        if (newPhase > 0 && newPhase <= maxPhases)
        {
            currentPhase = newPhase;
            OnPhaseChanged?.Invoke(currentPhase);
            ChooseAttack(); // Immediately use an attack from the new phase
        }
    }
}

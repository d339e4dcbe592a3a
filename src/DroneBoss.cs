using UnityEngine;

/// <summary>
/// Boss that walks an attack pattern string one character per attackInterval, teleports to a random
/// move point on start, and advances the floor when killed.
/// </summary>
public class DroneBoss : MonoBehaviour
{
    [Header("Health Settings")]
    public float maxHealth = 500f;
    public float currentHealth;
    
    [Header("Attack Pattern Settings")]
    public string attackPattern = "012031";
    public float attackInterval = 0.5f;
    public bool isAttacking = true;
    
    private int currentAttackIndex = 0;
    private float attackTimer;
    
    [Header("Movement Settings")]
    public Transform[] movePositions;
    public float moveSpeed = 5f;
    private Transform currentTarget;
    private bool isMoving = false;
    private bool isDead = false;
    
    [Header("References")]
    public Room parentRoom;          
    public GameObject particle;
    [Header("Damage Display")]
    public DamageIndicator damageIndicator;
    
    /// <summary>
    /// Spawns the hit particle at the boss and removes it after 3 seconds; called on every damage
    /// taken.
    /// </summary>
    public void PS(){
        GameObject particles = Instantiate(particle, transform.position, Quaternion.identity);
        Destroy(particles, 3);
        particles.GetComponent<ParticleSystem>().Play();
    }
    
    void Start()
    {
        currentHealth = maxHealth;
        attackTimer = attackInterval;
        
        // Initialize position to a random move position if available
        if (movePositions != null && movePositions.Length > 0)
        {
            transform.position = movePositions[Random.Range(0, movePositions.Length)].position;
        }
    }
    
    void Update()
    {

        
        HandleAttackPattern();
        HandleMovement();

    }
    
    private void HandleAttackPattern()
    {
        if (!isAttacking) return;
        
        attackTimer -= Time.deltaTime;
        
        if (attackTimer <= 0)
        {
            // An empty pattern still resets the timer below, so the boss idles instead of indexing
            // into an empty string.
            if (!string.IsNullOrEmpty(attackPattern))
            {
                char currentAttack = attackPattern[currentAttackIndex];
                
                if (char.IsDigit(currentAttack))
                {
                    // Subtracting '0' turns the digit character into its number, so '3' becomes 3.
                    int attackId = currentAttack - '0';
                    Attack(attackId); // This will call the corresponding A# method
                }
                
                // Wraps back to the first character after the last one. Only SetAttackPattern
                // resets the index, so changing attackPattern directly to a shorter string can
                // leave the index past its end.
                currentAttackIndex = (currentAttackIndex + 1) % attackPattern.Length;
            }
            
            attackTimer = attackInterval;
        }
    }
    
    private void HandleMovement()
    {
        if (isMoving && currentTarget != null)
        {
            float step = moveSpeed * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, currentTarget.position, step);
            
            // Check if reached destination
            if (Vector3.Distance(transform.position, currentTarget.position) < 0.1f)
            {
                isMoving = false;
                currentTarget = null;
            }
        }
    }
    
    /// <summary>
    /// Ids 0 and any unlisted value do nothing. Id 2 fires A3 (three aimed shots) and id 4 fires A3
    /// three times 0.0555 s apart, nine aimed shots in all.
    /// </summary>
    public void Attack(int attackId)
    {
        switch (attackId)
        {
            case 0:
                break;
            case 1:
                A1();
                break;
                case 2:
                A3();
                break;
                case 3:
                A4();
                break;
            case 4:
                A3();
                // Invoke looks the method up by name, so renaming A1, A2 or A3 silently breaks
                // these delayed calls.
                Invoke("A3", 0.05555f);
                Invoke("A3", 0.11111f);
                break;
                case 5:
                A0();
                break;
                case 6:
                A6();
                break;
        }
    }
    
    public void A0()
    {

        rs.ShootAtPlayerSpread(3, 10f);
    }
    
    // A1 Attack: RingShooter's ShootRing method
    public void A1()
    {
        // The ring uses this boss's prefab, overwriting whatever the shared shooter held.
        rs.projectilePrefab = projectilePrefab;
        rs.ShootRing(24);
    }
    
    // A2 Attack: RingShooter's ShootAtPlayer method
    public void A2()
    {
        rs.ShootAtPlayer();
    }
    
    public void A6()
    {
        MoveToRandomPosition();
    }
    public void A3()
    {
        A2();
        Invoke("A2", 0.16660f);
        Invoke("A2", 0.3333f);
    }
    
    /// <summary>
    /// Three rings fired about 0.1666 s apart; the whole burst ends about 0.33 s after the call.
    /// </summary>
    public void A4()
    {
        A1();
        Invoke("A1", 0.16660f);
        Invoke("A1", 0.3333f);
    }
    
    // Method to move to a random position
    public void MoveToRandomPosition()
    {
        if (movePositions == null || movePositions.Length == 0)
        {

            return;
        }
        
        // Don't start a new movement if already moving
        if (isMoving)
        {
            return;
        }
        
        // Get a valid random position
        Transform targetPosition = movePositions[Random.Range(0, movePositions.Length)];
        
        // Make sure we're not trying to move to our current position
        if (Vector3.Distance(transform.position, targetPosition.position) < 0.5f)
        {
            // Find another position if too close
            for (int i = 0; i < 5; i++) // Try up to 5 times
            {
                targetPosition = movePositions[Random.Range(0, movePositions.Length)];
                if (Vector3.Distance(transform.position, targetPosition.position) >= 0.5f)
                {
                    break;
                }
            }
        }
        
        currentTarget = targetPosition;
        isMoving = true;
        
    }

    public RingShooter rs;
    public GameObject projectilePrefab;
    // Method to take damage
    public void TakeDamage(float damage)
    {
        TakeDamage(damage, false);
    }
    
    /// <summary>
    /// No invulnerability window, so every hit in a frame counts; Die runs only once before the
    /// object is destroyed.
    /// </summary>
    public void TakeDamage(float damage, bool isCrit)
    {
        PS();
        currentHealth -= damage;
        
        // Display damage indicator with crit status
        if (damageIndicator != null)
        {
            damageIndicator.Display(damage, isCrit ? 1 : 0);
        }
        
        if (currentHealth <= 0)
        {
            Die();
        }
    }
    
    /// <summary>
    /// The floor is only completed when a parent room is set. RoomGeneration must exist, since
    /// GetComponent is called on the Find result before the null check.
    /// </summary>
    private void Die()
    {
        // Hits after the lethal one in the same frame find the boss already dead.
        if (isDead) return;
        isDead = true;
        // Call parent room's CompletedFloor
        if (parentRoom != null)
        {
            parentRoom.CompletedFloor();
            
            RoomManager roomManager = GameObject.Find("RoomGeneration").GetComponent<RoomManager>();
            if (roomManager != null)
            {
                roomManager.NextFloor();
            }
        }
        
        // Stop all attacks and movement
        isAttacking = false;
        
        // Destroy the drone
        Destroy(gameObject);
    }
    
    // Method to change attack pattern
    public void SetAttackPattern(string newPattern)
    {
        attackPattern = newPattern;
        currentAttackIndex = 0;
    }
    
    // Method to start/stop attacks
    public void StartAttacking()
    {
        isAttacking = true;
        attackTimer = attackInterval;
    }
    
    public void StopAttacking()
    {
        isAttacking = false;
    }
    
    // Method to change movement speed
    public void SetMoveSpeed(float newSpeed)
    {
        moveSpeed = newSpeed;
    }
    
    // Method to get current health percentage
    public float GetHealthPercentage()
    {
        // Returns 0–100, unlike EnidBossController which returns 0–1.
        return (currentHealth / maxHealth) * 100f;
    }
    
    // Method to check if boss is alive
    public bool IsAlive()
    {
        return currentHealth > 0;
    }
    
    // Method to manually trigger movement
    public void TriggerRandomMove()
    {
        MoveToRandomPosition();
    }
}

/*
 * Runs the final boss. Every attackInterval seconds it reads the next character of attackPattern
 * as an attack id, then fires ring or aimed-spread volleys through rs or starts a glide to one of
 * movePositions, looping the pattern. Each frame Update handles the pattern before movement. A hit
 * spawns a particle burst and a damage number; at zero health Die completes the room, reports the
 * final boss defeat and destroys the boss.
 */
using UnityEngine;

public class CatBoss : MonoBehaviour
{
    [Header("Health Settings")]
    public float maxHealth = 500f;
    public float currentHealth;
    
    [Header("Attack Pattern Settings")]
    public string attackPattern = "012031";
    public float attackInterval = 0.5f; // Time between attacks in the pattern
    private int currentAttackIndex = 0;
    private float attackTimer = 0f;
    public bool isAttacking = true;
    
    [Header("Movement Settings")]
    public float moveSpeed = 5f;
    public Transform[] movePositions;
    private Transform currentTarget;
    private bool isMoving = false;
    private bool isDead = false;
    
    [Header("References")]
    public Room parentRoom;
    public GameObject particle;

    [Header("Damage Display")]
    public DamageIndicator damageIndicator;
 
    public RingShooter rs;
    public GameObject projectilePrefab;

    public void PS() {
        GameObject g = Instantiate(particle, transform.position, Quaternion.identity);
        Destroy(g, 3f);
        g.GetComponent<ParticleSystem>().Play();
    }

    void Start()
    {
        currentHealth = maxHealth;
        // Starting the timer at attackInterval delays the first step by one interval.
        attackTimer = attackInterval;

        if(movePositions != null && movePositions.Length > 0) {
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
        
        if (attackTimer <= 0f)
        {
            if (!string.IsNullOrEmpty(attackPattern))
            {
                char attackChar = attackPattern[currentAttackIndex];
                if (char.IsDigit(attackChar))
                {
                    // Subtracting '0' turns the digit character into a number from 0 to 9.
                    int attackId = attackChar - '0';
                    Attack(attackId);
                }
                
                // Wraps to the start: with "012031" and 0.5 s, steps fire at 0.5, 1.0 and 1.5 s
                // and so on, and the seventh step reuses index 0.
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

            // Check if reached target
            if (Vector3.Distance(transform.position, currentTarget.position) < 0.1f)
            {
                isMoving = false;
                currentTarget = null;
            }
        }
    }

    // Attack methods that can be customized
    public void Attack(int attackId)
    {
        switch (attackId)
        {

            case 1:
                
                A1();
                break;
            case 2:
                
                A3();
                break;
            // Three A3 calls 0.0555 s apart, each firing A2 three times, give nine spread shots.
            case 4:
                
                A3();
                Invoke("A3", 0.05555f);
                Invoke("A3", 0.11111f);
                break;
            case 3:
                
                A4();
                break;

            case 5:
                
                A0();
                break;
            case 6:
                
                // With Length-1 as the exclusive upper bound, any index except the last can be
                // picked; with one position, Random.Range(0, 0) gives 0.
                A6(Random.Range(0, movePositions.Length-1));
                break;
            case 7:
                
                // Always the last position.
                A7(movePositions.Length-1);
                break;
            case 8:
                
                // Starts three spreads and three rings at once.
                A8();
                break;
            case 0:
                
                
                // Id 0 is a rest step.
                break;
        }
    }
    
    public void A0()
    {
        rs.ShootAtPlayerSpread(3, 10f);
    }
    
    public void A1()
    {
        rs.projectilePrefab = projectilePrefab;
        rs.ShootRing(32);
    }
    
    public void A2()
    {
        rs.ShootAtPlayerSpread(5, 20f);
    }
    
    public void A6(int ind)
    {
        MoveToRandomPosition(ind);
    }

    public void A3()
    {
        A2();
        // A2 runs now and again about 0.17 s and 0.33 s later, by method name.
        Invoke("A2", 0.1666f);
        Invoke("A2", 0.3333f);
    }
    
    public void A4()
    {
        A1();
        Invoke("A1", 0.1666f);
        Invoke("A1", 0.3333f);
    }
    
    public void A7(int ind)
    {
        MoveToRandomPosition(ind);
    }
    
    public void A8()
    {
        A3();
        A4();
    }
    
    /// <summary>
    /// Ignored while a move is underway. If the chosen point is within 0.5 units, up to five random
    /// picks look for a farther one; if all five miss, the last pick is used anyway.
    /// </summary>
    public void MoveToRandomPosition(int positionIndex)
    {
        if (movePositions == null || movePositions.Length == 0)
        {
            return;
        }
        if(isMoving) {
            return;
        }
        Transform selectedPos = movePositions[positionIndex];
        if(Vector3.Distance(transform.position, selectedPos.position) < 0.5f) {
            for(int i = 0; i < 5; i ++) {
                selectedPos = movePositions[Random.Range(0,movePositions.Length)];
                if(Vector3.Distance(transform.position, selectedPos.position) >= 0.5f) {
                    break;
                }
            }
        }
        
        currentTarget = selectedPos;

        isMoving = true;
    }
    
    // Damage and health methods
    public void TakeDamage(float damage)
    {
        TakeDamage(damage, false);
    }

    public void TakeDamage(float damage, bool isCrit)
    {
        Debug.Log($"Damage Taken:");
        PS();
        currentHealth -= damage;

        if (damageIndicator != null)
        {
            // The crit flag becomes colour index 1, and a normal hit uses 0.
            damageIndicator.Display(damage, isCrit ? 1 : 0);
        }

        if (currentHealth <= 0f)
        {
            Die();
        }
    }
    
    private void Die()
    {
        // Hits after the lethal one in the same frame find the boss already dead.
        if (isDead) return;
        isDead = true;
        // Handle death
        if (parentRoom != null)
        {
            // Room completion and the defeat report happen only when parentRoom is set; the report
            // looks up an object named GameOverManager.
            parentRoom.CompletedFloor();
            GameObject.Find("GameOverManager").GetComponent<GameOverManager>().FinalBossDefeated();
        }
        
        // Stop attacking
        isAttacking = false;
        
        // Destroy this boss
        Destroy(gameObject);
    }
    
    // Utility methods for pattern customization
    public void SetAttackPattern(string newPattern)
    {
        attackPattern = newPattern;
        // Resetting the index keeps it inside a shorter new pattern.
        currentAttackIndex = 0;
    }
    
    public void StartAttacking()
    {
        isAttacking = true;
        // The timer restarts, so the next step waits a full interval.
        attackTimer = attackInterval;
    }
    
    public void StopAttacking()
    {
        isAttacking = false;
    }
    
    public void SetMoveSpeed(float newSpeed)
    {
        moveSpeed = newSpeed;
    }

    public float GetHealthPercentage()
    {
        // 250 of 500 health gives 50.
        return (currentHealth / maxHealth) * 100f;
    }

    public bool IsAlive()
    {
        // Reads health, not the death flag.
        return currentHealth > 0f;
    }

    public void TriggerRandomMove()
    {
        // Starts from index 0; random points are tried only if that one is within 0.5 units.
        MoveToRandomPosition(0);
    }
}

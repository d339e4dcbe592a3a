/*
 * Runs a floor boss on a looping attack string. Every attackInterval seconds, the next character
 * of attackPattern is read as an attack id and mapped to ring volleys, aimed shots or a glide
 * between movePositions. Each frame Update advances the pattern and then the glide. Hits spawn a
 * particle burst and a damage number. The first lethal hit completes the room, asks the
 * RoomManager for the next floor and destroys the boss. Follow-up shots are queued with Invoke by
 * method name, so those names must stay as they are.
 */
using UnityEngine;

public class CornerBoss : MonoBehaviour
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
        // The first step waits one full interval, and the spawn point is a random entry of
        // movePositions when any are set.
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
                // currentAttackIndex stays below the pattern length because it wraps modulo that
                // length and SetAttackPattern resets it.
                char attackChar = attackPattern[currentAttackIndex];
                // Non-digits are skipped but still use up a step; digits 8 and 9 have no case.
                if (char.IsDigit(attackChar))
                {
                    int attackId = attackChar - '0';
                    Attack(attackId);
                }
                
                // For "012031": rest, ring, triple aimed shot, rest, triple ring, ring, then back
                // to the first character.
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
            // MoveTowards never passes the target, so the 0.1 check ends the glide.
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
            case 4:
                
                // Gives nine aimed shots: three A3 calls 0.0555 s apart, each of which fires A2
                // three times.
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
                
                // Integer Random.Range excludes Length-1, so the last position is never drawn
                // here; case 7 always uses it.
                A6(Random.Range(0, movePositions.Length-1));
                break;
            case 7:
                
                A7(movePositions.Length-1);
                break;
            case 0:
                
                
                break;
        }
    }

    public void A0()
    {
        rs.ShootAtPlayerSpread(3, 10f);
    }
    
    public void A1()
    {
        // The prefab is set on rs before each ring, since rs keeps whichever prefab was assigned
        // last.
        rs.projectilePrefab = projectilePrefab;
        rs.ShootRing(24);
    }
    
    public void A2()
    {
        rs.ShootAtPlayer();
    }
    
    public void A6(int ind)
    {
        MoveToRandomPosition(ind);
    }

    public void A3()
    {
        A2();
        // A2 fires now and again about 0.17 s and 0.33 s later.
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
    
    /// <summary>
    /// Calls made mid-glide are dropped. A target under 0.5 units away triggers up to five random
    /// redraws, stopping at the first one at least 0.5 away; otherwise the fifth draw stands.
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

    public void TakeDamage(float damage)
    {
        TakeDamage(damage, false);
    }

    public void TakeDamage(float damage, bool isCrit)
    {
        Debug.Log($"Damage");
        PS();
        currentHealth -= damage;

        if (damageIndicator != null)
        {
            // isCrit maps to colour 1, and a normal hit to colour 0.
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
        // Floor progress happens only when parentRoom is set; the RoomManager is looked up by the
        // object name RoomGeneration.
        if (parentRoom != null)
        {
            parentRoom.CompletedFloor();
            
            RoomManager rm = GameObject.Find("RoomGeneration").GetComponent<RoomManager>();
            if (rm != null) {
                rm.NextFloor();
            }
        }
        
        isAttacking = false;

        Destroy(gameObject);
    }

    public void SetAttackPattern(string newPattern)
    {
        attackPattern = newPattern;
        // Reset so the index fits a shorter pattern.
        currentAttackIndex = 0;
    }
    
    public void StartAttacking()
    {
        isAttacking = true;
        // Restarting the timer makes the first step after resuming wait one interval.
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
        // For example, 125 of 500 gives 25.
        return (currentHealth / maxHealth) * 100f;
    }

    public bool IsAlive()
    {
        return currentHealth > 0f;
    }

    public void TriggerRandomMove()
    {
        // Index 0 is the first choice; random points are drawn only if it lies within 0.5 units.
        MoveToRandomPosition(0);
    }
}

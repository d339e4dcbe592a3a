/*
 * Runs a boss that waits attackrate seconds, picks one of four timed attack patterns and drives rs
 * to fire them. Update counts nattackCD down only while attacking is false. ChooseAttack queues a
 * burst of delayed calls, and the last of them, N, clears attacking so the countdown resumes.
 * Every delayed step is called by name through Invoke, so renaming A1 to A4, R1 to R3 or N breaks
 * those calls.
 */
using UnityEngine;

public class BossController : MonoBehaviour
{
    [Header("Movement Settings")]
    [SerializeField] private Transform[] randomPositions;
    [SerializeField] private Transform centerPosition;
    public Transform[] centerishPosition;
    
    [Header("Health Settings")]
    [SerializeField] public float maxHealth = 100f;
    [SerializeField] public float currentHealth = 100f;

    [Header("Phase Settings")]
    [SerializeField] private int currentPhase = 1;
    [SerializeField] private int maxPhases = 3;
    [SerializeField] private float[] phaseHealthThresholds = { 0.66f, 0.33f, 0f };

    [Header("Combat Settings")]
    [SerializeField] private string weaponTag = "Weapon";
    [SerializeField] private float invulnerabilityDuration = 0.1f;
    private float lastDamageTime;

    [Header("Events")]
    public RingShooter rs;
    public GameObject[] p;
    public bool attacking;
    public float attackrate;
    public float nattackCD;

    public void N() {
        attacking = false;
    }

    private void Start()
    {
        currentHealth = maxHealth;
    }

    private void Update()
    {
        if(attacking == false) {
            nattackCD -= Time.deltaTime;
            if(nattackCD <= 0) {
                attacking = true;
                ChooseAttack();
                // The cooldown is reset when an attack starts but only counts again after N, so
                // the gap between attacks is the attack's own length plus attackrate.
                nattackCD = attackrate;
            }
        }
    }

    public void ChooseAttack() {
        // Only phase 1 has patterns; in any other phase nothing invokes N, so attacking stays
        // true.
        if(currentPhase == 1) {
            // Integer Random.Range excludes the upper bound, so attack is 0 to 3.
            int attack = Random.Range(0,4);
            if(attack == 0) {
                // A1 runs at 0, 1 and 2 seconds, and N at 4 seconds ends the attack.
                for(int i = 0; i < 3; i ++) {
                    transform.position = centerPosition.position;
                    Invoke("A1", i);
                }
                Invoke("N", 4);
            }
            if(attack == 1) {
                Invoke("A2", 3);
                transform.position = centerishPosition[Random.Range(0, centerishPosition.Length)].position;
                Invoke("N", 4);
            }
            if(attack == 2) {
                // Twenty A3 calls 0.1 s apart span 1.9 s, and each turns the shooter 5 degrees,
                // 100 degrees in all.
                for(int i = 0; i < 20; i ++) {
                    transform.position = centerPosition.position;
                    Invoke("A3", i * 0.1f);
                }
                Invoke("N", 2);
            }
            if(attack == 3) {
                // Six aimed shots at 0 to 2.5 s, each from a new random position; p needs at least
                // two entries.
                for(int i = 0; i < 6; i ++) {
                    Invoke("A4", i * 0.5f);
                }
                Invoke("N",6);
            }
        }
    }

    public void A1() {
        transform.position = randomPositions[Random.Range(0, randomPositions.Length)].position;

        
        rs.angleOffsetPerRing = 3;
        rs.UpdateRingOffset();
        // The ring fires 0.75 s after the jump, once the ring offset has been applied.
        Invoke("R1", 0.75f);
    }

    public void A2() {
        R2();
    }

    public void A3() {
        rs.angleOffsetPerRing = 10;
        rs.UpdateRingOffset();
        rs.transform.eulerAngles += new Vector3(0,0,5);
        R3();
    }

    public void A4() {
        transform.position = randomPositions[Random.Range(0, randomPositions.Length)].position;
        rs.projectilePrefab = p[1];
        rs.ShootAtPlayer();
    }
    
    public void R1() {
        rs.projectilePrefab = p[0];
        rs.ShootRing(60);
    }

    public void R2() {
        rs.projectilePrefab = p[0];
        rs.ShootMultipleRings(3, 32, 0.5f);
    }

    public void R3() {
        rs.projectilePrefab = p[0];
        rs.ShootRing(8);
    }
}

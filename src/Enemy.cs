/*
 * Drives a pathfinding enemy that roams to random points near the object named Player, turns its
 * gun toward that player and dies when its health runs out. A repeating UpdatePath asks the Seeker
 * for a path, OnPathComplete stores it, and each Update steers the Rigidbody2D along its waypoints
 * while CalculateDirections swaps the facing objects. Damage flows through takeDamage to Die,
 * which removes the enemy from its parent Room's list and completes the floor once that list is
 * empty.
 */
using UnityEngine;
using Pathfinding;

public class Enemy : MonoBehaviour
{
    public Transform player;
    public Transform[] rotationPosition;
    public GameObject[] directionsObject;
    public Transform gunItem;
    public Transform gunSprite;
    bool forward;
    
    
    [Header("Enemy AI")]
    public Seeker seeker;
    public float positionCycleTime;
    Path path;
    int currentWaypoint = 0;
    bool reachedEndofPath = false;
    bool dead = false;
    public float speed;
    public float nextWaypointDistance;
    public RotateTowards r;
    public Room parent;
    public float offcenter;
    public EnemyProjectile ep;
    public Rigidbody2D rb;
    [Header("Stats")]
    public float health;
    

    [Header("Damage Display")]
    public DamageIndicator damageIndicator;

        public GameObject brokenParticles;
    void Start()
    {
        // Half a second after spawn, offcenter is added to the projectile timer, so enemies with
        // different offcenter values fire out of step.
        Invoke("DelayedStart",.5f);
        player = GameObject.Find("Player").transform;
        // Runs at once and then every positionCycleTime seconds, so the roaming target is
        // re-picked on that cycle.
        InvokeRepeating("UpdatePath", 0f, positionCycleTime);
        r.target = player;
    }
    void DelayedStart(){
        ep.timer += offcenter;
    }
    private void Die()
    {
        // A second hit before the deferred Destroy must not complete the floor again.
        if (dead) return;
        dead = true;
        // Removing before the count check lets the last enemy see a count of zero and complete the
        // floor.
        parent.enemiesList.Remove(gameObject);
        if(parent.enemiesList.Count==0){
            parent.CompletedFloor();
        }
        Destroy(gameObject);
    }
    
    void Update()
    {
        CalculateMovement();
        CalculateDirections();
    }
    public void HIT(){
        brokenParticles = damageIndicator.bp;
        GameObject particles = Instantiate(brokenParticles, this.transform.position,Quaternion.identity);
        particles.GetComponent<ParticleSystem>().Play();
        Destroy(particles,3);
    }
    
    void CalculateMovement()
    {
        if (path == null) return;
        if (path.vectorPath == null || path.vectorPath.Count == 0) return;
        
        if (currentWaypoint >= path.vectorPath.Count)
        {
            reachedEndofPath = true;
            rb.velocity = Vector2.zero;
            return;
        }
        
        // Velocity is set rather than added, so speed is the exact travel speed; the waypoint
        // advances once the body is within nextWaypointDistance of it.
        Vector2 direction = ((Vector2)path.vectorPath[currentWaypoint] - (Vector2)transform.position).normalized;
        rb.velocity = direction * speed;
        if (Vector2.Distance(transform.position, path.vectorPath[currentWaypoint]) < nextWaypointDistance)
        {
            currentWaypoint++;
        }
    }
    void CalculateDirections(){
        Vector3 toPlayer = (player.position-transform.position).normalized;
        
        
        // A player below, or only slightly above (unit direction y up to 0.2), counts as forward;
        // higher than that, the back-facing object and unrotated gun are used.
        if(toPlayer.y<=0.2f){
            forward = true;
        }else if(toPlayer.y>=0.2f){
            forward = false;
        }
        
        
        if(forward){
            gunItem.position = rotationPosition[0].position;
            directionsObject[0].SetActive(true);
            directionsObject[1].SetActive(false);
            gunSprite.localEulerAngles = new Vector3(-180, 0, 0);
        }
        if(!forward){
            gunItem.position = rotationPosition[1].position;
            directionsObject[1].SetActive(true);
            directionsObject[0].SetActive(false);
            gunSprite.localEulerAngles = new Vector3(0, 0, 0);
        }
    }
    void UpdatePath()
{
    if (player == null)
    {
        return;
    }
    
    if (seeker == null)
    {
        return;
    }
    
    // Skipping while the Seeker is busy keeps requests from overlapping; the target is the player
    // plus up to 8 units on each axis, e.g. player at (2,3) with offset (-5,7) gives (-3,10).
    if (seeker.IsDone())
    {
         // Get a random position around the player
        Vector3 randomOffset = new Vector3(
            Random.Range(-8f, 8f), 
            Random.Range(-8f, 8f), 
            0
        );
        Vector3 targetPosition = player.position + randomOffset;
        
        // Calculate path to the target position
            seeker.StartPath(transform.position, targetPosition, OnPathComplete);
        
    }
}
void OnPathComplete(Path p)
{
    // Failed or empty results are ignored, so the enemy keeps following its previous path.
    if (!p.error && p.vectorPath != null && p.vectorPath.Count > 0)
    {
        path = p;
        currentWaypoint = 0;
        reachedEndofPath = false;
    }
}

public void takeDamage(float damage, bool isCrit)
    {
        health -= damage;
        // Spawned at the enemy, like HIT.
        var particles = Instantiate(brokenParticles, transform.position, Quaternion.identity);
        particles.GetComponent<ParticleSystem>().Play();
        Destroy(particles, 3f);
        // Display damage indicator with crit status
        if (damageIndicator != null)
        {
            damageIndicator.Display(damage, isCrit ? 1 : 0);
        }
        
        if (health <= 0)
        {
            Die();
        }
    }
}

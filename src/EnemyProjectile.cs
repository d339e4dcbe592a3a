using UnityEngine;

/// <summary>
/// Fires a fan of projectiles every delay[0] seconds, plays a warmup animation once the timer drops
/// to delay[1], and pauses 5 extra seconds after each magazine.
/// </summary>
public class EnemyProjectile : MonoBehaviour
{
    public float timer;
    [Header("GUN")]
    public float[] delay;
    public GameObject projectile;
    public Transform shotPoint;
    public float speed;
    public Animator animator;
    bool warmupPlayed;
    public ParticleSystem ps;
    
    public int maxammo = 10;
    public int ammo;
    [Header("MULTI-SHOT")]
    [Range(1, 10)]
    public int projectileCount = 3; // Number of projectiles to shoot per shot
    [Range(0, 45)]
    public float spreadAngle = 15f; // Total spread angle in degrees
    
    void Start()
    {
        ammo = maxammo;
        // delay must hold at least two entries; delay[1] is read every frame.
        timer = delay[0];
    }
    
    // Update is called once per frame
    void Update()
    {
        timer -= Time.deltaTime;
        if (timer <= 0)
        {
            // Adding rather than assigning keeps leftover time, so long frames don't drift the
            // firing rhythm.
            timer += delay[0];
            // Fires while ammo is 0 too, so a magazine holds maxammo + 1 shots before the reload.
            if(ammo>=0){
            Shoot();
            warmupPlayed = false;
            ammo--;
            }else{
                ammo = maxammo;
                timer+=5;
                warmupPlayed = false;
            }
        }
        // The warmup plays once per shot cycle; a shot or a reload clears warmupPlayed.
        if (timer <= delay[1] && warmupPlayed == false)
        {
            ShootWarmup();
            warmupPlayed = true;
        }
    }
    
    void ShootWarmup()
    {
        animator.SetTrigger("Shoot");
    }
    
    void Shoot()
    {
        // Calculate the angle step between projectiles
        for(int i = 0; i < projectileCount; i++)
        {
            float angle = 0f;
            
            // Calculate spread angle for this projectile
            if(projectileCount > 1) {
                // Angles run evenly from -spreadAngle to +spreadAngle, so the fan is twice
                // spreadAngle wide. With 3 projectiles and 15°, shots go at -15°, 0° and 15°.
                float angleStep = spreadAngle * 2f / (projectileCount - 1);
                angle = -spreadAngle + (i * angleStep);
            }
            
            // Apply the rotation to create the spread
            Quaternion projectileRotation = transform.rotation * Quaternion.Euler(0, 0, angle);
            
            GameObject bullet = Instantiate(projectile, shotPoint.position, projectileRotation);
            Destroy(bullet, 3);
            
            // Local +x of the rotated fan is the firing direction.
            Vector2 direction = projectileRotation * Vector2.right;
            bullet.GetComponent<Rigidbody2D>().AddForce(direction * speed);
        }
        
        ps.Play();
        animator.SetTrigger("Shot");
    }
    
    
}

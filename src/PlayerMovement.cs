/*
 * Drives a 2D player each frame: force-based movement, a mouse-aimed dash, held-button melee
 * swings, and a health system with regeneration and a parry window. CalculateNewStats rebuilds
 * every combat stat from baseStats plus each collected pickup, then refreshes max health. Incoming
 * damage is delayed: TakeDamage queues it in damageBackLog and opens a parry window that
 * FixedUpdate counts down, and CheckDamage applies the backlog once the window closes unless
 * Attack cleared it by swinging inside the window. Each swing tests one overlap circle per entry
 * of attackLayerMasks, and the entry's index decides which component is damaged.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    [Header("GameData")]
    public float difficulty;

    [Header("BaseStats")]
    public Rigidbody2D rb;
    public float linearDrag;

    public float movementSpeed;

    public float maxSpeed;

    [Header("Melee Attack")]
    public float attackRadius = 1.5f;
    public KeyCode attackKey = KeyCode.Mouse0;

    /// <summary>
    /// Seconds until Update may start another swing; Attack can halve it and a parried projectile
    /// resets it.
    /// </summary>
    private float attackcd = 0f;
    public float baseAttackCooldown;

    public float dashBaseSpeed;
    public float dashBaseTime;

    public float baseDamage;

    [Header("AbilityData")]
    public float data_dashcooldown = 0;
    public bool data_dashing = false;
    public Vector2 data_dashMouse;

    public GameObject tempSquare;

    /// <summary>
    /// Index order matters in Attack: 0 damages Object components, 1 Enemy, 2 destroys Projectile,
    /// 3 the boss types.
    /// </summary>
    public LayerMask[] attackLayerMasks;
    public GameObject[] swingAnimation;

    [Header("PickupData")]
    public List<PickupItem> pickupItems = new List<PickupItem>();
    public PickupItem baseStats;
    public ItemLoader itL;
    public SoundPlayer sp;
    // Health system
    public float currentHealth;
    public float maxHealth;
    private float lastRegenTime;
    public float healthRegen;
    [Header("Health System")]
    public float baseMaxHealth = 100f;
    /// <summary>
    /// Physics steps of immunity granted each time CheckDamage applies a backlog.
    /// </summary>
    public int damageAfterIframes;

    [Header("EVERY PICKUP STAT ################")]
    public float healthMult = 1f;
    public float damageTakenMult = 1f;
    public float vamparismPercentage;
    public float attackDamage;
    public float critChance;
    public float critDamage = 3f;
    public float thunderStrikeChance;
    public float attackSpeedMult = 1f;
    public float lifelineAttackSpeed = 1f;
    public float attackSpeedPerProjectile;
    public float parryReductionMult;
    public float swingSizeMult = 1f;
    public float swingArcMult = 1f;
    public bool whirlWindAbility;
    public int weaponPierce;
    public float movementSpeedMult = 1f;
    public float dashSpeed;
    public bool smokeDash;
    public int parryIframes;
    public float parryVamparism;
    public int retriggerSwing;
    public float killComboIncrease;
    public float movementAbilityCooldownMult  = 1f;
    public bool timeDialationOrbAbility;
    public bool lifelineAbility;
    public bool redCard;
    public bool blueCard;
    public bool greenCard;

    public HealthUIManager huim;

    [Header("Parrying")]
    public int iframes;
    public float damageBackLog;
    /// <summary>
    /// Remaining steps of the parry window; queued damage waits until it drops to zero.
    /// </summary>
    public int parryiframes;
    [Header("TakenDamage")]
    public GameObject particleHit;
    private void Start()
    {        
        // Runs before CalculateNewStats so the max health it computes already uses the
        // difficulty-scaled base.
        baseMaxHealth /= difficulty;

        CalculateNewStats();
        // Needs healthMult from the line above; fills health to the new maximum.
        InitializeHealth();
    }

    /// <summary>
    /// Starting from baseStats each call keeps repeated calls from compounding. Example: base
    /// attackSpeedMult 1 with two 1.2 pickups gives 1.44, while base critChance 0.05 plus a 0.1
    /// pickup gives 0.15.
    /// </summary>
    public void CalculateNewStats() {
        PickupItem pi = baseStats;
        healthMult = pi.healthMult;
        damageTakenMult = pi.damageTakenMult;
        healthRegen = pi.healthRegen;
        damageAfterIframes = pi.damageAfterIframes;
        attackDamage = pi.attackDamage;
        critChance = pi.critChance;
        critDamage = pi.critDamage;
        thunderStrikeChance = pi.thunderStrikeChance;
        attackSpeedMult = pi.attackSpeedMult;
        lifelineAttackSpeed = pi.lifelineAttackSpeed;
        attackSpeedPerProjectile = pi.attackSpeedPerProjectile;
        parryReductionMult = pi.parryReductionMult;
        swingSizeMult = pi.swingSizeMult;
        swingArcMult = pi.swingArcMult;
        weaponPierce = pi.weaponPierce;
        movementSpeedMult = pi.movementSpeedMult;
        dashSpeed = pi.dashSpeed;
        parryIframes = pi.parryIframes;
        parryVamparism = pi.parryVamparism;
        retriggerSwing = pi.retriggerSwing;
        killComboIncrease = pi.killComboIncrease;
        movementAbilityCooldownMult = pi.movementAbilityCooldownMult;
        whirlWindAbility = pi.whirlWindAbility;
        smokeDash = pi.smokeDash;
        timeDialationOrbAbility = pi.timeDialationOrbAbility;
        redCard = pi.redCard;
        blueCard = pi.blueCard;
        greenCard = pi.greenCard;
        lifelineAbility = pi.lifelineAbility;
        // Multiplier fields multiply across pickups; flat bonuses add.
        foreach (PickupItem pickupItem in pickupItems) {
            healthMult *= pickupItem.healthMult;
            damageTakenMult *= pickupItem.damageTakenMult;
            healthRegen += pickupItem.healthRegen;
            damageAfterIframes += pickupItem.damageAfterIframes;
            attackDamage += pickupItem.attackDamage;
            critChance += pickupItem.critChance;
            critDamage *= pickupItem.critDamage;
            thunderStrikeChance += pickupItem.thunderStrikeChance;
            attackSpeedMult *= pickupItem.attackSpeedMult;
            lifelineAttackSpeed *= pickupItem.lifelineAttackSpeed;
            attackSpeedPerProjectile += pickupItem.attackSpeedPerProjectile;
            parryReductionMult += pickupItem.parryReductionMult;
            swingSizeMult *= pickupItem.swingSizeMult;
            swingArcMult *= pickupItem.swingArcMult;
            weaponPierce += pickupItem.weaponPierce;
            movementSpeedMult *= pickupItem.movementSpeedMult;
            dashSpeed += pickupItem.dashSpeed;
            parryIframes += pickupItem.parryIframes;
            parryVamparism += pickupItem.parryVamparism;
            retriggerSwing += pickupItem.retriggerSwing;
            killComboIncrease += pickupItem.killComboIncrease;
            movementAbilityCooldownMult *= pickupItem.movementAbilityCooldownMult;
            // Ability and card flags behave as a logical OR: once any item sets one, later items
            // cannot clear it.
            if (whirlWindAbility == false){
                whirlWindAbility = pickupItem.whirlWindAbility;
            }
            if (smokeDash == false) {
                smokeDash = pickupItem.smokeDash;
            }
            if (timeDialationOrbAbility == false) {
                timeDialationOrbAbility = pickupItem.timeDialationOrbAbility;
            }
            if (lifelineAbility == false) {
                lifelineAbility = pickupItem.lifelineAbility;
            }
            if (redCard == false) {
                redCard = pickupItem.redCard;
            }
            if (blueCard == false) {
                blueCard = pickupItem.blueCard;
            }
            if (greenCard == false) {
                greenCard = pickupItem.greenCard;
            }
        }
        itL.Load();
        // Lowers currentHealth if the recomputed maximum is now below it.
        UpdateMaxHealth();
    }

    /// <summary>
    /// Spreads retriggerSwing + 1 swings across the base cooldown: retriggerSwing 2 with cooldown
    /// 0.6 swings at 0, 0.2 and 0.4 seconds.
    /// </summary>
    private void Strike() {
        for (int i = 0; i < retriggerSwing + 1; i++) {
            Invoke("MeleeAttack", baseAttackCooldown / (retriggerSwing + 1) * i);
        }
    }

    private void Update()
    {
        attackcd -= Time.deltaTime;
        if (Input.GetKey(attackKey) && attackcd<=0)
        {
            Strike();
            // Attack speed shortens only the gap between strikes: 0.6 / 1.5 gives 0.4 seconds.
            attackcd = baseAttackCooldown / attackSpeedMult;
        }

        // Passes a rounded-down whole percentage: 45 of 120 health gives 37.
        huim.Upgrade(Mathf.FloorToInt((currentHealth*100)/maxHealth));

        Movement();
        HandleHealthRegeneration();

        // dashing
        if (Input.GetMouseButton(1) && data_dashing == false) {
            // Only starts when no dash is running; nothing spaces dashes apart, so holding the
            // button chains them.
            DashBegin();
        }
        if (data_dashing) {
            // Velocity is overwritten every frame, so input force has no effect during the dash.
            DashRun();
        }
    }

    private void Movement() {
        if (data_dashing == false) {
            // Dividing by timeScale raises force and speed cap under slowed time (0.5 doubles
            // both); the zero check avoids dividing by zero while paused.
            float timeMultiplier = 1f;
            if (Time.timeScale != 0) {
                timeMultiplier /= Time.timeScale;
            }
            // moving
            // calculate movement direction
            Vector2 moveDir = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical")).normalized;

            // apply movement
            rb.AddForce(moveDir * Time.deltaTime * movementSpeed * movementSpeedMult * difficulty * timeMultiplier);

            // limit movement speed
            if (rb.velocity.magnitude >= maxSpeed * movementSpeedMult * difficulty * timeMultiplier)
            {
                // Clamping each axis instead of rescaling the vector lets a diagonal velocity
                // reach about 1.41 times the limit.
                float limit = maxSpeed * movementSpeedMult * difficulty * timeMultiplier;
                rb.velocity = new Vector2(
                    Mathf.Clamp(rb.velocity.x, -limit, limit),
                    Mathf.Clamp(rb.velocity.y, -limit, limit)
                );
            }

            // adjust drag to slow down when keys aren't pressed
            rb.drag = linearDrag;
        }
        else {
            // Input movement and drag updates are skipped for the whole dash.
            data_dashcooldown -= Time.deltaTime;
            if (data_dashcooldown <= 0) {
                data_dashing = false;
            }
        }
    }

    private void DashBegin() {
        // The direction is fixed when the dash starts; later cursor movement does not steer it.
        data_dashMouse = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition) - (Vector2)transform.position;
        data_dashing = true;
        data_dashcooldown = dashBaseTime;
    }

    private void DashRun() {
        // Example: difficulty 1, maxSpeed 10, movementSpeedMult 1, dashBaseSpeed 5, dashSpeed 2
        // gives speed 20; with dashSpeed 0 the dash runs at the movement cap.
        rb.velocity = data_dashMouse.normalized * difficulty * (maxSpeed * movementSpeedMult + dashBaseSpeed * dashSpeed);
    }

    private void MeleeAttack() {
        Attack();
    }

    // Health system methods
    private void InitializeHealth() {
        UpdateMaxHealth();
        currentHealth = maxHealth; // Start at full health
        lastRegenTime = Time.time;
    }

    private void UpdateMaxHealth() {
        // Called after every stat rebuild, so pickups changing healthMult resize health
        // immediately.
        maxHealth = baseMaxHealth * healthMult;
        // Ensure current health doesn't exceed max health
        if (currentHealth > maxHealth)
            currentHealth = maxHealth;
    }

    /// <summary>
    /// Both counters are in physics steps, so windows keep their length regardless of frame rate.
    /// </summary>
    private void FixedUpdate()
    {
        iframes -= 1;
        parryiframes -= 1;
        CheckDamage();
    }

    /// <summary>
    /// Applies the whole backlog once the parry window has closed. Example: backlog 20,
    /// damageTakenMult 1.5, lifeline active below 20% health gives 20 × 1.5 × 0.75 = 22.5.
    /// </summary>
    public void CheckDamage() {
        if (parryiframes <= 0) {
            if (damageBackLog <= 0) {
                return;
            }
            float damagemult = 1;
            if (currentHealth / maxHealth < 0.2f && lifelineAbility) {
                damagemult = 3f / 4f;
            }
            float damage = damageBackLog * damageTakenMult * damagemult;
            currentHealth -= damage;
            damageBackLog = 0;
            iframes = 0;
            lastRegenTime = Time.time;
            iframes = damageAfterIframes;
            // Check if player died
            if (currentHealth <= 0)
            {
                HandleDeath();
            }
        }
    }

    /// <summary>
    /// Hits inside the window add up in the backlog; the window opens only if it is closed, so
    /// later hits do not extend it.
    /// </summary>
    public void TakeDamage(float damage) {
        if (iframes >= 0) {
            return;
        }
        damageBackLog += damage;
        if (parryiframes <= 0) {
            parryiframes = parryIframes;
        }
    }

    /// <summary>
    /// Non-positive amounts are ignored, and the result never exceeds maxHealth.
    /// </summary>
    public void Heal(float healAmount) {
        if (healAmount <= 0) return;

        currentHealth += healAmount;
        currentHealth = Mathf.Min(currentHealth, maxHealth);        
    }

    private void HandleHealthRegeneration() {
        if (healthRegen > 0f && currentHealth < maxHealth) {
            // healthRegen is per second: 2 restores 2 health each second until full.
            Heal(healthRegen * Time.deltaTime);
        }
    }

    // Optional method to heal from vampirism ability
    public void HealFromVampirism(float damageDealt)
    {
        if (vamparismPercentage > 0f)
        {
            // vamparismPercentage is a percent: 30 damage at 10 heals 3.
            float healAmount = damageDealt * (vamparismPercentage / 100f);
            Heal(healAmount);
        }
    }

    private void HandleDeath()
    {
    }

    // Public methods to get health values
    public float GetCurrentHealth()
    {
        return currentHealth;
    }

    public float GetMaxHealth()
    {
        return maxHealth;
    }

    public float GetHealthPercentage()
    {
        // Returns a 0 to 1 fraction, not a percent, and 0 when maxHealth is not positive.
        return (maxHealth > 0) ? (currentHealth / maxHealth) : 0f;
    }

    /// <summary>
    /// swingMultiplier scales sprite and hit radius, damageMultiplier scales non-crit damage, and
    /// useRandomDirection replaces cursor aiming.
    /// </summary>
    private void Attack(float swingMultiplier = 1f, bool useRandomDirection = false, float damageMultiplier = 1f) {
        // Swinging inside the parry window drops any queued damage; this is the parry.
        if (parryiframes > 0) {
            damageBackLog = 0;
        }
        sp.Play();
        Vector2 playerPos = transform.position;
        Vector2 attackDir;
        if (useRandomDirection) {
            attackDir = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized;
        }
        else {
            attackDir = ((Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition) - playerPos).normalized;
        }
        
        // The swing centre sits one unit from the player toward the aim direction.
        Vector2 attackPos = playerPos + attackDir;

        // Subtracting 90 degrees turns the sprite's up axis onto attackDir.
        var swingRotation = Quaternion.AngleAxis((Mathf.Atan2(attackDir.y, attackDir.x) - Mathf.PI / 2) * Mathf.Rad2Deg, Vector3.forward); 
        GameObject swingAnim = Instantiate(swingAnimation[Random.Range(0, swingAnimation.Length)], attackPos, swingRotation);
        swingAnim.transform.localScale = new Vector3(1,1,1) * swingSizeMult * swingMultiplier;
        Destroy(swingAnim, 0.2f);
        WeaponController weapon = swingAnim.GetComponent<WeaponController>();
        if (weapon != null) {
            weapon.StartSwing();
        }

        float damageMult = 1;
        float bonusCritChance = 0;
        if (currentHealth / maxHealth < 0.2f && lifelineAbility) {
            // Halves the cooldown already counting down, so low-health swings come faster.
            attackcd *= 0.5f;
            bonusCritChance = 0.15f;
            damageMult = 2;
        }

        for (int j = 0; j < attackLayerMasks.Length; j++) {
            Collider2D[] hits = Physics2D.OverlapCircleAll(attackPos, attackRadius * swingSizeMult * swingMultiplier, attackLayerMasks[j]);
            int hitnum = 0;
            // Damage and the crit roll are worked out once per layer mask, so one swing can crit
            // enemies but not projectiles or bosses.
            float damage = baseDamage * attackDamage;
            bool crit = false;
            float finalDamage = damage * damageMult * damageMultiplier;
            if (Random.Range(0f, 1f) <= critChance + bonusCritChance) {
                crit = true;
                // A crit replaces the multiplied damage: baseDamage 10, attackDamage 1 and
                // critDamage 3 gives 30 even for a whirl swing.
                finalDamage = damage * critDamage;
            }
            foreach (Collider2D hit in hits) {
                if (hit.gameObject != gameObject) {
                    hitnum += 1;
                    // weaponPierce caps targets per layer mask in the order the overlap returns
                    // them; at 0 nothing is hit.
                    if (hitnum <= weaponPierce) {
                        switch(j) {
                            case 0:
                                Object asBox = hit.gameObject.GetComponent<Object>();
                                if (asBox != null)
                                {
                                    asBox.Damage();
                                }
                                break;
                            case 1:
                                Enemy asEnemy = hit.gameObject.GetComponent<Enemy>();
                                if (asEnemy != null)
                                {
                                    asEnemy.takeDamage(finalDamage, crit);
                                }
                                break;
                            case 2:
                                Projectile asProjectile = hit.gameObject.GetComponent<Projectile>();
                                if (asProjectile != null)
                                {
                                    asProjectile.Destroy();
                                    // parryVamparism is a fraction of max health: 0.1 at 100 max
                                    // adds 10.
                                    currentHealth += maxHealth * parryVamparism;
                                    attackcd = baseAttackCooldown*0.5f;
                                }
                                break;
                            case 3:
                                // Each boss type is checked on the same object, so one hit reaches
                                // whichever is present.
                                DroneBoss db = hit.gameObject.GetComponent<DroneBoss>();
                                if (db != null) {
                                    db.TakeDamage(finalDamage, crit);
                                }
                                CornerBoss cb = hit.gameObject.GetComponent<CornerBoss>();
                                if (cb != null)
                                {
                                    cb.TakeDamage(finalDamage, crit);
                                }
                                CatBoss cw = hit.gameObject.GetComponent<CatBoss>();
                                if (cw != null)
                                {
                                    cw.TakeDamage(finalDamage, crit);
                                }
                                break;
                        }
                    }
                }
            }
        }
    }

    private void MeleeAttackWhirl() {
        // Random direction at a quarter damage.
        Attack(1f, true, 0.25f);
    }

    private void MeleeAttackFarSwing() {
        // Half again the reach at half damage.
        Attack(1.5f, false, 0.5f);
    }

    public void DashSlash() {
        DashBegin();
        // Eight far swings run after the dash ends, one every 0.05 seconds from 0.1 to 0.45; the
        // calls are not in time order.
        Invoke("MeleeAttackFarSwing", dashBaseTime + 0.1f);
        Invoke("MeleeAttackFarSwing", dashBaseTime + 0.2f);
        Invoke("MeleeAttackFarSwing", dashBaseTime + 0.3f);
        Invoke("MeleeAttackFarSwing", dashBaseTime + 0.4f);
        Invoke("MeleeAttackFarSwing", dashBaseTime + 0.15f);
        Invoke("MeleeAttackFarSwing", dashBaseTime + 0.25f);
        Invoke("MeleeAttackFarSwing", dashBaseTime + 0.35f);
        Invoke("MeleeAttackFarSwing", dashBaseTime + 0.45f);
    }

    public void WhirlWind() {
        // Schedules 90 swings, three every 0.1 seconds over 2.9 seconds.
        for (int i = 0; i < 30; i++) {
            Invoke("MeleeAttackWhirl", i*0.1f);
            Invoke("MeleeAttackWhirl", i*0.1f);
            Invoke("MeleeAttackWhirl", i*0.1f);
        }
    }

    public void OnHit() {
        // The hit particle is destroyed three seconds after it spawns.
        Destroy(Instantiate(particleHit, transform.position, Quaternion.identity), 3f);
    }
}

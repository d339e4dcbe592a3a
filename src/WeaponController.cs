/*
 * Times a swing and reports its damage with a random critical roll. StartSwing opens a window of
 * swingDuration seconds, Update closes it, and GetDamage returns zero outside it. Each GetDamage
 * call during a swing rolls again and overwrites the flag that WasLastHitCrit reports.
 */
using UnityEngine;

public class WeaponController : MonoBehaviour
{
    [Header("Weapon Settings")]
    [SerializeField] private float damage = 10f;
    [SerializeField] private float swingDuration = 0.3f;
    
    [Header("Critical Hit Settings")]
    [SerializeField] private float critChance = 0.1f; // 10% chance for crit
    [SerializeField] private float critMultiplier = 2f; // Crit deals 2x damage
    
    private bool isSwinging = false;
    private float swingStartTime;
    private bool lastHitWasCrit = false;

    public void StartSwing()
    {
        // A call during an active swing is ignored, so the window is not extended.
        if (!isSwinging)
        {
            isSwinging = true;
            swingStartTime = Time.time;
        }
    }

    void Update()
    {
        if (isSwinging && Time.time - swingStartTime >= swingDuration)
        {
            isSwinging = false;
        }
    }

    public float GetDamage()
    {
        if (!isSwinging)
        {
            // lastHitWasCrit keeps its value from the last roll.
            return 0f;
        }
        
        // Check for critical hit
        lastHitWasCrit = Random.Range(0f, 1f) < critChance;
        
        // With critChance 0.1 and critMultiplier 2, about one call in ten returns 20 instead of
        // 10.
        if (lastHitWasCrit)
        {
            return damage * critMultiplier;
        }
        
        return damage;
    }
    
    // Method to check if last hit was critical (useful for visual feedback)
    public bool WasLastHitCrit()
    {
        return lastHitWasCrit;
    }

    public bool IsSwinging()
    {
        return isSwinging;
    }
}

/*
 * Shows a health value as five heart images, each covering a fifth of maxHealth and drawn with one
 * of five sprites from empty to full. SetHealth clamps and redraws, and TakeDamage and Heal both
 * go through it, so the hearts change only through those calls or the editor refresh in Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthSystem : MonoBehaviour
{
    [Header("Health Settings")]
    [Range(0, 100)]
    public float currentHealth = 100f;
    public float maxHealth = 100f;
    
    [Header("Heart Sprites")]
    public Sprite[] heartSprites = new Sprite[5];
    
    [Header("Heart UI")]
    public Image[] heartImages = new Image[5];
    
    void Start()
    {
            ValidateSetup();
            UpdateHealthDisplay();
        
    }
    
    void ValidateSetup()
    {

        
        if (heartSprites.Length != 5)
        {
            Debug.LogWarning($"HealthSystem: needs 5 heart sprites, has {heartSprites.Length}");
        }
        
        if (heartImages.Length != 5)
        {
            Debug.LogWarning($"HealthSystem: needs 5 heart images, has {heartImages.Length}");
        }
        
        // Check for null references
        for (int i = 0; i < heartImages.Length; i++)
        {
            if (heartImages[i] == null)
            {
                Debug.LogWarning($"HealthSystem: heart image {i} is not assigned");
            }
        }
    }
    
    public void SetHealth(float health)
    {
        // Clamping here keeps health between 0 and maxHealth for every caller, including
        // TakeDamage and Heal.
        currentHealth = Mathf.Clamp(health, 0f, maxHealth);
        UpdateHealthDisplay();
    }
    
    public void TakeDamage(float damage)
    {
        SetHealth(currentHealth - damage);
    }
    
    public void Heal(float healAmount)
    {
        SetHealth(currentHealth + healAmount);
    }
    
    private void UpdateHealthDisplay()
    {
        float healthPerHeart = maxHealth / 5f;
        
        for (int i = 0; i < 5; i++)
        {
            float heartMinHealth = i * healthPerHeart;
            float heartMaxHealth = (i + 1) * healthPerHeart;
            
            // With maxHealth 100 and health 47, each heart spans 20: hearts 0 and 1 are full,
            // heart 2 holds 7 of 20, and hearts 3 and 4 are empty.
            if (currentHealth <= heartMinHealth)
            {
                // Empty heart (no health in this heart segment)
                heartImages[i].sprite = heartSprites[0];
            }
            else if (currentHealth >= heartMaxHealth)
            {
                // Full heart
                heartImages[i].sprite = heartSprites[4];
            }
            else
            {
                // Partial heart - calculate which partial state
                float healthInHeart = currentHealth - heartMinHealth;
                float heartFillPercentage = healthInHeart / healthPerHeart;
                int spriteIndex = Mathf.FloorToInt(heartFillPercentage * 4f);
                // The lower bound of 1 keeps a barely filled heart from showing the empty sprite:
                // 7 of 20 gives 0.35 × 4 = 1.4, floored to sprite 1, and 0.5 of 20 floors to 0 but
                // still shows 1.
                spriteIndex = Mathf.Clamp(spriteIndex, 1, 4);
                heartImages[i].sprite = heartSprites[spriteIndex];
            }
        }
    }
    
    void Update()
    {
        // Update display in real-time if needed
        if (Application.isEditor)
        {
            UpdateHealthDisplay();
        }
    }
    
    // Method to get current health percentage (0-100)
    public float GetHealthPercentage()
    {
        return (currentHealth / maxHealth) * 100f;
    }
    
    // Method to check if player is alive
    public bool IsAlive()
    {
        return currentHealth > 0;
    }
    
    // Method to check if player has max health
    public bool IsFullHealth()
    {
        return currentHealth >= maxHealth;
    }
}

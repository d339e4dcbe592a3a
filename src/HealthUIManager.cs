/*
 * Maps a 0–100 health percentage onto the Heart sprites in h. Each heart covers a 20-point band,
 * and index 0 holds the top band (80–100), so hearts empty from index 0 upward.
 */
using UnityEngine;

public class HealthUIManager : MonoBehaviour
{
    public Heart[] h;
    public int hearts;
    public int cPerH;
    
    private void Start()
    {
    }
    
    public void UpdateHealthDisplay(int healthPercentage)
    {
        healthPercentage = Mathf.Clamp(healthPercentage, 0, 100);
        
        for (int i = 0; i < h.Length; i++)
        {
            // Example at 73%: heart 0 (100/80) shows sprite 4; heart 1 (80/60) gets 13 points, so
            // 4 - 13/5 = 2; heart 2 onward shows sprite 0.
            int heartThreshold = 100 - (i * 20);
            int nextHeartThreshold = heartThreshold - 20;
            
            if (healthPercentage >= heartThreshold)
            {
                // Full heart
                h[i].Set(0);
            }
            else if (healthPercentage <= nextHeartThreshold)
            {
                // Empty heart
                h[i].Set(4);
            }
            else
            {
                // Partial heart - calculate which fill level to use
                int healthInThisHeart = healthPercentage - nextHeartThreshold;
                // Each sprite represents 5% of the heart
                int spriteIndex = 4 - (healthInThisHeart / 5);
                spriteIndex = Mathf.Clamp(spriteIndex, 0, 4);
                h[i].Set(spriteIndex);
            }
        }
    }
    
    public void Upgrade(int healthPercentage)
    {
        UpdateHealthDisplay(healthPercentage);
    }
}

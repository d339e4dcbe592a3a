/*
 * Builds a row of five heart UI objects from a prefab under heartContainer and gives their Image
 * components to the HealthSystem as its heartImages array. CreateHeartUI first removes every
 * existing child of the container, then instantiates, names and lays out the new hearts; it can be
 * run from the component's context menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthUISetup : MonoBehaviour
{
    [Header("Auto Setup")]
    public Transform heartContainer;
    public GameObject heartPrefab;
    public HealthSystem healthSystem;
    
    [Header("Manual Setup")]
    public Vector2 heartSize = new Vector2(50, 50);
    public float heartSpacing = 10f;
    
    [ContextMenu("Create Heart UI")]
    public void CreateHeartUI()
    {
        // If any reference is missing, the call does nothing and existing hearts are left in
        // place.
        if (heartContainer == null || heartPrefab == null || healthSystem == null)
        {
            return;
        }
        
        // Clear existing hearts
        ClearExistingHearts();
        
        Image[] heartImages = new Image[5];
        
        // Create 5 heart GameObjects
        for (int i = 0; i < 5; i++)
        {
            GameObject heartObj = Instantiate(heartPrefab, heartContainer);
            heartObj.name = $"Heart_{i}";
            
            RectTransform rectTransform = heartObj.GetComponent<RectTransform>();
            Image heartImage = heartObj.GetComponent<Image>();
            
            if (rectTransform != null)
            {
                // Position hearts horizontally
                rectTransform.sizeDelta = heartSize;
                // Hearts sit side by side from the left: with size 50 and spacing 10, their x
                // positions are 0, 60, 120, 180 and 240.
                rectTransform.anchoredPosition = new Vector2(i * (heartSize.x + heartSpacing), 0);
            }
            
            if (heartImage != null)
            {
                heartImages[i] = heartImage;
            }
        }
        
        // Assign to health system
        healthSystem.heartImages = heartImages;

    }
    
    private void ClearExistingHearts()
    {
        if (heartContainer == null) return;
        
        for (int i = heartContainer.childCount - 1; i >= 0; i--)
        {
            // Counting down keeps child indices valid while DestroyImmediate removes children
            // outside play mode, where Destroy cannot be used.
            if (Application.isPlaying)
            {
                Destroy(heartContainer.GetChild(i).gameObject);
            }
            else
            {
                DestroyImmediate(heartContainer.GetChild(i).gameObject);
            }
        }
    }
}

/*
 * Debug harness for a HealthSystem. Update polls three keys that damage, heal or set health, and
 * OnGUI draws the current health readout, the key bindings and a button that runs a timed sequence
 * of SetHealth calls. Both per-frame methods return early while healthSystem is unassigned.
 */
using UnityEngine;

public class HealthTester : MonoBehaviour
{
    [Header("Test Controls")]
    public KeyCode damageKey = KeyCode.Q;
    public KeyCode healKey = KeyCode.E;
    public KeyCode setHealthKey = KeyCode.R;
    
    [Header("Test Values")]
    public float damageAmount = 5f;
    public float healAmount = 5f;
    [Range(0, 100)]
    public float testHealthValue = 85f;
    
    public HealthSystem healthSystem;
    
    private void Update()
    {
        if (healthSystem == null) return;
        
        // Test damage
        if (Input.GetKeyDown(damageKey))
        {
            // GetKeyDown is true only on the frame the key goes down, so holding the key applies
            // damageAmount once per press.
            healthSystem.TakeDamage(damageAmount);
        }
        
        // Test healing
        if (Input.GetKeyDown(healKey))
        {
            healthSystem.Heal(healAmount);
        }
        
        // Test set health
        if (Input.GetKeyDown(setHealthKey))
        {
            healthSystem.SetHealth(testHealthValue);
        }
    }
    
    private void OnGUI()
    {
        if (healthSystem == null) return;
        
        // BeginArea must be matched by the EndArea at the end of the method; all labels and the
        // button are laid out inside this 300 by 200 rectangle at the top-left.
        GUILayout.BeginArea(new Rect(10, 10, 300, 200));
        
        GUILayout.Label($"Current Health: {healthSystem.currentHealth:F1}");
        GUILayout.Label($"Health %: {healthSystem.GetHealthPercentage():F1}%");
        GUILayout.Label($"Is Alive: {healthSystem.IsAlive()}");
        GUILayout.Label($"Is Full Health: {healthSystem.IsFullHealth()}");
        
        GUILayout.Space(10);
        GUILayout.Label("Controls:");
        GUILayout.Label($"{damageKey} - Take {damageAmount} damage");
        GUILayout.Label($"{healKey} - Heal {healAmount}");
        GUILayout.Label($"{setHealthKey} - Set health to {testHealthValue}");
        
        GUILayout.Space(10);
        if (GUILayout.Button("Test Examples"))
        {
            TestExamples();
        }
        
        GUILayout.EndArea();
    }
    
    private void TestExamples()
    {
        healthSystem.SetHealth(85f);
        // Invoke finds methods by their name string, so renaming TestExample2 or TestExample3
        // stops these calls without a compile error.
        Invoke("TestExample2", 2f); // Will be 60 after delay
        Invoke("TestExample3", 4f); // Will be 35 after delay
    }
    
    private void TestExample2()
    {
        healthSystem.SetHealth(60f);
    }
    
    private void TestExample3()
    {
        healthSystem.SetHealth(35f);
    }
}

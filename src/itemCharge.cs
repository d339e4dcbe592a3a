/*
 * Runs up to three ability slots, each with a cooldown shown as a slider and a background colour,
 * and sets the global time scale every frame from the orb slowdown and the saved "gamespeed".
 * Slots 1 and 2 appear and count down only when the matching PlayerMovement flag is set. Every
 * per-slot array is indexed by slot and must be at least keyInputs.Length long, and sl needs three
 * entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class itemCharge : MonoBehaviour
{
    public Slider[] itemSlider;
    public string[] keyInputs;
    public GameObject[] sl;

    public Image[] backgroundColour;
    public Color[] colours;
    public float[] cooldown;
    public float[] cooldownCount;
    public PlayerMovement pm;

    [Header("Settings")]
    public float dialationBase;
    public float dialationMult;
    public float dialationTimer;

    public void ActivateAbility(int item)
    {
        if (item == 0) //Dash
        {
            pm.DashSlash();
        }
        else if (item == 2) //Dialation Orb
        {
            dialationMult = .25f;
            dialationTimer = 2;
        }
        else if (item == 1) //Whirlwind
        {
            pm.WhirlWind();
        }
    }
    private void Update()
    {
        // Time.deltaTime is scaled by this value, so the orb's 2-second timer at 0.25 lasts about
        // 8 real seconds at game speed 1; a new activation takes effect on the next frame.
        Time.timeScale = dialationMult * PlayerPrefs.GetFloat("gamespeed", 1);
        dialationTimer -= Time.deltaTime;
        
        if (dialationTimer <= 0)
        {
            dialationMult = 1;
        }


        for (int item = 0; item < keyInputs.Length; item++)
        {

            bool ShowIcon = true;
            if (item > 0)
            {
                if (item == 1)
                {
                    if (!pm.whirlWindAbility)
                    {

                        sl[1].SetActive(false);
                        ShowIcon = false;
                    }
                    else
                    {
                        sl[1].SetActive(true);
                    }
                }
                if (item == 2)
                {
                    if (!pm.timeDialationOrbAbility)
                    {
                        sl[2].SetActive(false);
                        ShowIcon = false;
                    }
                    else
                    {
                        sl[2].SetActive(true);
                    }
                }
            }
            
            
            
            if (ShowIcon)
            {
            
                // A multiplier of 0.5 makes cooldowns run out twice as fast, and a lower time
                // scale slows them.
                cooldownCount[item] -= Time.deltaTime/pm.movementAbilityCooldownMult;

                if (cooldownCount[item] <= 0)
                {
                    backgroundColour[item].color = colours[0];
                    // Holding the key fires the ability again as soon as the cooldown ends.
                    if (Input.GetKey(keyInputs[item]))
                    {
                        cooldownCount[item] = cooldown[item];
                        ActivateAbility(item);
                    }
                }
                else
                {
                    backgroundColour[item].color = colours[1];
                }

                // The slider shows readiness: a cooldown of 4 with 1 left gives 0.75.
                itemSlider[item].value = 1 - Mathf.Clamp(cooldownCount[item] / cooldown[item], 0, 1);
            }
            
        }
    }

}

/*
 * Returns to MenuScene when the player's health reaches zero, when L is pressed, or three seconds
 * after a boss is defeated, and fades the screen veil out at the start of play.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameOverManager : MonoBehaviour {
    public LeaderboardManager lm;
    public PlayerMovement pm;
    public Timekeeper tk;
    public bool invincibility;
    public bool doNotUpload;
    public UnityEngine.UI.Image uiVeil;
    public float veilSpeed;
    [Header("FastQuit")]
    public bool quitting; public float quittingTimer;
    public void Start(){

        
    }
    void Update(){

        
        if(pm.currentHealth<=0){
            // Destroying this component stops Update from starting the scene load again on later
            // frames.
            Leave();Destroy(this);
        }
        
        if(!quitting && uiVeil.color.a>=0){
            
            uiVeil.color = new Color(0,0,0,uiVeil.color.a-Time.deltaTime*veilSpeed);
            }
        ResetCheck();
        
        
    }
    
    public void FinalBossDefeated() {
        
        PlayerPrefs.SetInt("Hell", 0);
        // The time is sent as hundredths, e.g. a timekeep of 123.456 uploads as 12345.
        lm.Upload(PlayerPrefs.GetString("PlayerName"), (int)(tk.timekeep*100f));
        Invoke("Leave",3);
    }
    void Leave(){
        
        SceneManager.LoadSceneAsync("MenuScene");
    }
    
    public void EnidBossDefeated() {
        PlayerPrefs.SetInt("Hell", 1);
        float timekeep = (tk.timekeep*100f);
        Invoke("Leave",3);
    }
    public void ResetCheck(){
        if(Input.GetKeyDown("l")){
            Leave();Destroy(this);
        }
        if(!Input.GetKey("l") && quitting==true){
            quitting = false;
            quittingTimer=2;return;
        }
    }
    
}

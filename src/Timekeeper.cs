using UnityEngine;
using TMPro;

/// <summary>
/// Run timer that advances by frame time divided by the stored game speed and shows it as text.
/// </summary>
public class Timekeeper : MonoBehaviour
{
    [Header("Time Tracking")]
    public float timekeep;
    
    [Header("UI Display")]
    public TextMeshProUGUI timeDisplayText;
    
    [Header("Formatting Options")]
    public bool showMicroseconds = true;
    public bool leadingZeros = true;
    
    void Update()
    {
        // Divides by the saved "gamespeed" preference, normal speed 1 when unset; e.g. a speed of 2
        // makes the timer advance half as fast as real time.
        timekeep += Time.deltaTime / PlayerPrefs.GetFloat("gamespeed", 1);
        UpdateTimeDisplay();
    }
    
    void UpdateTimeDisplay()
    {
        if (timeDisplayText == null)
        {
            return;
        }
        
        // Calculate time components
        int totalSeconds = (int)timekeep;
        int hours = totalSeconds / 3600;
        int minutes = (totalSeconds % 3600) / 60;
        int seconds = totalSeconds % 60;
        // Hundredths of a second: 12.347 s gives 34.
        int hundredths = (int)((timekeep - totalSeconds) * 100); // Get 2 decimal places
            
        // Format based on settings
        string timeString = "";
        
        // The hours field appears only from 3600 s on, so the text switches from mm:ss to hh:mm:ss
        // at one hour.
        if (hours > 0)
        {
            if (leadingZeros)
            {
                timeString = string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
            }
            else
            {
                timeString = string.Format("{0}:{1:D2}:{2:D2}", hours, minutes, seconds);
            }
        }
        else
        {
            if (leadingZeros)
            {
                timeString = string.Format("{0:D2}:{1:D2}", minutes, seconds);
            }
            else
            {
                timeString = string.Format("{0}:{1:D2}", minutes, seconds);
            }
        }
        
        if (showMicroseconds)
        {
            timeString += string.Format(".{0:D2}", hundredths);
        }
        
        timeDisplayText.text = timeString;
    }
    
    // Method to get formatted time string
    public string GetFormattedTime()
    {
        // Always zero-padded and always includes hundredths, regardless of the leadingZeros and
        // showMicroseconds settings, e.g. 3725.5 s gives 01:02:05.50.
        int totalSeconds = (int)timekeep;
        int hours = totalSeconds / 3600;
        int minutes = (totalSeconds % 3600) / 60;
        int seconds = totalSeconds % 60;
        int hundredths = (int)((timekeep - totalSeconds) * 100);
        
        if (hours > 0)
        {
            return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D2}", hours, minutes, seconds, hundredths);
        }
        else
        {
            return string.Format("{0:D2}:{1:D2}.{2:D2}", minutes, seconds, hundredths);
        }
    }
    
    // Method to reset timer
    public void ResetTimer()
    {
        timekeep = 0f;
        UpdateTimeDisplay();
    }
    
    // Method to get time in seconds only
    public float GetTimeInSeconds()
    {
        return timekeep;
    }
    
    // Method to get time in minutes only
    public float GetTimeInMinutes()
    {
        return timekeep / 60f;
    }
    
    // Method to get time in hours only
    public float GetTimeInHours()
    {
        return timekeep / 3600f;
    }
}

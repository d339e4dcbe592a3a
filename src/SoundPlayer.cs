/*
 * Plays the clip on a new unparented GameObject at this object's position, with volume multiplied
 * by the settings' effects volume, so the sound outlives this object. The temporary object is
 * destroyed one second after timeOfLife; with timeOfLife 3 that is four seconds, which cuts off
 * longer clips.
 */
using UnityEngine;

public class SoundPlayer : MonoBehaviour
{
    [Header("Data")]
    public SettingsManager sm;
    public AudioClip player;
    public float timeOfLife = 3;
    public float volume = 1;
    public float pitch = 1;

    public void Play()
    {
        GameObject soundObject = new GameObject()
        {
            transform =
            {
                position = transform.position,
                rotation = transform.rotation
            },
            name = "PlaySound"
        };
        AudioSource source = soundObject.AddComponent<AudioSource>();
        source.clip = player;
        // Scaled by the audio setting; sm must be assigned or this throws.
        source.volume = volume*sm.GetAudioVolume();
        Debug.Log("Speed: " + Time.timeScale);
        source.pitch = pitch;
        source.Play();
        Destroy(soundObject, timeOfLife + 1);
    }
}

/*
 * Fades an AudioSource toward a target volume every frame. While pause is set, the target is zero,
 * and playback pauses once the volume is nearly silent. Otherwise playback resumes and the target
 * is defaultVolume scaled by the music or sound volume from sm. Volume moves by fadeTime per
 * second, so with fadeTime 1 a source goes from 0.5 to silent in half a second.
 */
using UnityEngine;
using TMPro;
using static UnityEngine.GraphicsBuffer;

public class AudioPlayer : MonoBehaviour
{
    [Header("Data")]
    public SettingsManager sm;
    public AudioSource player;
    public float defaultVolume = 0.5f;
    public float defaultSpeed = 1;
    public float fadeTime = 1;
    public bool playOnAwake = false;
    public bool music = false;
    [Header("Settings")]
    public float targetVolume = 1;
    public bool pause = true;

    void Start()
    {
        if (playOnAwake)
        {
            player.Play();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (pause == true)
        {
            targetVolume = 0;
            if (player.volume <= 0.01f && player.isPlaying == true)
            {
                player.Pause();
            }
        }
        else
        {
            if (player.isPlaying == false)
            {
                player.Play();
            }
            if (music)
            {
                targetVolume = defaultVolume * sm.GetMusicVolume();
            }
            else
            {
                targetVolume = defaultVolume * sm.GetAudioVolume();
            }
        }

        // The 0.01 dead band on both sides keeps the volume from stepping back and forth across
        // the target.
        if (player.volume > targetVolume + 0.01f)
        {
            player.volume -= Time.deltaTime * fadeTime;
        }
        else if (player.volume < targetVolume - 0.01f)
        {
            player.volume += Time.deltaTime * fadeTime;
        }
    }
}

/*
 * Keeps music volume, effects volume and player name in step between UI controls, audio mixers and
 * PlayerPrefs. Start loads the stored values and applies them to the mixers, then fills the
 * controls and subscribes to their events. Each later change, whether from the UI or from the
 * public setters, is applied and then all three values are saved together. Linear values in 0 to 1
 * are converted to decibels before they reach a mixer, and OnDestroy removes the subscriptions
 * made in Start.
 */
using System;
using System.Xml.Serialization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;

public class SettingsManager : MonoBehaviour
{

    [Header("UI References")]
    [SerializeField] private Slider musicVolumeSlider;
    [SerializeField] private Slider audioVolumeSlider;
    [SerializeField] private TMP_InputField playerNameInputField;

    [Header("Audio References")]
    [SerializeField] private AudioMixerGroup musicMixerGroup;
    [SerializeField] private AudioMixerGroup sfxMixerGroup;

    /// <summary>
    /// Used both as the PlayerPrefs key and as the exposed music mixer parameter name.
    /// </summary>
    private const string MUSIC_VOLUME_KEY = "MusicVolume";
    /// <summary>
    /// PlayerPrefs key only; the effects mixer parameter is named SFXVolume instead.
    /// </summary>
    private const string AUDIO_VOLUME_KEY = "AudioVolume";
    private const string PLAYER_NAME_KEY = "PlayerName";
    private const float DEFAULT_VOLUME = 0.8f;
    private const string DEFAULT_PLAYER_NAME = "";

    private float musicVolume;
    private float audioVolume;
    private string playerName;

    private void Start()
    {
        // Loading must come before InitializeSliders so the controls show the stored values.
        LoadSettings();
        InitializeSliders();
    }

    private void InitializeSliders()
    {
        if (musicVolumeSlider != null)
        {
            // The value is assigned before the listener is added, so filling the slider does not
            // fire a save.
            musicVolumeSlider.value = musicVolume;
            musicVolumeSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
        }

        if (audioVolumeSlider != null)
        {
            audioVolumeSlider.value = audioVolume;
            audioVolumeSlider.onValueChanged.AddListener(OnAudioVolumeChanged);
        }

        if (playerNameInputField != null)
        {
            playerNameInputField.text = playerName;
            playerNameInputField.onEndEdit.AddListener(OnPlayerNameChanged);
            // Each keystroke updates playerName without saving; the save happens on end of edit.
            playerNameInputField.onValueChanged.AddListener(OnPlayerNameInputChanged);
        }
    }

    public void OnMusicVolumeChanged(float value)
    {
        musicVolume = value;
        SetMusicVolume(value);
        SaveSettings();
    }

    public void OnAudioVolumeChanged(float value)
    {
        audioVolume = value;
        SetAudioVolume(value);
        SaveSettings();
    }

    public void OnPlayerNameChanged(string value)
    {
        playerName = ValidatePlayerName(value);
        SaveSettings();
        Debug.Log("Player name changed to: " + playerName);
    }

    public void OnPlayerNameInputChanged(string value)
    {
        // Real-time validation for immediate feedback
        playerName = ValidatePlayerName(value);
    }

    private string ValidatePlayerName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return DEFAULT_PLAYER_NAME;
        }

        // Trim whitespace and limit length
        name = name.Trim();
        // Whitespace is trimmed before the length check, so a 25-character name keeps its first 20
        // characters.
        if (name.Length > 20)
        {
            name = name.Substring(0, 20);
        }

        if (string.IsNullOrEmpty(name))
        {
            return DEFAULT_PLAYER_NAME;
        }

        return name;
    }

    private void SetMusicVolume(float volume)
    {
        if (musicMixerGroup != null)
        {
            // Convert linear volume to decibels (logarithmic)
            // Prevent log10(0) which would result in -Infinity
            float volumeToSet = volume > 0 ? Mathf.Log10(volume) * 20 : -80f;
            musicMixerGroup.audioMixer.SetFloat(MUSIC_VOLUME_KEY, volumeToSet);
        }
        else
        {
            // Fallback: Direct audio listener volume control
            AudioListener.volume = volume;
        }
    }

    private void SetAudioVolume(float volume)
    {
        // With no effects group, the effects volume is stored but not applied anywhere here.
        if (sfxMixerGroup != null)
        {
            // Convert linear volume to decibels (logarithmic)
            float volumeToSet = volume > 0 ? Mathf.Log10(volume) * 20 : -80f;
            sfxMixerGroup.audioMixer.SetFloat("SFXVolume", volumeToSet);
        }
    }

    public void LoadSettings()
    {
        // Load music volume
        musicVolume = PlayerPrefs.GetFloat(MUSIC_VOLUME_KEY, DEFAULT_VOLUME);

        // Load audio volume
        audioVolume = PlayerPrefs.GetFloat(AUDIO_VOLUME_KEY, DEFAULT_VOLUME);

        // Load player name
        playerName = PlayerPrefs.GetString(PLAYER_NAME_KEY, DEFAULT_PLAYER_NAME);

        // Apply loaded settings
        SetMusicVolume(musicVolume);
        SetAudioVolume(audioVolume);

        Debug.Log("Settings loaded - Player name: " + playerName);
    }

    public void SaveSettings()
    {
        // All three values are written on every call, so each slider movement rewrites the whole
        // set.
        PlayerPrefs.SetFloat(MUSIC_VOLUME_KEY, musicVolume);
        PlayerPrefs.SetFloat(AUDIO_VOLUME_KEY, audioVolume);
        PlayerPrefs.SetString(PLAYER_NAME_KEY, playerName);
        PlayerPrefs.Save();

        Debug.Log("Settings saved - Player name: " + playerName);
    }

    public void ResetToDefaults()
    {
        musicVolume = DEFAULT_VOLUME;
        audioVolume = DEFAULT_VOLUME;
        playerName = DEFAULT_PLAYER_NAME;

        if (musicVolumeSlider != null)
        {
            // Once Start has subscribed, changing a slider value fires its listener, which applies
            // and saves again before SaveSettings below runs.
            musicVolumeSlider.value = musicVolume;
        }

        if (audioVolumeSlider != null)
        {
            audioVolumeSlider.value = audioVolume;
        }

        if (playerNameInputField != null)
        {
            playerNameInputField.text = playerName;
        }

        SetMusicVolume(musicVolume);
        SetAudioVolume(audioVolume);
        SaveSettings();

        Debug.Log("Settings reset to defaults");
    }

   
    
    public float GetMusicVolume()
    {
        return musicVolume;
    }

    public float GetAudioVolume()
    {
        return audioVolume;
    }

    public string GetPlayerName()
    {
        return playerName;
    }

    public void SetMusicVolumeDirectly(float volume)
    {
        // Clamped to 0 to 1, unlike values coming through the slider listener.
        musicVolume = Mathf.Clamp01(volume);
        SetMusicVolume(musicVolume);

        if (musicVolumeSlider != null)
        {
            musicVolumeSlider.value = musicVolume;
        }

        SaveSettings();
    }

    public void SetAudioVolumeDirectly(float volume)
    {
        audioVolume = Mathf.Clamp01(volume);
        SetAudioVolume(audioVolume);

        if (audioVolumeSlider != null)
        {
            audioVolumeSlider.value = audioVolume;
        }

        SaveSettings();
    }

    public void SetPlayerName(string name)
    {
        playerName = ValidatePlayerName(name);

        if (playerNameInputField != null)
        {
            playerNameInputField.text = playerName;
        }

        SaveSettings();
        Debug.Log("Player name set to: " + playerName);
    }

    private void OnDestroy()
    {
        // Remove listeners to prevent memory leaks
        if (musicVolumeSlider != null)
        {
            musicVolumeSlider.onValueChanged.RemoveListener(OnMusicVolumeChanged);
        }

        if (audioVolumeSlider != null)
        {
            audioVolumeSlider.onValueChanged.RemoveListener(OnAudioVolumeChanged);
        }

        if (playerNameInputField != null)
        {
            playerNameInputField.onEndEdit.RemoveListener(OnPlayerNameChanged);
            playerNameInputField.onValueChanged.RemoveListener(OnPlayerNameInputChanged);
        }
    }
}

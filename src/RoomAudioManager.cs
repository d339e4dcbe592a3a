using UnityEngine;

/// <summary>
/// Manages different background audio tracks for rooms and special areas.
/// This system is designed to be lightweight and universal for any room type.
/// </summary>
public class RoomAudioManager : MonoBehaviour
{
    /// <summary>
    /// Switches music by pausing every track except one. All volume control goes through each
    /// AudioPlayer's targetVolume and pause.
    /// </summary>
    [Header("Audio Players")]
    public AudioPlayer[] floorAudio;        // Normal room audio (array)
    public AudioPlayer shopAudio;           // Shop room audio (single)
    public AudioPlayer itemAudio;           // Item room audio (single) - for item pickup areas
    public AudioPlayer bossAudio;           // Boss room audio (single)
    public AudioPlayer specialAudio;        // For challenges, secret rooms, etc.
    
    /// <summary>
    /// Represents the different types of audio that can be played.
    /// </summary>
    public enum AudioType
    {
        None,       // No audio playing
        Floor,      // Regular floor/room audio (array based)
        Shop,       // Shop room audio (single track)
        Item,       // Item room audio (single track)
        Boss,       // Boss room audio (single track)
        Special     // Special areas that need different audio
    }

    [Header("State Tracking")]
    public AudioType currentAudioType = AudioType.None;
    /// <summary>
    /// -1 means no floor track is active. Every non-floor switch resets it to -1, so a later
    /// PlayFloorAudio call never returns early by mistake.
    /// </summary>
    private int currentFloorIndex = -1;     // Track which floor audio is playing
    
    void Start()
    {
        // Must run before the first play so every track starts paused and silent. PlayFloorAudio
        // then unpauses exactly one.
        InitializeAudioPlayers();
        // Index 1 needs at least two floorAudio entries. With fewer, nothing plays, yet the state
        // still records Floor/1, so repeat calls for 1 return early.
        PlayFloorAudio(1); // Start with the audio of floor index 1 playing
    }
    
    /// <summary>
    /// Initializes all audio players with muted levels set to completely off by default.
    /// </summary>
    private void InitializeAudioPlayers()
    {
        // Set initial volumes to 0 and prevent them from playing automatically
        foreach (var source in floorAudio)
        {
            // Zeroing both targetVolume and the AudioSource volume makes the track start silent at
            // once instead of at its inspector volume. Floor entries are not null-checked, so
            // every array element must be assigned.
            source.targetVolume = 0f;  // Start at 0 volume
            source.pause = true;       // Make sure it doesn't start playing automatically
            source.player.volume = 0f; // Also set the actual player volume
        }
        
        // Single tracks are optional, and a null one is skipped here and everywhere else.
        if (shopAudio != null)
        {
            shopAudio.targetVolume = 0f;  // Start at 0 volume
            shopAudio.pause = true;       // Make sure it doesn't start playing automatically
            shopAudio.player.volume = 0f; // Also set the actual player volume
        }
        
        if (itemAudio != null)
        {
            itemAudio.targetVolume = 0f;  // Start at 0 volume
            itemAudio.pause = true;       // Make sure it doesn't start playing automatically
            itemAudio.player.volume = 0f; // Also set the actual player volume
        }
        
        if (bossAudio != null)
        {
            bossAudio.targetVolume = 0f;  // Start at 0 volume
            bossAudio.pause = true;       // Make sure it doesn't start playing automatically
            bossAudio.player.volume = 0f; // Also set the actual player volume
        }
        
        if (specialAudio != null)
        {
            specialAudio.targetVolume = 0f;  // Start at 0 volume
            specialAudio.pause = true;       // Make sure it doesn't start playing automatically
            specialAudio.player.volume = 0f; // Also set the actual player volume
        }
    }
    
    /// <summary>
    /// Plays audio for a specific floor.
    /// </summary>
    /// <param name="floor">Floor index to play audio for</param>
    public void PlayFloorAudio(int floor)
    {
        // Skip if this floor audio is already playing
        if (currentAudioType == AudioType.Floor && currentFloorIndex == floor)
        {
            // Room.Update calls this every frame while the player is near. Returning here leaves
            // the playing track untouched.
            return;
        }
        
        // Stop all audio except for this floor
        StopAllAudioExcept(AudioType.Floor, floor);
        
        // Unpause the selected floor audio
        for (int i = 0; i < floorAudio.Length; i++)
        {
            // An index outside the array unpauses nothing, leaving silence while the state still
            // says Floor.
            if (floor == i)
            {
                floorAudio[i].pause = false;
            }
            else
            {
                floorAudio[i].pause = true;
            }
        }
        
        currentAudioType = AudioType.Floor;
        currentFloorIndex = floor;
    }
    
    /// <summary>
    /// Plays the shop room audio.
    /// </summary>
    public void PlayShopAudio()
    {
        // Called every frame from Room.SelectAudio while in range. The early return stops the
        // track from being paused and unpaused repeatedly.
        if (currentAudioType == AudioType.Shop)
        {
            return; // Already playing shop audio
        }
        
        Debug.Log("RoomAudioManager: Starting shop audio playback");
        
        // Stop all audio except shop
        StopAllAudioExcept(AudioType.Shop);
        
        // Unpause the shop audio
        if (shopAudio != null)
        {
            shopAudio.pause = false;
            Debug.Log($"RoomAudioManager: Shop audio unpaused, defaultVolume={shopAudio.defaultVolume}");
        }
        else
        {
            Debug.LogError("RoomAudioManager: shopAudio is null!");
        }
        
        currentAudioType = AudioType.Shop;
        currentFloorIndex = -1;
    }
    
    /// <summary>
    /// Plays the item room audio.
    /// </summary>
    public void playItemAudio()
    {
        if (currentAudioType == AudioType.Item)
        {
            return; // Already playing item audio
        }
        
        Debug.Log("RoomAudioManager: Starting item audio playback");
        
        // Stop all audio except item
        StopAllAudioExcept(AudioType.Item);
        
        // Unpause the item audio
        if (itemAudio != null)
        {
            itemAudio.pause = false;
            Debug.Log($"RoomAudioManager: Item audio unpaused, defaultVolume={itemAudio.defaultVolume}");
        }
        else
        {
            Debug.LogError("RoomAudioManager: itemAudio is null!");
        }
        
        currentAudioType = AudioType.Item;
        currentFloorIndex = -1;
    }
    
    /// <summary>
    /// Plays the boss room audio.
    /// </summary>
    public void PlayBossAudio()
    {
        // If bossAudio is null the state still becomes Boss, so music stays silent until another
        // type is requested.
        if (currentAudioType == AudioType.Boss)
        {
            return; // Already playing boss audio
        }
        
        // Stop all audio except boss
        StopAllAudioExcept(AudioType.Boss);
        
        // Unpause the boss audio
        if (bossAudio != null)
        {
            bossAudio.pause = false;
        }
        
        currentAudioType = AudioType.Boss;
        currentFloorIndex = -1;
    }
    
    /// <summary>
    /// Plays the special room audio.
    /// </summary>
    public void PlaySpecialAudio()
    {
        if (currentAudioType == AudioType.Special)
        {
            return; // Already playing special audio
        }
        
        // Stop all audio except special
        StopAllAudioExcept(AudioType.Special);
        
        // Unpause the special audio
        if (specialAudio != null)
        {
            specialAudio.pause = false;
        }
        
        currentAudioType = AudioType.Special;
        currentFloorIndex = -1;
    }
    
    /// <summary>
    /// Stops all audio except for the specified type and floor index.
    /// </summary>
    private void StopAllAudioExcept(AudioType exceptType, int exceptFloorIndex = -1)
    {
        // Pause all audio except the specified one
        if (exceptType != AudioType.Floor)
        {
            // exceptFloorIndex only matters for Floor. Its default of -1 matches no index, so
            // every floor track pauses.
            for (int i = 0; i < floorAudio.Length; i++)
            {
                floorAudio[i].pause = true;
            }
        }
        else
        {
            for (int i = 0; i < floorAudio.Length; i++)
            {
                // Leaves the chosen floor track's pause flag as it was; the caller unpauses it.
                if (i != exceptFloorIndex)
                {
                    floorAudio[i].pause = true;
                }
            }
        }
        
        // Pause the single audio types unless they're the exception
        if (exceptType != AudioType.Shop && shopAudio != null)
        {
            shopAudio.pause = true;
        }
        
        if (exceptType != AudioType.Item && itemAudio != null)
        {
            itemAudio.pause = true;
        }
        
        if (exceptType != AudioType.Boss && bossAudio != null)
        {
            bossAudio.pause = true;
        }
        
        if (exceptType != AudioType.Special && specialAudio != null)
        {
            specialAudio.pause = true;
        }
    }
    
    /// <summary>
    /// Immediately stops all audio in the manager.
    /// </summary>
    private void StopAllAudio()
    {
        // Pause for floor audio
        for (int i = 0; i < floorAudio.Length; i++)
        {
            floorAudio[i].pause = true;
        }
        
        // Pause for special audio
        StopSpecialAudio();
        
        // Resetting the state lets the next Play call of any type proceed, including the same type
        // as before.
        currentAudioType = AudioType.None;
        currentFloorIndex = -1;
    }
    
    /// <summary>
    /// Stops all special audio, keeping normal audio playing.
    /// </summary>
    private void StopSpecialAudio()
    {
        // Pause for shop audio
        if (shopAudio != null)
        {
            // This covers all four single tracks, not only specialAudio.
            shopAudio.pause = true;
        }
        
        // Pause for item audio
        if (itemAudio != null)
        {
            itemAudio.pause = true;
        }
        
        // Pause for boss audio
        if (bossAudio != null)
        {
            bossAudio.pause = true;
        }
        
        // Pause for special audio
        if (specialAudio != null)
        {
            specialAudio.pause = true;
        }
    }
}

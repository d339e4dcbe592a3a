using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

/// <summary>
/// One dungeon room. Each frame, the player's distance drives door locking, enemy spawning, the
/// camera confiner, the map marker and the music.
/// </summary>
public class Room : MonoBehaviour
{
    public int roomType; //0 is normal room. 1 is mini hall room. 2 is big hall room. 3 is shop. 4 is boss. 5 is item
    public Sprite[] roomSpriteList;
    public bool isBoss;
    public Vector3Int tileRoom;
    [Header("Inherited Data")]
    public List<string> directions = new List<string>();
    
    [Header("Room Audio Settings")]
    public bool enableBossAudio = false;     // If true, this room type uses boss music
    public bool enableShopAudio = false;     // If true, this room type uses shop music
    public bool enableItemAudio = false;     // If true, this room type uses item music
    public bool enableSpecialAudio = false;  // If true, this room uses special music
    /// <summary>
    /// Index into RoomAudioManager.floorAudio, used only when no other audio flag or isBoss is set.
    /// </summary>
    public int playFloorAudio = 0;
    /// <summary>
    /// Read only by IsPlayerInRange and the ShouldPlay helpers. Update's own 15-unit check decides
    /// when SelectAudio runs.
    /// </summary>
    public float audioTriggerRange = 20f;    // Range at which player can hear this room's audio

    [Header("Creation")]
    public Door[] doors; //Order is Up, Right, Down, Left
    public bool doorsClosed;
    public Collider2D roomBoundingBox;
    public Transform player;

    [Header("Enemies")]
    public bool started;
    public bool completed;
    public GameObject[] enemies;
    /// <summary>
    /// Number of enemies to spawn. Zero leaves the doors open when the room starts.
    /// </summary>
    public int enemiesCount;
    public List<GameObject> enemiesList = new List<GameObject>();
    public Transform[] enemySpawnLocation;
    private Cinemachine.CinemachineConfiner confiner;
     
    private void UpdateDoors()
    {
        for (int i = 0; i < doors.Length; i++)
        {
            // Toggles the Door component, not the GameObject. DelayedStart decides which doors
            // exist at all.
            if (doorsClosed)
            {                
                doors[i].enabled = true;
            }
            else
            {
                doors[i].enabled = false;
            }   
        }
    }
    
    public void CompletedFloor()
    {
        doorsClosed = false;
        UpdateDoors();
        completed = true;
    }
    
    private void StartRoomSequence()
    {
        started = true;
        doorsClosed = true;
        // With no enemies the doors never lock, but started still becomes true, so the sequence
        // runs only once.
        if (enemiesCount == 0)
        {
            doorsClosed = false;
        }
        UpdateDoors();
        GenerateEnemies();
    }
       
    private void GenerateEnemies()
    {        
        for(int i = 0; i < enemiesCount; i++)
        {
            // Any exception is logged and stops the remaining spawns, for example an empty enemies or
            // spawn array. A prefab without Enemy throws after being added to enemiesList, so that
            // enemy stays in the list without a parent.
            try
            {
                // Parented to the room so it moves and is destroyed with it.
                GameObject e = Instantiate(enemies[Random.Range(0, enemies.Length)], transform);
                
                e.transform.position = GetValidSpawnPosition();
                enemiesList.Add(e);
                Enemy script = e.GetComponent<Enemy>();
                script.parent = this;
                // Spreads values over [0, 1). Example: 4 enemies get 0, 0.25, 0.5 and 0.75.
                script.offcenter = (1f /enemiesCount) * i;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                break;
            }
        }
    }
    
    // Helper method to find a valid spawn position not touching Wall
    private Vector3 GetValidSpawnPosition()
    {
        // After 10 rejected candidates, an unjittered spawn point is returned without a wall
        // check.
        const int maxAttempts = 10;
        
        for (int attempt = 0; attempt < maxAttempts; attempt++)
        {
            // Get a random spawn location
            Vector3 basePosition = enemySpawnLocation[Random.Range(0, enemySpawnLocation.Length)].position;
            
            // Add a small random offset to avoid stacking enemies in the same position
            Vector3 offset = new Vector3(
                Random.Range(-1.5f, 1.5f),
                Random.Range(-1.5f, 1.5f),
                0
            );
            
            // The jitter is up to 1.5 units on each axis around the chosen spawn point.
            Vector3 candidatePosition = basePosition + offset;
            
            // Check if position is valid (using Wall tag and with smaller radius)
            if (IsPositionValid(candidatePosition))
            {
                return candidatePosition;
            }
        }
     return enemySpawnLocation[Random.Range(0, enemySpawnLocation.Length)].position;
    }
    
    // Helper method to check if a position is valid (not colliding with Wall)
    private bool IsPositionValid(Vector3 position)
    {
        // A 0.5-radius circle checked only against the "Wall" layer. Any overlap rejects the
        // candidate.
        return Physics2D.OverlapCircle(position, 0.5f, LayerMask.GetMask("Wall"))==null;
        
    }
    
    public void Exit(Vector3 dir, Vector3 location)
    {
        // Places the player 48 units from this room's centre along dir, whatever the player's
        // current position.
        GameObject.Find("Player").transform.position = (transform.position + dir * 48f);
    }

    /// <summary>
    /// Hides every door, then shows only those listed in directions. The indices follow the Up,
    /// Right, Down, Left order of doors, and the strings must match exactly in lower case.
    /// </summary>
    private void DelayedStart()
    {
        for(int i = 0; i < doors.Length; i++)
        {
            doors[i].gameObject.SetActive(false);
        }
        
        for (int i = 0; i < directions.Count; i++)
        {
            string dir = directions[i];
            if (dir == "up")
            {
                doors[0].gameObject.SetActive(true);
            }
            if (dir == "down")
            {
                doors[2].gameObject.SetActive(true);
            }
            if (dir == "left")
            {
                doors[3].gameObject.SetActive(true);
            }
            if (dir == "right")
            {
                doors[1].gameObject.SetActive(true);
            }
        }
    }
    
    void Start()
    {
        // Set up camera confiner
        confiner = GameObject.Find("Virtual Camera").GetComponent<Cinemachine.CinemachineConfiner>();
        // Invoked by method name, so renaming DelayedStart silently stops the doors from being set
        // up.
        Invoke("DelayedStart", 0.3f);
            
        player = GameObject.Find("Player").transform;
        if(roomType==11)
        {
            player.position = transform.position;
        }
    }
    
    void Update()
    {
        // Update camera bounds when the player is close
        if(Vector3.Distance(transform.position, player.position) < 15)
        {
            // The 15-unit radius here is separate from audioTriggerRange. Any room within it
            // overwrites the confiner each frame.
            confiner.m_BoundingShape2D = roomBoundingBox;
            
            // Select appropriate audio when player is near
            SelectAudio();
                
            // Enemies are active only while the player is within 15 units and are deactivated
            // every frame otherwise.
            for (int i = 0; i < enemiesList.Count; i++)
            {
                enemiesList[i].SetActive(true);
            }
            
            // Looked up by name every frame while the player is in range. The marker goes to the
            // centre of this room's tile on the map.
            RoomManager manager = GameObject.Find("RoomGeneration").GetComponent<RoomManager>();
            manager.playerIcon.position = (manager.roomMap.GetCellCenterWorld(tileRoom));
        }
        else
        {
            for (int i = 0; i < enemiesList.Count; i++)
            {
                enemiesList[i].SetActive(false);
            }
        }
        // started is set inside StartRoomSequence, so the doors lock and enemies spawn only on the
        // first approach.
        if (!started)
        {
            if(Vector3.Distance(transform.position,player.position) < 15)
            {
                StartRoomSequence();
            }
        }
    }
    
    /// <summary>
    /// Checks if the player is close enough to this room to hear the room's audio
    /// </summary>
    /// <returns>True if player is within audio trigger range</returns>
    public bool IsPlayerInRange()
    {
        // player is null until Start runs.
        if (player == null)
        {
            return false;
        }
        
        return Vector3.Distance(transform.position, player.position) <= audioTriggerRange;
    }
    
    /// <summary>
    /// Returns true if this room is configured to play boss audio and the player is close
    /// </summary>
    public bool ShouldPlayBossAudio()
    {
        return enableBossAudio && IsPlayerInRange();
    }
    
    /// <summary>
    /// Returns true if this room is configured to play shop audio and the player is close
    /// </summary>
    public bool ShouldPlayShopAudio()
    {
        return enableShopAudio && IsPlayerInRange();
    }
    
    /// <summary>
    /// Returns true if this room is configured to play item audio and the player is close
    /// </summary>
    public bool ShouldPlayItemAudio()
    {
        return enableItemAudio && IsPlayerInRange();
    }
    
    /// <summary>
    /// Returns true if this room is configured to play special event audio and the player is close
    /// </summary>
    public bool ShouldPlaySpecialAudio()
    {
        return enableSpecialAudio && IsPlayerInRange();
    }
    
    /// <summary>
    /// Selects and plays the appropriate audio based on room type and player proximity
    /// </summary>
    private void SelectAudio()
    {
        // Get the room audio manager from the scene
        RoomAudioManager audioManager = FindObjectOfType<RoomAudioManager>();
        
        if (audioManager == null)
        {
            Debug.LogWarning("Room: No RoomAudioManager found in scene!");
            return;
        }
        
        // Handle boss audio (highest priority)
        if (enableBossAudio || isBoss)
        {
            // Priority is boss, shop, item, special, then floor. isBoss alone is also enough for
            // boss music.
            audioManager.PlayBossAudio();
        }
        // Handle shop audio
        else if (enableShopAudio)
        {
            audioManager.PlayShopAudio();
        }
        // Handle item audio
        else if (enableItemAudio)
        {
            audioManager.playItemAudio();
        }
        // Handle special event audio
        else if (enableSpecialAudio)
        {
            audioManager.PlaySpecialAudio();
        }
        else
        {
            // Default to floor audio
            audioManager.PlayFloorAudio(playFloorAudio);
        }
    }
    
    /// <summary>
    /// Fixes audio settings for rooms that should play shop music
    /// </summary>
    [System.Obsolete("Use only for debugging room audio issues")]
    public void FixShopRoomAudio()
    {
        // This fix is independent of room type now - any room can have shop audio
        if (gameObject.name.ToLower().Contains("shop"))
        {
            // Force shop audio settings
            enableShopAudio = true;
            enableItemAudio = false;
            enableBossAudio = false;
            enableSpecialAudio = false;
            
            Debug.Log($"Fixed shop room audio for {gameObject.name}");
        }
    }
    
    /// <summary>
    /// Fixes audio settings for rooms that should play item audio
    /// </summary>
    [System.Obsolete("Use only for debugging room audio issues")]
    public void FixItemRoomAudio()
    {
        if (gameObject.name.ToLower().Contains("item"))
        {
            // Force item room audio settings
            enableItemAudio = true;
            enableShopAudio = false;
            enableBossAudio = false;
            enableSpecialAudio = false;
            
            Debug.Log($"Fixed item room audio for {gameObject.name}");
        }
    }
}

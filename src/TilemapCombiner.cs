using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Merges the tilemaps of every room object found into one target tilemap, then optionally strips
/// the source tilemaps.
/// </summary>
public class TilemapCombiner : MonoBehaviour
{
    [Header("Target Tilemap")]
    public Tilemap targetTilemap; // The tilemap to combine all room tilemaps into
    
    [Header("Combine Settings")]
    public bool combineOnGeneration = true; // Automatically combine when rooms are generated
    public bool removeSourceTilemaps = true; // Remove individual room tilemaps after combining
    public bool preserveRoomGameObjects = true; // Keep room GameObjects but remove their tilemaps
    
    [Header("Debug")]
    public bool enableDebugLogs = true;
    
    private Generation generationScript;
    
    private void Awake()
    {
        // Find the Generation script to get room information
        generationScript = GetComponent<Generation>();
        if (generationScript == null)
        {
            generationScript = FindObjectOfType<Generation>();
        }
    }
    
    private void Start()
    {
        // If no target tilemap is assigned, try to find one
        if (targetTilemap == null)
        {
            // Runs after Awake has set generationScript, so the fallback to Generation's tilemap
            // can apply.
            targetTilemap = FindTargetTilemap();
        }
    }
    
    /// <summary>
    /// Find a suitable target tilemap for combining
    /// </summary>
    /// <returns>Found tilemap or null</returns>
    private Tilemap FindTargetTilemap()
    {
        // Try to find a tilemap named "FloorTilemap"
        GameObject floorTilemapObj = GameObject.Find("FloorTilemap");
        if (floorTilemapObj != null)
        {
            Tilemap floorTilemap = floorTilemapObj.GetComponent<Tilemap>();
            if (floorTilemap != null)
            {
                return floorTilemap;
            }
        }
        
        // Try to find the main tilemap from the Generation script
        if (generationScript != null && generationScript.targetTilemap != null)
        {
            return generationScript.targetTilemap;
        }
        
        return null;
    }
    
    [ContextMenu("Combine All Room Tilemaps")]
    public void CombineAllRoomTilemaps()
    {
        if (targetTilemap == null)
        {
            return;
        }
        
        // Clear the target tilemap first
        ClearTargetTilemap();
        
        // Find all room GameObjects
        List<GameObject> roomObjects = FindAllRoomObjects();
        
        if (roomObjects.Count == 0)
        {
            return;
        }
        
        int totalTilesCombined = 0;
        int roomsProcessed = 0;
        
        // Process each room
        foreach (GameObject roomObject in roomObjects)
        {
            int tilesFromRoom = CombineRoomTilemap(roomObject);
            if (tilesFromRoom > 0)
            {
                totalTilesCombined += tilesFromRoom;
                roomsProcessed++;
            }
        }
        
        // Clean up source tilemaps if requested
        if (removeSourceTilemaps)
        {
            CleanupSourceTilemaps(roomObjects);
        }
    }
    
    /// <summary>
    /// Clear the target tilemap
    /// </summary>
    private void ClearTargetTilemap()
    {
        if (targetTilemap == null) return;
        
        BoundsInt bounds = targetTilemap.cellBounds;
        TileBase[] emptyTiles = new TileBase[bounds.size.x * bounds.size.y * bounds.size.z];
        targetTilemap.SetTilesBlock(bounds, emptyTiles);
        
        if (enableDebugLogs) Debug.Log("Target tilemap cleared");
    }
    
    /// <summary>
    /// Find all room GameObjects that have tilemaps
    /// </summary>
    /// <returns>List of room GameObjects</returns>
    private List<GameObject> FindAllRoomObjects()
    {
        List<GameObject> roomObjects = new List<GameObject>();
        
        // If we have access to the Generation script, use it
        if (generationScript != null)
        {
            // Get all child GameObjects (these should be the room prefabs)
            for (int i = 0; i < generationScript.transform.childCount; i++)
            {
                GameObject child = generationScript.transform.GetChild(i).gameObject;
                if (IsRoomObject(child))
                {
                    roomObjects.Add(child);
                }
            }
        }
        
        // Also search for objects with RoomData component or similar naming
        GameObject[] allObjects = FindObjectsOfType<GameObject>();
        foreach (GameObject obj in allObjects)
        {
            if (IsRoomObject(obj) && !roomObjects.Contains(obj))
            {
                roomObjects.Add(obj);
            }
        }
        
        if (enableDebugLogs) Debug.Log($"Found {roomObjects.Count} room objects");
        return roomObjects;
    }
    
    /// <summary>
    /// Check if a GameObject is a room object
    /// </summary>
    /// <param name="obj">GameObject to check</param>
    /// <returns>True if it's a room object</returns>
    private bool IsRoomObject(GameObject obj)
    {
        // Check for RoomData component
        if (obj.GetComponent<RoomData>() != null) return true;
        
        // Check for common room naming patterns
        if (obj.GetComponentInChildren<Tilemap>() != null && 
            obj.name.Contains("Room"))
        {
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Combine tilemap data from a room into the target tilemap
    /// </summary>
    /// <param name="roomObject">Room GameObject</param>
    /// <returns>Number of tiles combined</returns>
    private int CombineRoomTilemap(GameObject roomObject)
    {
        // Find all tilemaps in this room
        Tilemap[] roomTilemaps = roomObject.GetComponentsInChildren<Tilemap>();
        int totalTilesCombined = 0;
        
        foreach (Tilemap sourceTilemap in roomTilemaps)
        {
            // Skip the target tilemap to avoid self-copying
            if (sourceTilemap == targetTilemap) continue;
            
            totalTilesCombined += CopyTilemapToTarget(sourceTilemap, roomObject);
        }
        
        return totalTilesCombined;
    }
    
    /// <summary>
    /// Copy tiles from source tilemap to target tilemap
    /// </summary>
    /// <param name="sourceTilemap">Source tilemap</param>
    /// <param name="roomObject">Room GameObject for position offset</param>
    /// <returns>Number of tiles copied</returns>
    private int CopyTilemapToTarget(Tilemap sourceTilemap, GameObject roomObject)
    {
        if (sourceTilemap == null || targetTilemap == null) return 0;
        
        BoundsInt sourceBounds = sourceTilemap.cellBounds;
        
        // Skip empty tilemaps
        if (sourceBounds.size.x <= 0 || sourceBounds.size.y <= 0) return 0;
        
        // Get all tiles from source tilemap
        TileBase[] sourceTiles = sourceTilemap.GetTilesBlock(sourceBounds);
        
        // Calculate world position offset for this room
        Vector3 worldOffset = roomObject.transform.position;
        // Maps the room's world position through both grids. The difference turns source cell
        // coordinates into target ones. Example: offsets (0, 0) and (30, 12) move source cell (2,
        // 3) to (32, 15).
        Vector3Int gridOffset = sourceTilemap.WorldToCell(worldOffset);
        Vector3Int targetGridOffset = targetTilemap.WorldToCell(worldOffset);
        Vector3Int positionOffset = targetGridOffset - gridOffset;
        
        // Calculate target bounds
        BoundsInt targetBounds = new BoundsInt(
            sourceBounds.x + positionOffset.x,
            sourceBounds.y + positionOffset.y,
            sourceBounds.z + positionOffset.z,
            sourceBounds.size.x,
            sourceBounds.size.y,
            sourceBounds.size.z
        );
        
        // Count non-null tiles
        TileBase[] targetTiles = targetTilemap.GetTilesBlock(targetBounds);
        int tilesToCopy = 0;
        for (int i = 0; i < sourceTiles.Length; i++)
        {
            // Empty source cells take the target's tile, so the block copy below keeps what an
            // earlier room left where bounds overlap.
            if (sourceTiles[i] != null) tilesToCopy++;
            else sourceTiles[i] = targetTiles[i];
        }
        
        // Copy tiles to target tilemap
        if (tilesToCopy > 0)
        {
            targetTilemap.SetTilesBlock(targetBounds, sourceTiles);
        }
        
        return tilesToCopy;
    }
    
    /// <summary>
    /// Remove or disable source tilemaps after combining
    /// </summary>
    /// <param name="roomObjects">List of room objects to clean up</param>
    private void CleanupSourceTilemaps(List<GameObject> roomObjects)
    {
        int tilemapsRemoved = 0;
        
        foreach (GameObject roomObject in roomObjects)
        {
            Tilemap[] roomTilemaps = roomObject.GetComponentsInChildren<Tilemap>();
            // Renderers are gathered before any tilemap is destroyed. They are only used when
            // preserving GameObjects.
            TilemapRenderer[] roomRenderers = roomObject.GetComponentsInChildren<TilemapRenderer>();
            
            // Clean up the TilemapRenderers first if preserving GameObjects, since a tilemap can't
            // be removed while its renderer depends on it.
            if (preserveRoomGameObjects)
            {
                foreach (TilemapRenderer renderer in roomRenderers)
                {
                    // targetTilemap is non-null here, because CombineAllRoomTilemaps returns early
                    // when it is null.
                    if (renderer.gameObject != targetTilemap.gameObject)
                    {
                        DestroyImmediate(renderer);
                    }
                }
            }
            
            // Remove or disable tilemaps
            foreach (Tilemap tilemap in roomTilemaps)
            {
                if (tilemap == targetTilemap) continue; // Don't remove the target tilemap
                
                if (preserveRoomGameObjects)
                {
                    // Just remove the tilemap components but keep the GameObject
                    DestroyImmediate(tilemap);
                    tilemapsRemoved++;
                }
                else
                {
                    // Remove the entire GameObject
                    DestroyImmediate(tilemap.gameObject);
                    tilemapsRemoved++;
                }
            }
        }
    }
    
    /// <summary>
    /// Call this method after room generation is complete to automatically combine tilemaps
    /// </summary>
    public void OnRoomGenerationComplete()
    {
        if (combineOnGeneration)
        {
            // Small delay to ensure all room GameObjects are properly instantiated
            StartCoroutine(DelayedCombine());
        }
    }
    
    /// <summary>
    /// Delayed combine to ensure everything is properly generated
    /// </summary>
    private System.Collections.IEnumerator DelayedCombine()
    {
        // At runtime, Destroy calls made by ClearDungeon take effect at frame end. Waiting a frame
        // keeps old rooms out of the search.
        yield return null; // Wait one frame
        CombineAllRoomTilemaps();
    }
    
    /// <summary>
    /// Manual method to combine specific rooms
    /// </summary>
    /// <param name="roomObjects">Array of room objects to combine</param>
    public void CombineSpecificRooms(GameObject[] roomObjects)
    {
        if (targetTilemap == null) return;
        
        int totalTilesCombined = 0;
        
        foreach (GameObject roomObject in roomObjects)
        {
            if (roomObject == null) continue;
            
            totalTilesCombined += CombineRoomTilemap(roomObject);
        }
    }
    
    private void OnValidate()
    {
        // Only try to find target tilemap if it doesn't exist and we're not in edit mode
        if (targetTilemap == null && Application.isPlaying)
        {
            targetTilemap = FindTargetTilemap();
        }
    }
}

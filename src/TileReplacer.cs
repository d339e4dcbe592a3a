using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Copies tiles found in the source tilemap into the target tilemap, swapping each one that has a
/// mapping; unmapped and empty cells leave the target untouched.
/// </summary>
public class TileReplacer : MonoBehaviour
{
    [Header("Tilemap Settings")]
    public Tilemap sourceTilemap;   // The tilemap with the original tiles
    public Tilemap targetTilemap;   // The tilemap where tiles will be replaced
    
    [Header("Tile Replacement Mapping")]
    [SerializeField] private TileBase[] referenceTiles;  // Array of tiles to look for
    [SerializeField] private TileBase[] replacementTiles; // Array of tiles to replace with
    
    [Header("Area Settings")]
    public Vector2Int areaSize = new Vector2Int(100, 100);  // How much area to process
    public Vector2Int startPosition = Vector2Int.zero;       // Starting position (bottom-left corner)
    
    [Header("Controls")]
    public bool replaceOnStart = false;  // Auto-replace on start
    
    /// <summary>
    /// Rebuilt from the two arrays by every public operation, so runtime changes made through
    /// AddTileMapping or RemoveTileMapping last only until the next of those calls.
    /// </summary>
    private System.Collections.Generic.Dictionary<TileBase, TileBase> tileMapping;

    void Start()
    {
        InitializeTileMapping();
        if (replaceOnStart)
        {
            ReplaceTilesInArea();
        }
    }

    /// <summary>
    /// Creates the mapping dictionary from reference tiles to replacement tiles
    /// </summary>
    private void InitializeTileMapping()
    {
        tileMapping = new System.Collections.Generic.Dictionary<TileBase, TileBase>();
        
        if (referenceTiles != null && replacementTiles != null)
        {
            // Extra entries in the longer array are ignored, e.g. 5 references and 3 replacements
            // give at most 3 mappings.
            int maxIndex = Mathf.Min(referenceTiles.Length, replacementTiles.Length);
            for (int i = 0; i < maxIndex; i++)
            {
                // A pair with a null on either side is skipped rather than mapping to or from an
                // empty cell.
                if (referenceTiles[i] != null && replacementTiles[i] != null)
                {
                    // Indexer assignment means a reference tile listed twice keeps the replacement
                    // from its last position.
                    tileMapping[referenceTiles[i]] = replacementTiles[i];
                }
            }
        }
    }

    /// <summary>
    /// Main function that replaces tiles in the specified area
    /// </summary>
    [ContextMenu("Replace Tiles in Area")]
    public void ReplaceTilesInArea()
    {
        // Checked before the mapping is rebuilt, so a missing tilemap or empty array leaves the
        // target unchanged.
        if (!ValidateSettings())
        {
            return;
        }

        // Rebuilding here picks up array edits made in the inspector after Start.
        InitializeTileMapping();
        
        int tilesReplaced = 0;
        System.Collections.Generic.Dictionary<TileBase, int> replacementCounts = new System.Collections.Generic.Dictionary<TileBase, int>();

        // Iterate through the specified area
        for (int x = startPosition.x; x < startPosition.x + areaSize.x; x++)
        {
            // Only layer z = 0 is scanned; the area covers startPosition up to but not including
            // startPosition + areaSize, e.g. start (0,0) and size (100,100) visits 10,000 cells.
            for (int y = startPosition.y; y < startPosition.y + areaSize.y; y++)
            {
                // Source and target share cell coordinates, so the two tilemaps are expected to
                // sit on the same grid.
                Vector3Int tilePosition = new Vector3Int(x, y, 0);
                
                // Get the tile from source tilemap
                TileBase currentTile = sourceTilemap.GetTile(tilePosition);
                
                // Reading from the source and writing to the target means that when both are the
                // same tilemap, a replacement is never read again within the same scan.
                if (currentTile != null && tileMapping.ContainsKey(currentTile))
                {
                    TileBase replacementTile = tileMapping[currentTile];
                    
                    // Set the tile in the target tilemap
                    targetTilemap.SetTile(tilePosition, replacementTile);
                    
                    tilesReplaced++;
                    
                    // Track replacement counts for each tile type
                    if (!replacementCounts.ContainsKey(currentTile))
                    {
                        replacementCounts[currentTile] = 0;
                    }
                    replacementCounts[currentTile]++;
                }
            }
        }

        LogReplacementResults(tilesReplaced, replacementCounts);
    }

    /// <summary>
    /// Replace a specific tile at given position (useful for testing)
    /// </summary>
    [ContextMenu("Replace Specific Tile at Position")]
    public void ReplaceSingleTile(int x, int y)
    {
        // Needs parameters, so the ContextMenu entry cannot supply x and y; callers use it from
        // code.
        if (!ValidateSettings())
        {
            return;
        }

        InitializeTileMapping();
        
        Vector3Int position = new Vector3Int(x, y, 0);
        TileBase currentTile = sourceTilemap.GetTile(position);
        
        if (currentTile != null && tileMapping.ContainsKey(currentTile))
        {
            TileBase replacementTile = tileMapping[currentTile];
            targetTilemap.SetTile(position, replacementTile);
        }
    }

    /// <summary>
    /// Count how many tiles of each reference type exist in the area (for debugging)
    /// </summary>
    [ContextMenu("Count Reference Tiles in Area")]
    public void CountReferenceTilesInArea()
    {
        if (!ValidateSettings())
        {
            return;
        }

        InitializeTileMapping();
        
        // Counts only tiles that have a mapping, using the same area and z = 0 rule as
        // ReplaceTilesInArea.
        System.Collections.Generic.Dictionary<TileBase, int> tileCounts = new System.Collections.Generic.Dictionary<TileBase, int>();
        int totalTiles = 0;
        
        for (int x = startPosition.x; x < startPosition.x + areaSize.x; x++)
        {
            for (int y = startPosition.y; y < startPosition.y + areaSize.y; y++)
            {
                Vector3Int tilePosition = new Vector3Int(x, y, 0);
                TileBase currentTile = sourceTilemap.GetTile(tilePosition);
                
                if (currentTile != null && tileMapping.ContainsKey(currentTile))
                {
                    if (!tileCounts.ContainsKey(currentTile))
                    {
                        tileCounts[currentTile] = 0;
                    }
                    tileCounts[currentTile]++;
                    totalTiles++;
                }
            }
        }
        
        foreach (var pair in tileCounts)
        {
            Debug.Log($"TileReplacer: {pair.Key.name}: {pair.Value} tiles");
        }
        Debug.Log($"TileReplacer: {totalTiles} reference tiles in the area");
    }

    /// <summary>
    /// Validate tile mapping setup
    /// </summary>
    [ContextMenu("Validate Tile Mapping")]
    public void ValidateTileMapping()
    {
        if (referenceTiles == null || replacementTiles == null)
        {
            return;
        }

        int refCount = referenceTiles.Length;
        int replCount = replacementTiles.Length;

        int validMappings = 0;
        // A mapping counts as valid only when both sides at the same index are non-null, matching
        // InitializeTileMapping.
        for (int i = 0; i < Mathf.Min(referenceTiles.Length, replacementTiles.Length); i++)
        {
            if (referenceTiles[i] != null && replacementTiles[i] != null)
            {
                validMappings++;
            }
        }

        if (refCount != replCount)
        {
            Debug.LogWarning($"TileReplacer: {refCount} reference tiles but {replCount} replacement tiles; the extra ones are ignored");
        }
        Debug.Log($"TileReplacer: {validMappings} valid tile mappings");
    }

    /// <summary>
    /// Validate that all required settings are configured
    /// </summary>
    private bool ValidateSettings()
    {
        if (sourceTilemap == null)
        {
            return false;
        }
        if (targetTilemap == null)
        {
            return false;
        }
        // An empty array fails validation, even though a mapping added through AddTileMapping
        // would otherwise be usable.
        if (referenceTiles == null || referenceTiles.Length == 0)
        {
            return false;
        }
        if (replacementTiles == null || replacementTiles.Length == 0)
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Go through the results of tile replacement
    /// </summary>
    private void LogReplacementResults(int totalReplaced, System.Collections.Generic.Dictionary<TileBase, int> replacementCounts)
    {
        foreach (var pair in replacementCounts)
        {
            TileBase originalTile = pair.Key;
            // Safe lookup because every key in replacementCounts was found in tileMapping during
            // the same call.
            TileBase replacementTile = tileMapping[originalTile];
            Debug.Log($"TileReplacer: {originalTile.name} -> {replacementTile.name}: {pair.Value} tiles");
        }
        Debug.Log($"TileReplacer: replaced {totalReplaced} tiles");
    }

    /// <summary>
    /// Public method to manually add a tile mapping
    /// </summary>
    public void AddTileMapping(TileBase referenceTile, TileBase replacementTile)
    {
        if (tileMapping == null)
        {
            InitializeTileMapping();
        }
        
        // Overwrites any existing mapping for the same reference tile; a null key throws from the
        // dictionary.
        tileMapping[referenceTile] = replacementTile;
    }

    /// <summary>
    /// Public method to remove a tile mapping
    /// </summary>
    public void RemoveTileMapping(TileBase referenceTile)
    {
        if (tileMapping != null && tileMapping.ContainsKey(referenceTile))
        {
            tileMapping.Remove(referenceTile);
        }
    }

    /// <summary>
    /// Get replacement tile for a given reference tile
    /// </summary>
    public TileBase GetReplacementTile(TileBase referenceTile)
    {
        if (tileMapping != null && tileMapping.ContainsKey(referenceTile))
        {
            return tileMapping[referenceTile];
        }
        return null;
    }
}

/*
 * Swaps each cell of a tilemap that holds referenceTile for a tile picked at random from
 * replacementTiles, either across a rectangle or at a single cell. The rectangle is startPosition
 * plus areaSize on the z 0 layer, and the counting method scans the same bounds, so a count can be
 * checked before replacing. Each public method can be run from the context menu, and
 * ReplaceTilesInArea also runs on Start when replaceOnStart is set.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class FloorReplacer : MonoBehaviour
{
    [Header("Tilemap Settings")]
    public Tilemap targetTilemap;
    
    [Header("Tile Replacement")]
    public TileBase referenceTile;
    public TileBase[] replacementTiles;
    
    [Header("Area Settings")]
    public Vector2Int areaSize = new Vector2Int(100, 100);
    public Vector2Int startPosition = Vector2Int.zero;
    
    [Header("Controls")]
    public bool replaceOnStart = false;
    
    void Start()
    {
        if (replaceOnStart)
        {
            ReplaceTilesInArea();
        }
    }
    
    [ContextMenu("Replace Tiles in Area")]
    public void ReplaceTilesInArea()
    {
        if (targetTilemap == null)
        {
            return;
        }
        
        if (referenceTile == null)
        {
            return;
        }
        
        if (replacementTiles == null || replacementTiles.Length == 0)
        {
            return;
        }
        
        int replacedCount = 0;
        
        // Upper bounds are exclusive: startPosition (0,0) with areaSize (100,100) scans x and y
        // from 0 to 99, 10,000 cells; a zero or negative size scans nothing.
        for (int x = startPosition.x; x < startPosition.x + areaSize.x; x++)
        {
            for (int y = startPosition.y; y < startPosition.y + areaSize.y; y++)
            {
                Vector3Int cellPosition = new Vector3Int(x, y, 0);
                TileBase currentTile = targetTilemap.GetTile(cellPosition);
                
                // Tiles are compared by reference, so only cells holding that exact tile asset are
                // replaced.
                if (currentTile == referenceTile)
                {
                    TileBase newTile = GetRandomReplacementTile();
                    targetTilemap.SetTile(cellPosition, newTile);
                    replacedCount++;
                }
            }
        }
        

    }
    
    private TileBase GetRandomReplacementTile()
    {
        // Random.Range with int arguments excludes the maximum, so every index from 0 to Length -
        // 1 can be chosen.
        int randomIndex = Random.Range(0, replacementTiles.Length);
        return replacementTiles[randomIndex];
    }
    
    // Method to replace a single tile at specific position
    [ContextMenu("Replace Single Tile at Position")]
    public void ReplaceSingleTile(int x, int y)
    {
        if (targetTilemap == null || referenceTile == null || replacementTiles.Length == 0)
        {
            return;
        }
        
        Vector3Int cellPosition = new Vector3Int(x, y, 0);
        TileBase currentTile = targetTilemap.GetTile(cellPosition);
        
        if (currentTile == referenceTile)
        {
            TileBase newTile = GetRandomReplacementTile();
            targetTilemap.SetTile(cellPosition, newTile);
        }
    }
    
    // Method to count tiles of a specific type in the area
    [ContextMenu("Count Reference Tiles in Area")]
    public void CountReferenceTilesInArea()
    {
        if (targetTilemap == null || referenceTile == null)
        {
            return;
        }
        
        int count = 0;
        
        for (int x = startPosition.x; x < startPosition.x + areaSize.x; x++)
        {
            for (int y = startPosition.y; y < startPosition.y + areaSize.y; y++)
            {
                Vector3Int cellPosition = new Vector3Int(x, y, 0);
                TileBase currentTile = targetTilemap.GetTile(cellPosition);
                
                if (currentTile == referenceTile)
                {
                    count++;
                }
            }
        }
        
        // Reports the count in the console rather than returning it.
        Debug.Log($"FloorReplacer: {count} reference tiles in the area");
    }
}

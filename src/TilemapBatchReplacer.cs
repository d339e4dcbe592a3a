/*
 * Overwrites every non-empty cell of the listed tilemaps with tiles from replacementTiles, handed
 * out one per cell from a shared index that is reset at the start of each run. Each tilemap is
 * read and written as a single block covering its cell bounds, and empty cells stay empty. Context
 * menu entries run the replacement, reset the index or log a count of non-empty cells.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;

public class TilemapBatchReplacer : MonoBehaviour
{
    [Header("Tilemaps to Process")]
    [SerializeField] private List<Tilemap> targetTilemaps = new List<Tilemap>();

    [Header("Replacement Tiles")]
    [SerializeField] private List<TileBase> replacementTiles = new List<TileBase>();

    [Header("Options")]
    [SerializeField] private bool replaceOnStart = false;
    [SerializeField] private bool cycleReplacementTiles = true;

    /// <summary>
    /// Not reset between tilemaps within one run, so the second tilemap continues the sequence
    /// where the first stopped.
    /// </summary>
    private int currentTileIndex = 0;

    private void Start()
    {
        if (replaceOnStart)
        {
            ReplaceAllNonEmptyTiles();
        }
    }

    [ContextMenu("Replace All Non-Empty Tiles")]
    public void ReplaceAllNonEmptyTiles()
    {
        // Nothing runs unless there is at least one tilemap that is not null and at least one
        // replacement tile.
        if (!ValidateInputs()) return;

        int totalReplaced = 0;
        currentTileIndex = 0;

        foreach (Tilemap tilemap in targetTilemaps)
        {
            if (tilemap == null) continue;

            totalReplaced += ProcessTilemap(tilemap);
        }
        Debug.Log($"TilemapBatchReplacer: replaced {totalReplaced} tiles");
    }

    private int ProcessTilemap(Tilemap tilemap)
    {
        BoundsInt bounds = tilemap.cellBounds;
        // The block covers cellBounds, so the array holds every cell in that box, with null for
        // empty cells.
        TileBase[] allTiles = tilemap.GetTilesBlock(bounds);
        TileBase[] newTiles = new TileBase[allTiles.Length];
        int tilesReplaced = 0;

        for (int i = 0; i < allTiles.Length; i++)
        {
            if (allTiles[i] != null) // Non-empty tile
            {
                newTiles[i] = GetNextReplacementTile();
                tilesReplaced++;
            }
            else // Empty tile
            {
                newTiles[i] = null;
            }
        }

        // Apply all changes at once
        tilemap.SetTilesBlock(bounds, newTiles);
        return tilesReplaced;
    }

    /// <summary>
    /// With tiles A, B, C, cycling gives A, B, C, A, B; without cycling the index sticks at the
    /// last entry, giving A, B, C, C, C.
    /// </summary>
    private TileBase GetNextReplacementTile()
    {
        if (replacementTiles.Count == 0) return null;

        TileBase tileToUse = replacementTiles[currentTileIndex];

        if (cycleReplacementTiles)
        {
            currentTileIndex = (currentTileIndex + 1) % replacementTiles.Count;
        }
        else
        {
            currentTileIndex = Mathf.Min(currentTileIndex + 1, replacementTiles.Count - 1);
        }

        return tileToUse;
    }

    private bool ValidateInputs()
    {
        if (targetTilemaps == null || targetTilemaps.Count == 0)
        {
            return false;
        }

        if (replacementTiles == null || replacementTiles.Count == 0)
        {
            return false;
        }

        bool hasValidTilemap = false;
        foreach (Tilemap tilemap in targetTilemaps)
        {
            if (tilemap != null)
            {
                hasValidTilemap = true;
                break;
            }
        }

        if (!hasValidTilemap)
        {
            return false;
        }

        return true;
    }

    [ContextMenu("Reset Tile Index")]
    public void ResetTileIndex()
    {
        currentTileIndex = 0;
    }

    [ContextMenu("Count Non-Empty Tiles")]
    public void CountNonEmptyTiles()
    {
        if (targetTilemaps == null || targetTilemaps.Count == 0)
        {
            return;
        }

        int totalCount = 0;
        foreach (Tilemap tilemap in targetTilemaps)
        {
            if (tilemap == null) continue;

            BoundsInt bounds = tilemap.cellBounds;
            TileBase[] allTiles = tilemap.GetTilesBlock(bounds);
            int tilemapCount = 0;

            foreach (TileBase tile in allTiles)
            {
                if (tile != null) tilemapCount++;
            }

            totalCount += tilemapCount;
        }
        Debug.Log($"TilemapBatchReplacer: {totalCount} non-empty tiles");
    }

    // Utility methods
    public void AddTilemap(Tilemap tilemap)
    {
        // Nulls and duplicates are rejected here; RemoveTilemap and RemoveReplacementTile do no
        // such checks.
        if (tilemap != null && !targetTilemaps.Contains(tilemap))
        {
            targetTilemaps.Add(tilemap);
        }
    }

    public void RemoveTilemap(Tilemap tilemap)
    {
        targetTilemaps.Remove(tilemap);
    }

    public void AddReplacementTile(TileBase tile)
    {
        if (tile != null && !replacementTiles.Contains(tile))
        {
            replacementTiles.Add(tile);
        }
    }

    public void RemoveReplacementTile(TileBase tile)
    {
        replacementTiles.Remove(tile);
    }

    public void ClearTilemaps()
    {
        targetTilemaps.Clear();
    }

    public void ClearReplacementTiles()
    {
        replacementTiles.Clear();
    }
}

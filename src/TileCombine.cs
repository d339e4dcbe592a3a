using UnityEngine;
using UnityEngine.Tilemaps;
using Pathfinding;

/// <summary>
/// Copies every non-empty cell of each source's first-child Tilemap into targetTilemap, shifted by
/// the source's position.
/// </summary>
public class TileCombine : MonoBehaviour
{
    [SerializeField] public Tilemap targetTilemap;
    [SerializeField] public GameObject[] sourceTilemaps;

    public void CombineTilemaps()
    {
        if (targetTilemap == null || sourceTilemaps == null || sourceTilemaps.Length == 0) return;

        // Copy all tiles from source tilemaps to the target tilemap
        for (int i = 0; i < sourceTilemaps.Length; i++)
        {
            // Each source must have a child at index 0, because GetChild throws otherwise.
            Tilemap sourceTilemap = sourceTilemaps[i].transform.GetChild(0).GetComponent<Tilemap>();
            if (sourceTilemap == null) continue;

            // Get all used tile positions from the source tilemap
            BoundsInt bounds = sourceTilemap.cellBounds;
            
            for (int x = bounds.xMin; x < bounds.xMax; x++)
            {
                for (int y = bounds.yMin; y < bounds.yMax; y++)
                {
                    Vector3Int position = new Vector3Int(x, y, 0);
                    TileBase tile = sourceTilemap.GetTile(position);
                    
                    if (tile != null)
                    {
                        // Copy the tile to the target tilemap at the same position
                        targetTilemap.SetTile(position + Vector3Int.FloorToInt(sourceTilemap.transform.parent.position), tile);
                    }
                }
            }
        }
    }
}

// Stand-in for Unity's Tilemap package (UnityEngine.Tilemaps): a tilemap is a dictionary of cells on a
// unit grid placed at its transform's position; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject { }

    public class Tile : TileBase
    {
        public Sprite sprite;
    }

    public class Tilemap : Behaviour
    {
        [SerializeField] private Dictionary<Vector3Int, TileBase> cells = new Dictionary<Vector3Int, TileBase>();

        public TileBase GetTile(Vector3Int position) => cells.TryGetValue(position, out TileBase t) ? t : null;

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile is null) cells.Remove(position);
            else cells[position] = tile;
        }

        public TileBase[] GetTilesBlock(BoundsInt bounds)
        {
            int sx = bounds.size.x, sy = bounds.size.y, sz = bounds.size.z;
            if (sx <= 0 || sy <= 0 || sz <= 0) return new TileBase[0];
            var result = new TileBase[sx * sy * sz];
            for (int z = 0; z < sz; z++)
                for (int y = 0; y < sy; y++)
                    for (int x = 0; x < sx; x++)
                        result[x + y * sx + z * sx * sy] = GetTile(new Vector3Int(bounds.xMin + x, bounds.yMin + y, bounds.zMin + z));
            return result;
        }

        public void SetTilesBlock(BoundsInt bounds, TileBase[] tileArray)
        {
            int sx = bounds.size.x, sy = bounds.size.y, sz = bounds.size.z;
            if (sx <= 0 || sy <= 0 || sz <= 0) return;
            if (tileArray == null || tileArray.Length < sx * sy * sz)
                throw new System.ArgumentException("SetTilesBlock: tileArray is smaller than the block");
            for (int z = 0; z < sz; z++)
                for (int y = 0; y < sy; y++)
                    for (int x = 0; x < sx; x++)
                        SetTile(new Vector3Int(bounds.xMin + x, bounds.yMin + y, bounds.zMin + z), tileArray[x + y * sx + z * sx * sy]);
        }


        /// <summary>
        /// Always the tightest box around the set cells, recomputed on each read. Unity's bounds
        /// grow as tiles are set and shrink only when CompressBounds is called.
        /// </summary>
        public BoundsInt cellBounds
        {
            get
            {
                if (cells.Count == 0) return new BoundsInt(0, 0, 0, 0, 0, 0);
                int minX = int.MaxValue, minY = int.MaxValue, minZ = int.MaxValue;
                int maxX = int.MinValue, maxY = int.MinValue, maxZ = int.MinValue;
                foreach (Vector3Int p in cells.Keys)
                {
                    minX = System.Math.Min(minX, p.x); maxX = System.Math.Max(maxX, p.x);
                    minY = System.Math.Min(minY, p.y); maxY = System.Math.Max(maxY, p.y);
                    minZ = System.Math.Min(minZ, p.z); maxZ = System.Math.Max(maxZ, p.z);
                }
                return new BoundsInt(minX, minY, minZ, maxX - minX + 1, maxY - minY + 1, maxZ - minZ + 1);
            }
        }

        public Vector3 CellToWorld(Vector3Int cellPosition)
        {
            Vector3 origin = transform.position;
            return new Vector3(origin.x + cellPosition.x, origin.y + cellPosition.y, origin.z + cellPosition.z);
        }

        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 origin = transform.position;
            return new Vector3Int(Mathf.FloorToInt(worldPosition.x - origin.x), Mathf.FloorToInt(worldPosition.y - origin.y),
                Mathf.FloorToInt(worldPosition.z - origin.z));
        }

        public Vector3 GetCellCenterWorld(Vector3Int position) => CellToWorld(position) + new Vector3(0.5f, 0.5f, 0f);
    }

    public class TilemapRenderer : Renderer { }
}

using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;

/// <summary>
/// Builds one level in a fixed order: split the area, place rooms in the leaves, link sibling
/// subtrees, optionally add spanning and extra links, then place prefabs or paint tiles.
/// </summary>
public class Generation : MonoBehaviour
{
    [Header("Dungeon Settings")]
    public int dungeonWidth = 100;
    public int dungeonHeight = 100;
    public int minRoomSize = 6;
    public int maxRoomSize = 20;
    public int maxIterations = 5;
    public bool useRoomPrefabs = true;

    [Header("Tilemap Settings")]
    public Tilemap targetTilemap;
    public TileBase wallTile;
    public TileBase floorTile;

    [Header("Corridor Settings")]
    public bool ensureAllRoomsConnected = true;
    [Range(0, 5)]
    public int extraConnectionsCount = 1;

    // Actual rooms that exist in the dungeon
    private List<RectInt> rooms = new List<RectInt>();
    /// <summary>
    /// Holds one entry per corridor cell laid, so overlapping corridors add the same cell more than
    /// once. DrawCorridors removes the duplicates before painting.
    /// </summary>
    private List<Vector2Int> corridors = new List<Vector2Int>();

    [Header("Room Prefabs")]
    public FloorObject floorObject; // Reference to the FloorObject script

    [Header("Generation Controls")]
    public bool generateOnStart = false; // Useful for standalone scene testing
    public bool addExtraConnections = false; // Enable extra paths for loops
    public List<GameObject> createdRoomObjects = new List<GameObject>();

    private BSPNode rootNode;

    private void Start()
    {
        if (generateOnStart)
        {
            GenerateDungeon();
        }
    }

    [ContextMenu("Generate Dungeon")]
    public void GenerateDungeon()
    {
        // Runs first so rooms, corridor cells and room objects from an earlier run do not pile up
        // under the new level.
        ClearDungeon();

        // Create root node
        rootNode = new BSPNode(new RectInt(0, 0, dungeonWidth, dungeonHeight));

        // Split recursively
        SplitRecursively(rootNode, 0);

        // Create rooms (only where content actually exists)
        rootNode.CreateRoom(minRoomSize, maxRoomSize);

        // Collect all rooms
        rooms = rootNode.GetRooms();

        // Create proper corridors (only where content exists)
        CreateCorridorConnections(rootNode);

        // Ensure all rooms are connected
        if (ensureAllRoomsConnected)
        {
            EnsureAllRoomsConnected();
        }

        // Add extra connections for loops
        if (addExtraConnections && extraConnectionsCount > 0)
        {
            AddExtraConnections();
        }

        if (useRoomPrefabs)
        {
            PlaceRoomPrefabs();
        }
        else
        {
            DrawRoomsAndCorridors();
        }

        TilemapCombiner combiner = FindObjectOfType<TilemapCombiner>();
        if (combiner != null)
        {
            combiner.OnRoomGenerationComplete();
        }
    }

    private void SplitRecursively(BSPNode node, int iteration)
    {
        // Depth is capped at maxIterations, so there are at most 2^maxIterations leaves (32 with
        // the default 5). There are fewer when Split refuses.
        if (iteration >= maxIterations) return;

        // A false result leaves this node as a leaf and ends recursion on this branch.
        if (node.Split(minRoomSize))
        {
            SplitRecursively(node.leftChild, iteration + 1);
            SplitRecursively(node.rightChild, iteration + 1);
        }
    }

    private void CreateCorridorConnections(BSPNode node)
    {
        if (node == null) return;

        // Post-order: the corridors inside each half are laid first, then one corridor joins the
        // two halves. Every internal node therefore adds exactly one L-shaped link.
        if (!node.IsLeaf())
        {
            // Recursively create corridors for child nodes first
            CreateCorridorConnections(node.leftChild);
            CreateCorridorConnections(node.rightChild);

            // Then connect the two child nodes
            if (node.leftChild != null && node.rightChild != null)
            {
                ConnectRooms(node.leftChild, node.rightChild);
            }
        }
    }

    private void CreateHorizontalCorridor(int x1, int x2, int y, bool extendIntoRooms = true)
    {
        // Example: x1 = 12 and x2 = 5 with extension give columns 4..13 on rows y and y+1, which
        // is 20 cell entries.
        int startX = Mathf.Min(x1, x2);
        int endX = Mathf.Max(x1, x2);

        // Extend the corridor slightly past connection points to ensure it reaches room interiors
        if (extendIntoRooms)
        {
            startX -= 1;  // Extend left
            endX += 1;    // Extend right
        }

        for (int x = startX; x <= endX; x++)
        {
            corridors.Add(new Vector2Int(x, y));
            // The strip grows toward +y, so the given y is its lower row.
            corridors.Add(new Vector2Int(x, y + 1)); // Make corridors 2 units wide
        }
    }

    private void CreateVerticalCorridor(int x, int y1, int y2, bool extendIntoRooms = true)
    {
        int startY = Mathf.Min(y1, y2);
        int endY = Mathf.Max(y1, y2);

        // Extend the corridor slightly past connection points to ensure it reaches room interiors
        if (extendIntoRooms)
        {
            startY -= 1;  // Extend down
            endY += 1;    // Extend up
        }

        for (int y = startY; y <= endY; y++)
        {
            corridors.Add(new Vector2Int(x, y));
            // The strip grows toward +x, so the given x is its left column.
            corridors.Add(new Vector2Int(x + 1, y)); // Make corridors 2 units wide
        }
    }

    /// <summary>
    /// The two legs meet at a shared corner cell. The one-cell extension on each leg makes the legs
    /// overlap there.
    /// </summary>
    private void ConnectRooms(BSPNode leftNode, BSPNode rightNode)
    {
        // Get connection points from each node
        Vector2Int leftConnection = GetRoomConnectionPoint(leftNode, rightNode);
        Vector2Int rightConnection = GetRoomConnectionPoint(rightNode, leftNode);

        // Create L-shaped corridor
        if (Random.Range(0f, 1f) > 0.5f)
        {
            // Horizontal first, then vertical
            CreateHorizontalCorridor(leftConnection.x, rightConnection.x, leftConnection.y);
            CreateVerticalCorridor(rightConnection.x, leftConnection.y, rightConnection.y);
        }
        else
        {
            // Vertical first, then horizontal
            CreateVerticalCorridor(leftConnection.x, leftConnection.y, rightConnection.y);
            CreateHorizontalCorridor(leftConnection.x, rightConnection.x, rightConnection.y);
        }
    }

    private Vector2Int GetRoomConnectionPoint(BSPNode fromNode, BSPNode toNode)
    {
        // Nodes without a room fall back to the centre of their bounds.
        if (!fromNode.hasRoom)
        {
            // If node doesn't have a room, just use its center
            return GetNodeCenter(fromNode);
        }

        RectInt fromRoom = fromNode.room;
        Vector2Int toCenter = GetNodeCenter(toNode);

        // Determine which side of the room is closest to the target and use that
        Vector2Int connectionPoint;
        
        // Horizontal tests come before vertical ones, so a target that is both left of and below
        // the room uses the left edge. Example: room (10, 20, 8×6) with the target centre at (3,
        // 0) gives (10, 23).
        if (toCenter.x < fromRoom.x) 
        {
            // Target is to the left, use left edge
            connectionPoint = new Vector2Int(fromRoom.x, fromRoom.y + fromRoom.height / 2);
        }
        else if (toCenter.x >= fromRoom.x + fromRoom.width) 
        {
            // Target is to the right, use right edge
            connectionPoint = new Vector2Int(fromRoom.x + fromRoom.width - 1, fromRoom.y + fromRoom.height / 2);
        }
        else if (toCenter.y < fromRoom.y) 
        {
            // Target is below, use bottom edge
            connectionPoint = new Vector2Int(fromRoom.x + fromRoom.width / 2, fromRoom.y);
        }
        else 
        {
            // Target is above, use top edge
            connectionPoint = new Vector2Int(fromRoom.x + fromRoom.width / 2, fromRoom.y + fromRoom.height - 1);
        }
        
        return connectionPoint;
    }

    /// <summary>
    /// Enhanced connection point calculation that finds the best connection between two actual rooms
    /// </summary>
    /// <param name="fromRoom">Source room</param>
    /// <param name="toRoom">Target room</param>
    /// <returns>Best connection point on the source room edge</returns>
    private Vector2Int GetRoomConnectionPoint(RectInt fromRoom, RectInt toRoom)
    {
        // Calculate center of the target room
        Vector2Int toCenter = new Vector2Int(toRoom.x + toRoom.width / 2, toRoom.y + toRoom.height / 2);

        // Determine which edge of fromRoom is closest to toRoom
        Vector2Int connectionPoint;
        
        if (toCenter.x < fromRoom.x) 
        {
            // Target is to the left, use left edge
            connectionPoint = new Vector2Int(fromRoom.x, fromRoom.y + fromRoom.height / 2);
        }
        else if (toCenter.x >= fromRoom.x + fromRoom.width) 
        {
            // Target is to the right, use right edge
            connectionPoint = new Vector2Int(fromRoom.x + fromRoom.width - 1, fromRoom.y + fromRoom.height / 2);
        }
        else if (toCenter.y < fromRoom.y) 
        {
            // Target is below, use bottom edge
            connectionPoint = new Vector2Int(fromRoom.x + fromRoom.width / 2, fromRoom.y);
        }
        else 
        {
            // Target is above, use top edge
            connectionPoint = new Vector2Int(fromRoom.x + fromRoom.width / 2, fromRoom.y + fromRoom.height - 1);
        }
        
        return connectionPoint;
    }

    /// <summary>
    /// Ensures that all rooms are connected to each other using a minimum spanning tree approach
    /// </summary>
    private void EnsureAllRoomsConnected()
    {
        // Zero or one room needs no links.
        if (rooms.Count <= 1) return;

        // Create a list of connected rooms (start with first room)
        List<RectInt> connectedRooms = new List<RectInt>();
        
        // Start with the first room
        connectedRooms.Add(rooms[0]);
        
        // Keep track of rooms that haven't been connected yet
        List<RectInt> unconnectedRooms = new List<RectInt>(rooms);
        unconnectedRooms.RemoveAt(0);
        
        // Connect each remaining room to the closest connected room
        while (unconnectedRooms.Count > 0)
        {
            // Greedy growth from rooms[0]: each pass links the closest connected/unconnected pair
            // by centre distance. Each pass scans every pair, so the whole loop is cubic in the
            // room count. Strict < keeps the first pair found on ties.
            float minDistance = float.MaxValue;
            RectInt bestConnectedRoom = new RectInt();
            RectInt bestUnconnectedRoom = new RectInt();
            
            // Find the closest pair of connected and unconnected rooms
            foreach (RectInt connectedRoom in connectedRooms)
            {
                foreach (RectInt unconnectedRoom in unconnectedRooms)
                {
                    Vector2Int connectedCenter = new Vector2Int(connectedRoom.x + connectedRoom.width / 2, connectedRoom.y + connectedRoom.height / 2);
                    Vector2Int unconnectedCenter = new Vector2Int(unconnectedRoom.x + unconnectedRoom.width / 2, unconnectedRoom.y + unconnectedRoom.height / 2);
                    float distance = Vector2Int.Distance(connectedCenter, unconnectedCenter);
                    
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        bestConnectedRoom = connectedRoom;
                        bestUnconnectedRoom = unconnectedRoom;
                    }
                }
            }
            
            // Only connect if we found a valid pair
            if (bestUnconnectedRoom.width > 0)
            {
                ConnectTwoRooms(bestConnectedRoom, bestUnconnectedRoom);
                connectedRooms.Add(bestUnconnectedRoom);
                // Removes the first rect that is equal by value.
                unconnectedRooms.Remove(bestUnconnectedRoom);
            }
            else
            {
                // No more connections possible
                break;
            }
        }
    }

    /// <summary>
    /// Creates a corridor connecting two specific rooms
    /// </summary>
    /// <param name="room1">First room</param>
    /// <param name="room2">Second room</param>
    private void ConnectTwoRooms(RectInt room1, RectInt room2)
    {
        Vector2Int room1Connection = GetRoomConnectionPoint(room1, room2);
        Vector2Int room2Connection = GetRoomConnectionPoint(room2, room1);

        // Create L-shaped corridor
        if (Random.Range(0f, 1f) > 0.5f)
        {
            // Horizontal first, then vertical
            CreateHorizontalCorridor(room1Connection.x, room2Connection.x, room1Connection.y);
            CreateVerticalCorridor(room2Connection.x, room1Connection.y, room2Connection.y);
        }
        else
        {
            // Vertical first, then horizontal
            CreateVerticalCorridor(room1Connection.x, room1Connection.y, room2Connection.y);
            CreateHorizontalCorridor(room1Connection.x, room2Connection.x, room2Connection.y);
        }
    }

    private void AddExtraConnections()
    {
        if (rooms.Count <= 1) return;

        // Both picks are independent, and pairs at the same position are skipped. Pairs that are
        // too far apart are also skipped, so fewer than extraConnectionsCount links may be added.
        for (int i = 0; i < extraConnectionsCount; i++)
        {
            // Pick two random rooms to connect
            RectInt room1 = rooms[Random.Range(0, rooms.Count)];
            RectInt room2 = rooms[Random.Range(0, rooms.Count)];

            // Make sure they're different rooms
            if (room1.x != room2.x || room1.y != room2.y)
            {
                // Check if these rooms are close enough to make a reasonable connection
                Vector2Int center1 = new Vector2Int(room1.x + room1.width/2, room1.y + room1.height/2);
                Vector2Int center2 = new Vector2Int(room2.x + room2.width/2, room2.y + room2.height/2);
                float distance = Vector2Int.Distance(center1, center2);
                
                // Only connect if rooms are within reasonable distance (not too far apart)
                float maxConnectionDistance = Mathf.Min(dungeonWidth, dungeonHeight) * 0.4f;
                if (distance < maxConnectionDistance)
                {
                    ConnectTwoRooms(room1, room2);
                }
            }
        }
    }

    private Vector2Int GetNodeCenter(BSPNode node)
    {
        if (node.hasRoom)
        {
            return new Vector2Int(
                node.room.x + node.room.width / 2,
                node.room.y + node.room.height / 2
            );
        }
        // If node doesn't have a room, use the center of its bounds
        return new Vector2Int(
            node.bounds.x + node.bounds.width / 2,
            node.bounds.y + node.bounds.height / 2
        );
    }

    private void PlaceRoomPrefabs()
    {
        if (floorObject == null)
        {

            return;
        }

    
        
        // Place room prefabs for each generated room
        foreach (RectInt room in rooms)
        {
            // A room that gets no prefab keeps no object, but corridors to it are still painted.
            GameObject roomPrefab = GetRoomPrefabBySize(room.width, room.height);
            if (roomPrefab != null)
            {
                // Calculate world position from tilemap coordinates
                Vector3 worldPosition = targetTilemap.CellToWorld(new Vector3Int(room.x, room.y, 0));
                
                // Instantiate room prefab
                GameObject roomInstance = Instantiate(roomPrefab, worldPosition, Quaternion.identity, transform);
                // The name contains "Room", which TilemapCombiner.IsRoomObject accepts when the
                // object also has a child Tilemap.
                roomInstance.name = $"Room_{room.x}_{room.y}_{room.width}x{room.height}";
                createdRoomObjects.Add(roomInstance);
            }
            
        }

        // Always draw corridors on the tilemap (they connect the prefab rooms)
        DrawCorridors();
    }

    private GameObject GetRoomPrefabBySize(int width, int height)
    {
        // Get rooms of the exact required size
        GameObject[] availableRooms = floorObject.GetRoomArrayBySize(width, height);
        
        if (availableRooms == null || availableRooms.Length == 0)
        {

            return null;
        }
        

        
        // Select randomly from available rooms
        List<GameObject> roomsOfSize = new List<GameObject>();
        
        // Null slots are dropped so a partly filled array still yields a prefab. An array that is
        // entirely null yields null.
        foreach (GameObject room in availableRooms)
        {
            if (room != null)
            {
                roomsOfSize.Add(room);
            }
        }
        
        if (roomsOfSize.Count == 0)
        {

            return null;
        }
        
        return roomsOfSize[Random.Range(0, roomsOfSize.Count)];
    }

    private void DrawRoomsAndCorridors()
    {
        // Clear tilemap
        BoundsInt bounds = new BoundsInt(0, 0, 0, dungeonWidth, dungeonHeight, 1);
        TileBase[] allTiles = new TileBase[bounds.size.x * bounds.size.y * bounds.size.z];
        
        // Fill with wall tiles initially
        for (int i = 0; i < allTiles.Length; i++)
        {
            allTiles[i] = wallTile;
        }
        // Order matters: walls fill everything, rooms overwrite with floor, and corridors go last
        // so they cut through walls.
        targetTilemap.SetTilesBlock(bounds, allTiles);

        // Draw rooms
        foreach (RectInt room in rooms)
        {
            BoundsInt roomBounds = new BoundsInt(room.x, room.y, 0, room.width, room.height, 1);
            TileBase[] roomTiles = new TileBase[roomBounds.size.x * roomBounds.size.y * roomBounds.size.z];
            
            for (int i = 0; i < roomTiles.Length; i++)
            {
                roomTiles[i] = floorTile;
            }
            targetTilemap.SetTilesBlock(roomBounds, roomTiles);
        }

        // Draw corridors
        DrawCorridors();
    }

    private void DrawCorridors()
    {
        if (targetTilemap == null || floorTile == null)
        {

            return;
        }
        

        
        // Draw corridors - second pass to ensure corridors are visible on top
        HashSet<Vector2Int> uniqueCorridors = new HashSet<Vector2Int>(corridors);
        
        foreach (Vector2Int corridorTile in uniqueCorridors)
        {
            Vector3Int tilePos = new Vector3Int(corridorTile.x, corridorTile.y, 0);
            targetTilemap.SetTile(tilePos, floorTile);
        }
    }

    private void ClearDungeon()
    {
        // Clear tilemap
        if (targetTilemap != null)
        {
            BoundsInt bounds = new BoundsInt(0, 0, 0, dungeonWidth, dungeonHeight, 1);
            // An all-null array makes SetTilesBlock erase every cell in the 0..width × 0..height
            // block.
            TileBase[] emptyTiles = new TileBase[dungeonWidth * dungeonHeight];
            targetTilemap.SetTilesBlock(bounds, emptyTiles);
        }

        // Clear data
        rooms.Clear();
        corridors.Clear();
        createdRoomObjects.Clear();
        
        // Destroy child objects (placed room prefabs)
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            if (Application.isPlaying)
                Destroy(transform.GetChild(i).gameObject);
            else
                DestroyImmediate(transform.GetChild(i).gameObject);
        }
        

    }

    // Debug method to visualize generation
    private void OnDrawGizmosSelected()
    {
        if (rooms == null) return;
        
        // Draw actual rooms being used
        Gizmos.color = Color.green;
        foreach (RectInt room in rooms)
        {
            Vector3 worldPos = targetTilemap.CellToWorld(new Vector3Int(room.x, room.y, 0));
            Vector3 size = new Vector3(room.width, room.height, 1);
            Gizmos.DrawWireCube(worldPos + size * 0.5f, size);
        }
        
        // Draw corridors
        Gizmos.color = Color.blue;
        foreach (Vector2Int corridor in corridors)
        {
            Vector3 worldPos = targetTilemap.CellToWorld(new Vector3Int(corridor.x, corridor.y, 0));
            Gizmos.DrawWireCube(worldPos + Vector3.one * 0.5f, Vector3.one);
        }
    }

    /// <summary>
    /// Get all created room GameObjects for use by other scripts
    /// </summary>
    /// <returns>List of room GameObjects</returns>
    public List<GameObject> GetCreatedRoomObjects()
    {
        // Returns a copy, so callers cannot change the internal list.
        return new List<GameObject>(createdRoomObjects);
    }

    /// <summary>
    /// Get the number of rooms created
    /// </summary>
    /// <returns>Count of created rooms</returns>
    public int GetRoomCount()
    {
        // Counts only instantiated prefabs. It is zero when tiles are painted instead, and it
        // leaves out rooms that found no prefab.
        return createdRoomObjects.Count;
    }
}

/*
 * Builds each floor as a grid of room cells on a tilemap, then spawns one room prefab for each
 * marked cell. GenerateNewFloor or NextFloor picks a FloorObject. CreateFloor wipes the
 * width×height area to tile 0 and lays out a single boss cell, a random walk of mapLength steps
 * leading away from it, and up to five side rooms. GenerateRoomFromMap then reads the tiles back
 * and chooses prefabs from the current floor by tile index. The tilemap cells, the rooms list and
 * bossRoomExit are the state the two stages share, so the layout must be complete before any room
 * is spawned.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public class RoomManager : MonoBehaviour
{

    /// <summary>
    /// Room instances spawned by the last GenerateRoomFromMap call; they are destroyed and the list
    /// is emptied at the start of the next call.
    /// </summary>
    public List<Room> roomsObject = new List<Room>();

    public Tilemap roomMap;

    public int height;
    public int width;
    public int mapLength;
    /// <summary>
    /// Palette by index: 0 is an empty cell and 1 the boss cell. Tiles 2 to 5 mark a walk cell by
    /// the direction it was left in (2 up, 3 right, 4 down, 5 left). Index 6 + n uses the floor's
    /// special room n.
    /// </summary>
    public TileBase[] tiles;

    /// <summary>
    /// Walk positions in step order: entry k is the cell reached after step k. Every entry but the
    /// last was marked by the step that followed it, and a stuck walk repeats the same cell.
    /// </summary>
    public List<Vector3Int> rooms;
    public Vector3Int bossRoomCenter;
    public Vector3Int bossRoomExit;

    /// <summary>
    /// Last cell written as the boss cell; it is repainted with tile 1 after the walk has
    /// overwritten it.
    /// </summary>
    public Vector3Int bs;

    [Header("RoomCreation")]
    [SerializeField] public FloorObject[] floors;
    private FloorObject currentFloor;
    private int currentFloorIndex = 0;

    /// <summary>
    /// World spacing between spawned rooms along x and y, used to turn a grid cell into a room
    /// position.
    /// </summary>
    public float scaleX;
    public float scaleY;

    public GameOverManager gm;
    public Transform playerIcon;

    public bool foundlocation = false;

    /// <summary>
    /// Invoked two seconds after GenerateRoomFromMap starts. By then the destroyed old rooms are
    /// gone and the new ones are in place, so the pathfinding graphs are rescanned against the new
    /// layout. The scanner is looked up by the object name AstarPathfinding.
    /// </summary>
    public void Fix()
    {
        GameObject.Find("AstarPathfinding").GetComponent<AstarPath>().Scan();
    }

    /// <summary>
    /// Clearing must come first: it resets rooms and the tiles that GetEmptyNeighbours tests, and
    /// without it the walk would see the old floor as occupied. The tilemap is then shifted by half
    /// the grid size, which matches the offset GenerateRoomFromMap applies to room positions.
    /// </summary>
    public void CreateFloor()
    {
        // Clear existing map first
        ClearFloor();

        GenerateBossRoom();

        // Center the tilemap
        roomMap.transform.position = new Vector3(-width / 2f, -height / 2f, 0);
    }

    private void ClearFloor()
    {
        rooms.Clear();
        bossRoomCenter = Vector3Int.zero;
        bossRoomExit = Vector3Int.zero;

        // Clear all tiles
        for (int x = 0; x < width; x++)
        {
            // Only the width×height rectangle is reset. Cells outside it return null from GetTile,
            // so unless tiles[0] is itself null they never count as empty, and the walk stays
            // inside the rectangle.
            for (int y = 0; y < height; y++)
            {
                SetTile(new Vector3Int(x, y, 0), 0); // 0 is empty
            }
        }
    }

    /// <summary>
    /// Builds the floor at floors[currentFloorIndex], which is index 0 unless it was changed before
    /// Start.
    /// </summary>
    public void Start()
    {
        // Create random floor
        GenerateNewFloor(-1);
    }

    /// <summary>
    /// Both offset loops run once with dx = dy = 0, so the boss room is the single cell randPos.
    /// Its tile is set to 1, bs, bossRoomCenter and bossRoomExit all equal it, and the walk starts
    /// from it.
    /// </summary>
    private void GenerateBossRoom()
    {
        // Int Random.Range excludes its maximum, so with width 20 the x coordinate falls in 1 to
        // 16 and every neighbour of the boss cell stays inside the cleared area.
        Vector3Int randPos = new Vector3Int(UnityEngine.Random.Range(1, width - 3), UnityEngine.Random.Range(1, height - 3), 0);
        float distance = 0;

        int x = 100;
        int y = 100;
        bossRoomCenter = randPos;

        for (int dx = 0; dx < 1; dx++)
        {
            for (int dy = 0; dy < 1; dy++)
            {

                float tempD = Vector3.Distance(new Vector3Int(dx, dy, 0) + randPos, new Vector3(width / 2f, height / 2f));
                SetTile(randPos + new Vector3Int(dx, dy, 0), 1);
                bs = randPos + new Vector3Int(dx, dy, 0);
                // tempD is never negative, so the first offset always wins and x and y stay 0.
                if (tempD >= distance)
                {
                    distance = tempD;
                    x = dx;
                    y = dy;
                }
            }
        }
        var endPos = randPos - new Vector3Int(x, y, 0);

        bossRoomExit = endPos;
        // Each step marks the current cell and moves to a random empty neighbour. The last step
        // instead stamps tile 11 (5 + 6) on its current cell as the walk's end; the neighbour it
        // returns is added to rooms but left unmarked.
        for (int i = 0; i < mapLength; i++)
        {
            if (i == mapLength - 1)
            {
                endPos = GenerateTile(endPos, 6, true);

            }
            else
            {
                endPos = GenerateTile(endPos, 0, false);
            }

            rooms.Add(endPos);
        }

        // Side rooms are rooted at rooms[1] to rooms[Count - 2], since Random.Range excludes Count
        // - 1; with mapLength 4 the root is rooms[1] or rooms[2]. GenerateTile puts tile 5 + n on
        // a random empty neighbour of the root, giving the five rooms tiles 6 to 10. A root with
        // no empty neighbour gets no room, and an occupied neighbour is never picked twice.
        GenerateTile(rooms[UnityEngine.Random.Range(1, rooms.Count - 1)], 1, false); //Generates Hard Level
        GenerateTile(rooms[UnityEngine.Random.Range(1, rooms.Count - 1)], 2, false); //Generates Glitch Level
        GenerateTile(rooms[UnityEngine.Random.Range(1, rooms.Count - 1)], 3, false); //Generates Hell Level
        GenerateTile(rooms[UnityEngine.Random.Range(1, rooms.Count - 1)], 4, false); //Generates Heaven Level
        GenerateTile(rooms[UnityEngine.Random.Range(1, rooms.Count - 1)], 5, false); //Generates Shop Level

        // The first walk step overwrote the boss cell with a direction tile, so tile 1 is put back
        // here.
        SetTile(bs, 1);
    }

    /// <summary>
    /// Takes one random step into an empty neighbour and returns the new cell. specialRoom 0 marks
    /// the entrance with a direction tile. specialRoom of 1 or more places special tile
    /// 5+specialRoom, either on the next cell (onEntrance false) or on the entrance itself
    /// (onEntrance true).
    /// </summary>
    private Vector3Int GenerateTile(Vector3Int entranceTile, int specialRoom, bool onEntrance)
    {
        // With no empty neighbour, Random.Range(0, 0) returns 0 and indexing the empty list
        // throws. The catch then keeps the walk on this cell, which the last step still marks.
        try
        {
            var emptyNeighbours = GetEmptyNeighbours(entranceTile);
            string dir = emptyNeighbours[UnityEngine.Random.Range(0, emptyNeighbours.Count)];
            Vector3Int newPos = entranceTile;

            if (dir == "up")
            {
                newPos += new Vector3Int(0, 1, 0);
                if (specialRoom == 0)
                {
                    SetTile(entranceTile, 2); //When Conntected to "up" and is normal
                }
                // With onEntrance false the special tile goes on the new cell, which is also the
                // cell returned.
                if (specialRoom >= 1 & onEntrance == false)
                {
                    SetTile(entranceTile + new Vector3Int(0, 1, 0), 5 + specialRoom); //When conntected to "up" and is Bossroom add tile to exit
                }
                if (specialRoom >= 1 & onEntrance == true)
                {
                    SetTile(entranceTile, 5 + specialRoom); //if theres no "up" but is end(Boss zone) add tilemap
                }
            }
            if (dir == "down")
            {
                newPos += new Vector3Int(0, -1, 0);
                if (specialRoom == 0)
                {
                    SetTile(entranceTile, 4);//When Conntected to "down" and is normal
                }
                if (specialRoom >= 1 && onEntrance == false)
                {
                    SetTile(entranceTile + new Vector3Int(0, -1, 0), 5 + specialRoom);//When conntected to "down" and is Bossroom add tile to exit
                }
                if (specialRoom >= 1 & onEntrance == true)
                {
                    SetTile(entranceTile, 5 + specialRoom);//if theres no "down" but is end(Boss zone) add tilemap
                }
            }
            if (dir == "left")
            {
                newPos += new Vector3Int(-1, 0, 0);
                if (specialRoom == 0)
                {
                    SetTile(entranceTile, 5);
                }
                if (specialRoom >= 1 && onEntrance == false)
                {
                    SetTile(entranceTile + new Vector3Int(-1, 0, 0), 5 + specialRoom);
                }
                if (specialRoom >= 1 & onEntrance == true)
                {
                    SetTile(entranceTile, 5 + specialRoom);
                }
            }
            if (dir == "right")
            {
                newPos += new Vector3Int(1, 0, 0);
                if (specialRoom == 0)
                {
                    SetTile(entranceTile, 3);
                }
                if (specialRoom >= 1 && onEntrance == false)
                {
                    SetTile(entranceTile + new Vector3Int(1, 0, 0), 5 + specialRoom);
                }
                if (specialRoom >= 1 & onEntrance == true)
                {
                    SetTile(entranceTile, 5 + specialRoom);
                }
            }
            return newPos;
        }
        catch (Exception)
        {
            // When stuck, a special tile is placed only if it belongs on the entrance itself; a
            // side room whose root has no empty neighbour is dropped.
            if (specialRoom >= 1 & onEntrance == true)
            {
                SetTile(entranceTile, 5 + specialRoom);
            }
            return entranceTile;
        }
    }
    /// <summary>
    /// Returns the directions whose neighbour holds tiles[0], in the order up, down, left, right.
    /// An empty result sends GenerateTile into its catch branch.
    /// </summary>
    private List<string> GetEmptyNeighbours(Vector3Int t)
    {
        var result = new List<string>();
        var up = roomMap.GetTile(t + new Vector3Int(0, 1, 0));
        var down = roomMap.GetTile(t + new Vector3Int(0, -1, 0));
        var left = roomMap.GetTile(t + new Vector3Int(-1, 0, 0));
        var right = roomMap.GetTile(t + new Vector3Int(1, 0, 0));
        if (up == tiles[0])
        {
            result.Add("up");
        }
        if (down == tiles[0])
        {
            result.Add("down");
        }
        if (left == tiles[0])
        {
            result.Add("left");
        }
        if (right == tiles[0])
        {
            result.Add("right");
        }

        return result;
    }

    /// <summary>
    /// Ordinary cells link to every neighbour holding a non-null, non-empty tile. Boss cells link
    /// only to other boss cells and to bossRoomExit. The exit cell runs both checks, and their
    /// results are appended into one list.
    /// </summary>
    private List<string> GetConnectedDirections(Vector3Int t)
    {
        var result = new List<string>();
        if (roomMap.GetTile(t) != tiles[1] || t == bossRoomExit)
        {
            var up = roomMap.GetTile(t + new Vector3Int(0, 1, 0));
            var down = roomMap.GetTile(t + new Vector3Int(0, -1, 0));
            var left = roomMap.GetTile(t + new Vector3Int(-1, 0, 0));
            var right = roomMap.GetTile(t + new Vector3Int(1, 0, 0));
            if (up != tiles[0] && up != null)
            {
                result.Add("up");
            }
            if (down != tiles[0] && down != null)
            {
                result.Add("down");
            }
            if (left != tiles[0] && left != null)
            {
                result.Add("left");
            }
            if (right != tiles[0] && right != null)
            {
                result.Add("right");
            }
        }

        if (roomMap.GetTile(t) == tiles[1] || t == bossRoomExit)
        {
            var up = roomMap.GetTile(t + new Vector3Int(0, 1, 0));
            var down = roomMap.GetTile(t + new Vector3Int(0, -1, 0));
            var left = roomMap.GetTile(t + new Vector3Int(-1, 0, 0));
            var right = roomMap.GetTile(t + new Vector3Int(1, 0, 0));
            if (up == tiles[1] || t + new Vector3Int(0, 1, 0) == bossRoomExit)
            {
                result.Add("up");
            }
            if (down == tiles[1] || t + new Vector3Int(0, -1, 0) == bossRoomExit)
            {
                result.Add("down");
            }
            if (left == tiles[1] || t + new Vector3Int(-1, 0, 0) == bossRoomExit)
            {
                result.Add("left");
            }
            if (right == tiles[1] || t + new Vector3Int(1, 0, 0) == bossRoomExit)
            {
                result.Add("right");
            }
        }

        return result;
    }

    // Public method to set tile safely
    public void SetTile(Vector3Int coord, int index)
    {
        // Out-of-range indexes are ignored, so with fewer than 12 tiles the end marker (11), and
        // any side room above the last index, is silently not drawn.
        if (index >= 0 && index < tiles.Length)
        {
            roomMap.SetTile(coord, tiles[index]);
        }
    }

    public void Recite()
    {
        var current = bossRoomExit;
        var next = rooms[0];
        var diff = current - next;
        if (diff == new Vector3(-1, 0, 0))
        {
        }
        if (diff == new Vector3(1, 0, 0))
        {
        }
        if (diff == new Vector3(0, -1, 0))
        {
        }
        if (diff == new Vector3(0, 1, 0))
        {
        }

        for (int i = 0; i < rooms.Count - 1; i++)
        {
            var r1 = rooms[i];
            var r2 = rooms[i + 1];
            diff = r1 - r2;
            if (diff == new Vector3(-1, 0, 0))
            {
            }
            if (diff == new Vector3(1, 0, 0))
            {
            }
            if (diff == new Vector3(0, -1, 0))
            {
            }
            if (diff == new Vector3(0, 1, 0))
            {
            }
        }
    }

    public void GenerateRoomFromMap()
    {

        // Destroy is deferred to the end of the frame, so the old rooms still exist while the new
        // ones are created below.
        for (int i = 0; i < roomsObject.Count; i++)
        {
            Destroy(roomsObject[i].gameObject);
        }
        roomsObject.Clear();

        Invoke("Fix", 2f);
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                var tile = roomMap.GetTile(new Vector3Int(i, j, 0));

                if (tile != tiles[0])
                {
                    int index = -1;
                    // Keeps the last matching palette index. A tile not found in tiles leaves -1
                    // and is spawned as a regular room.
                    for (int s = 0; s < tiles.Length; s++)
                    {
                        if (tile == tiles[s])
                        {
                            index = s;
                        }

                    }
                    GameObject roomPrefab;

                    // Check if it's a special room (index 6+)
                    if (index >= 6)
                    {
                        // Tile 6 + n needs at least n + 1 special rooms on the floor, otherwise
                        // the cell is skipped; with three special rooms, tiles 9 to 11 spawn
                        // nothing.
                        if (currentFloor != null && currentFloor.GetSpecialRooms().Length > index - 6)
                        {
                            roomPrefab = currentFloor.GetSpecialRooms()[index - 6];
                        }
                        else
                        {
                            continue; // Skip this room if no prefabs available
                        }
                    }
                    else if (index == 1) // Boss room
                    {
                        // Boss cells prefer a random boss prefab and fall back to a random regular
                        // one.
                        if (currentFloor != null && currentFloor.GetBossRooms().Length > 0)
                        {
                            var bossRooms = currentFloor.GetBossRooms();
                            roomPrefab = bossRooms[UnityEngine.Random.Range(0, bossRooms.Length)];
                        }
                        else if (currentFloor != null && currentFloor.GetAllRooms().Length > 0)
                        {
                            // Fallback to regular room
                            var allRooms = currentFloor.GetAllRooms();
                            roomPrefab = allRooms[UnityEngine.Random.Range(0, allRooms.Length)];
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else // Regular rooms
                    {
                        if (currentFloor != null && currentFloor.GetAllRooms().Length > 0)
                        {
                            var allRooms = currentFloor.GetAllRooms();
                            roomPrefab = allRooms[UnityEngine.Random.Range(0, allRooms.Length)];
                        }
                        else
                        {
                            continue; // Skip if no rooms available
                        }
                    }

                    GameObject go = Instantiate(roomPrefab, transform);
                    Room room = go.GetComponent<Room>();
                    room.tileRoom = new Vector3Int(i, j, 0);


                    // Cells are centred on the origin: with width 10 and scaleX 20, column 0 lands
                    // at x = -100 and column 5 at x = 0.
                    go.transform.position = new Vector3((i - width / 2f) * scaleX, (j - height / 2f) * scaleY, 0);
                    roomsObject.Add(room);
                    room.directions = GetConnectedDirections(new Vector3Int(i, j, 0));

                    // The Player object moves to the room whose tile index is 5 plus the floor's
                    // special room count. With six special rooms that is tile 11, the walk's end;
                    // with none the test matches tile 5.
                    if (currentFloor != null && index - 6 == currentFloor.GetSpecialRooms().Length - 1)
                    {
                        GameObject.Find("Player").transform.position = room.transform.position;
                    }

                    // A cell counts as a boss room if it holds tile 1 or is bossRoomExit, which
                    // here is the same cell.
                    if (tile == tiles[1] || new Vector3Int(i, j, 0) == bossRoomExit)
                    {
                        room.isBoss = true;
                    }

                }

            }
        }
    }

    /// <summary>
    /// The veil is made opaque before any check, so an early return leaves it opaque. floorIndex -1
    /// reuses currentFloorIndex. An invalid index or an empty floors array leaves the current floor
    /// and the map unchanged.
    /// </summary>
    public void GenerateNewFloor(int floorIndex = -1)
    {
        gm.uiVeil.color = new Color(0, 0, 0, 1);
        // If no floor index specified and we have floors, use the current one
        if (floorIndex == -1)
        {
            if (floors != null && floors.Length > 0)
            {
                currentFloor = floors[currentFloorIndex];
            }
            else
            {
                return;
            }
        }
        else
        {
            if (floors != null && floorIndex >= 0 && floorIndex < floors.Length)
            {
                currentFloor = floors[floorIndex];
                currentFloorIndex = floorIndex;
            }
            else
            {
                return;
            }
        }

        CreateFloor();
        Recite();
        GenerateRoomFromMap();
    }

    public FloorObject GetCurrentFloor()
    {
        return currentFloor;
    }

    /// <summary>
    /// Only selects the floor; nothing is rebuilt until one of the generate calls runs.
    /// </summary>
    public void SetFloorType(int floorIndex)
    {
        if (floors != null && floorIndex >= 0 && floorIndex < floors.Length)
        {
            currentFloor = floors[floorIndex];
            currentFloorIndex = floorIndex;
        }
    }

    public void NextFloor()
    {
        if (floors == null || floors.Length == 0) return;

        // Wraps around: with three floors, index 2 moves to 0. Unlike GenerateNewFloor, this
        // neither sets the veil nor calls Recite.
        currentFloorIndex = (currentFloorIndex + 1) % floors.Length;
        currentFloor = floors[currentFloorIndex];
        CreateFloor();
        GenerateRoomFromMap();
    }

    public int GetCurrentFloorIndex()
    {
        return currentFloorIndex;
    }

    public void AdvanceToNextFloor()
    {
        NextFloor();
    }
}

using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

public class GeneratorTests : GameTest
{
    /// <summary>
    /// These are each room prefab's tiles; after combining, the expected floor cells are these
    /// cells shifted by the room's position.
    /// </summary>
    private static readonly Vector3Int[] RoomCells = { new Vector3Int(0, 0), new Vector3Int(1, 0), new Vector3Int(2, 3) };
    /// <summary>
    /// Three separate tile assets, so cells are told apart by which asset they hold.
    /// </summary>
    private readonly Tile floorTile = Asset<Tile>("Floor"), wallTile = Asset<Tile>("Wall"), roomTile = Asset<Tile>("RoomTile");
    private Generation gen;
    private Tilemap floor;

    // A room prefab whose first child holds a tilemap with RoomCells set.
    private GameObject RoomPrefab(string name)
    {
        var go = Prefab(name);
        var tiles = Obj(name + "Tiles", 0, 0, go.transform);
        var map = tiles.AddComponent<Tilemap>();
        tiles.AddComponent<TilemapRenderer>();
        foreach (var c in RoomCells) map.SetTile(c, roomTile);
        return go;
    }

    private void Generator(float x = 0, float y = 0, bool onStart = true)
    {
        // J27 moves this floor to (5, −3) and checks room positions against its CellToWorld.
        floor = Obj("Floor", x, y).AddComponent<Tilemap>();
        var floorObject = Asset<FloorObject>("Floor1");
        floorObject.rooms = new[] { RoomPrefab("Normal") };
        floorObject.specialRooms = new[] { RoomPrefab("Special") };
        gen = Obj("Generator").AddComponent<Generation>();
        gen.dungeonWidth = gen.dungeonHeight = 60;
        gen.maxIterations = 3;
        gen.targetTilemap = floor;
        gen.floorTile = floorTile;
        gen.wallTile = wallTile;
        gen.floorObject = floorObject;
        // J28 turns this off and still expects rooms after one frame, started through
        // FloorProcess.
        gen.generateOnStart = onStart;
    }

    private static RectInt Rect(GameObject room)
    {
        // A name like Room_12_30_8x9 splits on _ and x into Room, 12, 30, 8 and 9, which are read
        // as x, y, width and height.
        var p = room.name.Split('_', 'x'); // Room_x_y_wxh
        return new RectInt(int.Parse(p[1]), int.Parse(p[2]), int.Parse(p[3]), int.Parse(p[4]));
    }

    /// <summary>
    /// This is the same rule as FloorObject.GetRoomArrayBySize: 10 × 11 = 110 cells is special,
    /// while 10 × 10 and 15 × 6 are not, and 16 × 2 is.
    /// </summary>
    private static bool Special(RectInt r) => r.width * r.height > 100 || Mathf.Max(r.width, r.height) > 15;

    private static IEnumerable<Vector3Int> Inside(RectInt r) =>
        from x in Enumerable.Range(r.x, r.width) from y in Enumerable.Range(r.y, r.height) select new Vector3Int(x, y);

    // Cells holding the tile, x then y.
    private static List<Vector3Int> Cells(Tilemap map, TileBase tile)
    {
        // x runs in the outer loop and y in the inner one, so the list comes out in the order
        // Sorted produces.
        var b = map.cellBounds;
        var list = new List<Vector3Int>();
        for (int x = b.xMin; x < b.xMax; x++)
            for (int y = b.yMin; y < b.yMax; y++)
                if (map.GetTile(new Vector3Int(x, y)) == tile) list.Add(new Vector3Int(x, y));
        return list;
    }

    private static IEnumerable<Vector3Int> Sorted(IEnumerable<Vector3Int> cells) => cells.OrderBy(c => c.x).ThenBy(c => c.y);

    // How many rooms are reached from the first through open cells.
    private static int Reached(List<RectInt> rooms, HashSet<Vector3Int> open)
    {
        // A breadth-first fill starts from the first room's corner and takes four-way steps
        // through open cells; a room counts as reached when its corner is.
        var seen = new HashSet<Vector3Int> { new Vector3Int(rooms[0].x, rooms[0].y) };
        var todo = new Queue<Vector3Int>(seen);
        var steps = new[] { new Vector3Int(1, 0), new Vector3Int(-1, 0), new Vector3Int(0, 1), new Vector3Int(0, -1) };
        while (todo.Count > 0)
        {
            var c = todo.Dequeue();
            foreach (var s in steps)
                if (open.Contains(c + s) && seen.Add(c + s)) todo.Enqueue(c + s);
        }
        return rooms.Count(r => seen.Contains(new Vector3Int(r.x, r.y)));
    }

    [Fact]
    public void J27_DungeonGenerator()
    {
        Host.Build(() => Generator(5, -3));
        Host.Frame();

        var objects = gen.GetCreatedRoomObjects();
        var rooms = objects.Select(Rect).ToList();
        Assert.InRange(rooms.Count, 2, 8); // at most 2^maxIterations leaves
        Assert.Equal(rooms.Count, gen.GetRoomCount());
        // The room objects are the generator's children, in the same order.
        Assert.Equal(objects, gen.transform.Cast<Transform>().Select(t => t.gameObject));
        foreach (var (room, r) in objects.Zip(rooms))
        {
            Assert.Equal(floor.CellToWorld(new Vector3Int(r.x, r.y)), room.transform.position);
            Assert.Equal(Special(r) ? "SpecialTiles" : "NormalTiles", room.transform.GetChild(0).name);
            // Rooms keep a 2-cell margin inside the 60 × 60 area.
            Assert.True(r.x >= 2 && r.y >= 2 && r.xMax <= 58 && r.yMax <= 58);
        }
        Assert.Contains(rooms, Special);
        Assert.Contains(rooms, r => !Special(r));
        // The total area equals the count of distinct cells only if no two rooms share a cell.
        Assert.Equal(rooms.Sum(r => r.width * r.height), rooms.SelectMany(Inside).Distinct().Count());
        // Only corridors are painted, and they join every room.
        var corridors = Cells(floor, floorTile);
        // With room prefabs, no wall tiles are painted.
        Assert.Empty(Cells(floor, wallTile));
        Assert.Equal(rooms.Count, Reached(rooms, corridors.Concat(rooms.SelectMany(Inside)).ToHashSet()));

        // A new run (no split: one room, no corridor) clears the last one.
        gen.maxIterations = 0;
        gen.GenerateDungeon();
        Host.Frame();
        // After the frame the old objects are gone, the one new room is the only child, and no
        // corridor cells remain.
        Assert.All(objects, o => Assert.True(o == null));
        Assert.Single(gen.transform.Cast<Transform>());
        Assert.Empty(Cells(floor, floorTile));
    }

    [Fact]
    public void J28_FloorProcess()
    {
        Host.Build(() =>
        {
            Generator(onStart: false);
            var combine = Obj("TileCombine").AddComponent<TileCombine>();
            combine.targetTilemap = floor;
            // FloorProcess drives the generator g and the combine step tc.
            var process = Obj("FloorProcess").AddComponent<FloorProcess>();
            process.g = gen;
            process.tc = combine;
        });
        Host.Frame();
        Assert.NotEmpty(gen.createdRoomObjects);
        Assert.NotEmpty(Cells(floor, floorTile));

        Host.Run(1.9f);
        // Room tiles reach the floor only between 1.9 and 2.1 s.
        Assert.Empty(Cells(floor, roomTile));
        Host.Run(0.2f);
        // The expected room tiles are RoomCells shifted by each room's position, floored to a
        // cell.
        var expected = gen.createdRoomObjects.SelectMany(r => RoomCells.Select(c => c + Vector3Int.FloorToInt(r.transform.position)));
        Assert.Equal(Sorted(expected), Cells(floor, roomTile));
    }

    [Fact]
    public void J29_TilemapCombiner()
    {
        Tilemap target = null;
        TilemapCombiner combiner = null;
        Host.Build(() =>
        {
            Generator();
            target = Obj("FloorTilemap").AddComponent<Tilemap>();
            // The combined result must not keep this tile at (−5, −5).
            target.SetTile(new Vector3Int(-5, -5), wallTile);
            combiner = Obj("Combiner").AddComponent<TilemapCombiner>();
        });
        Host.Frame(); // the generator hands on to the combiner, which waits a frame
        // The combiner ends up on the FloorTilemap object's tilemap, not on the generator's floor.
        Assert.Same(target, combiner.targetTilemap);
        Assert.Empty(Cells(target, roomTile));
        Host.Frame();
        var rooms = gen.GetCreatedRoomObjects();
        var expected = rooms.SelectMany(r => RoomCells.Select(c => c + Vector3Int.FloorToInt(r.transform.position)));
        Assert.Equal(Sorted(expected), Cells(target, roomTile));
        Assert.Empty(Cells(target, wallTile)); // cleared first
        Assert.Contains($"Found {rooms.Count} room objects", Host.Logs);
        // Rooms stay, without their tilemaps and renderers.
        Assert.All(rooms, r =>
        {
            // The one child left is the emptied tiles object.
            Assert.Equal(1, r.transform.childCount);
            Assert.Null(r.GetComponentInChildren<Tilemap>());
            Assert.Null(r.GetComponentInChildren<TilemapRenderer>());
        });
    }

    [Fact]
    public void TilemapCombiner_FindsRoomsByDataOrNameAndFallsBackToGenerationsTilemap()
    {
        Tilemap corridors = null;
        TilemapCombiner combiner = null;
        GameObject room = null, vault = null, hall = null;
        GameObject Source(string name, float x, bool tiles = true)
        {
            // Each source has a Tiles child with one room tile at its local (0, 0), so its world
            // cell is (x, 0).
            var go = Obj(name, x, 0);
            if (tiles) Obj("Tiles", 0, 0, go.transform).AddComponent<Tilemap>().SetTile(Vector3Int.zero, roomTile);
            return go;
        }
        Host.Build(() =>
        {
            corridors = Obj("Corridors").AddComponent<Tilemap>();
            Obj("Generator").AddComponent<Generation>().targetTilemap = corridors;
            combiner = Obj("Combiner").AddComponent<TilemapCombiner>();
            // This is off, so found rooms lose their Tiles child after combining.
            combiner.preserveRoomGameObjects = false;
            room = Source("Room A", 10);
            vault = Source("Vault", 20);
            vault.AddComponent<RoomData>();
            hall = Source("Hall", 19);
            hall.GetComponentInChildren<Tilemap>().SetTile(new Vector3Int(1, 1), roomTile);
            Source("Room B", 40, tiles: false);
        });
        Host.Frame();
        // With no FloorTilemap object here, the combiner falls back to the generator's corridor
        // tilemap.
        Assert.Same(corridors, combiner.targetTilemap);

        combiner.CombineAllRoomTilemaps();
        // Room A, named with Room, and Vault, which carries RoomData, are combined; Hall has
        // neither, and Room B has no tiles, so only (10, 0) and (20, 0) appear.
        Assert.Equal(new[] { new Vector3Int(10, 0), new Vector3Int(20, 0) }, Cells(corridors, roomTile));
        Assert.Contains("Found 2 room objects", Host.Logs);
        Assert.Equal(0, room.transform.childCount + vault.transform.childCount);
        Assert.Equal(1, hall.transform.childCount);

        // Named rooms only: no clearing, no clean-up; the hall's empty cell keeps the vault's tile.
        combiner.CombineSpecificRooms(new[] { hall, null });
        // Hall adds (19, 0) and (20, 1), its (1, 1) cell shifted by x 19, so the four cells are
        // Room A's, Vault's and these two.
        Assert.Equal(4, Cells(corridors, roomTile).Count);
        Assert.NotNull(hall.GetComponentInChildren<Tilemap>());
    }

    [Theory]
    [InlineData(false, 2)]
    [InlineData(true, 3)]
    public void Corridor_ExtendsOneCellIntoEachRoom(bool tall, int seed)
    {
        Host.Reset(seed); // both halves get a room and the long leg is laid second
        Host.Build(() =>
        {
            Generator();
            // One split of a 40 × 12 area, or a 12 × 40 one, yields two leaves, and maxRoomSize 6
            // gives the 6 × 6 rooms asserted below.
            gen.dungeonWidth = tall ? 12 : 40;
            gen.dungeonHeight = tall ? 40 : 12;
            gen.maxIterations = 1;
            gen.maxRoomSize = 6;
            // Without the spanning pass only the sibling corridor is laid, so every floor cell
            // belongs to it.
            gen.ensureAllRoomsConnected = false;
        });
        Host.Frame();

        // Two 6 x 6 rooms in a row at 3 across, joined at 6 across; a tall dungeon is read transposed.
        var rooms = gen.GetCreatedRoomObjects().Select(Rect).Select(r => tall ? new RectInt(r.y, r.x, r.height, r.width) : r).OrderBy(r => r.x).ToList();
        Assert.Equal(2, rooms.Count);
        Assert.All(rooms, r => Assert.Equal(new RectInt(r.x, 3, 6, 6), r));
        var cells = Cells(floor, floorTile).Select(c => tall ? new Vector3Int(c.y, c.x) : c).OrderBy(c => c.x).ToList();
        // from is the left room's last column and to is the right room's first; for example, rooms
        // at x 3 and 23 give from 8 and to 23, and a span from 7 to 24, one cell past each end.
        int from = rooms[0].xMax - 1, to = rooms[1].x;
        var span = Enumerable.Range(from - 1, to - from + 3);
        // The corridor is two cells wide, on rows 6 and 7.
        Assert.Equal(span, cells.Where(c => c.y == 6).Select(c => c.x));
        Assert.Equal(span, cells.Where(c => c.y == 7).Select(c => c.x));
        // The zero-length cross leg still reaches one cell back.
        Assert.Equal(2, cells.Count(c => c.y == 5));
        // The floor holds the two full rows plus the two cross-leg cells on row 5.
        Assert.Equal(2 * span.Count() + 2, cells.Count);
    }

    [Fact]
    public void Connections_SpanningAndExtraLinksAddCorridors()
    {
        List<RectInt> rooms = null;
        // The same seed gives the same rooms and sibling links each time.
        HashSet<Vector3Int> Corridors(bool spanning, bool extra)
        {
            // Each call resets with seed 1, so all three runs produce the same rooms.
            Host.Reset(1);
            Host.Build(() =>
            {
                Generator();
                gen.ensureAllRoomsConnected = spanning;
                gen.addExtraConnections = extra;
                gen.extraConnectionsCount = 5;
            });
            Host.Frame();
            var these = gen.GetCreatedRoomObjects().Select(Rect).ToList();
            // The first call stores its rooms, and later calls must match them.
            Assert.Equal(rooms ??= these, these);
            return Cells(floor, floorTile).ToHashSet();
        }
        var siblings = Corridors(false, false);
        var spanned = Corridors(true, false);
        // The spanning pass adds corridor cells beyond the sibling links, and extra connections
        // add more again.
        Assert.ProperSuperset(siblings, spanned);
        Assert.ProperSuperset(spanned, Corridors(true, true));
    }

    [Fact]
    public void PaintedDungeon_WallsThenRoomsThenCorridors()
    {
        Host.Build(() =>
        {
            Generator();
            // Without prefabs, rooms and corridors are painted as floor and every other cell of
            // the 40 × 30 area as wall.
            gen.useRoomPrefabs = false;
            gen.dungeonWidth = 40;
            gen.dungeonHeight = 30;
        });
        Host.Frame();

        // rooms and corridors are private fields, read through Host.GetField.
        var rooms = Host.GetField<List<RectInt>>(gen, "rooms");
        var corridors = Host.GetField<List<Vector2Int>>(gen, "corridors").Select(c => new Vector3Int(c.x, c.y));
        var open = rooms.SelectMany(Inside).Concat(corridors).ToHashSet();
        Assert.Equal(Sorted(open), Cells(floor, floorTile));
        // The 1200 cells minus the open ones are walls.
        Assert.Equal(40 * 30 - open.Count, Cells(floor, wallTile).Count);
        Assert.Equal(0, gen.GetRoomCount());
        Assert.Equal(rooms.Count, Reached(rooms, open));
    }

    [Fact]
    public void RoomsWithoutPrefab_KeepTheirCorridors()
    {
        Host.Build(() =>
        {
            Generator();
            // A null entry sits before the Normal prefab, and the only special prefab is null.
            gen.floorObject.rooms = new[] { null, gen.floorObject.rooms[0] };
            gen.floorObject.specialRooms = new GameObject[] { null };
        });
        Host.Frame();

        var rooms = Host.GetField<List<RectInt>>(gen, "rooms");
        Assert.Contains(rooms, Special);
        // Only normal-size rooms get objects, all from the Normal prefab, while special-size rooms
        // get none.
        Assert.Equal(rooms.Where(r => !Special(r)), gen.GetCreatedRoomObjects().Select(Rect));
        Assert.All(gen.GetCreatedRoomObjects(), r => Assert.Equal("NormalTiles", r.transform.GetChild(0).name));
        // Rooms without an object still count: corridors plus room interiors still reach every
        // room.
        Assert.Equal(rooms.Count, Reached(rooms, Cells(floor, floorTile).Concat(rooms.SelectMany(Inside)).ToHashSet()));
    }

    [Fact]
    public void BspSplit_RefusesWithoutRoomForTwoHalves()
    {
        Assert.False(new BSPNode(new RectInt(0, 0, 12, 12)).Split(6)); // 12 - 6 is not above 6

        // Elongated areas are cut across their longer side; 13 leaves one split point.
        var wide = new BSPNode(new RectInt(0, 0, 13, 10));
        // A cut at 6 across the width of 13 gives halves 6 and 7 wide.
        Assert.True(wide.Split(6));
        Assert.Equal(new RectInt(0, 0, 6, 10), wide.leftChild.bounds);
        Assert.Equal(new RectInt(6, 0, 7, 10), wide.rightChild.bounds);
        Assert.False(wide.Split(6)); // no longer a leaf
        var tall = new BSPNode(new RectInt(2, 3, 10, 13));
        Assert.True(tall.Split(6));
        // The tall node is cut across its height of 13 at y 3 + 6 = 9, leaving 7 rows above the
        // cut.
        Assert.Equal(new RectInt(2, 9, 10, 7), tall.rightChild.bounds);

        // Leaves need minRoomSize plus 2 padding on each side for a room, centred in them.
        wide.CreateRoom(6, 20);
        // Neither wide nor its 6- and 7-wide halves fit 6 + 2 + 2 = 10 cells across, so no room
        // results.
        Assert.Empty(wide.GetRooms());
        var leaf = new BSPNode(new RectInt(10, 20, 14, 10));
        leaf.CreateRoom(6, 8);
        // The 14 × 10 leaf leaves a 10 × 6 area inside its 2-cell padding, so the height is
        // exactly 6.
        Assert.Equal(6, leaf.room.height);
        Assert.InRange(leaf.room.width, 6, 7);
        // The room is centred in that 10 × 6 interior starting at (12, 22); a width of 7 gives x =
        // 12 + 3 / 2 = 13 by integer division.
        Assert.Equal(new Vector2Int(12 + (10 - leaf.room.width) / 2, 22), leaf.room.position);
    }

    [Theory]
    [InlineData(10, 10, false)] // 100 cells
    [InlineData(10, 11, true)]  // 110 cells
    [InlineData(15, 6, false)]
    [InlineData(16, 2, true)]   // a side above 15
    [InlineData(2, 16, true)]
    public void FloorObject_SpecialAbove100CellsOrASideAbove15(int width, int height, bool special)
    {
        var floorObject = Asset<FloorObject>("Floor");
        GameObject[] rooms = new GameObject[1], specialRooms = new GameObject[2];
        floorObject.rooms = rooms;
        floorObject.specialRooms = specialRooms;
        // The method returns the same array instance that was assigned.
        Assert.Same(special ? specialRooms : rooms, floorObject.GetRoomArrayBySize(width, height));
        floorObject.rooms = floorObject.specialRooms = null;
        // With both arrays null, the result is empty rather than null.
        Assert.Empty(floorObject.GetRoomArrayBySize(width, height));
    }
}

using System.Linq;
using Cinemachine;
using StandIn;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

public class FloorGenerationTests : GameTest
{
    private RoomManager manager;
    private GameObject player;
    private AstarPath astar;
    private Image veil;

    private static GameObject RoomPrefab(string name, int roomType = 0)
    {
        var go = Prefab(name);
        var room = go.AddComponent<Room>();
        room.roomType = roomType;
        room.doors = new Door[4];
        for (int i = 0; i < 4; i++)
        {
            room.doors[i] = Obj("Door" + i, 0, 0, go.transform).AddComponent<Door>();
            room.doors[i].lightBulb = room.doors[i].gameObject.AddComponent<SpriteRenderer>();
        }
        room.roomBoundingBox = go.AddComponent<BoxCollider2D>();
        return go;
    }

    private void BuildScene(int floorCount = 1)
    {
        Host.Build(() =>
        {
            player = Obj("Player", 1000, 1000);
            Obj("Virtual Camera").AddComponent<CinemachineConfiner>();
            astar = Obj("AstarPathfinding").AddComponent<AstarPath>();
            var gm = Obj("GameOverManager").AddComponent<GameOverManager>();
            gm.enabled = false;
            veil = gm.gameObject.AddComponent<Image>();
            gm.uiVeil = veil;
            var floors = new FloorObject[floorCount];
            for (int f = 0; f < floorCount; f++)
            {
                floors[f] = Asset<FloorObject>("Floor" + f);
                floors[f].rooms = new[] { RoomPrefab("Normal" + f) };
                floors[f].bossRooms = new[] { RoomPrefab("Boss" + f) };
                floors[f].specialRooms = Enumerable.Range(6, 6).Select(i => RoomPrefab(i == 11 ? "Start" + f : "Special" + i, i)).ToArray();
            }
            var gen = Obj("RoomGeneration");
            manager = gen.AddComponent<RoomManager>();
            manager.roomMap = Obj("Map").AddComponent<Tilemap>();
            manager.tiles = Enumerable.Range(0, 12).Select(i => (TileBase)Asset<Tile>("Tile" + i)).ToArray();
            manager.width = 10; manager.height = 10; manager.mapLength = 8;
            manager.scaleX = manager.scaleY = 48;
            manager.floors = floors;
            manager.gm = gm;
            manager.playerIcon = Obj("PlayerIcon").transform;
        });
    }

    private int TileIndex(int i, int j) => System.Array.IndexOf(manager.tiles, manager.roomMap.GetTile(new Vector3Int(i, j, 0)));

    [Fact]
    public void J6_FloorGeneration()
    {
        BuildScene();
        Host.Frame();

        Assert.Equal(1f, veil.color.a);
        int cells = 0;
        foreach (var room in manager.roomsObject)
        {
            Vector3Int c = room.tileRoom;
            cells++;
            Assert.NotEqual(0, TileIndex(c.x, c.y));
            Assert.Equal(new Vector3((c.x - 5) * 48f, (c.y - 5) * 48f, 0), room.transform.position);
            Assert.Same(manager.transform, room.transform.parent);
            if (TileIndex(c.x, c.y) != 1 && c != manager.bossRoomExit)
            {
                // A room opens toward every occupied neighbour.
                var expected = new[] { ("up", 0, 1), ("down", 0, -1), ("left", -1, 0), ("right", 1, 0) }
                    .Where(d => TileIndex(c.x + d.Item2, c.y + d.Item3) > 0).Select(d => d.Item1);
                Assert.Equal(expected, room.directions);
            }
        }
        int occupied = 0;
        for (int i = 0; i < 10; i++) for (int j = 0; j < 10; j++) if (TileIndex(i, j) > 0) occupied++;
        Assert.Equal(occupied, cells);
        Assert.True(manager.roomsObject.Single(r => r.tileRoom == manager.bs).isBoss);
        Assert.StartsWith("Boss0", manager.roomsObject.Single(r => r.tileRoom == manager.bs).name);
        var start = manager.roomsObject.Single(r => r.name.StartsWith("Start0"));
        Assert.Equal(11, TileIndex(start.tileRoom.x, start.tileRoom.y));
        Assert.Equal(start.transform.position, player.transform.position);

        Host.Run(1.8f);
        Assert.Equal(0, astar.scanCount);
        Host.Run(0.3f);
        Assert.Equal(1, astar.scanCount);
    }
}

/*
 * Checks RoomManager's floor build from GameTest.BuildLevel on a 10 × 10 grid. Every occupied tile
 * gets one room, placed 48 units per cell from cell (5, 5) and opening toward occupied neighbours.
 * There is one boss room and one start room, and the player is moved onto the start room. A
 * pathfinding scan is expected once, between 1.8 and 2.1 s.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

public class FloorGenerationTests : GameTest
{
    private GameObject player;
    private AstarPath astar;

    private void BuildScene(int mapLength)
    {
        Host.Build(() =>
        {
            // The player starts far away at (1000, 1000), so landing on the start room shows that
            // it was moved.
            player = Obj("Player", 1000, 1000);
            BuildLevel(1, mapLength);
        });
        astar = GameObject.Find("AstarPathfinding").GetComponent<AstarPath>();
    }

    /// <summary>
    /// Gives the index of the cell's tile in manager.tiles: 0 is empty, above 0 is occupied, and −1
    /// is a tile not in the array.
    /// </summary>
    private int TileIndex(int i, int j) => System.Array.IndexOf(manager.tiles, manager.roomMap.GetTile(new Vector3Int(i, j, 0)));

    [Theory]
    [InlineData(8, false)]
    [InlineData(8, true)] // the boss cell lands on the grid's centre
    [InlineData(100, false)] // the walk gets stuck long before its last step
    public void J6_FloorGeneration(int mapLength, bool bossAtCentre)
    {
        if (bossAtCentre)
        {
            int seed = 0;
            // Finds the first seed whose first two Range(1, 7) draws are both 5, then re-seeds
            // with it so generation replays those draws.
            do Random.InitState(++seed); while (Random.Range(1, 7) != 5 || Random.Range(1, 7) != 5);
            Random.InitState(seed);
        }
        BuildScene(mapLength);
        Host.Frame();

        Assert.Equal(1f, veil.color.a);
        int cells = 0;
        foreach (var room in manager.roomsObject)
        {
            Vector3Int c = room.tileRoom;
            cells++;
            Assert.NotEqual(0, TileIndex(c.x, c.y));
            // For example, cell (7, 3) sits at ((7 − 5) × 48, (3 − 5) × 48) = (96, −96).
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
        var boss = manager.roomsObject.Single(r => r.tileRoom == manager.bs);
        Assert.True(boss.isBoss);
        Assert.NotEmpty(boss.directions); // it opens toward the walk
        Assert.StartsWith("F0-Boss", manager.roomsObject.Single(r => r.tileRoom == manager.bs).name);
        var start = manager.roomsObject.Single(r => r.name.StartsWith("F0-Special11"));
        Assert.Equal(11, TileIndex(start.tileRoom.x, start.tileRoom.y));
        Assert.Equal(start.transform.position, player.transform.position);

        Host.Run(1.8f);
        Assert.Equal(0, astar.scanCount);
        Host.Run(0.3f);
        Assert.Equal(1, astar.scanCount);
    }
}

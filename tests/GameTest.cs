using System;
using System.Linq;
using Cinemachine;
using StandIn;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// Base of every test: a fresh engine stand-in with the project's layers, and small helpers to build
/// scene objects and prefabs in code.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Host.Reset();
        ProjectSettings.Apply();
    }

    public void Dispose() => Host.Reset();

    protected static GameObject Obj(string name, float x = 0, float y = 0, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    protected static GameObject Prefab(string name) => Host.MarkPrefab(new GameObject(name));

    protected static T Asset<T>(string name) where T : ScriptableObject
    {
        var a = ScriptableObject.CreateInstance<T>();
        a.name = name;
        return a;
    }

    protected RoomManager manager;
    protected Image veil;

    protected static Room AddRoom(GameObject go, int roomType = 0)
    {
        var room = go.AddComponent<Room>();
        room.roomType = roomType;
        room.doors = new Door[4];
        for (int i = 0; i < 4; i++)
        {
            room.doors[i] = Obj("Door" + i, 0, 0, go.transform).AddComponent<Door>();
            room.doors[i].lightBulb = room.doors[i].gameObject.AddComponent<SpriteRenderer>();
        }
        room.roomBoundingBox = go.AddComponent<BoxCollider2D>();
        return room;
    }

    /// <summary>
    /// The game scene's floor generation as the scene joins it (inside Host.Build, with a "Player"): the
    /// confiner, pathfinding, a disabled game-over manager with its veil and a 10 x 10 RoomManager whose
    /// floors hold rooms named F{f}-Normal, F{f}-Boss and F{f}-Special6 to 11 (11 is the start).
    /// </summary>
    protected GameOverManager BuildLevel(int floorCount, int mapLength = 8)
    {
        Obj("Virtual Camera").AddComponent<CinemachineConfiner>();
        Obj("AstarPathfinding").AddComponent<AstarPath>();
        var gm = Obj("GameOverManager").AddComponent<GameOverManager>();
        gm.enabled = false;
        veil = gm.uiVeil = gm.gameObject.AddComponent<Image>();
        manager = Obj("RoomGeneration").AddComponent<RoomManager>();
        manager.roomMap = Obj("Map").AddComponent<Tilemap>();
        manager.tiles = Enumerable.Range(0, 12).Select(i => (TileBase)Asset<Tile>("Tile" + i)).ToArray();
        manager.width = manager.height = 10;
        manager.mapLength = mapLength;
        manager.scaleX = manager.scaleY = 48;
        manager.gm = gm;
        manager.playerIcon = Obj("PlayerIcon").transform;
        manager.floors = new FloorObject[floorCount];
        for (int f = 0; f < floorCount; f++)
        {
            var floor = manager.floors[f] = Asset<FloorObject>("Floor" + f);
            floor.rooms = new[] { AddRoom(Prefab($"F{f}-Normal")).gameObject };
            floor.bossRooms = new[] { AddRoom(Prefab($"F{f}-Boss")).gameObject };
            floor.specialRooms = Enumerable.Range(6, 6).Select(i => AddRoom(Prefab($"F{f}-Special{i}"), i).gameObject).ToArray();
        }
        return gm;
    }
}

/*
 * Exercises floor generation and switching, a single room's start, enemy spawn and door sequence,
 * and door motion, colour and blocking. Builder helpers create objects inside Host.Build and fill
 * the player, room, confiner and music fields, so every test calls one of them first. Tests then
 * step time with Host.Frame or Host.Run and read manager, room and door state.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using StandIn;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

public class RoomTests : GameTest
{
    private GameObject player;
    private Room room;
    private CinemachineConfiner confiner;
    private RoomAudioManager music;

    /// <summary>
    /// The player starts at (1000, 1000), far from any room, so AssertFloor's position check proves
    /// generation moved it. The confiner is looked up by object name only after the base build has
    /// run.
    /// </summary>
    private void BuildLevel(int floorCount)
    {
        player = Obj("Player", 1000, 1000);
        base.BuildLevel(floorCount);
        confiner = GameObject.Find("Virtual Camera").GetComponent<CinemachineConfiner>();
    }

    /// <summary>
    /// Checks that the index and the floor object agree and that every listed room carries the
    /// floor prefix, e.g. "F1-" on floor 1. It checks that the list size equals the Room components
    /// under the manager, so no rooms are left over from an earlier floor. It also checks that the
    /// player stands on the one room named "F{f}-Special11"; Single throws if there are none or
    /// several.
    /// </summary>
    private void AssertFloor(int f)
    {
        Assert.Equal(f, manager.GetCurrentFloorIndex());
        Assert.Same(manager.floors[f], manager.GetCurrentFloor());
        Assert.NotEmpty(manager.roomsObject);
        Assert.All(manager.roomsObject, r => Assert.StartsWith($"F{f}-", r.name));
        Assert.Equal(manager.roomsObject.Count, manager.GetComponentsInChildren<Room>().Length);
        Assert.Equal(manager.roomsObject.Single(r => r.name.StartsWith($"F{f}-Special11")).transform.position, player.transform.position);
    }

    [Fact]
    public void J7_NextFloor()
    {
        Host.Build(() => BuildLevel(3));
        Host.Frame();
        AssertFloor(0);
        // The rooms are copied before switching floors so the old instances can still be checked
        // after the list is rebuilt.
        Room[] first = manager.roomsObject.ToArray();

        manager.NextFloor();
        Host.Frame();
        // Unity's overloaded == reports destroyed objects as null, so this passes only if every
        // old room was destroyed.
        Assert.All(first, r => Assert.True(r == null));
        AssertFloor(1);

        // With 3 floors, two advances from floor 1 go 1→2→0, so advancing wraps past the last
        // floor.
        manager.AdvanceToNextFloor();
        manager.AdvanceToNextFloor();
        Host.Frame();
        AssertFloor(0);

        // SetFloorType changes the current floor at once, without a frame. GenerateNewFloor(1)
        // then sets index 1 regardless.
        manager.SetFloorType(2);
        Assert.Same(manager.floors[2], manager.GetCurrentFloor());
        manager.GenerateNewFloor(1);
        Host.Frame();
        AssertFloor(1);
    }

    [Fact]
    public void RoomManager_OutOfRangeFloorKeepsTheFloor()
    {
        Host.Build(() => BuildLevel(2));
        Host.Frame();
        Room[] rooms = manager.roomsObject.ToArray();
        // The veil is cleared so that the alpha of 1 asserted below can only come from these calls
        // or the frame after them.
        veil.color = Color.clear;

        // With 2 floors, index 2 is one past the end and -2 and 5 are out of range too. None of
        // them may change the floor index or rebuild the rooms.
        manager.GenerateNewFloor(2);
        manager.GenerateNewFloor(-2);
        manager.SetFloorType(5);
        Host.Frame();
        Assert.Equal(1f, veil.color.a);
        Assert.Equal(0, manager.GetCurrentFloorIndex());
        Assert.Same(manager.floors[0], manager.GetCurrentFloor());
        Assert.Equal(rooms, manager.roomsObject);
        Assert.All(rooms, r => Assert.True(r != null));
    }

    /// <summary>
    /// The track is disabled so its own update never runs; these tests read only its pause flag.
    /// </summary>
    private static AudioPlayer Track(string name)
    {
        var track = Obj(name).AddComponent<AudioPlayer>();
        track.player = track.gameObject.AddComponent<AudioSource>();
        track.enabled = false;
        return track;
    }

    // One room at (100, 0); spawn point 0 sits in a wall, spawn point 1 at (100, -5) is clear.
    private void BuildRoom(int enemiesCount)
    {
        Host.Build(() =>
        {
            player = Obj("Player");
            confiner = Obj("Virtual Camera").AddComponent<CinemachineConfiner>();
            manager = Obj("RoomGeneration").AddComponent<RoomManager>();
            // The manager is disabled so it generates no floors; only its map and player icon are
            // used.
            manager.enabled = false;
            manager.roomMap = Obj("Map").AddComponent<Tilemap>();
            manager.playerIcon = Obj("PlayerIcon").transform;
            music = Obj("Music").AddComponent<RoomAudioManager>();
            music.floorAudio = new[] { Track("Floor0"), Track("Floor1") };

            var grunt = Prefab("Grunt");
            grunt.AddComponent<Enemy>().enabled = false;
            room = AddRoom(Obj("Room", 100, 0));
            // Three of the four directions are listed. After 0.35 s the test expects only the
            // third door to be inactive.
            room.directions = new List<string> { "up", "right", "left" };
            // The player icon is expected at the cell centre, (3 + 0.5, 4 + 0.5) = (3.5, 4.5).
            room.tileRoom = new Vector3Int(3, 4, 0);
            room.enemies = new[] { grunt };
            room.enemiesCount = enemiesCount;
            var wall = Obj("SpawnInWall", 0, 5, room.transform);
            // The first spawn point, at world (100, 5), is inside a 10×10 wall box, so enemies are
            // expected only around the clear point at (100, -5).
            wall.layer = ProjectSettings.Wall;
            wall.AddComponent<BoxCollider2D>().size = new Vector2(10, 10);
            room.enemySpawnLocation = new[] { wall.transform, Obj("SpawnClear", 0, -5, room.transform).transform };
        });
    }

    [Fact]
    public void J8_RoomSequence()
    {
        BuildRoom(2);
        Host.Run(0.2f);
        // All doors are still active at 0.2 s. The inactive one appears between 0.2 s and 0.35 s.
        Assert.All(room.doors, d => Assert.True(d.gameObject.activeSelf));
        Host.Run(0.15f);
        Assert.Equal(new[] { true, true, false, true }, room.doors.Select(d => d.gameObject.activeSelf));
        Assert.False(room.started);
        Assert.Empty(room.enemiesList);

        // At (90, 0) the player is 10 units from the room centre, which starts the room.
        player.transform.position = new Vector3(90, 0, 0);
        Host.Frame();
        Assert.True(room.started);
        Assert.All(room.doors, d => Assert.True(d.enabled));
        Assert.Equal(2, room.enemiesList.Count);
        // The two enemies get offcenter values 0 and 0.5. All of them spawn within 1.5 units of
        // the clear point.
        Assert.Equal(new[] { 0f, 0.5f }, room.enemiesList.Select(e => e.GetComponent<Enemy>().offcenter));
        foreach (GameObject e in room.enemiesList)
        {
            Assert.Same(room, e.GetComponent<Enemy>().parent);
            Assert.Same(room.transform, e.transform.parent);
            Assert.InRange(e.transform.position.x, 98.5f, 101.5f);
            Assert.InRange(e.transform.position.y, -6.5f, -3.5f);
        }
        Assert.Same(room.roomBoundingBox, confiner.m_BoundingShape2D);
        Assert.Equal(new Vector3(3.5f, 4.5f, 0), manager.playerIcon.position);
        // Entering the room unpauses the second floor track and pauses the first.
        Assert.Equal(new[] { false, true }, music.floorAudio.Select(t => t.pause));

        // At the origin the player is 100 units away and the enemies are deactivated. Coming back
        // to (95, 0) reactivates them without spawning more, so the count stays 2.
        player.transform.position = Vector3.zero;
        Host.Frame();
        Assert.All(room.enemiesList, e => Assert.False(e.activeSelf));
        player.transform.position = new Vector3(95, 0, 0);
        Host.Frame();
        Assert.All(room.enemiesList, e => Assert.True(e.activeSelf));
        Assert.Equal(2, room.enemiesList.Count);

        // CompletedFloor marks the room completed and disables every door.
        room.CompletedFloor();
        Assert.True(room.completed);
        Assert.All(room.doors, d => Assert.False(d.enabled));
    }

    [Fact]
    public void Room_WithoutEnemiesDoorsStayOpen()
    {
        // With enemiesCount 0 the room still starts, but its doors are never closed.
        BuildRoom(0);
        player.transform.position = new Vector3(95, 0, 0);
        Host.Frame();
        Assert.True(room.started);
        Assert.False(room.doorsClosed);
        Assert.All(room.doors, d => Assert.False(d.enabled));
        Assert.Empty(room.enemiesList);
    }

    // A room at the origin with one door above it (dirs up) and a player body below the door.
    private Door BuildDoor(bool locked)
    {
        // The door is enabled only when locked. The player at (0, 5) has a rigidbody and collider
        // so it can touch the door's 2×1 box, which spans y 9.5 to 10.5.
        Door door = null;
        Host.Build(() =>
        {
            var parent = Obj("Room").AddComponent<Room>();
            parent.enabled = false;
            door = Obj("DoorUp", 0, 10, parent.transform).AddComponent<Door>();
            door.parent = parent;
            door.dirs = Vector3.up;
            door.enabled = locked;
            door.movementSpeed = 2;
            door.lockedColour = Color.red;
            door.unlockedColour = Color.green;
            door.lightBulb = door.gameObject.AddComponent<SpriteRenderer>();
            door.anim = door.gameObject.AddComponent<Animator>();
            door.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(2, 1);
            player = Obj("Player", 0, 5);
            player.AddComponent<Rigidbody2D>();
            player.AddComponent<CircleCollider2D>();
        });
        Host.Frame();
        return door;
    }

    [Fact]
    public void J9_Doors()
    {
        // An unlocked door starts with direction 0 and a green light.
        Door door = BuildDoor(locked: false);
        Assert.Equal(0f, door.direction);
        Assert.Equal(Color.green, door.lightBulb.color);

        door.enabled = true;
        // At movementSpeed 2, 0.25 s moves direction to 0.5. The light stays green and "Down" is
        // not fired until the end is reached.
        Host.Run(0.25f);
        Assert.Equal(0.5f, door.direction, 1);
        Assert.Equal(Color.green, door.lightBulb.color);
        Assert.DoesNotContain("Down", door.anim.triggers);
        // Direction reaches 1 at 0.5 s. By 0.75 s the light is red and "Down" is the last trigger.
        Host.Run(0.5f);
        Assert.Equal(Color.red, door.lightBulb.color);
        Assert.Equal("Down", door.anim.triggers.Last());

        door.enabled = false;
        // Disabling runs direction back to 0 in 0.5 s, turns the light green and fires "Up".
        Host.Run(0.6f);
        Assert.Equal(0f, door.direction);
        Assert.Equal(Color.green, door.lightBulb.color);
        Assert.Equal("Up", door.anim.triggers.Last());

        // Moving the player into the unlocked door's box sends it to (0, 48) after one frame.
        player.transform.position = new Vector3(0, 9.5f, 0);
        Host.Frame();
        Assert.Equal(new Vector3(0, 48, 0), player.transform.position);
    }

    [Fact]
    public void Door_TriggersFireOncePerEnd()
    {
        Door door = BuildDoor(locked: false);
        door.enabled = true;
        Host.Run(1f);
        // After a full second at the closed end, "Down" appears exactly once, so the trigger fires
        // only when the end is reached.
        Assert.Single(door.anim.triggers, "Down");
        int count = door.anim.triggers.Count;
        door.enabled = false;
        Host.Run(1f);
        // Only one "Up" is added after the point where the "Down" triggers end.
        Assert.Equal(new[] { "Up" }, door.anim.triggers.Skip(count));
    }

    [Fact]
    public void Door_LockedDoorKeepsThePlayerIn()
    {
        BuildDoor(locked: true);
        player.transform.position = new Vector3(0, 9.5f, 0);
        Host.Frame();
        // A locked door leaves the player where it was placed inside the door box.
        Assert.Equal(new Vector3(0, 9.5f, 0), player.transform.position);
    }
}

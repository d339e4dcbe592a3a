/*
 * Drives RoomData and HealthSystem components through a test host. Objects are wired up inside
 * Host.Build; frames, key presses, clicks and elapsed time are then advanced by hand before the
 * tests check component state, heart sprites, GUI labels and logged warnings. Heart rows are read
 * back as strings of indices into one shared five-sprite array.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RoomDataTests : GameTest
{
    [Fact]
    public void J31_RoomData()
    {
        RoomData room = null, prefab = null;
        Host.Build(() =>
        {
            room = Obj("Room").AddComponent<RoomData>();
            room.width = 0;
            room.height = -2;
            prefab = Prefab("RoomPrefab").AddComponent<RoomData>();
            prefab.width = 0;
        });
        // Both nonpositive sides, width 0 and height -2, read back as 10 after Awake.
        Assert.Equal(new Vector2Int(10, 10), room.GetSize()); // fixed on Awake
        Assert.Equal(0, prefab.width); // a prefab never wakes

        room.height = 8;
        // With the size now 10 by 8, a space fits only when each side is at least the room's. 9 is
        // narrower than 10, and 7 is lower than 8.
        Assert.True(room.CanFitInSpace(10, 8));
        Assert.False(room.CanFitInSpace(9, 20));
        Assert.False(room.CanFitInSpace(20, 7));
        // Matching is exact and ordered, so the swapped 8 by 10 fails.
        Assert.True(room.MatchesDimensions(10, 8));
        Assert.False(room.MatchesDimensions(8, 10));
        // With no tolerance given, sides 2 off on each axis (12 vs 10, 6 vs 8) still count as
        // close, but 3 off does not. Passing 3 as the tolerance admits 13.
        Assert.True(room.IsCloseToDimensions(12, 6));
        Assert.False(room.IsCloseToDimensions(13, 8));
        Assert.True(room.IsCloseToDimensions(13, 8, 3));

        // Suitability goes by the longer side, bounds included.
        room.minRoomSizeToUse = 8;
        room.maxRoomSizeToUse = 12;
        // The longer sides here are 12, 8, 3 and 13 against the range 8 to 12, so only the first
        // two pass.
        Assert.True(room.IsSuitableForRoomSize(12, 7));
        Assert.True(room.IsSuitableForRoomSize(2, 8));
        Assert.False(room.IsSuitableForRoomSize(3, 3));
        Assert.False(room.IsSuitableForRoomSize(13, 1));
    }
}

public class HealthSystemTests : GameTest
{
    private readonly Sprite[] sprites = Enumerable.Range(0, 5).Select(i => new Sprite("Heart" + i)).ToArray();
    private HealthSystem health;

    /// <summary>
    /// Maps each heart image back to its sprite's position in sprites, so a row reads as digits
    /// such as 44420. An unknown sprite would show as -1.
    /// </summary>
    private string Hearts() => string.Concat(health.heartImages.Select(i => Array.IndexOf(sprites, i.sprite)));

    [Fact]
    public void J32_FiveHeartHealth()
    {
        Transform container = null;
        HealthUISetup setup = null;
        HealthTester tester = null;
        Host.Build(() =>
        {
            var canvas = Obj("Canvas");
            container = Obj("Hearts", 0, 0, canvas.transform).transform;
            Obj("OldHeart", 0, 0, container);
            var heart = Prefab("Heart");
            heart.AddComponent<RectTransform>();
            heart.AddComponent<Image>();
            health = Obj("Player").AddComponent<HealthSystem>();
            health.heartSprites = sprites;
            setup = canvas.AddComponent<HealthUISetup>();
            setup.heartContainer = container;
            setup.heartPrefab = heart;
            setup.healthSystem = health;
            tester = Obj("Tester").AddComponent<HealthTester>();
            tester.healthSystem = health;
            tester.healAmount = 3;
            tester.testHealthValue = 50;
        });
        setup.CreateHeartUI(); // from the editor's menu
        Host.Frame();

        // Only the five new hearts remain, so the pre-existing OldHeart child is gone. Their
        // images are wired into heartImages in child order.
        var hearts = container.Cast<Transform>().ToList();
        Assert.Equal(Enumerable.Range(0, 5).Select(i => "Heart_" + i), hearts.Select(h => h.name));
        Assert.Equal(hearts.Select(h => h.GetComponent<Image>()), health.heartImages);
        // Heart 2 sits at x 120, which fits 60 units per heart starting from 0.
        Assert.Equal(new Vector2(120, 0), ((RectTransform)hearts[2]).anchoredPosition);
        Assert.Equal(new Vector2(50, 50), ((RectTransform)hearts[4]).sizeDelta);
        Assert.Equal("44444", Hearts());
        Assert.DoesNotContain(Host.Logs, l => l.StartsWith("Warning"));

        // Holds a key for a single frame, so each tap triggers once.
        void Key(string key) { Host.Press(key); Host.Frame(); Host.Release(key); }
        Key("q");
        Key("q");
        Assert.Equal("44442", Hearts()); // 90: the last heart half full
        Assert.Equal(new[] { "Current Health: 90.0", "Health %: 90.0%", "Is Alive: True", "Is Full Health: False", "Controls:",
            "Q - Take 5 damage", "E - Heal 3", "R - Set health to 50", "Test Examples" }, Host.GuiLabels);
        Key("e");
        Assert.Equal(93f, health.currentHealth);
        Key("e");
        Key("e");
        Key("e");
        // Heal 3 lifts 90 to 93. Three more taps would reach 102 but stop at the 100 maximum.
        Assert.Equal(100f, health.currentHealth);
        Assert.Contains("Is Full Health: True", Host.GuiLabels);
        Key("r");
        // Setting 50 gives two full hearts of 20 and 10 of the third, shown as index 2.
        Assert.Equal("44200", Hearts());

        Host.Click("Test Examples");
        Host.Frame();
        // The test expects 85 right after the click, 60 just after two seconds and 35 just after
        // four. Each drop of 25 therefore waits about two seconds.
        Assert.Equal(85f, health.currentHealth);
        Assert.Equal("44441", Hearts());
        Host.Run(1.9f);
        Assert.Equal(85f, health.currentHealth);
        Host.Run(0.2f);
        Assert.Equal("44400", Hearts());
        Host.Run(1.8f);
        Assert.Equal(60f, health.currentHealth);
        Host.Run(0.2f);
        Assert.Equal(35f, health.currentHealth);
        Assert.Equal("43000", Hearts()); // 35: three quarters
    }

    // A heart is a fifth of maxHealth (50 here): empty 0, partial 1 to 3 by whole quarters (at least 1), full 4.
    [Theory]
    [InlineData(-5, 0, "00000")]
    [InlineData(10.5f, 10.5f, "41000")]
    [InlineData(29.95f, 29.95f, "44300")]
    [InlineData(35, 35, "44420")]
    [InlineData(75, 50, "44444")]
    public void HealthSystem_HeartSpritesByFifths(float set, float expected, string hearts)
    {
        health = Obj("Player").AddComponent<HealthSystem>();
        health.maxHealth = 50;
        health.heartSprites = sprites;
        health.heartImages = Enumerable.Range(0, 5).Select(i => Obj("Heart" + i).AddComponent<Image>()).ToArray();
        Host.Frame();

        // Traced rows: -5 clamps to 0 and is not alive. 10.5 leaves 0.5 of the second heart of 10,
        // still index 1. 29.95 leaves 9.95, floored to 3 quarters. 75 clamps to 50.
        health.SetHealth(set);
        Assert.Equal(expected, health.currentHealth);
        Assert.Equal(hearts, Hearts());
        Assert.Equal(expected > 0, health.IsAlive());
        // Overshooting damage and healing clamp to 0 and to maxHealth 50.
        health.TakeDamage(200);
        Assert.Equal(0f, health.currentHealth);
        health.Heal(200);
        Assert.Equal(50f, health.currentHealth);
    }

    [Fact]
    public void HealthSystem_ValidateSetupWarnsAboutMissingHearts()
    {
        health = Obj("Player").AddComponent<HealthSystem>();
        health.heartSprites = sprites.Take(4).ToArray();
        // Four sprites, six images and a null at index 2 each produce one warning, in that order.
        health.heartImages = Enumerable.Range(0, 6).Select(i => i == 2 ? null : Obj("Heart" + i).AddComponent<Image>()).ToArray();
        Host.Frame();

        Assert.Equal(new[]
        {
            "Warning: HealthSystem: needs 5 heart sprites, has 4",
            "Warning: HealthSystem: needs 5 heart images, has 6",
            "Warning: HealthSystem: heart image 2 is not assigned",
        }, Host.Logs.Where(l => l.StartsWith("Warning")));
    }
}

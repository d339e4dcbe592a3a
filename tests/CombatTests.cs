using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Scene pieces shared by the combat, boss and run tests.
/// </summary>
public abstract class ArenaTest : GameTest
{
    // The player as the game scene holds it: body, health UI, item strip, swing sound, main camera.
    protected static PlayerMovement Player(float x = 0, float y = 0)
    {
        // A camera tagged MainCamera is part of the player's scene; Unity's Camera.main returns
        // the first enabled camera with that tag.
        var cam = Obj("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        var go = Obj("Player", x, y);
        go.tag = "Player";
        // The dart test builds its hit mask as 1 << ProjectSettings.Player, so this layer is what
        // lets a dart damage the player.
        go.layer = ProjectSettings.Player;
        go.AddComponent<CircleCollider2D>();
        var pm = go.AddComponent<PlayerMovement>();
        pm.rb = go.AddComponent<Rigidbody2D>();
        pm.difficulty = 1;
        // Each player gets a fresh PickupItem asset, so the ability tests can set its ability
        // flags per build.
        pm.baseStats = Asset<PickupItem>("Base");
        pm.itL = go.AddComponent<ItemLoader>();
        pm.itL.pm = pm;
        pm.huim = go.AddComponent<HealthUIManager>();
        // The swing sound is a child of the player, while its settings manager sits on a separate
        // root object.
        pm.sp = Obj("Swing Sound", 0, 0, go.transform).AddComponent<SoundPlayer>();
        pm.sp.sm = Obj("Settings").AddComponent<SettingsManager>();
        pm.swingAnimation = new[] { Prefab("Swing") };
        return pm;
    }

    /// <summary>
    /// Instances of these prefabs are found later by name with a (Clone) suffix, such as
    /// Particles(Clone) or Spark(Clone).
    /// </summary>
    protected static GameObject Particles(string name = "Particles")
    {
        var p = Prefab(name);
        p.AddComponent<ParticleSystem>();
        return p;
    }

    /// <summary>
    /// The prefab itself is not returned by Shots(): the test without a player expects no shots at
    /// all after the shooter is built.
    /// </summary>
    protected static GameObject Shot()
    {
        var s = Prefab("Shot");
        s.AddComponent<Rigidbody2D>();
        s.AddComponent<BossProjectile>();
        return s;
    }

    /// <summary>
    /// J15 shows how the colour is chosen: takeDamage with false gives col[0], white, and with true
    /// gives col[1], red.
    /// </summary>
    protected static DamageIndicator Indicator(Transform parent, float x = 0, float y = 0)
    {
        var di = Obj("Indicator", x, y, parent).AddComponent<DamageIndicator>();
        var text = Prefab("DamageText");
        Obj("Label", 0, 0, text.transform).AddComponent<TextMeshProUGUI>();
        di.textPrefab = text;
        di.range = 2;
        di.col = new[] { Color.white, Color.red };
        di.bp = Particles();
        return di;
    }

    /// <summary>
    /// The name must match exactly, so spawned copies are looked up with their (Clone) suffix.
    /// </summary>
    protected static List<GameObject> Named(string name) => Host.SceneObjects().Where(g => g.name == name).ToList();
    /// <summary>
    /// Each damage-text clone holds its label as child 0; J15 reads index 1 as the text of the
    /// second hit.
    /// </summary>
    protected static List<TextMeshProUGUI> Texts() => Named("DamageText(Clone)").Select(g => g.transform.GetChild(0).GetComponent<TextMeshProUGUI>()).ToList();
    protected static List<BossProjectile> Shots() => UnityEngine.Object.FindObjectsOfType<BossProjectile>().ToList();

    /// <summary>
    /// Passes when the two points lie within the tolerance by Euclidean distance, 0.01 units by
    /// default.
    /// </summary>
    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");
}

/// <summary>
/// Each test builds its own scene through a helper that fills these fields inside Host.Build;
/// enemies grows with each MakeEnemy call, so index 0 is the first enemy made.
/// </summary>
public class CombatTests : ArenaTest
{
    private PlayerMovement pm;
    private itemCharge charge;
    private Room room;
    private Door door;
    private readonly List<Enemy> enemies = new List<Enemy>();

    // ---- J14 ----
    private void BuildAbilities(bool whirlwind = false, bool orb = false)
    {
        // Builds the player and a three-slot ability bar, read by the tests as slot 0 dash on
        // space, slot 1 whirlwind on q and slot 2 dilation orb on f.
        Host.Build(() =>
        {
            pm = Player();
            pm.baseStats.whirlWindAbility = whirlwind;
            pm.baseStats.timeDialationOrbAbility = orb;
            pm.dashBaseTime = 0.2f;
            charge = Obj("Abilities").AddComponent<itemCharge>();
            charge.pm = pm;
            charge.keyInputs = new[] { "space", "q", "f" };
            charge.sl = new GameObject[3];
            charge.itemSlider = new Slider[3];
            charge.backgroundColour = new Image[3];
            for (int i = 0; i < 3; i++)
            {
                charge.sl[i] = Obj("Ability" + i, 0, 0, charge.transform);
                charge.itemSlider[i] = charge.sl[i].AddComponent<Slider>();
                charge.backgroundColour[i] = charge.sl[i].AddComponent<Image>();
            }
            // colours[0] marks a ready slot and colours[1] a charging one, since J14 asserts green
            // before the dash and red after it.
            charge.colours = new[] { Color.green, Color.red };
            // Each slot has a 4 s cooldown, so after 1 s of recovery the slider reads 1 / 4 =
            // 0.25.
            charge.cooldown = new[] { 4f, 4f, 4f };
            charge.cooldownCount = new float[3];
            charge.dialationMult = 1;
        });
        Host.Aim(5, 0);
        Host.Frame();
    }

    /// <summary>
    /// Holds the key down for exactly one frame; the next Frame or Run sees it released.
    /// </summary>
    private static void Tap(string key)
    {
        Host.Press(key);
        Host.Frame();
        Host.Release(key);
    }

    [Fact]
    public void J14_Abilities()
    {
        // With only the orb owned, the test expects the dash slot to start full and green before
        // any input.
        BuildAbilities(orb: true);
        Assert.Equal(1f, Time.timeScale); // no "gamespeed" stored: normal speed
        Assert.False(charge.sl[1].activeSelf); // whirlwind not owned
        Assert.True(charge.sl[2].activeSelf);
        Assert.Equal(1f, charge.itemSlider[0].value);
        Assert.Equal(Color.green, charge.backgroundColour[0].color);

        Tap("space");
        Assert.True(pm.data_dashing); // dash-slash
        Assert.Equal(0f, charge.itemSlider[0].value);
        Host.Run(1f);
        Assert.Equal(0.25f, charge.itemSlider[0].value, 2);
        Assert.Equal(Color.red, charge.backgroundColour[0].color); // charging

        Tap("f");
        Host.Frame();
        Assert.Equal(0.25f, Time.timeScale);
        Host.Run(7.8f); // 1.95 s of game time
        Assert.Equal(0.25f, Time.timeScale);
        // 7.8 + 0.4 = 8.2 run seconds at timeScale 0.25 is 2.05 game seconds, so the slowdown ends
        // between 1.95 and 2.05 game seconds.
        Host.Run(0.4f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Abilities_WhirlwindOnlyWhenOwned(bool owned)
    {
        BuildAbilities(whirlwind: owned);
        Tap("q");
        Assert.Equal(owned, charge.sl[1].activeSelf);
        // Each swing logs a line starting with "Speed: ", so one q tap gives three such lines when
        // whirlwind is owned and none when it is not.
        Assert.Equal(owned ? 3 : 0, Host.Logs.Count(l => l.StartsWith("Speed: "))); // three swings at once
    }

    [Fact]
    public void Abilities_DilationScalesGamespeedAndCooldownMultSpeedsRecovery()
    {
        // Stored before the build so start-up reads it, and timeScale begins at 2 instead of 1.
        PlayerPrefs.SetFloat("gamespeed", 2);
        BuildAbilities(orb: true);
        pm.movementAbilityCooldownMult = 0.5f;
        Assert.Equal(2f, Time.timeScale);
        Tap("space");
        Host.Run(0.25f); // 0.5 s of game time drains 1 s of cooldown
        // One of the four cooldown seconds recovered gives the same 0.25 that J14 reaches with a
        // full second at normal speed.
        Assert.Equal(0.25f, charge.itemSlider[0].value, 2);
        Tap("f");
        Host.Frame();
        // Dilation multiplies the stored gamespeed: 2 × 0.25 = 0.5.
        Assert.Equal(0.5f, Time.timeScale);
    }

    // ---- J15 ----
    private static EnemyProjectile Gun(Transform parent)
    {
        // With these delays the fan test sees the Shoot warm-up trigger by 0.8 s and the first
        // shot by 1.1 s.
        var ep = Obj("Barrel", 0, 0, parent).AddComponent<EnemyProjectile>();
        ep.delay = new[] { 1f, 0.3f };
        var dart = Prefab("Dart");
        dart.AddComponent<Rigidbody2D>();
        dart.AddComponent<Projectile>().particleDestroy = Particles("Spark");
        ep.projectile = dart;
        ep.shotPoint = ep.transform;
        ep.animator = ep.gameObject.AddComponent<Animator>();
        ep.ps = ep.gameObject.AddComponent<ParticleSystem>();
        ep.speed = 100;
        // With maxammo 1 a magazine holds two shots, followed by a reload pause.
        ep.maxammo = 1;
        return ep;
    }

    /// <summary>
    /// Health 10 means J15's 4.6 and then 6 damage kill on the second hit (10 − 4.6 = 5.4, then
    /// −0.6), while 50 kills at once.
    /// </summary>
    private Enemy MakeEnemy(float x, float y)
    {
        var go = Obj("Enemy", x, y);
        var e = go.AddComponent<Enemy>();
        e.rb = go.AddComponent<Rigidbody2D>();
        e.seeker = go.AddComponent<Seeker>();
        e.positionCycleTime = 1;
        // J15 expects the moving enemy's velocity magnitude to equal this speed of 3.
        e.speed = 3;
        e.nextWaypointDistance = 0.5f;
        e.health = 10;
        e.parent = room;
        // Index 0 of rotationPosition and directionsObject is used when the player is below the
        // enemy and index 1 when it is above; the gun is moved onto the chosen point.
        e.rotationPosition = new[] { Obj("Low", 0, -1, go.transform).transform, Obj("High", 0, 1, go.transform).transform };
        e.directionsObject = new[] { Obj("Front", 0, 0, go.transform), Obj("Back", 0, 0, go.transform) };
        e.gunItem = Obj("Gun", 0, 0, go.transform).transform;
        e.gunSprite = Obj("Gun Sprite", 0, 0, e.gunItem).transform;
        e.r = e.gunItem.gameObject.AddComponent<RotateTowards>();
        e.ep = Gun(e.gunItem);
        e.brokenParticles = Particles();
        e.damageIndicator = Indicator(go.transform);
        // Deaths empty this list, and the room completes only when it becomes empty.
        room.enemiesList.Add(go);
        return e;
    }

    /// <summary>
    /// Enemy i stands at (3 + 2i, 4), so the player's y decides whether the player is below or
    /// above them.
    /// </summary>
    private void BuildEnemies(float playerY, int count)
    {
        Host.Build(() =>
        {
            pm = Player(0, playerY);
            // Only takes the deaths; its own sequence is J8's.
            room = Obj("Room").AddComponent<Room>();
            room.enabled = false;
            door = Obj("Door", 0, 0, room.transform).AddComponent<Door>();
            door.lightBulb = door.gameObject.AddComponent<SpriteRenderer>();
            // The doors start enabled with doorsClosed true; J15 expects the last death to disable
            // them.
            door.enabled = true;
            room.doors = new[] { door };
            room.doorsClosed = true;
            for (int i = 0; i < count; i++) enemies.Add(MakeEnemy(3 + 2 * i, 4));
        });
        Host.Frame();
    }

    [Fact]
    public void J15_Enemies()
    {
        BuildEnemies(-6, 1);
        var enemy = enemies[0];
        // Half a second of running lets the seeker produce a path toward the player at (0, −6).
        Host.Run(0.5f);
        var path = Host.GetField<Path>(enemy, "path");
        Vector3 end = path.vectorPath.Last();
        Assert.InRange(end.x, -8f, 8f); // near the player
        Assert.InRange(end.y, -14f, 2f);
        Assert.Equal(3f, enemy.rb.velocity.magnitude, 3);
        Assert.True(Vector2.Dot(enemy.rb.velocity, end - enemy.transform.position) > 0);
        Assert.True(enemy.directionsObject[0].activeSelf); // player below
        Assert.False(enemy.directionsObject[1].activeSelf);
        Host.Run(1f);
        Assert.NotSame(path, Host.GetField<Path>(enemy, "path")); // repathed after positionCycleTime

        Vector3 at = enemy.transform.position;
        // 4.6 damage with false shows as 4, with the fraction dropped, in col[0] white.
        enemy.takeDamage(4.6f, false);
        var burst = Assert.Single(Named("Particles(Clone)"));
        Assert.Equal(at, burst.transform.position);
        Assert.True(burst.GetComponent<ParticleSystem>().isPlaying);
        var text = Assert.Single(Texts());
        Assert.Equal("4", text.text);
        Assert.Equal(Color.white, text.color);

        // Six more damage takes health from 5.4 below zero: the text for this true-flagged hit is
        // red, and the enemy leaves the list and, being the last, completes the room.
        enemy.takeDamage(6f, true);
        Assert.Equal(Color.red, Texts()[1].color);
        Assert.Empty(room.enemiesList);
        Assert.True(room.completed);
        Assert.False(door.enabled); // doors open
        // Destroy takes effect at the end of the frame, and Unity's overloaded == reports a
        // destroyed object as null.
        Host.Frame();
        Assert.True(enemy == null);
    }

    [Theory]
    [InlineData(-6f, 0)]
    [InlineData(10f, 1)]
    public void Enemy_GunSideFollowsPlayer(float playerY, int side)
    {
        // A player at y −6 is below the enemy at y 4 (side 0); at y 10 it is above it (side 1).
        BuildEnemies(playerY, 1);
        var e = enemies[0];
        Assert.True(e.directionsObject[side].activeSelf);
        Assert.False(e.directionsObject[1 - side].activeSelf);
        Assert.Equal(e.rotationPosition[side].position, e.gunItem.position);
    }

    [Fact]
    public void Enemy_OnlyTheLastDeathCompletesTheRoom()
    {
        BuildEnemies(-6, 2);
        // 50 exceeds the health of 10, so each call kills its enemy.
        enemies[0].takeDamage(50, false);
        Assert.Single(room.enemiesList);
        Assert.False(room.completed);
        enemies[1].takeDamage(50, false);
        Assert.True(room.completed);
    }

    [Fact]
    public void EnemyProjectile_FanWarmupMagazineAndReload()
    {
        EnemyProjectile gun = null;
        // The gun stands alone on a turret at (2, 0) with no enemy, so its own timing is seen
        // directly.
        Host.Build(() => gun = Gun(Obj("Turret", 2, 0).transform));
        int Fired() => gun.animator.triggers.Count(t => t == "Shot");
        Host.Run(0.8f);
        Assert.Equal(new[] { "Shoot" }, gun.animator.triggers); // warm-up once the timer reaches delay[1]
        Host.Run(0.3f);
        // Dart directions are taken from their velocities and rounded to whole degrees, giving a
        // fan of three at −15, 0 and 15 degrees around the unrotated barrel.
        var angles = Named("Dart(Clone)").Select(d =>
        {
            Vector2 v = d.GetComponent<Rigidbody2D>().velocity;
            return Mathf.Round(Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg);
        }).OrderBy(a => a);
        Assert.Equal(new[] { -15f, 0f, 15f }, angles);
        Assert.True(gun.ps.isPlaying);
        Assert.Equal(1, Fired());
        // By 2.6 s the second shot has fired; the next 6 s, up to 8.6 s, add none, and the third
        // shot comes by 9.2 s.
        Host.Run(1.5f);
        Assert.Equal(2, Fired()); // a magazine is maxammo + 1 shots
        Host.Run(6f);
        Assert.Equal(2, Fired()); // 5 s reload
        Host.Run(0.6f);
        Assert.Equal(3, Fired());
    }

    /// <summary>
    /// A loose dart on the projectile layer; a playerLayerMask of 0 gives one that the test expects
    /// never to damage the player.
    /// </summary>
    private static GameObject Dart(float x, float y, int playerMask)
    {
        var d = Obj("Dart", x, y);
        d.layer = ProjectSettings.Projectile;
        d.AddComponent<Rigidbody2D>();
        d.AddComponent<CircleCollider2D>().radius = 0.2f;
        var p = d.AddComponent<Projectile>();
        p.playerLayerMask = playerMask;
        p.particleDestroy = Particles("Spark");
        return d;
    }

    [Fact]
    public void Projectile_DartHurtsPlayerOnOverlapAndBreaksOnOtherHits()
    {
        Host.Build(() =>
        {
            pm = Player();
            var wall = Obj("Wall", 5, 0);
            wall.layer = ProjectSettings.Wall;
            wall.AddComponent<BoxCollider2D>();
        });
        Host.Run(0.1f);
        var hit = Dart(0.8f, 0, 1 << ProjectSettings.Player);
        var flying = Dart(3, 0, 1 << ProjectSettings.Player);
        // At 10 units/s for 0.2 s, the dart starting at x 3 reaches the wall at x 5.
        flying.GetComponent<Rigidbody2D>().velocity = new Vector2(10, 0);
        var blind = Dart(0, 0.6f, 0); // touches the player but can't damage it
        Host.Run(0.2f);
        // Only the overlapping dart damages the player, leaving 90 health.
        Assert.Equal(90f, pm.currentHealth);
        Assert.True(hit == null);
        Assert.True(flying == null); // broke on the wall
        Assert.False(blind == null); // a collision with "Player" breaks nothing
        var sparks = Named("Spark(Clone)");
        // There are two sparks, from the darts that hit the player and the wall; the one past x 4
        // is from the wall hit.
        Assert.Equal(2, sparks.Count);
        Assert.Contains(sparks, s => s.transform.position.x > 4);
    }

    // ---- J16 ----
    private RingShooter BuildShooter(bool player = true)
    {
        // The shooter at (2, 3) has the player 10 units straight above at (2, 13); the player is a
        // bare object named Player.
        RingShooter rs = null;
        Host.Build(() =>
        {
            if (player) Obj("Player", 2, 13);
            rs = Obj("Shooter", 2, 3).AddComponent<RingShooter>();
            rs.projectilePrefab = Shot();
            rs.ringRadius = 1;
            rs.projectileSpeed = 4;
            rs.projectileDamage = 7;
            rs.angleOffsetPerRing = 45;
        });
        Host.Frame();
        return rs;
    }

    private static Vector3 Dir(float degrees) => new Vector3(Mathf.Cos(degrees * Mathf.Deg2Rad), Mathf.Sin(degrees * Mathf.Deg2Rad), 0);

    [Fact]
    public void J16_RingShooter()
    {
        var rs = BuildShooter();
        // Each ring of 4 fires at 90° steps from currentRingOffset and then advances it by 45, so
        // ring one fires at 0, 90, 180 and 270 and ring two at 45, 135, 225 and 315.
        rs.ShootRing(4);
        rs.ShootRing(4);
        var shots = Shots();
        Assert.Equal(8, shots.Count);
        for (int i = 0; i < 8; i++)
        {
            // i % 4 picks the spoke and i / 4 the ring, so i = 5 gives 90 + 45 = 135 degrees;
            // shots are compared in the order FindObjectsOfType returns them.
            Vector3 dir = Dir(i % 4 * 90 + i / 4 * 45); // the second ring turned by angleOffsetPerRing
            // Each shot starts ringRadius 1 out along its direction and moves at projectileSpeed
            // 4.
            Near(rs.transform.position + dir, shots[i].transform.position);
            Near(dir * 4, shots[i].GetComponent<Rigidbody2D>().velocity);
            Assert.Equal(ProjectSettings.Projectile, shots[i].gameObject.layer);
            Assert.Equal(7f, shots[i].GetDamage());
        }
        // Two rings of 45 each leave the offset at 90.
        Assert.Equal(90f, rs.currentRingOffset);
    }

    [Fact]
    public void RingShooter_AimedShotAndJitteredSpread()
    {
        var rs = BuildShooter(); // player straight above
        rs.ShootAtPlayer();
        var shot = Assert.Single(Shots());
        // The aimed shot starts 0.5 units toward the player, flies straight up at speed 4 and is
        // turned 90 degrees to face it.
        Near(new Vector3(2, 3.5f, 0), shot.transform.position);
        Near(new Vector3(0, 4, 0), shot.GetComponent<Rigidbody2D>().velocity);
        Assert.Equal(90f, shot.transform.eulerAngles.z, 2);
        Assert.Equal(ProjectSettings.Projectile, shot.gameObject.layer);

        rs.ShootAtPlayerSpread(5, 10);
        var spread = Shots().Skip(1).ToList();
        Assert.Equal(5, spread.Count);
        for (int i = 0; i < 5; i++)
        {
            Vector2 v = spread[i].GetComponent<Rigidbody2D>().velocity;
            Assert.Equal(4f, v.magnitude, 3);
            // Five shots 10 degrees apart, centred on the 90 degree aim, sit at 70, 80, 90, 100
            // and 110 degrees, each allowed ±5 degrees of jitter.
            Assert.InRange(Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg, 65 + 10 * i, 75 + 10 * i);
            Assert.Equal(7f, spread[i].GetDamage());
        }
    }

    [Fact]
    public void RingShooter_AimedShotsNeedAPlayer()
    {
        var rs = BuildShooter(player: false);
        rs.ShootAtPlayer();
        rs.ShootAtPlayerSpread(3, 10);
        // Without an object named Player, neither aimed call fires anything.
        Assert.Empty(Shots());
    }

    [Fact]
    public void RingShooter_SeveralRingsOverTime()
    {
        var rs = BuildShooter();
        // The first of 3 rings of 6 fires at once and the rest every 0.5 s, giving 6 shots until
        // 0.5 s, 12 by 0.55 s and 18 by 1.05 s.
        rs.ShootMultipleRings(3, 6, 0.5f);
        Assert.Equal(6, Shots().Count);
        Host.Run(0.45f);
        Assert.Equal(6, Shots().Count);
        Host.Run(0.1f);
        Assert.Equal(12, Shots().Count);
        Host.Run(0.5f);
        Assert.Equal(18, Shots().Count);
        // Three rings advance the offset by 3 × 45 = 135.
        Assert.Equal(135f, rs.currentRingOffset);
    }

    [Fact]
    public void RingShooter_OffsetWrapsOrIsRandom()
    {
        var rs = BuildShooter();
        rs.angleOffsetPerRing = 350;
        rs.ShootRing(1);
        rs.ShootRing(1);
        // Offsets wrap at 360: 0, then 350, then 700 − 360 = 340.
        Assert.Equal(340f, rs.currentRingOffset);

        rs.useRandomOffset = true;
        // Seeding with 9 twice lets the test know in advance the value that ShootRing's random
        // draw will give.
        Random.InitState(9);
        float expected = Random.Range(0f, 360f);
        Random.InitState(9);
        rs.ShootRing(1);
        Assert.Equal(expected, rs.currentRingOffset);
        Near(rs.transform.position + Dir(340), Shots().Last().transform.position); // fired before the draw
    }
}

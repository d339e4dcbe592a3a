using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class BossTests : ArenaTest
{
    /// <summary>
    /// Filled by BuildEnid's listeners. xUnit makes a new class instance for each test, so these
    /// lists and the defeat count start empty every time.
    /// </summary>
    private EnidBossController enid;
    private readonly List<int> phases = new List<int>();
    private readonly List<float> healths = new List<float>();
    private int defeats;

    // ---- J17 ----
    // A generated floor (as in the J6 test) with the game-over manager the cat boss calls.
    private void BuildFloors()
    {
        // Registered so that CatBoss's return to the menu at the end of J17 has a scene to load.
        Host.RegisterScene("MenuScene", () => Obj("Menu"));
        Host.Build(() =>
        {
            Player(1000, 1000);
            var gm = BuildLevel(2, 4);
            gm.tk = gm.gameObject.AddComponent<Timekeeper>();
            gm.lm = gm.gameObject.AddComponent<LeaderboardManager>();
            gm.lm.justDont = true;
            gm.lm.leaderboardID = new[] { "board" };
        });
        Host.Frame();
    }

    private static MonoBehaviour MakeBoss(System.Type type, string pattern, Room room = null)
    {
        MonoBehaviour boss = null;
        Host.Build(() =>
        {
            // BuildFloors already places a Player, so one at (5, 20) is added only when the boss
            // is built on its own.
            if (GameObject.Find("Player") == null) Obj("Player", 5, 20);
            var go = Obj("Boss");
            go.layer = ProjectSettings.Boss;
            boss = (MonoBehaviour)go.AddComponent(type);
            var rs = go.AddComponent<RingShooter>();
            rs.projectilePrefab = Shot();
            Host.SetField(boss, "rs", rs);
            Host.SetField(boss, "projectilePrefab", rs.projectilePrefab);
            // The pattern string is read one digit at a time, as the J17 comments show. An empty
            // string makes the boss idle, so a test can call Attack directly.
            Host.SetField(boss, "attackPattern", pattern);
            Host.SetField(boss, "maxHealth", 30f);
            Host.SetField(boss, "moveSpeed", 20f);
            // The two move positions lie 10 units apart on x, which J17 checks against the boss's
            // travel.
            Host.SetField(boss, "movePositions", new[] { Obj("Point0").transform, Obj("Point1", 10, 0).transform });
            Host.SetField(boss, "particle", Particles());
            Host.SetField(boss, "damageIndicator", Indicator(go.transform));
            // Null for the tests that check that a death without a room only removes the boss.
            Host.SetField(boss, "parentRoom", room);
        });
        Host.Frame();
        return boss;
    }

    [Theory]
    [InlineData(typeof(DroneBoss), "16", 24)]
    [InlineData(typeof(CornerBoss), "17", 24)]
    [InlineData(typeof(CatBoss), "17", 32)]
    public void J17_PatternBosses(System.Type type, string pattern, int ring)
    {
        BuildFloors();
        // The boss is tied to the generated floor's boss room so that its death can be seen
        // completing that room.
        Room room = manager.roomsObject.First(r => r.isBoss);
        MonoBehaviour boss = MakeBoss(type, pattern, room);
        Vector3 start = boss.transform.position;
        Host.Run(0.6f);
        Assert.Equal(ring, Shots().Count); // digit 1: a ring
        Host.Run(1f); // 1 s: to the other move position; 1.5 s: the pattern wraps to its 1
        Assert.Equal(2 * ring, Shots().Count);
        // After moving to the other point the boss is 10 units from its start. At moveSpeed 20
        // that takes half a second of the run.
        Assert.Equal(10f, Vector3.Distance(start, boss.transform.position), 2);

        // Set to 1 in advance so that CatBoss's defeat can be seen resetting it to 0.
        PlayerPrefs.SetInt("Hell", 1);
        dynamic hit = boss;
        // The damage text shows the integer part: 12.7 is shown as "12", not rounded up to 13.
        hit.TakeDamage(12.7f, true);
        var burst = Assert.Single(Named("Particles(Clone)"));
        Assert.Equal(boss.transform.position, burst.transform.position);
        var text = Assert.Single(Texts());
        Assert.Equal("12", text.text);
        Assert.Equal(Color.red, text.color); // crit colour
        // 12.7 + 20 = 32.7 exceeds maxHealth 30, so this hit kills the boss.
        hit.TakeDamage(20f);
        hit.TakeDamage(20f); // a second hit in the same frame dies no second time
        Assert.True(room.completed);
        // Destruction takes effect at the end of the frame. The boss == null check relies on
        // Unity's equality for destroyed objects.
        Host.Frame();
        Assert.True(boss == null);
        if (type == typeof(CatBoss))
        {
            Assert.Equal(0, PlayerPrefs.GetInt("Hell")); // FinalBossDefeated
            Host.Run(3.1f);
            Assert.Equal("MenuScene", Host.ActiveScene);
        }
        else
        {
            // A boss that is not the last one moves play to floor index 1, whose boss room is then
            // present as a clone.
            Assert.Equal(1, manager.GetCurrentFloorIndex());
            Assert.Contains(manager.roomsObject, r => r.name == "F1-Boss(Clone)");
        }
    }

    [Theory]
    [InlineData(typeof(DroneBoss), 2, 3)] // three aimed shots
    [InlineData(typeof(DroneBoss), 4, 9)] // three of those
    [InlineData(typeof(CornerBoss), 3, 72)] // three rings
    [InlineData(typeof(CornerBoss), 5, 3)] // a spread of three
    [InlineData(typeof(CatBoss), 2, 15)] // three spreads of five
    [InlineData(typeof(CatBoss), 8, 111)] // spreads and rings at once
    [InlineData(typeof(CatBoss), 0, 0)]
    public void PatternBoss_AttackIds(System.Type type, int id, int shots)
    {
        dynamic boss = MakeBoss(type, ""); // an empty pattern idles
        boss.Attack(id);
        // Half a second lets every shot of the chosen attack spawn. The count is checked against
        // the inline data.
        Host.Run(0.5f);
        Assert.Equal(shots, Shots().Count);
    }

    [Theory]
    [InlineData(typeof(DroneBoss))]
    [InlineData(typeof(CornerBoss))]
    [InlineData(typeof(CatBoss))]
    public void PatternBoss_DeathWithoutRoomOnlyRemovesIt(System.Type type)
    {
        MonoBehaviour boss = MakeBoss(type, "");
        ((dynamic)boss).TakeDamage(30f);
        // One frame for the destroy to take effect. With no room, nothing else is checked.
        Host.Frame();
        Assert.True(boss == null);
    }

    // ---- J18 ----
    private BossController BuildBossController()
    {
        BossController boss = null;
        Host.Build(() =>
        {
            Obj("Player", 0, 20);
            var go = Obj("Boss");
            boss = go.AddComponent<BossController>();
            boss.rs = go.AddComponent<RingShooter>();
            var aimed = Shot();
            aimed.name = "Aimed";
            // The second prefab is renamed "Aimed" so that attack 3's shots can be counted by
            // their clone name.
            boss.p = new[] { Shot(), aimed };
            Host.SetField(boss, "randomPositions", new[] { Obj("Left", -5, 0).transform, Obj("Right", 5, 0).transform });
            Host.SetField(boss, "centerPosition", Obj("Centre", 0, 3).transform);
            boss.centerishPosition = new[] { Obj("Near Centre", 1, 1).transform };
            // With nattackCD 1 and attackrate 2, J18 expects the first attack after about 1 s and
            // the next one 2 s after an attack ends.
            boss.nattackCD = 1;
            boss.attackrate = 2;
        });
        Host.Frame();
        return boss;
    }

    [Fact]
    public void J18_RandomAttackBoss()
    {
        var boss = BuildBossController();
        // The first attack starts between 0.9 s and 1.1 s.
        Host.Run(0.9f);
        Assert.False(boss.attacking);
        Host.Run(0.2f);
        Assert.True(boss.attacking);
        // Up to 600 frames are allowed for the attack to finish, so a stuck attack fails the next
        // assert instead of hanging the test.
        for (int i = 0; i < 600 && boss.attacking; i++) Host.Frame();
        Assert.False(boss.attacking); // the attack's N()
        Assert.NotEmpty(Shots());
        // After an attack the boss stays idle for attackrate (2 s) before the next one.
        Host.Run(1.9f);
        Assert.False(boss.attacking); // idle for attackrate
        Host.Run(0.2f);
        Assert.True(boss.attacking);
    }

    [Theory]
    [InlineData(0, 180, 4f)] // three teleports, each a ring of 60
    [InlineData(1, 96, 4f)] // three rings of 32 from near the centre
    [InlineData(2, 160, 2f)] // a spiral of twenty rings of 8
    [InlineData(3, 6, 6f)] // six aimed shots
    public void BossController_FourAttacks(int attack, int shots, float length)
    {
        var boss = BuildBossController();
        // Pushes the timer far out so that no second attack starts during the run.
        boss.nattackCD = 100;
        int seed = 0;
        // Finds the first seed whose first Random.Range(0, 4) equals the wanted attack. Reseeding
        // then replays that draw, so ChooseAttack's first draw picks that attack.
        do Random.InitState(++seed); while (Random.Range(0, 4) != attack);
        Random.InitState(seed);
        // Set by hand because ChooseAttack is called directly instead of by the timer.
        boss.attacking = true;
        boss.ChooseAttack();
        // The attack must still be running 0.1 s before its expected length and must be over 0.1 s
        // after it.
        Host.Run(length - 0.1f);
        Assert.True(boss.attacking);
        Host.Run(0.2f);
        Assert.False(boss.attacking);
        Assert.Equal(shots, Shots().Count);
        Vector3 at = boss.transform.position;
        // Attacks 0 and 3 end at one of the random positions, at x = -5 or x = 5.
        if (attack == 0 || attack == 3) Assert.Equal(5f, Mathf.Abs(at.x));
        if (attack == 1) Assert.Equal(new Vector3(1, 1, 0), at);
        // The spiral leaves the boss turned to 100 degrees; the precision argument compares to one
        // decimal place.
        if (attack == 2) Assert.Equal(100f, boss.transform.eulerAngles.z, 1);
        if (attack == 3) Assert.Equal(6, Named("Aimed(Clone)").Count);
    }

    // ---- J19 ----
    private void BuildEnid(float attackCooldown)
    {
        Host.Build(() =>
        {
            Obj("Player", 0, -20);
            var go = Obj("Enid", 0, 2);
            go.layer = ProjectSettings.Boss;
            go.AddComponent<CircleCollider2D>();
            enid = go.AddComponent<EnidBossController>();
            var rs = go.AddComponent<RingShooter>(); // found by Start
            rs.projectilePrefab = Shot();
            // Eight shots per ring, which is phase 1's expected count.
            rs.defaultProjectileCount = 8;
            var bouncer = Prefab("Bouncer");
            bouncer.AddComponent<BouncingProjectile>();
            // A single random spot, so phase 1's ring must be centred on (3, 2).
            Host.SetField(enid, "randomPositions", new[] { Obj("Spot", 3, 2).transform });
            // Phase 2's rings are centred here, as checked in Enid_ForcedPhasesAttack.
            Host.SetField(enid, "centerPosition", Obj("Centre", 0, -1).transform);
            Host.SetField(enid, "bouncingProjectilePrefab", bouncer);
            Host.SetField(enid, "attackCooldown", attackCooldown);
            Host.SetField(enid, "moveSpeed", 10f);
            enid.damageIndicator = Indicator(go.transform);
            enid.OnPhaseChanged.AddListener(phases.Add);
            enid.OnHealthChanged.AddListener(healths.Add);
            enid.OnBossDefeated.AddListener(() => defeats++);
        });
        Host.Frame();
    }

    [Fact]
    public void J19_PhaseBoss()
    {
        BuildEnid(1f);
        // One health event is sent at start, at full health.
        Assert.Equal(new[] { 1f }, healths);
        // With attackCooldown 1 nothing is fired before 1 s. The 3-unit trip to (3, 2) at
        // moveSpeed 10 takes 0.3 s, and the ring is out by 1.9 s.
        Host.Run(0.9f);
        Assert.Empty(Shots());
        Host.Run(1f);
        Assert.Equal(8, Shots().Count); // phase 1: a ring from a random position, reached first
        // The mean of the eight shot positions is the ring's spawn point.
        Near(new Vector3(3, 2, 0), Shots().Aggregate(Vector3.zero, (sum, s) => sum + s.transform.position) / 8);

        // Health events are fractions of the total. 34 damage leaves 66 of 100 (0.66), which is
        // enough to enter phase 2.
        enid.TakeDamage(34f);
        enid.TakeDamage(10f); // inside the invulnerability window
        Assert.Equal(new[] { 2 }, phases);
        Assert.Equal(new[] { 1f, 0.66f }, healths);
        // Waits out the invulnerability window before the next hit counts.
        Host.Run(0.15f);
        // 66 - 33 leaves 0.33, which enters phase 3.
        enid.TakeDamage(33f);
        Assert.Equal(new[] { 2, 3 }, phases);
        Host.Run(0.15f);
        // 33 - 40 drops below zero, reported as 0. The later 40 hits a dead boss and adds no
        // health event and no second defeat.
        enid.TakeDamage(40f);
        Host.Run(0.15f);
        enid.TakeDamage(40f);
        Assert.True(enid.IsDead());
        Assert.Equal(1, defeats);
        Assert.Equal(new[] { 1f, 0.66f, 0.33f, 0f }, healths);
        // Death sends no phase event.
        Assert.Equal(new[] { 2, 3 }, phases);
    }

    [Fact]
    public void Enid_ForcedPhasesAttack()
    {
        // A cooldown of 100 keeps ordinary attacks out of the run, so every shot comes from the
        // forced phases.
        BuildEnid(100f);
        enid.ForcePhaseChange(2);
        Host.Run(1.8f);
        Assert.Equal(36, Shots().Count); // three rings of 12 at the centre
        Vector3 centre = Shots().Take(12).Aggregate(Vector3.zero, (sum, s) => sum + s.transform.position) / 12;
        // The first ring of 12 is centred on the centre position (0, -1).
        Near(new Vector3(0, -1, 0), centre);

        Host.Run(1f);
        enid.ForcePhaseChange(3);
        Host.Run(0.7f);
        var bouncers = Named("Bouncer(Clone)");
        // Phase 3 throws four bouncers. Each moves at speed 8, sits on the Projectile layer and
        // deals 50.
        Assert.Equal(4, bouncers.Count);
        Assert.All(bouncers, b =>
        {
            Assert.Equal(8f, b.GetComponent<Rigidbody2D>().velocity.magnitude, 3);
            Assert.Equal(ProjectSettings.Projectile, b.layer);
            Assert.Equal(50f, b.GetComponent<BouncingProjectile>().GetDamage());
        });
        enid.ForcePhaseChange(4); // beyond maxPhases
        // Forced changes also send OnPhaseChanged. The rejected fourth phase sends nothing and
        // leaves phase 3.
        Assert.Equal(new[] { 2, 3 }, phases);
        Assert.Equal(3, enid.GetCurrentPhase());
    }

    [Theory]
    [InlineData(false, true, 90f, false)] // a weapon without WeaponController deals 10
    [InlineData(true, true, 50f, true)] // its swing damage, crit shown
    [InlineData(true, false, 50f, false)] // a collision deals it without the crit
    public void Enid_WeaponHits(bool controller, bool trigger, float health, bool crit)
    {
        BuildEnid(100f);
        var sword = Obj("Sword", 0, 2);
        sword.tag = "Weapon";
        sword.AddComponent<Rigidbody2D>();
        // A trigger sword reaches Enid through OnTriggerEnter2D; a solid one through
        // OnCollisionEnter2D.
        sword.AddComponent<BoxCollider2D>().isTrigger = trigger;
        if (controller)
        {
            var w = sword.AddComponent<WeaponController>();
            Host.SetField(w, "damage", 25f);
            // A crit chance of 1 makes every swing crit. The swing's 25 damage then takes half of
            // Enid's health, leaving 50.
            Host.SetField(w, "critChance", 1f);
            w.StartSwing();
        }
        Host.Run(0.1f);
        // Without a WeaponController the hit takes 10 of 100, leaving 90.
        Assert.Equal(health, enid.GetHealthPercentage() * 100, 3);
        Assert.Equal(crit ? Color.red : Color.white, Assert.Single(Texts()).color);
    }

    // ---- J20 ----
    private static void Wall(float x, float y, string tag = "Wall", int layer = ProjectSettings.Wall)
    {
        var wall = Obj("Wall", x, y);
        wall.tag = tag;
        wall.layer = layer;
        // A 1×4 box, so a bouncer moving along the wall's y hits its face at x ± 0.5.
        wall.AddComponent<BoxCollider2D>().size = new Vector2(1, 4);
    }

    private static Rigidbody2D Bouncer(bool boss, float y, int maxBounces = 10)
    {
        var go = Obj("Bouncer", 0, y);
        // Launched to the right at speed 10.
        if (boss) go.AddComponent<BouncingBossProjectile>().Launch(Vector2.right, 10);
        else go.AddComponent<BouncingProjectile>().Launch(Vector2.right, 10);
        // Both bouncer types are found as a BossProjectile component here.
        Host.SetField(go.GetComponent<BossProjectile>(), "maxBounces", maxBounces);
        return go.GetComponent<Rigidbody2D>();
    }

    [Fact]
    public void J20_BossProjectiles()
    {
        PlayerMovement pm = null;
        Host.Build(() =>
        {
            pm = Player();
            // Walls at x = ±3 on the bouncer's row y = 10, so it travels between them.
            Wall(3, 10);
            Wall(-3, 10);
        });
        Host.Run(0.1f);
        var shot = Obj("Shot", 0.8f, 0).AddComponent<BossProjectile>();
        // Only the player's layer counts as a target for this shot.
        Host.SetField(shot, "playerLayerMask", (LayerMask)(1 << ProjectSettings.Player));
        // One hit of 15 takes the player from full health to 85.
        shot.SetDamage(15);
        var bouncer = Bouncer(true, 10);
        Near(new Vector3(10, 0, 0), bouncer.velocity);
        Host.Run(0.5f);
        Assert.Equal(85f, pm.currentHealth); // hurt once
        Assert.True(shot == null);
        // Each wall bounce reverses the velocity and scales it by 0.8: 10 becomes -8.
        Near(new Vector3(-8, 0, 0), bouncer.velocity); // reflected off the right wall, damped
        Host.Run(0.5f);
        // The second bounce, off the left wall: -8 becomes 6.4.
        Near(new Vector3(6.4f, 0, 0), bouncer.velocity);

        // Both player checks, the fixed step's and the inherited frame's, see the default layer.
        pm.gameObject.layer = 0;
        // A bouncer started on the player at y = 0, after the player moved to the default layer.
        Bouncer(true, 0);
        Host.Frame(0.02f); // a fixed step, then the frame's update
        Host.Run(0.5f);
        // 85 - 75: a single hit of 10, even though two separate player checks run.
        Assert.Equal(75f, pm.currentHealth); // hurt once
    }

    [Fact]
    public void BossProjectile_ExpiresAfterLifetime()
    {
        var shot = Obj("Shot").AddComponent<BossProjectile>();
        // With a lifetime of 1 s, the shot is alive at 0.9 s and gone by 1.1 s.
        Host.SetField(shot, "lifetime", 1f);
        Host.Run(0.9f);
        Assert.False(shot == null);
        Host.Run(0.2f);
        Assert.True(shot == null);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Bouncers_EndAfterMaxBounces(bool boss)
    {
        Wall(3, 0);
        Wall(-3, 0);
        // With maxBounces 2, the first wall contact reflects the bouncer and the second destroys
        // it; that happens between 0.55 s and 0.75 s.
        var bouncer = Bouncer(boss, 0, maxBounces: 2);
        Host.Run(0.55f);
        Assert.False(bouncer == null);
        Host.Run(0.2f);
        Assert.True(bouncer == null); // the second contact ends it
    }

    [Theory]
    [InlineData(true, "Untagged", 0, true)]
    [InlineData(true, "Boss", 0, false)]
    [InlineData(false, "Wall", ProjectSettings.Wall, true)]
    [InlineData(false, "Untagged", ProjectSettings.Object, true)]
    [InlineData(false, "Untagged", ProjectSettings.Wall, false)]
    public void Bouncers_WhatTheyBounceOff(bool boss, string tag, int layer, bool bounces)
    {
        // From the cases: a boss bouncer bounces off any tag but Boss. The other kind bounces off
        // the Wall tag or the Object layer, but not off an untagged object on the Wall layer.
        Wall(3, 0, tag, layer);
        var bouncer = Bouncer(boss, 0);
        Host.Run(0.4f);
        // A bounce turns 10 into -8; with no bounce the speed stays 10.
        Assert.Equal(bounces ? -8f : 10f, bouncer.velocity.x, 3);
    }

    // ---- J21 ----
    private static WeaponController Sword(float critChance)
    {
        var w = Obj("Sword").AddComponent<WeaponController>();
        Host.SetField(w, "critChance", critChance);
        Host.SetField(w, "critMultiplier", 3f);
        // One frame after adding the weapon, before the test swings it.
        Host.Frame();
        return w;
    }

    [Fact]
    public void J21_Weapon()
    {
        var sword = Sword(0);
        // Damage is 0 while not swinging and the base 10 during a swing.
        Assert.Equal(0f, sword.GetDamage());
        sword.StartSwing();
        Assert.Equal(10f, sword.GetDamage());
        Host.Run(0.2f);
        sword.StartSwing(); // doesn't restart the swing
        Host.Run(0.05f);
        // The swing runs 0.3 s from its first start: it is still active at 0.25 s and over by 0.35
        // s.
        Assert.True(sword.IsSwinging());
        Host.Run(0.1f);
        Assert.False(sword.IsSwinging()); // swingDuration 0.3 s
        Assert.Equal(0f, sword.GetDamage());

        // The player's swing starts the weapon it carries.
        Host.Build(() => Player().swingAnimation[0].AddComponent<WeaponController>());
        Host.Press("mouse0");
        Host.Frame();
        Assert.Equal(10f, GameObject.Find("Swing(Clone)").GetComponent<WeaponController>().GetDamage());
    }

    [Fact]
    public void Weapon_CritMultipliesAndIsRemembered()
    {
        var sword = Sword(1);
        sword.StartSwing();
        // 10 base × critMultiplier 3 = 30.
        Assert.Equal(30f, sword.GetDamage());
        Assert.True(sword.WasLastHitCrit());
        Host.Run(0.4f);
        Assert.Equal(0f, sword.GetDamage());
        // The crit flag outlives the swing: damage is back to 0 but the last hit is still reported
        // as a crit.
        Assert.True(sword.WasLastHitCrit());
    }
}

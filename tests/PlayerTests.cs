/*
 * Exercises the player controller's movement, dash, melee swing, damage, healing and item pickups
 * inside a test host. BuildPlayer assembles a player with a base stats asset, an item strip, a
 * sound player and five UI hearts, then runs one 0.02 s step. Targets are spawned as small circle
 * colliders on the layers listed in attackLayerMasks. Tests advance time with Host.Frame, Host.Run
 * and Steps (fixed 0.02 s frames), aim and press input by name, and compare health, enemy health,
 * cooldowns, velocities and heart sprite indices with hand-computed values.
 */
using System;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests : GameTest
{
    private PlayerMovement pm;
    private Rigidbody2D rb;
    private Sprite[] heartSprites;
    private GameObject sparks;

    // The player as the game scene holds it: stats asset, item strip, sound player, hearts, camera.
    private void BuildPlayer(Action<PickupItem> stats = null)
    {
        // The stats callback edits the base asset before the build, so each test can turn on
        // abilities or change multipliers. The asset starts at attackDamage 1, pierce 3 and
        // critDamage 3.
        var baseStats = Asset<PickupItem>("BaseStats");
        baseStats.attackDamage = 1;
        baseStats.weaponPierce = 3;
        baseStats.critDamage = 3;
        stats?.Invoke(baseStats);
        heartSprites = Enumerable.Range(0, 5).Select(i => new Sprite("Heart" + i)).ToArray();
        Host.Build(() =>
        {
            var cam = Obj("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            sparks = Prefab("Sparks");
            sparks.AddComponent<ParticleSystem>();

            var player = Obj("Player");
            player.layer = ProjectSettings.Player;
            pm = player.AddComponent<PlayerMovement>();
            pm.rb = rb = player.AddComponent<Rigidbody2D>();
            pm.difficulty = 1;
            pm.baseStats = baseStats;
            pm.baseDamage = 10;
            pm.baseAttackCooldown = 0.6f;
            pm.movementSpeed = 3000;
            pm.maxSpeed = 5;
            pm.linearDrag = 5;
            pm.dashBaseSpeed = 20;
            pm.dashBaseTime = 0.2f;
            // Swings hit only objects, enemies, projectiles and bosses, one mask per layer.
            pm.attackLayerMasks = new LayerMask[] { 1 << ProjectSettings.Object, 1 << ProjectSettings.Enemy, 1 << ProjectSettings.Projectile, 1 << ProjectSettings.Boss };
            pm.swingAnimation = new[] { Prefab("Swing") };
            pm.sp = player.AddComponent<SoundPlayer>();
            pm.sp.sm = Obj("Settings").AddComponent<SettingsManager>();
            pm.sp.player = new AudioClip("Swoosh");

            var heldItem = Prefab("HeldItem").AddComponent<HoldedItem>();
            heldItem.baseI = Obj("Base", 0, 0, heldItem.transform).AddComponent<Image>();
            heldItem.lower = Obj("Lower", 0, 0, heldItem.transform).AddComponent<Image>();
            pm.itL = Obj("ItemStrip").AddComponent<ItemLoader>();
            pm.itL.pm = pm;
            pm.itL.itemPrefab = heldItem.gameObject;
            pm.itL.itemOutput = pm.itL.transform;

            pm.huim = Obj("Hearts").AddComponent<HealthUIManager>();
            pm.huim.h = Enumerable.Range(0, 5).Select(i =>
            {
                var heart = Obj("Heart" + i, 0, 0, pm.huim.transform).AddComponent<Heart>();
                heart.spr = heart.gameObject.AddComponent<Image>();
                heart.sprs = heartSprites;
                return heart;
            }).ToArray();
        });
        Host.Frame(0.02f);
    }

    /// <summary>
    /// Returns each heart's sprite as an index into heartSprites, with -1 for an unknown sprite.
    /// </summary>
    private int[] Hearts() => pm.huim.h.Select(h => Array.IndexOf(heartSprites, h.spr.sprite)).ToArray();

    /// <summary>
    /// Vectors count as equal within 0.001 in length, which absorbs float rounding.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

    private static void Steps(int count)
    {
        for (int i = 0; i < count; i++) Host.Frame(0.02f);
    }

    [Fact]
    public void J10_MovementAndDash()
    {
        BuildPlayer(s => s.dashSpeed = 1);
        Host.Press("d");
        Host.Run(0.5f);
        // movementSpeed 3000 would overshoot, so x settles at the maxSpeed cap of 5. Drag equals
        // linearDrag.
        Assert.Equal(5f, rb.velocity.x, 3);
        Assert.Equal(0f, rb.velocity.y);
        Assert.Equal(5f, rb.drag);
        Assert.True(pm.transform.position.x > 1f);

        Host.Release("d");
        Host.Run(1f);
        // After release, drag alone brings x near 0 within a second.
        Assert.InRange(rb.velocity.x, 0f, 0.2f);

        // Dash toward a pointer straight above: maxSpeed + dashBaseSpeed * dashSpeed.
        Host.Aim(pm.transform.position.x, 10);
        Host.Press("mouse 1");
        Host.Frame();
        Host.Release("mouse 1");
        Assert.True(pm.data_dashing);
        Near(new Vector3(0, 25, 0), rb.velocity);
        // dashBaseTime is 0.2, so the dash still holds 25 at 0.1 s and is over by 0.25 s. After
        // that, y falls back to at most maxSpeed.
        Host.Run(0.1f);
        Near(new Vector3(0, 25, 0), rb.velocity);
        Host.Run(0.15f);
        Assert.False(pm.data_dashing);
        Assert.InRange(rb.velocity.y, 0f, 5f);
    }

    /// <summary>
    /// Spawns a named object on the given layer at (x, y) with a 0.2-radius circle collider and
    /// adds the component under test.
    /// </summary>
    private T Target<T>(string name, int layer, float x, float y) where T : MonoBehaviour
    {
        T target = null;
        Host.Build(() =>
        {
            var go = Obj(name, x, y);
            go.layer = layer;
            go.AddComponent<CircleCollider2D>().radius = 0.2f;
            target = go.AddComponent<T>();
        });
        return target;
    }

    private Enemy Grunt(float x, float y)
    {
        var enemy = Target<Enemy>("Grunt", ProjectSettings.Enemy, x, y);
        // The grunt is disabled so its own update never runs, and only swing damage changes its
        // health of 100.
        enemy.enabled = false;
        enemy.health = 100;
        enemy.brokenParticles = sparks;
        return enemy;
    }

    private void Swing()
    {
        Host.Press("mouse 0");
        Host.Frame();
        Host.Release("mouse 0");
    }

    [Fact]
    public void J11_Melee()
    {
        BuildPlayer(s => { s.retriggerSwing = 1; s.parryVamparism = 0.2f; });
        var crate = Target<global::Object>("Crate", ProjectSettings.Object, 1.5f, 0.5f);
        crate.spr = crate.gameObject.AddComponent<SpriteRenderer>();
        crate.spritePhases = new[] { new Sprite("Whole"), new Sprite("Cracked") };
        crate.brokenParticles = sparks;
        Enemy enemy = Grunt(1.5f, 0);
        // A boss shot without a Projectile component must not stop the swing.
        Target<BossProjectile>("BossShot", ProjectSettings.Projectile, 1.5f, -0.5f);
        var dart = Target<Projectile>("Dart", ProjectSettings.Projectile, 1.2f, -0.5f);
        dart.particleDestroy = sparks;
        var boss = Target<DroneBoss>("Drone", ProjectSettings.Boss, 2f, 0);
        boss.isAttacking = false;
        boss.particle = sparks;
        // Health 50 of 100 leaves room to see the parry heal.
        pm.currentHealth = 50;
        Host.Aim(2, 0);

        Swing();
        var swing = GameObject.Find("Swing(Clone)");
        // The swing spawns one unit from the player toward the aim point at (2, 0), turned 270
        // degrees about z.
        Near(new Vector3(1, 0, 0), swing.transform.position);
        Assert.Equal(270f, swing.transform.eulerAngles.z, 1);
        Assert.Equal(pm.sp.player, GameObject.Find("PlaySound").GetComponent<AudioSource>().clip);
        Assert.Equal(1, crate.phase);
        Assert.Equal(crate.spritePhases[1], crate.spr.sprite);
        // The enemy and the boss each lose baseDamage 10 times attackDamage 1.
        Assert.Equal(90f, enemy.health);
        Assert.Equal(490f, boss.currentHealth);
        // Parry: dart gone, 20 % of max health back, cooldown cut to half the base.
        Assert.True(dart == null);
        Assert.Equal(70f, pm.currentHealth);
        // attackcd is private and read by name. Its value is half of baseAttackCooldown 0.6.
        Assert.Equal(0.3f, Host.GetField<float>(pm, "attackcd"), 4);

        // The retriggered second swing, half a cooldown later, breaks the crate.
        Host.Run(0.3f);
        // By now the first swing object is gone, and exactly two AudioSources exist.
        Assert.True(swing == null);
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<AudioSource>().Length);
        // The second hit breaks the crate, which is destroyed. Health stays 70 because the dart is
        // already gone and nothing is parried.
        Assert.True(crate == null);
        Assert.Equal(80f, enemy.health);
        Assert.Equal(480f, boss.currentHealth);
        Assert.Equal(70f, pm.currentHealth);
    }

    [Fact]
    public void Melee_PierceCapCritAndLifeline()
    {
        BuildPlayer(s => { s.weaponPierce = 2; s.lifelineAbility = true; });
        Enemy[] enemies = { Grunt(1.5f, -0.5f), Grunt(1.5f, 0), Grunt(1.5f, 0.5f) };
        Host.Aim(2, 0);
        Swing();
        // With weaponPierce 2, only the first two of the three grunts are hit.
        Assert.Equal(new[] { 90f, 90f, 100f }, enemies.Select(e => e.health));
        Assert.Equal(0.6f, Host.GetField<float>(pm, "attackcd"), 4);

        // Under 20 % health lifeline doubles damage and halves the cooldown.
        Host.Run(0.6f);
        // 10 of 100 is under 20 %, so each hit deals 20 and the cooldown becomes 0.3.
        pm.currentHealth = 10;
        Swing();
        Assert.Equal(new[] { 70f, 70f, 100f }, enemies.Select(e => e.health));
        Assert.Equal(0.3f, Host.GetField<float>(pm, "attackcd"), 4);

        // A crit deals damage * critDamage instead of the lifeline doubling.
        Host.Run(0.6f);
        pm.critChance = 1;
        Swing();
        // 10 times critDamage 3 is 30 per hit, taking 70 to 40. Lifeline doubling on top would
        // have given 60.
        Assert.Equal(new[] { 40f, 40f, 100f }, enemies.Select(e => e.health));
    }

    [Fact]
    public void J12_DamageAndHealth()
    {
        BuildPlayer(s => { s.parryIframes = 3; s.damageAfterIframes = 10; s.damageTakenMult = 0.5f; });
        Assert.Equal(100f, pm.currentHealth);
        Assert.Equal(new[] { 0, 0, 0, 0, 0 }, Hearts());

        // Damage waits out the parry window (3 physics steps), then counts at damageTakenMult.
        pm.TakeDamage(40);
        Steps(2);
        Assert.Equal(100f, pm.currentHealth);
        Steps(1);
        // 40 times damageTakenMult 0.5 is 20, taking 100 to 80. The first heart switches to index
        // 4 while the rest stay 0.
        Assert.Equal(80f, pm.currentHealth);
        Assert.Equal(new[] { 4, 0, 0, 0, 0 }, Hearts());

        // Post-hit iframes: ignored for 10 steps.
        Steps(9);
        // This 40 comes 9 steps after the first hit landed, inside the 10-step window, and is
        // ignored. The 20 comes 14 steps after and costs 10 at the 0.5 multiplier.
        pm.TakeDamage(40);
        Steps(5);
        Assert.Equal(80f, pm.currentHealth);
        pm.TakeDamage(20);
        Steps(3);
        Assert.Equal(70f, pm.currentHealth);

        // Healing clamps at maxHealth 100.
        pm.Heal(1000);
        Assert.Equal(100f, pm.currentHealth);
        pm.currentHealth = 57;
        Host.Frame();
        // 57 is 43 below full: two hearts of 20 at index 4 and a partial third at index 1.
        Assert.Equal(new[] { 4, 4, 1, 0, 0 }, Hearts());

        pm.healthRegen = 10;
        Host.Run(1f);
        // healthRegen 10 adds about 10 a second, and the total stops at 100.
        Assert.Equal(67f, pm.currentHealth, 1);
        Host.Run(5f);
        Assert.Equal(100f, pm.currentHealth);
    }

    [Fact]
    public void Damage_LifelineCutsDamageUnderTwentyPercent()
    {
        BuildPlayer(s => s.lifelineAbility = true);
        pm.currentHealth = 50;
        // At 50 health the hit costs its full 4. At 10, under 20 %, the same 4 costs only 3.
        pm.TakeDamage(4);
        Steps(2);
        Assert.Equal(46f, pm.currentHealth);
        pm.currentHealth = 10;
        pm.TakeDamage(4);
        Steps(2);
        Assert.Equal(7f, pm.currentHealth);
    }

    [Fact]
    public void Damage_SwingInsideParryWindowCancelsTheHit()
    {
        BuildPlayer(s => s.parryIframes = 10);
        pm.TakeDamage(40);
        Steps(2);
        // The swing comes 2 steps into the 10-step parry window, and the pending 40 never lands.
        Swing();
        Steps(10);
        Assert.Equal(100f, pm.currentHealth);
    }

    [Fact]
    public void CalculateNewStats_FoldsItems()
    {
        BuildPlayer();
        var first = Asset<PickupItem>("First");
        first.healthMult = 1.2f;
        first.attackDamage = 0.5f;
        first.whirlWindAbility = true;
        var second = Asset<PickupItem>("Second");
        second.healthMult = 1.2f;
        second.attackDamage = 0.5f;
        pm.pickupItems.AddRange(new[] { first, second });

        // Calling twice gives the same result as once. healthMult multiplies (1.2 × 1.2 = 1.44),
        // attackDamage adds to the base (1 + 0.5 + 0.5 = 2), either item grants whirlwind, and
        // maxHealth becomes 100 × 1.44.
        pm.CalculateNewStats();
        pm.CalculateNewStats();
        Assert.Equal(1.44f, pm.healthMult, 4);
        Assert.Equal(2f, pm.attackDamage, 4);
        Assert.True(pm.whirlWindAbility);
        Assert.Equal(144f, pm.maxHealth, 3);
        // A higher maximum does not heal.
        Assert.Equal(100f, pm.currentHealth);
        Host.Frame();
        // After a frame, the item strip holds one HoldedItem per pickup item, in list order.
        Assert.Equal(new[] { first, second }, pm.itL.itemOutput.GetComponentsInChildren<HoldedItem>().Select(h => h.it));
    }

    [Fact]
    public void J13_Items()
    {
        BuildPlayer();
        GameObject canvas = null, blocker = null;
        RandomItemGenerator generator = null;
        Host.Build(() =>
        {
            canvas = Obj("Canvas");
            var template = Obj("Notification", 0, 0, canvas.transform);
            Obj("Text", 0, 0, template.transform).AddComponent<TextMeshProUGUI>();
            template.SetActive(false);
            generator = Obj("RandomItemGenerator").AddComponent<RandomItemGenerator>();
            // Four items, one per rarity, each adding 0.5 attack damage.
            generator.baseItems = new[] { ("Sword", ItemRarity.Common), ("Shield", ItemRarity.Rare), ("Boots", ItemRarity.Epic), ("Crown", ItemRarity.Legendary) }
                .Select(n =>
                {
                    var item = Asset<PickupItem>(n.Item1);
                    item.itemName = n.Item1;
                    item.description = "A " + n.Item1;
                    item.rarity = n.Item2;
                    item.itemIcon = new Sprite(n.Item1);
                    item.attackDamage = 0.5f;
                    return item;
                }).ToArray();
        });
        Host.Frame();
        // Rarer items get fewer copies in the weighted pool: 4, 3, 2 and 1 from Common to
        // Legendary.
        Assert.Equal(new[] { 4, 3, 2, 1 }, generator.baseItems.Select(i => generator.weightedItems.Count(w => w == i)));
        var pool = generator.weightedItems.ToList();

        PickupScript shop = null;
        ItemDisplayer displayer = null;
        Host.Build(() =>
        {
            var pedestal = Obj("Pedestal", 5, 0);
            shop = pedestal.AddComponent<PickupScript>();
            shop.overlay = Obj("Overlay", 0, 0, pedestal.transform);
            shop.distance = 2;
            shop.blocker = blocker = Obj("Guard");
            displayer = pedestal.AddComponent<ItemDisplayer>();
            displayer.item = pedestal.AddComponent<SpriteRenderer>();
            displayer.ps = shop;
        });
        Host.Frame();
        // The pedestal draws its item on its first frame, and every copy with that name leaves the
        // pool. The displayer shows the same item and its icon.
        PickupItem drawn = shop.item;
        Assert.Same(drawn, displayer.itemSelected);
        Assert.Same(drawn.itemIcon, displayer.item.sprite);
        Assert.Equal(pool.Count(w => w.itemName != drawn.itemName), generator.weightedItems.Count);
        Assert.DoesNotContain(generator.weightedItems, w => w.itemName == drawn.itemName);
        Assert.False(shop.overlay.activeSelf);

        // At x 4 the player is 1 from the pedestal at x 5, within distance 2, but the overlay
        // stays hidden while the Guard blocker exists.
        pm.transform.position = new Vector3(4, 0, 0);
        Host.Frame();
        Assert.False(shop.overlay.activeSelf);
        UnityEngine.Object.Destroy(blocker);
        Host.Frame();
        Host.Frame();
        Assert.True(shop.overlay.activeSelf);
        // 2.5 away is beyond distance 2, so the overlay hides again.
        pm.transform.position = new Vector3(2.5f, 0, 0);
        Host.Frame();
        Assert.False(shop.overlay.activeSelf);
        pm.transform.position = new Vector3(4, 0, 0);

        // Pressing e in range takes the item: the pedestal is destroyed and the item is added.
        // attackDamage rises from 1 to 1.5, and a held item with the icon on both images goes
        // under itemOutput.
        Host.Press("e");
        Host.Frame();
        Host.Release("e");
        Assert.True(shop == null);
        Assert.Equal(new[] { drawn }, pm.pickupItems);
        Assert.Equal(1.5f, pm.attackDamage);
        var held = pm.itL.gui.Single().GetComponent<HoldedItem>();
        Assert.Same(drawn, held.it);
        Assert.Same(pm.itL.itemOutput, held.transform.parent);
        Assert.Equal(new[] { drawn.itemIcon, drawn.itemIcon }, new[] { held.baseI.sprite, held.lower.sprite });
        // The template is child 0, so the shown notification is the copy at child 1. After 5 s
        // only the template remains.
        Transform notification = canvas.transform.GetChild(1);
        Assert.True(notification.gameObject.activeSelf);
        Assert.Equal(drawn.itemName + " : " + drawn.description, notification.GetChild(0).GetComponent<TextMeshProUGUI>().text);
        Host.Run(5f);
        Assert.Equal(1, canvas.transform.childCount);
    }
}

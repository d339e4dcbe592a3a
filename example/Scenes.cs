// The game's scenes, built in code as the Unity editor's scene files would hold them: "MenuScene"
// (difficulty, settings, leaderboard), "SampleScene" (player, HUD, floors of rooms, bosses, shop) and the
// component scenes "GenerationScene" (generator, tilemap combiner, tile tools), "FloorProcessScene" and
// "HealthScene" (five-heart health). Art is blank placeholder sprites, sounds and tiles; the numbers keep the
// game playable from typed commands.
using System.Linq;
using Cinemachine;
using Pathfinding;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// Each public method builds one scene by hand; Program registers them by scene name and the host
/// calls one on every load.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The one leaderboard ID both the menu's and the game-over LeaderboardManager use, so both
    /// refer to the same board.
    /// </summary>
    public const string Board = "dungeon_times";
    /// <summary>
    /// The order matches dif_speed and dif_note; the toggles are named from this, which is how
    /// Program prints them.
    /// </summary>
    public static readonly string[] DifficultyNames = { "Easy", "Normal", "Hard" };

    static GameObject Obj(string name, float x = 0, float y = 0, GameObject parent = null, int layer = 0)
    {
        // The layer is set at creation, before any component is added.
        var go = new GameObject(name) { layer = layer };
        // Parenting keeps local values, so x and y below are relative to the parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }
    /// <summary>
    /// Prefabs are built at the origin with no parent and then handed to Host.MarkPrefab.
    /// </summary>
    static GameObject Prefab(string name, int layer = 0) => Host.MarkPrefab(Obj(name, 0, 0, null, layer));
    static T Asset<T>(string name) where T : ScriptableObject { var a = ScriptableObject.CreateInstance<T>(); a.name = name; return a; }
    static TextMeshProUGUI Text(string name, GameObject parent, string text = "")
    {
        var t = Obj(name, 0, 0, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }
    /// <summary>
    /// A layer number becomes a one-bit mask: layer 9 gives 1 &lt;&lt; 9 = 512.
    /// </summary>
    static LayerMask Mask(int layer) => 1 << layer;

    // ---------------------------------------------------------------- MenuScene
    public static void Menu()
    {
        Obj("Main Camera", 0, 0).AddComponent<Camera>().gameObject.tag = "MainCamera";
        var canvas = Obj("Canvas");
        var menu = Obj("Menu", 0, 0, canvas);
        var mm = menu.AddComponent<MenuManager>();
        var content = Obj("Content", 0, 0, canvas);
        var main = Obj("Main panel", 0, 0, content);
        var settingsPanel = Obj("Settings panel", 0, 0, content);
        var boardPanel = Obj("Leaderboard panel", 0, 0, content);
        // Only the main panel starts visible; arr below is in the order panel N uses: main,
        // settings, leaderboard.
        settingsPanel.SetActive(false);
        boardPanel.SetActive(false);
        mm.content = content;
        mm.arr = new[] { main, settingsPanel, boardPanel };
        // Speeds by difficulty index: Easy 0.75, Normal 1, Hard 1.5.
        mm.dif_speed = new[] { 0.75f, 1f, 1.5f };
        mm.dif_note = new[]
        {
            "Easy: the game runs at 0.75 speed and you have more health.",
            "Normal: the game as designed.",
            "Hard: the game runs at 1.5 speed and you have less health.",
        };
        mm.dif_note_text = Text("Difficulty note", main);
        // Each toggle calls ClickedToggle on every change of its value.
        mm.toggles = DifficultyNames.Select(n =>
        {
            var toggle = Obj(n, 0, 0, main).AddComponent<Toggle>();
            toggle.onValueChanged.AddListener(_ => mm.ClickedToggle());
            return toggle;
        }).ToArray();

        var sm = Obj("SettingsManager", 0, 0, canvas).AddComponent<SettingsManager>();
        // The sliders and input field are private fields of SettingsManager, so they are set
        // through the host.
        Host.SetField(sm, "musicVolumeSlider", Obj("Music volume", 0, 0, settingsPanel).AddComponent<Slider>());
        Host.SetField(sm, "audioVolumeSlider", Obj("Sound volume", 0, 0, settingsPanel).AddComponent<Slider>());
        Host.SetField(sm, "playerNameInputField", Obj("Player name", 0, 0, settingsPanel).AddComponent<TMP_InputField>());

        var lm = Obj("LeaderboardManager", 0, 0, canvas).AddComponent<LeaderboardManager>();
        lm.leaderboardID = new[] { Board };
        // Both texts start with a header line, which Program's `look` skips.
        lm.playerNames = Text("Names", boardPanel, "Names:\n(no times yet)");
        lm.playerScores = Text("Scores", boardPanel, "Scores:\n");
    }

    // ---------------------------------------------------------------- SampleScene
    public static void Game()
    {
        const int Wall = ProjectSettings.Wall, Crate = ProjectSettings.Object, Shot = ProjectSettings.Projectile,
            PlayerLayer = ProjectSettings.Player, EnemyLayer = ProjectSettings.Enemy, BossLayer = ProjectSettings.Boss;

        var camera = Obj("Main Camera", 0, 0);
        camera.tag = "MainCamera";
        // The camera sits at z -10, in front of the sprites at z 0.
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        Obj("Virtual Camera").AddComponent<CinemachineConfiner>();
        Obj("AstarPathfinding").AddComponent<AstarPath>();
        // One settings manager shared by the player's sound player and every music track.
        var settings = Obj("SettingsManager").AddComponent<SettingsManager>();

        // Shared prefabs: effects, shots, the swing.
        var particles = Prefab("Particles");
        particles.AddComponent<ParticleSystem>();
        // Damage indicators clone this prefab; Program finds the clones by name and reads the text
        // of its child.
        var damageText = Prefab("Damage text");
        Text("Text", damageText);
        // Darts are on the projectile layer, which ProjectSettings sets to ignore enemies, so
        // darts pass through the enemies that fire them.
        var dart = Prefab("Dart", Shot);
        var dartScript = dart.AddComponent<Projectile>();
        dartScript.particleDestroy = particles;
        dartScript.r = 0.4f;
        dartScript.playerLayerMask = Mask(PlayerLayer);
        dartScript.damage = 10;
        // Gravity is off on every body in this scene, so nothing falls in the top-down view.
        dart.AddComponent<Rigidbody2D>().gravityScale = 0;
        dart.AddComponent<CircleCollider2D>().radius = 0.2f;
        var bossShot = Prefab("Boss shot", Shot);   // no collider: it hits by overlap, and swings can't parry it
        bossShot.AddComponent<Rigidbody2D>().gravityScale = 0;
        bossShot.AddComponent<SpriteRenderer>().sprite = new Sprite("boss_shot");
        var bossShotScript = bossShot.AddComponent<BossProjectile>();
        // These fields of the boss shot are private and reached through the host.
        Host.SetField(bossShotScript, "lifetime", 4f);
        Host.SetField(bossShotScript, "r", 0.4f);
        Host.SetField(bossShotScript, "playerLayerMask", Mask(PlayerLayer));
        var bouncingBossShot = Prefab("Bouncing boss shot", Shot);   // the room's walls reflect it
        bouncingBossShot.AddComponent<Rigidbody2D>().gravityScale = 0;
        var bouncingBossShotScript = bouncingBossShot.AddComponent<BouncingBossProjectile>();
        Host.SetField(bouncingBossShotScript, "lifetime", 6f);
        Host.SetField(bouncingBossShotScript, "playerLayerMask", Mask(PlayerLayer));
        // Bouncing boss shots bounce off the Wall layer, the layer every room wall below is built
        // on.
        Host.SetField(bouncingBossShotScript, "bounceLayerMask", Mask(Wall));
        // Enid's bouncing shot, set as her bouncing projectile prefab further down.
        var bouncer = Prefab("Bouncing shot", Shot);
        bouncer.AddComponent<Rigidbody2D>().gravityScale = 0;
        var bouncerScript = bouncer.AddComponent<BouncingProjectile>();
        Host.SetField(bouncerScript, "lifetime", 6f);
        Host.SetField(bouncerScript, "playerLayerMask", Mask(PlayerLayer));
        var swing = Prefab("Swing");
        swing.tag = "Weapon";   // EnidBossController takes the weapon's damage from weapon-tagged triggers
        swing.AddComponent<SpriteRenderer>().sprite = new Sprite("swing");
        swing.AddComponent<WeaponController>();
        swing.AddComponent<Rigidbody2D>().gravityScale = 0;
        // A trigger circle, so the swing overlaps rather than pushes what it reaches.
        var swingCollider = swing.AddComponent<CircleCollider2D>();
        swingCollider.radius = 1f;
        swingCollider.isTrigger = true;

        // Player.
        var baseStats = Asset<PickupItem>("Base stats");
        baseStats.itemName = "Base stats";
        baseStats.attackDamage = 1;
        baseStats.weaponPierce = 3;
        baseStats.critChance = 0.1f;
        baseStats.critDamage = 2;
        baseStats.healthRegen = 1;
        baseStats.damageAfterIframes = 50;
        baseStats.parryIframes = 10;
        baseStats.parryVamparism = 0.05f;
        baseStats.dashSpeed = 1;
        // On the Player layer, the one every shot's player mask targets.
        var player = Obj("Player", 0, 0, null, PlayerLayer);
        player.tag = "Player";
        var pm = player.AddComponent<PlayerMovement>();
        pm.rb = player.AddComponent<Rigidbody2D>();
        pm.rb.gravityScale = 0;
        player.AddComponent<CircleCollider2D>().radius = 0.5f;
        // Read from PlayerPrefs under "gamespeed"; 1, the Normal speed, when nothing has been
        // stored.
        pm.difficulty = PlayerPrefs.GetFloat("gamespeed", 1);
        pm.linearDrag = 5;
        pm.movementSpeed = 8000;
        pm.maxSpeed = 10;
        pm.attackRadius = 2;
        pm.baseAttackCooldown = 0.4f;
        pm.dashBaseSpeed = 10;
        pm.dashBaseTime = 0.2f;
        pm.baseDamage = 10;
        pm.baseMaxHealth = 100;
        // Swings can reach crates, enemies, boss bodies and projectiles; the darts have colliders
        // on the projectile layer, while boss shots have none.
        pm.attackLayerMasks = new[] { Mask(Crate), Mask(EnemyLayer), Mask(Shot), Mask(BossLayer) };
        pm.swingAnimation = new[] { swing };
        pm.baseStats = baseStats;
        pm.particleHit = particles;
        pm.sp = player.AddComponent<SoundPlayer>();
        pm.sp.sm = settings;
        pm.sp.player = new AudioClip("swing");

        // HUD. The Canvas's first child is the notification template PickupScript clones.
        var canvas = Obj("Canvas");
        // Created first so it is the Canvas's first child, and hidden: it only serves as a
        // template.
        var notification = Obj("Notification", 0, 0, canvas);
        Text("Text", notification);
        notification.SetActive(false);
        var hearts = Obj("Hearts", 0, 0, canvas);
        pm.huim = hearts.AddComponent<HealthUIManager>();
        pm.huim.hearts = 5;
        // Five hearts of 20 health each cover the base maximum of 100.
        pm.huim.cPerH = 20;
        // One sprite array shared by all hearts; Program reads a heart's state as the index of its
        // current sprite in it.
        var heartSprites = Enumerable.Range(0, 5).Select(i => new Sprite("heart_" + i)).ToArray();
        pm.huim.h = Enumerable.Range(0, 5).Select(i =>
        {
            // The hearts are laid out one unit apart along x.
            var heart = Obj("Heart " + i, i, 0, hearts).AddComponent<Heart>();
            heart.spr = heart.gameObject.AddComponent<Image>();
            heart.sprs = heartSprites;
            return heart;
        }).ToArray();
        var heldPrefab = Prefab("Held item");
        var held = heldPrefab.AddComponent<HoldedItem>();
        held.baseI = heldPrefab.AddComponent<Image>();
        held.lower = Obj("Lower", 0, 0, heldPrefab).AddComponent<Image>();
        var strip = Obj("Item strip", 0, 0, canvas);
        pm.itL = strip.AddComponent<ItemLoader>();
        pm.itL.pm = pm;
        pm.itL.itemPrefab = heldPrefab;
        pm.itL.itemOutput = strip.transform;
        // The timer text starts at zero, the same text Program's `look` reads as the time.
        var timer = Text("Timer", canvas, "00:00.00");
        var abilities = Obj("Abilities", 0, 0, canvas);
        var charge = abilities.AddComponent<itemCharge>();
        // Abilities are parallel arrays by index: space dash slash with a 3 s cooldown, q
        // whirlwind 8 s, f dilation orb 12 s.
        string[] abilityNames = { "Dash slash", "Whirlwind", "Dilation orb" };
        charge.sl = abilityNames.Select(n => Obj(n, 0, 0, abilities)).ToArray();
        charge.itemSlider = charge.sl.Select(go => go.AddComponent<Slider>()).ToArray();
        charge.backgroundColour = charge.sl.Select(go => go.AddComponent<Image>()).ToArray();
        charge.keyInputs = new[] { "space", "q", "f" };
        charge.colours = new[] { Color.green, Color.gray };
        charge.cooldown = new[] { 3f, 8f, 12f };
        // Counts start at zero, which Program's `look` reports as ready.
        charge.cooldownCount = new float[3];
        charge.pm = pm;
        charge.dialationBase = 1;
        charge.dialationMult = 1;
        var veil = Obj("Veil", 0, 0, canvas).AddComponent<Image>();
        veil.color = Color.black;
        var marker = Obj("Map marker", 0, 0, canvas);

        var gm = Obj("GameOverManager").AddComponent<GameOverManager>();
        gm.pm = pm;
        gm.uiVeil = veil;
        gm.veilSpeed = 1;
        // A second LeaderboardManager on the game-over object, with justDont set, using the same
        // board as the menu.
        gm.lm = gm.gameObject.AddComponent<LeaderboardManager>();
        gm.lm.justDont = true;
        gm.lm.leaderboardID = new[] { Board };
        // The Timekeeper shares this object and writes the HUD timer.
        gm.tk = gm.gameObject.AddComponent<Timekeeper>();
        gm.tk.timeDisplayText = timer;

        // Items.
        PickupItem Item(string name, string description, ItemRarity rarity, System.Action<PickupItem> set)
        {
            var item = Asset<PickupItem>(name);
            item.itemName = name;
            item.description = description;
            item.rarity = rarity;
            // The icon's sprite name is the item name lowered with underscores: "Swift Boots"
            // gives "swift_boots".
            item.itemIcon = new Sprite(name.ToLowerInvariant().Replace(' ', '_'));
            set(item);
            return item;
        }
        // The pool of items; every one is a fresh asset built by Item.
        Obj("RandomItemGenerator").AddComponent<RandomItemGenerator>().baseItems = new[]
        {
            Item("Whetstone", "+50% attack damage", ItemRarity.Common, i => i.attackDamage = 0.5f),
            Item("Swift Boots", "+20% movement speed", ItemRarity.Common, i => i.movementSpeedMult = 1.2f),
            Item("Heart Locket", "+25% max health, +1 health a second", ItemRarity.Rare, i => { i.healthMult = 1.25f; i.healthRegen = 1; }),
            Item("Twin Blade", "every attack swings twice", ItemRarity.Rare, i => i.retriggerSwing = 1),
            Item("Whirlwind", "press q to spin: swings all around you for 3 s", ItemRarity.Epic, i => i.whirlWindAbility = true),
            Item("Dilation Orb", "press f to slow time for 2 s", ItemRarity.Epic, i => i.timeDialationOrbAbility = true),
            Item("Lucky Coin", "+25% critical chance", ItemRarity.Legendary, i => i.critChance = 0.25f),
            Item("Lifeline", "under 20% health: faster, harder hits and less damage taken", ItemRarity.Legendary, i => i.lifelineAbility = true),
        };

        // Music.
        var music = Obj("RoomAudioManager");
        var ram = music.AddComponent<RoomAudioManager>();
        // Each track is a child of the audio manager with its own AudioSource and clip named after
        // it.
        AudioPlayer Track(string name)
        {
            var go = Obj(name, 0, 0, music);
            var ap = go.AddComponent<AudioPlayer>();
            ap.sm = settings;
            ap.player = go.AddComponent<AudioSource>();
            ap.player.clip = new AudioClip(name);
            ap.music = true;
            return ap;
        }
        // One floor track per floor, in floor order; each room's playFloorAudio holds its floor
        // index.
        ram.floorAudio = new[] { Track("Floor 1 music"), Track("Floor 2 music"), Track("Floor 3 music") };
        ram.shopAudio = Track("Shop music");
        ram.itemAudio = Track("Item music");
        ram.bossAudio = Track("Boss music");
        ram.specialAudio = Track("Special music");

        // Enemy.
        var enemy = Prefab("Enemy", EnemyLayer);
        var e = enemy.AddComponent<Enemy>();
        // Gravity off, as for every body in this scene.
        e.rb = enemy.AddComponent<Rigidbody2D>();
        e.rb.gravityScale = 0;
        enemy.AddComponent<CircleCollider2D>().radius = 0.5f;
        // The seeker plans paths with the AstarPath object created above.
        e.seeker = enemy.AddComponent<Seeker>();
        e.positionCycleTime = 2;
        e.speed = 1.5f;
        e.nextWaypointDistance = 0.5f;
        e.health = 20;
        e.brokenParticles = particles;
        e.directionsObject = new[] { Obj("Front", 0, 0, enemy), Obj("Back", 0, 0, enemy) };
        // Two positions for the gun, one low and one high on the enemy's right.
        e.rotationPosition = new[] { Obj("Gun low", 0.3f, -0.2f, enemy).transform, Obj("Gun high", 0.3f, 0.2f, enemy).transform };
        var gun = Obj("Gun", 0.3f, -0.2f, enemy);
        e.gunItem = gun.transform;
        e.gunSprite = Obj("Gun sprite", 0, 0, gun).transform;
        e.r = gun.AddComponent<RotateTowards>();
        e.ep = gun.AddComponent<EnemyProjectile>();
        e.ep.delay = new[] { 2f, 0.5f };
        e.ep.projectile = dart;
        e.ep.shotPoint = Obj("Shot point", 0.6f, 0, gun).transform;
        e.ep.speed = 300;
        e.ep.animator = gun.AddComponent<Animator>();
        e.ep.ps = gun.AddComponent<ParticleSystem>();
        // Three shots per burst, 15 degrees apart, from three rounds of ammunition.
        e.ep.maxammo = 3;
        e.ep.projectileCount = 3;
        e.ep.spreadAngle = 15;
        DamageIndicator Indicator(GameObject owner)
        {
            // The indicator sits one unit above its owner; its two colours are normal and critical
            // hits.
            var di = Obj("Damage indicator", 0, 1, owner).AddComponent<DamageIndicator>();
            di.textPrefab = damageText;
            di.range = 0.5f;
            di.col = new[] { Color.white, Color.yellow };
            di.bp = particles;
            return di;
        }
        e.damageIndicator = Indicator(enemy);

        // Rooms: 28 x 28 inside walls, doors 13.5 from the centre (Up, Right, Down, Left).
        Vector3[] dirs = { new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector3(0, -1, 0), new Vector3(-1, 0, 0) };
        var torchSprites = Enumerable.Range(0, 3).Select(i => new Sprite("torch_" + i)).ToArray();
        string[] doorNames = { "Up", "Right", "Down", "Left" };
        Room RoomPrefab(string name, int type, int enemies)
        {
            var go = Prefab(name);
            var room = go.AddComponent<Room>();
            room.roomType = type;
            room.enemiesCount = enemies;
            room.enemies = new[] { enemy };
            var box = go.AddComponent<BoxCollider2D>();
            // A 28 by 28 trigger box, the room's inside.
            box.size = new Vector2(28, 28);
            box.isTrigger = true;
            room.roomBoundingBox = box;
            for (int i = 0; i < 4; i++)
            {
                // Walls stand 14.5 from the centre and are 1 thick: the Up wall is a 30 by 1 box
                // centred at (0, 14.5), reaching y 14 to 15, so its inner face meets the 28-wide
                // inside.
                var wall = Obj("Wall " + doorNames[i], dirs[i].x * 14.5f, dirs[i].y * 14.5f, go, Wall);
                wall.tag = "Wall";
                wall.AddComponent<BoxCollider2D>().size = i % 2 == 0 ? new Vector2(30, 1) : new Vector2(1, 30);
            }
            room.doors = new Door[4];
            for (int i = 0; i < 4; i++)
            {
                // Doors stand one unit further in, at 13.5, and are 4 wide across the passage.
                var door = Obj("Door " + doorNames[i], dirs[i].x * 13.5f, dirs[i].y * 13.5f, go).AddComponent<Door>();
                door.gameObject.AddComponent<BoxCollider2D>().size = i % 2 == 0 ? new Vector2(4, 1) : new Vector2(1, 4);
                door.lightBulb = door.gameObject.AddComponent<SpriteRenderer>();
                door.anim = door.gameObject.AddComponent<Animator>();
                door.movementSpeed = 2;
                door.lockedColour = Color.red;
                door.unlockedColour = Color.green;
                door.parent = room;
                door.dirs = dirs[i];
                room.doors[i] = door;
            }
            // Four spawn points, 7 units out in each diagonal direction.
            room.enemySpawnLocation = new[] { (-7, 7), (7, 7), (-7, -7), (7, -7) }
                .Select(p => Obj("Spawn point", p.Item1, p.Item2, go).transform).ToArray();
            // A torch in the corner: cycling flame sprites, a flickering light and its reflection below it.
            var torch = Obj("Torch", -12, 12, go);
            var flame = torch.AddComponent<LightAnimator>();
            flame.gfx = torch.AddComponent<SpriteRenderer>();
            flame.gfx.sprite = torchSprites[0];
            flame.spr = torchSprites;
            flame.timeInterval = 0.25f;
            var glow = torch.AddComponent<BadBezi>();
            glow.l = torch.AddComponent<Light2D>();
            glow.offset = 1;
            glow.amplitude = 0.5f;
            glow.waveLength = 2;
            // The reflection sits one unit below the torch and copies its sprite; Program reports
            // what it shows.
            var reflection = Obj("Reflection", 0, -1, torch).AddComponent<Clone>();
            reflection.target = torch;
            reflection.sprite = true;
            reflection.sprR = reflection.gameObject.AddComponent<SpriteRenderer>();
            return room;
        }
        void Crates(Room room)
        {
            foreach (float x in new[] { -4f, 4f })
            {
                // Two crates 4 units either side of the centre, near the bottom wall, on the crate
                // (Object) layer.
                var go = Obj("Crate", x, -10, room.gameObject, Crate);
                go.AddComponent<BoxCollider2D>();
                var crate = go.AddComponent<Object>();
                crate.spr = go.AddComponent<SpriteRenderer>();
                // Three sprites, from whole to broken; crates start whole.
                crate.spritePhases = new[] { new Sprite("crate"), new Sprite("crate_cracked"), new Sprite("crate_broken") };
                crate.spr.sprite = crate.spritePhases[0];
                crate.brokenParticles = particles;
            }
        }
        void ItemStand(Room room, float x, float y)
        {
            var go = Obj("Item stand", x, y, room.gameObject);
            var shown = go.AddComponent<ItemDisplayer>();
            shown.item = go.AddComponent<SpriteRenderer>();
            shown.ps = go.AddComponent<PickupScript>();
            // The overlay sits one unit above the stand and starts hidden; Program treats it being
            // shown as the item being in reach.
            shown.ps.distance = 1.5f;
            shown.ps.overlay = Obj("Overlay", 0, 1, go);
            Text("Text", shown.ps.overlay, "E: take");
            shown.ps.overlay.SetActive(false);
        }
        // A boss waits inactive in the room's enemy list: the room wakes it when the player comes near.
        GameObject BossIn(Room room, string name)
        {
            // Bosses stand 5 units above the centre on the Boss layer, which projectiles ignore.
            var go = Obj(name, 0, 5, room.gameObject, BossLayer);
            go.SetActive(false);
            go.AddComponent<CircleCollider2D>().radius = 1;
            var rs = go.AddComponent<RingShooter>();
            rs.projectilePrefab = bossShot;
            rs.projectileSpeed = 5;
            rs.projectileDamage = 10;
            rs.defaultProjectileCount = 16;
            // Being in the enemy list makes the boss count among the room's enemies.
            room.enemiesList.Add(go);
            return go;
        }
        Transform[] Points(Room room, params (float, float)[] at) => at.Select(p => Obj("Move point", p.Item1, p.Item2, room.gameObject).transform).ToArray();
        // A boss room for the floor: room type 0, no spawned enemies, and the floor's boss type
        // added at run time with its private fields set through the host.
        Room PatternBossRoom(int floor, System.Type type, int health)
        {
            var room = RoomPrefab("Boss room " + (floor + 1), 0, 0);
            room.playFloorAudio = floor;
            room.enableBossAudio = true;
            var go = BossIn(room, type.Name);
            var boss = go.AddComponent(type);
            Host.SetField(boss, "maxHealth", (float)health);
            Host.SetField(boss, "attackInterval", 1.2f);
            Host.SetField(boss, "movePositions", Points(room, (-6, 6), (0, 7), (6, 6)));
            Host.SetField(boss, "moveSpeed", 3f);
            Host.SetField(boss, "parentRoom", room);
            Host.SetField(boss, "particle", particles);
            Host.SetField(boss, "damageIndicator", Indicator(go));
            Host.SetField(boss, "rs", go.GetComponent<RingShooter>());
            // Only CatBoss fires the bouncing boss shot; the others fire the plain one.
            Host.SetField(boss, "projectilePrefab", type == typeof(CatBoss) ? bouncingBossShot : bossShot);
            return room;
        }

        // Special rooms: tile 6 + k uses prefab k (hard, glitch, hell, heaven, shop, start).
        GameObject[] Specials(int floor)
        {
            // Room types 6 to 11 equal the map tile indexes Program draws as H, G, X, +, $ and S.
            var start = RoomPrefab("Start room", 11, 0);
            var hard = RoomPrefab("Hard room", 6, 4);
            hard.enableSpecialAudio = true;
            Crates(hard);
            var glitch = RoomPrefab("Glitch room", 7, 0);
            glitch.enableSpecialAudio = true;
            // The glitch boss uses BossController, which Program's `look` reports as unbeatable.
            var glitchBoss = BossIn(glitch, "Glitch").AddComponent<BossController>();
            glitchBoss.rs = glitchBoss.GetComponent<RingShooter>();
            glitchBoss.p = new[] { bossShot, bossShot };
            glitchBoss.attackrate = 3;
            glitchBoss.nattackCD = 1;
            glitchBoss.centerishPosition = Points(glitch, (-3, 3), (3, -3));
            Host.SetField(glitchBoss, "randomPositions", Points(glitch, (-8, 8), (8, 8), (-8, -8), (8, -8)));
            Host.SetField(glitchBoss, "centerPosition", Points(glitch, (0, 0))[0]);
            var hell = RoomPrefab("Hell room", 8, 0);
            var enid = BossIn(hell, "Enid").AddComponent<EnidBossController>();
            hell.enableSpecialAudio = true;
            Host.SetField(enid, "maxHealth", 60f);
            Host.SetField(enid, "randomPositions", Points(hell, (-6, 6), (6, 6), (0, -6)));
            Host.SetField(enid, "centerPosition", Points(hell, (0, 0))[0]);
            Host.SetField(enid, "ringShooter", enid.GetComponent<RingShooter>());
            Host.SetField(enid, "bouncingProjectilePrefab", bouncer);
            Host.SetField(enid, "bouncingProjectileSpeed", 6f);
            Host.SetField(enid, "bouncingProjectileDamage", 15f);
            enid.damageIndicator = Indicator(enid.gameObject);
            // Enid's defeat is forwarded to the game-over manager.
            enid.OnBossDefeated.AddListener(gm.EnidBossDefeated);
            var heaven = RoomPrefab("Heaven room", 9, 0);
            heaven.enableItemAudio = true;
            ItemStand(heaven, 0, 5);
            var shop = RoomPrefab("Shop", 10, 0);
            shop.enableShopAudio = true;
            foreach (float x in new[] { -5f, 0f, 5f }) ItemStand(shop, x, 5);
            foreach (var r in new[] { hard, glitch, hell, heaven, shop, start }) r.playFloorAudio = floor;
            // This order is the prefab order k that tile 6 + k selects: hard, glitch, hell,
            // heaven, shop, start.
            return new[] { hard, glitch, hell, heaven, shop, start }.Select(r => r.gameObject).ToArray();
        }

        // One pattern boss per floor with rising health: drone 60, corner 80, cat 100.
        System.Type[] bosses = { typeof(DroneBoss), typeof(CornerBoss), typeof(CatBoss) };
        int[] bossHealth = { 60, 80, 100 };
        var floors = Enumerable.Range(0, 3).Select(f =>
        {
            // Each floor's one normal room type: two enemies and two crates.
            var normal = RoomPrefab("Room", 0, 2);
            normal.playFloorAudio = f;
            Crates(normal);
            var floor = Asset<FloorObject>("Floor " + (f + 1));
            floor.rooms = new[] { normal.gameObject };
            floor.bossRooms = new[] { PatternBossRoom(f, bosses[f], bossHealth[f]).gameObject };
            floor.specialRooms = Specials(f);
            return floor;
        }).ToArray();

        var rm = Obj("RoomGeneration").AddComponent<RoomManager>();
        rm.roomMap = Obj("Map").AddComponent<Tilemap>();
        // Twelve map tiles; Program's map sign string is indexed by position in this array.
        rm.tiles = Enumerable.Range(0, 12).Select(i => (TileBase)Asset<Tile>("Map tile " + i)).ToArray();
        rm.width = rm.height = 7;
        rm.mapLength = 5;
        // Program.RoomAt counts a room within 24 of its centre, half of this 48.
        rm.scaleX = rm.scaleY = 48;
        rm.floors = floors;
        rm.gm = gm;
        rm.playerIcon = marker.transform;
    }

    // ---------------------------------------------------------------- GenerationScene, FloorProcessScene
    /// The tile kinds of the generator's scenes and the character `look` draws each with.
    public static readonly (string name, char sign)[] TileKinds =
        { ("Wall", '#'), ("Floor", '.'), ("Moss", ','), ("Cracks", ';'), ("Carpet", '='), ("Stone A", 'a'), ("Stone B", 'b') };

    // A generator on "Generator" painting corridors on "Corridors", with a room prefab of each kind: a
    // first-child tilemap (wall border, floor inside) and a RoomData of its size.
    static Generation Generator(Tile[] tiles, bool onStart)
    {
        // Tiles by TileKinds order: 0 is Wall, 1 is Floor.
        Tile wall = tiles[0], floor = tiles[1];
        GameObject RoomPrefab(string name, int width, int height, bool special)
        {
            var go = Prefab(name);
            var data = go.AddComponent<RoomData>();
            data.width = width;
            data.height = height;
            data.isSpecialRoom = special;
            data.roomType = special ? "Special" : "Standard";
            // Special rooms are limited to spaces 10 to 20, standard ones to 4 to 15.
            data.minRoomSizeToUse = special ? 10 : 4;
            data.maxRoomSizeToUse = special ? 20 : 15;
            var map = Obj("Tiles", 0, 0, go).AddComponent<Tilemap>();
            map.gameObject.AddComponent<TilemapRenderer>();
            // The border cells are wall and the rest floor: an 8 by 6 room has x 0 to 7 and y 0 to
            // 5, leaving 6 by 4 = 24 floor cells.
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    map.SetTile(new Vector3Int(x, y, 0), x == 0 || y == 0 || x == width - 1 || y == height - 1 ? wall : floor);
            return go;
        }
        var floorObject = Asset<FloorObject>("Floor 1");
        floorObject.rooms = new[] { RoomPrefab("Room", 8, 6, false) };
        floorObject.specialRooms = new[] { RoomPrefab("Hall", 14, 10, true) };
        var gen = Obj("Generator").AddComponent<Generation>();
        // The dungeon is 48 by 32 cells, with room sizes from 4 to 18 and three iterations.
        gen.dungeonWidth = 48;
        gen.dungeonHeight = 32;
        gen.minRoomSize = 4;
        gen.maxRoomSize = 18;
        gen.maxIterations = 3;
        gen.targetTilemap = Obj("Corridors").AddComponent<Tilemap>();
        gen.wallTile = wall;
        gen.floorTile = floor;
        gen.floorObject = floorObject;
        // GenerationScene passes true; FloorProcessScene passes false and hands the generator to
        // FloorProcess.
        gen.generateOnStart = onStart;
        return gen;
    }

    /// <summary>
    /// Fresh tile assets per scene, named after TileKinds, so Program's name lookup finds each
    /// sign.
    /// </summary>
    static Tile[] Tiles() => TileKinds.Select(k => Asset<Tile>(k.name)).ToArray();

    public static void GenerationScene()
    {
        var tiles = Tiles();
        var gen = Generator(tiles, true);
        var floorTilemap = Obj("FloorTilemap");
        var floor = floorTilemap.AddComponent<Tilemap>();
        floorTilemap.AddComponent<TilemapCombiner>();   // finds "FloorTilemap" itself
        var floorReplacer = floorTilemap.AddComponent<FloorReplacer>();
        floorReplacer.targetTilemap = floor;
        floorReplacer.referenceTile = tiles[1];
        // Cells matching the Floor tile are replaced from Floor, Moss and Cracks.
        floorReplacer.replacementTiles = new TileBase[] { tiles[1], tiles[2], tiles[3] };
        // On the corridors: their floor carpeted into the floor tilemap, then their cells cycled through stone.
        var tileReplacer = gen.targetTilemap.gameObject.AddComponent<TileReplacer>();
        tileReplacer.sourceTilemap = gen.targetTilemap;
        tileReplacer.targetTilemap = floor;
        // Reference and replacement tiles pair by index: Floor goes to Carpet and Wall to Stone A.
        Host.SetField(tileReplacer, "referenceTiles", new TileBase[] { tiles[1], tiles[0] });
        Host.SetField(tileReplacer, "replacementTiles", new TileBase[] { tiles[4], tiles[5] });
        var batch = gen.targetTilemap.gameObject.AddComponent<TilemapBatchReplacer>();
        batch.AddTilemap(gen.targetTilemap);
        // Stone A and Stone B are the tiles the batch replacer cycles through on the corridors.
        batch.AddReplacementTile(tiles[5]);
        batch.AddReplacementTile(tiles[6]);
    }

    public static void FloorProcessScene()
    {
        var process = Obj("FloorProcess");
        var combine = process.AddComponent<TileCombine>();
        // The combined result goes to its own "Combined" tilemap.
        combine.targetTilemap = Obj("Combined").AddComponent<Tilemap>();
        var fp = process.AddComponent<FloorProcess>();
        fp.g = Generator(Tiles(), false);
        fp.tc = combine;
    }

    // ---------------------------------------------------------------- HealthScene
    public static void HealthScene()
    {
        var canvas = Obj("Canvas");
        var health = canvas.AddComponent<HealthSystem>();
        // Sprites in order from empty to full, by quarter hearts.
        health.heartSprites = new[] { "empty", "quarter", "half", "three quarters", "full" }.Select(n => new Sprite("heart " + n)).ToArray();
        // The tester drives the health system from the keys q, e and r.
        canvas.AddComponent<HealthTester>().healthSystem = health;
        var setup = Obj("Hearts", 0, 0, canvas).AddComponent<HealthUISetup>();
        setup.heartContainer = setup.transform;
        setup.heartPrefab = Prefab("Heart");
        setup.heartPrefab.AddComponent<RectTransform>();
        setup.heartPrefab.AddComponent<Image>();
        setup.healthSystem = health;
        setup.CreateHeartUI();   // as the editor ran it before the scene was saved
    }
}

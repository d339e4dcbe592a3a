// The start: does the Unity player's and editor's part for the game's scenes (Scenes.cs). It reads one
// command a line from standard input, acts on the real components as a player would, runs the editor's
// context menu items and frames of 1/60 s; `look` prints what the scene shows. An optional first argument
// seeds Random.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using UObject = UnityEngine.Object;

/// <summary>
/// Program holds the command loop and the frame watcher; the static fields further down are shared
/// by Run and Watch and reset whenever the active scene changes.
/// </summary>
public static class Program
{
    /// <summary>
    /// The full help, printed once after the menu's first frame and again on `help`.
    /// </summary>
    const string Commands =
@"Commands (one a line; time runs only in hold and wait, in frames of 1/60 s):
  Menu:   difficulty N (0 Easy, 1 Normal, 2 Hard) | panel N (0 main, 1 settings, 2 leaderboard)
          name TEXT | music V | sfx V (volumes 0 to 1) | play | quit
  Game:   hold KEYS SECONDS   hold keys down, e.g. hold d 1.5, hold w mouse0 2
                              w a s d move, mouse0 attacks toward the pointer, mouse1 dashes,
                              e takes an item in reach, space dash slash, q whirlwind, f dilation orb,
                              l leaves to the menu
          aim X Y             put the pointer at world X, Y (attacks and dashes go toward it)
  Editor: open SCENE          load and play a scene: MenuScene, SampleScene, GenerationScene,
                              FloorProcessScene or HealthScene
          menu OBJECT ITEM    run a context menu item of a component on the object,
                              e.g. menu Generator Generate Dungeon
          click LABEL         click an on-screen button, e.g. click Test Examples
  All:    hold KEYS SECONDS (HealthScene: q, e, r) | wait SECONDS | look (what the screen shows) | help";
    /// <summary>
    /// Appended to the error for an unknown command, so the user sees the command words without the
    /// whole help.
    /// </summary>
    const string Short = "Commands: hold KEYS SECONDS, aim X Y, wait SECONDS, look, difficulty N, panel N, name TEXT, music V, sfx V, play, quit, open SCENE, menu OBJECT ITEM, click LABEL, help";
    /// <summary>
    /// The scenes `open` accepts; `open` matches case-insensitively and loads the spelling kept
    /// here, which is the name each scene is registered under in Main.
    /// </summary>
    static readonly string[] SceneNames = { "MenuScene", "SampleScene", "GenerationScene", "FloorProcessScene", "HealthScene" };
    /// <summary>
    /// Invariant culture for both parsing and printing, so "1.5" is read with a dot and numbers
    /// print with a dot whatever the machine's locale.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static void Main(string[] args)
    {
        // Stays 1 when no argument is given; TryParse writes 0 into it on failure, but that path
        // returns before the seed is used.
        int seed = 1;
        if (args.Length > 0 && !int.TryParse(args[0], out seed)) { Console.WriteLine("The only argument is a number: the random seed."); return; }
        // Host is reset with the seed before settings, scenes or logging are set up.
        Host.Reset(seed);
        // Layers and their ignored collision pairs are set up once, before any scene is registered
        // or loaded, so they hold in every scene loaded afterwards.
        ProjectSettings.Apply();
        // Engine log lines are indented and prefixed so they stand apart from the program's own
        // messages.
        Host.LogWriter = line => Console.WriteLine("  log: " + line);
        Host.RegisterScene("MenuScene", Scenes.Menu);
        Host.RegisterScene("SampleScene", Scenes.Game);
        Host.RegisterScene("GenerationScene", Scenes.GenerationScene);
        Host.RegisterScene("FloorProcessScene", Scenes.FloorProcessScene);
        Host.RegisterScene("HealthScene", Scenes.HealthScene);
        Host.LoadScene("MenuScene");
        // Run(0) still runs one frame, so the menu starts up and Watch prints its "== MenuScene
        // ==" header before the help text appears.
        Run(0);
        Console.WriteLine(Commands);
        // With redirected input the commands are not shown by a terminal, so each one is echoed to
        // keep a transcript readable.
        bool echo = Console.IsInputRedirected;
        // The quit flag is checked before each read, so a quit in the previous command ends the
        // loop without waiting for more input; end of input also ends it.
        for (string line; !Host.QuitRequested && (line = Console.ReadLine()) != null;)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped, which lets a script of commands
            // carry comments.
            if (line == "" || line.StartsWith("#")) continue;
            if (echo) Console.WriteLine("> " + line);
            // Any exception from one command is printed and the loop goes on to the next line.
            try { Command(line); }
            catch (Exception ex) { Console.WriteLine("Error: " + ex.Message); }
        }
        if (Host.QuitRequested) Console.WriteLine("The game quit.");
    }

    static void Command(string line)
    {
        // A null separator array splits on any whitespace and RemoveEmptyEntries drops the gaps,
        // so "hold   d 1" gives three words; the line was trimmed and is not empty, so w[0]
        // exists.
        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Only the command word is lowered; arguments such as a name keep their case.
        string cmd = w[0].ToLowerInvariant();
        // Looked up for every command, but used only by the menu commands; it is null when the
        // scene holds no MenuManager.
        var mm = UObject.FindObjectOfType<MenuManager>();
        bool inMenu = Host.ActiveScene == "MenuScene";
        switch (cmd)
        {
            case "help": Console.WriteLine(Commands); return;
            // `look` picks its view by the active scene: the menu, the game, or the component view
            // for the editor scenes.
            case "look": if (inMenu) LookMenu(); else if (Host.ActiveScene == "SampleScene") LookGame(); else LookTools(); return;
            case "open":
                // Exactly one argument is required; it is matched case-insensitively, so "open
                // menuscene" loads "MenuScene".
                string name = w.Length == 2 ? SceneNames.FirstOrDefault(n => n.Equals(w[1], StringComparison.OrdinalIgnoreCase)) : null;
                if (name == null) { Console.WriteLine("Usage: open SCENE, SCENE is one of " + string.Join(", ", SceneNames) + "."); return; }
                Host.InEditor = true;   // played in the editor from here on
                // Forgetting the last scene makes Watch treat this load as a change even when the
                // same scene is reopened, so its tracking is reset and the header printed.
                scene = null;
                Host.LoadScene(name);
                Run(2 / 60f);   // its Start, and what Start leaves for the next frame
                return;
            case "menu": ContextMenu(w); return;
            case "click":
                // The label is everything after the first space, taken from the raw line, so
                // multi-word labels such as "Test Examples" keep their inner spacing.
                string label = w.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : "";
                // Only labels the host currently lists can be clicked; an empty label gets the
                // usage text instead of a lookup message.
                if (!Host.GuiLabels.Contains(label)) { Console.WriteLine(label == "" ? "Usage: click LABEL, e.g. click Test Examples" : $"No button '{label}' on the screen."); return; }
                Host.Click(label);
                Run(2 / 60f);
                Console.WriteLine($"Clicked {label}.");
                return;
            case "wait":
                // Zero or negative times are refused here, because Run would otherwise still
                // advance one frame.
                if (w.Length != 2 || !Number(w[1], out float wait) || wait <= 0) { Console.WriteLine("Usage: wait SECONDS, e.g. wait 2"); return; }
                Run(wait);
                return;
            case "aim":
                if (w.Length != 3 || !Number(w[1], out float x) || !Number(w[2], out float y)) { Console.WriteLine("Usage: aim X Y (world position), e.g. aim 10 -4"); return; }
                // Aiming only moves the pointer; no frame runs until a later hold or wait.
                Host.Aim(x, y);
                Console.WriteLine($"Pointer at ({F(x)}, {F(y)}).");
                return;
            case "hold":
                // The last word is the duration and every word between the command and it is a
                // key, so at least one key is needed.
                if (w.Length < 3 || !Number(w[w.Length - 1], out float secs) || secs <= 0) { Console.WriteLine("Usage: hold KEYS SECONDS, e.g. hold d 1.5 or hold w mouse0 2"); return; }
                var keys = w.Skip(1).Take(w.Length - 2).Select(k => k.ToLowerInvariant()).ToArray();
                // All keys are checked before any is pressed, so a bad key leaves nothing held
                // down.
                var bad = keys.FirstOrDefault(k => !KnownKey(k));
                if (bad != null) { Console.WriteLine($"Unknown key '{bad}'. Keys: a-z, 0-9, space, up, down, left, right, mouse0, mouse1."); return; }
                // Keys stay down for the whole run and are released together afterwards; for
                // example "hold d 1.5" holds d for 90 frames.
                foreach (var k in keys) Host.Press(k);
                Run(secs);
                foreach (var k in keys) Host.Release(k);
                return;
            case "difficulty": case "panel": case "name": case "music": case "sfx": case "play": case "quit":
                // These commands need both the menu scene and its MenuManager; the hint names the
                // way back from where the user is: the l key in the game, `open` elsewhere.
                if (!inMenu || mm == null)
                {
                    Console.WriteLine($"'{cmd}' is a main menu command; you're in {Host.ActiveScene} ("
                                      + (Host.ActiveScene == "SampleScene" ? "hold l 0.1" : "open MenuScene") + " goes back to the menu).");
                    return;
                }
                Menu(mm, cmd, w, line);
                return;
            default:
                Console.WriteLine($"Unknown command '{w[0]}'. {Short}");
                return;
        }
    }

    static void Menu(MenuManager mm, string cmd, string[] w, string line)
    {
        // The settings manager is read by name, music and sfx, and by the volume report.
        var sm = UObject.FindObjectOfType<SettingsManager>();
        switch (cmd)
        {
            case "difficulty":
                // N is checked against the toggle count, which Scenes.Menu sets to three, so the
                // index below is always in range.
                if (w.Length != 2 || !int.TryParse(w[1], out int n) || n < 0 || n >= mm.toggles.Length) { Console.WriteLine("Usage: difficulty N, N is 0 (Easy), 1 (Normal) or 2 (Hard)."); return; }
                // Every toggle is switched off before the chosen one is switched on, so exactly
                // one stays on; the note is read afterwards, so it reflects the new choice.
                foreach (var t in mm.toggles) t.isOn = false;
                mm.toggles[n].isOn = true;
                Console.WriteLine($"Difficulty: {mm.toggles[n].name}. {mm.dif_note_text.text}");
                break;
            case "panel":
                // Only the number format is checked here; the value goes to Men unchanged.
                if (w.Length != 2 || !int.TryParse(w[1], out int p)) { Console.WriteLine("Usage: panel N, N is 0 (main), 1 (settings) or 2 (leaderboard)."); return; }
                mm.Men(p);
                Console.WriteLine("Showing: " + Panels(mm));
                break;
            case "name":
                // The name is the raw rest of the line, inner spaces kept; with no argument it is
                // empty.
                string text = w.Length > 1 ? line.Substring(line.IndexOf(' ') + 1) : "";
                // The input field is a private field of SettingsManager, so it is reached through
                // Host.GetField.
                var field = Host.GetField<TMP_InputField>(sm, "playerNameInputField");
                field.text = text;
                // End of editing is raised by hand, as a player pressing enter would, so whatever
                // listens to it sees the new text.
                field.onEndEdit.Invoke(field.text);
                Console.WriteLine($"Name: \"{sm.GetPlayerName()}\"" + (sm.GetPlayerName() == "" ? " (none: the leaderboard will show you as a guest)" : ""));
                break;
            case "music": case "sfx":
                if (w.Length != 2 || !Number(w[1], out float v)) { Console.WriteLine($"Usage: {cmd} V, a volume from 0 to 1, e.g. {cmd} 0.5"); return; }
                // The command picks the slider; the report then prints the volumes SettingsManager
                // returns, not the number typed.
                Host.GetField<Slider>(sm, cmd == "music" ? "musicVolumeSlider" : "audioVolumeSlider").value = v;
                Console.WriteLine($"Music {F(sm.GetMusicVolume(), "0.00")}, sound {F(sm.GetAudioVolume(), "0.00")}.");
                break;
            case "play":
                // FindIndex gives -1 when no toggle is on, which picks the no-difficulty message.
                int on = Array.FindIndex(mm.toggles, t => t.isOn);
                Console.WriteLine(on < 0 ? "No difficulty chosen (difficulty 0, 1 or 2 chooses one); the game starts at normal speed."
                                         : $"Playing on {mm.toggles[on].name}.");
                mm.Play();
                // Two frames let the scene load started by Play take place.
                Run(2 / 60f);
                break;
            case "quit":
                mm.Quit();
                Run(0);
                break;
        }
        // One more frame after every successful menu command; usage errors return early and run no
        // frame at all.
        Run(0);
    }

    // ---------------------------------------------------------------- frames and what happens in them
    static string scene;
    /// <summary>
    /// Last floor index and pickup count reported; -1 and 0 after a scene change, so the first
    /// floor and nothing held count as new.
    /// </summary>
    static int floor, items;
    /// <summary>
    /// The room the player was last in; null between rooms and after a scene change.
    /// </summary>
    static Room room;
    /// <summary>
    /// Live enemies of that room at the last frame; any that have gone null since are the ones
    /// reported as defeated.
    /// </summary>
    static List<GameObject> foes = new List<GameObject>();
    /// <summary>
    /// The PlayerMovement from the latest frame, kept so the death message can still be judged
    /// after the scene has changed.
    /// </summary>
    static PlayerMovement player;
    /// <summary>
    /// Whether the current room was already complete, and whether Enid's defeat was already
    /// reported, so each message prints once.
    /// </summary>
    static bool cleared, enidDown;

    /// Runs frames for the given time (at least one) and tells what changed.
    static void Run(float seconds)
    {
        // Seconds become frames of 1/60 s, rounded, with at least one: 2/60 gives 2 frames, 0.5
        // gives 30, 0 gives 1.
        int frames = Math.Max(1, (int)Math.Round(seconds * 60));
        // Stops early once the game asks to quit, so no frames run after a quit.
        for (int i = 0; i < frames && !Host.QuitRequested; i++)
        {
            Host.Frame();
            // Watch runs after each frame, so messages come in the order things happened.
            Watch();
        }
    }

    static void Watch()
    {
        // A change of scene, including the forced one after `open`, resets all tracking below.
        if (Host.ActiveScene != scene)
        {
            scene = Host.ActiveScene;
            // A scene change with the previous player at zero health (and a max health that was
            // set) is reported as a death.
            if (player is object && player.maxHealth > 0 && player.currentHealth <= 0) Console.WriteLine("You died.");
            player = null;
            Console.WriteLine($"== {scene} ==");
            floor = -1; room = null; items = 0; enidDown = false; foes.Clear();
        }
        var rm = UObject.FindObjectOfType<RoomManager>();
        var pm = UObject.FindObjectOfType<PlayerMovement>();
        // Scenes without a room manager or player, or a player whose rigidbody is not yet
        // assigned, have nothing to watch.
        if (rm == null || pm == null || !pm.rb) return;
        player = pm;
        var r = RoomAt(rm, pm.transform.position);
        // Names are taken before the pruning below, with "(Clone)" stripped, so "Enemy(Clone)"
        // reports as "Enemy".
        var gone = foes.Where(x => x == null).Select(x => x.name.Replace("(Clone)", "")).ToList();
        if (gone.Count > 0)
        {
            // The count left comes from the room's own enemy list, not from the tracked list.
            int left = room == null ? 0 : room.enemiesList.Count(x => x != null);
            Console.WriteLine($"{string.Join(" and ", gone)} defeated; {(left == 0 ? "none" : left.ToString())} left in this room.");
        }
        foes.RemoveAll(x => x == null);
        // The floor is announced only once its rooms exist, so a floor still being built is not
        // reported.
        if (rm.GetCurrentFloorIndex() != floor && rm.roomsObject.Count > 0)
        {
            floor = rm.GetCurrentFloorIndex();
            // Floor indexes start at 0 but are shown from 1: index 0 of three floors prints "Floor
            // 1 of 3."
            Console.WriteLine($"Floor {floor + 1} of {rm.floors.Length}.");
        }
        if (r != room)
        {
            room = r;
            // Entering a room replaces the tracked enemies, so enemies of the previous room are
            // never reported as defeated here.
            foes = r == null ? new List<GameObject>() : r.enemiesList.Where(x => x != null).ToList();
            // Starting from the room's current state means a room already complete on entry does
            // not announce a clear.
            cleared = r != null && r.completed;
            if (r != null) Console.WriteLine($"Entered the {Kind(r)} at map cell ({r.tileRoom.x}, {r.tileRoom.y}), centre {P(r.transform.position)}."
                                             + (r.doorsClosed && foes.Count > 0 ? $" The doors lock: {foes.Count} enemies." : ""));
        }
        if (r != null)
        {
            var alive = r.enemiesList.Where(x => x != null).ToList();
            // More live enemies than last frame while the doors are closed means the room spawned
            // them after entry, e.g. 0 on entering then 2, so the lock is reported then.
            if (alive.Count > foes.Count && r.doorsClosed) Console.WriteLine($"The doors lock: {alive.Count} enemies.");
            foes = alive;
            // Printed only on the change from incomplete to complete; cleared is updated below.
            if (r.completed && !cleared) Console.WriteLine("Room clear: the doors open.");
            var enid = r.GetComponentInChildren<EnidBossController>();
            // The enidDown flag keeps the defeat message to one print, since IsDead stays true on
            // later frames.
            if (enid != null && enid.IsDead() && !enidDown) { enidDown = true; Console.WriteLine("Enid defeated."); }
            cleared = r.completed;
        }
        if (pm.pickupItems.Count != items)
        {
            // Only a growing list is reported, naming the last item added; a shrinking list just
            // updates the count.
            if (pm.pickupItems.Count > items) Console.WriteLine($"Took {pm.pickupItems.Last().itemName}: {pm.pickupItems.Last().description}.");
            items = pm.pickupItems.Count;
        }
    }

    // ---------------------------------------------------------------- look
    static void LookMenu()
    {
        var mm = UObject.FindObjectOfType<MenuManager>();
        var sm = UObject.FindObjectOfType<SettingsManager>();
        var lm = UObject.FindObjectOfType<LeaderboardManager>();
        // The menu manager may not exist yet while the scene loads.
        if (mm == null) { Console.WriteLine("Loading..."); return; }
        Console.WriteLine("MenuScene, showing: " + Panels(mm));
        Console.WriteLine("Difficulty: " + string.Join("  ", mm.toggles.Select(t => (t.isOn ? "[x] " : "[ ] ") + t.name))
                          + (mm.dif_note_text.text != "" ? "   " + mm.dif_note_text.text : ""));
        Console.WriteLine($"Settings: music {F(sm.GetMusicVolume(), "0.00")}, sound {F(sm.GetAudioVolume(), "0.00")}, name \"{sm.GetPlayerName()}\"");
        // The first line of each leaderboard text is its header ("Names:", "Scores:" as Scenes
        // builds them) and empty lines are dropped.
        var names = lm.playerNames.text.Split('\n').Skip(1).Where(s => s != "").ToArray();
        var times = lm.playerScores.text.Split('\n').Skip(1).Where(s => s != "").ToArray();
        // With no times the names line is printed alone (e.g. "(no times yet)"); otherwise names
        // and times pair by position.
        Console.WriteLine("Leaderboard (best time first): " + (times.Length == 0 ? string.Join(" ", names)
            : string.Join(", ", names.Select((n, i) => n + " " + (i < times.Length ? times[i] : "")))));
    }

    static void LookGame()
    {
        var rm = UObject.FindObjectOfType<RoomManager>();
        var pm = UObject.FindObjectOfType<PlayerMovement>();
        var tk = UObject.FindObjectOfType<Timekeeper>();
        if (rm == null || pm == null) { Console.WriteLine("Loading..."); return; }
        Vector3 at = pm.transform.position;
        // Each heart is shown as the index of its current sprite in its own sprite array; a sprite
        // not in the array shows as -1.
        var hearts = pm.huim.h.Select(h => Array.IndexOf(h.sprs, h.spr.sprite));
        Console.WriteLine($"SampleScene, floor {rm.GetCurrentFloorIndex() + 1} of {rm.floors.Length}, time {tk.timeDisplayText.text}. "
                          + $"Player at {P(at)}, health {F(pm.currentHealth)}/{F(pm.maxHealth)}, hearts {string.Join(" ", hearts)} (0 full .. 4 empty).");
        var r = RoomAt(rm, at);
        if (r == null) Console.WriteLine("Between rooms.");
        else
        {
            Console.WriteLine($"In the {Kind(r)} at map cell ({r.tileRoom.x}, {r.tileRoom.y}), centre {P(r.transform.position)}"
                              + (r.completed ? ", clear." : r.doorsClosed ? ", doors locked." : "."));
            // Only active doors are listed; a door whose Door component is enabled counts as
            // locked, and "Door Up" prints as "up".
            var doors = r.doors.Where(d => d.gameObject.activeSelf).Select(d => $"{d.name.Replace("Door ", "").ToLowerInvariant()} {(d.enabled ? "locked" : "open")} at {P(d.transform.position)}");
            Console.WriteLine("  Doors: " + string.Join("; ", doors));
            var foes = r.enemiesList.Where(x => x != null).Select(Foe).ToList();
            if (foes.Count > 0) Console.WriteLine("  Enemies: " + string.Join("; ", foes));
            // Only stands holding an item are listed; an active overlay means the player is within
            // the stand's reach.
            foreach (var ps in r.GetComponentsInChildren<PickupScript>())
                if (ps.item != null)
                    Console.WriteLine($"  Item: {ps.item.itemName} ({ps.item.rarity}: {ps.item.description}) at {P(ps.transform.position)}"
                                      + (ps.overlay.activeSelf ? ", in reach: hold e 0.1 takes it" : ""));
            // global::Object is the game's crate component, not UnityEngine.Object (aliased
            // UObject) or System.Object.
            var crates = r.GetComponentsInChildren<global::Object>();
            if (crates.Length > 0) Console.WriteLine("  Crates: " + string.Join("; ", crates.Select(c => $"{c.spr.sprite.name} at {P(c.transform.position)}")));
            var torch = r.GetComponentInChildren<LightAnimator>();
            if (torch != null)
                Console.WriteLine($"  Torch at {P(torch.transform.position)}: {torch.gfx.sprite.name}, light {F(torch.GetComponent<Light2D>().intensity, "0.00")}; "
                                  + $"its reflection shows {torch.GetComponentInChildren<Clone>().sprR.sprite?.name ?? "nothing"}");
        }
        // Damage numbers are the live clones of the "Damage text" prefab; yellow text, the second
        // indicator colour set in Scenes, marks a critical hit.
        var numbers = Host.SceneObjects().Where(g => g.name == "Damage text(Clone)").Select(g => g.GetComponentInChildren<TextMeshProUGUI>())
            .Select(t => t.text + (t.color == Color.yellow ? " crit" : ""));
        // Only playing sources named "PlaySound" count as sound effects, so music tracks are not
        // listed here.
        var sounds = UObject.FindObjectsOfType<AudioSource>().Where(a => a.name == "PlaySound" && a.isPlaying).Select(a => $"{a.clip.name} at {F(a.volume, "0.00")}");
        // Boss shots are grouped by prefab name, e.g. three "Boss shot(Clone)" print as "3 boss
        // shot".
        var shots = UObject.FindObjectsOfType<BossProjectile>().GroupBy(b => b.name.Replace("(Clone)", "").ToLowerInvariant()).Select(g => $"{g.Count()} {g.Key}");
        Console.WriteLine($"Effects: damage numbers {List(numbers)}; sounds playing {List(sounds)}; boss shots in flight {List(shots)}");
        Console.WriteLine("Held items: " + (pm.pickupItems.Count == 0 ? "none" : string.Join(", ", pm.pickupItems.Select(i => i.itemName))));
        var charge = UObject.FindObjectOfType<itemCharge>();
        // Slots are indexed together: key, slot object, cooldown and slider; an inactive slot is
        // not owned, a count at or below zero is ready, otherwise the slider value is printed as a
        // percentage.
        Console.WriteLine("Abilities: " + string.Join(", ", Enumerable.Range(0, charge.keyInputs.Length).Select(i =>
            $"{charge.keyInputs[i]} {charge.sl[i].name.ToLowerInvariant()} " + (!charge.sl[i].activeSelf ? "(not owned)"
                : charge.cooldownCount[i] <= 0 ? "ready" : F(charge.itemSlider[i].value * 100) + "%"))));
        var ram = UObject.FindObjectOfType<RoomAudioManager>();
        // The first unpaused track in the order floors, shop, item, boss, special is reported as
        // the music playing.
        var track = ram.floorAudio.Concat(new[] { ram.shopAudio, ram.itemAudio, ram.bossAudio, ram.specialAudio }).FirstOrDefault(a => !a.pause);
        var sm = UObject.FindObjectOfType<SettingsManager>();
        Console.WriteLine($"Music: {(track == null ? "none" : track.name + " at volume " + F(track.player.volume, "0.00"))}; settings: music {F(sm.GetMusicVolume(), "0.00")}, sound {F(sm.GetAudioVolume(), "0.00")}");
        var canvas = GameObject.Find("Canvas").transform;
        // Active Canvas children named Notification… are shown, with their text read from their
        // first child.
        foreach (Transform t in canvas)
            if (t.name.StartsWith("Notification") && t.gameObject.activeSelf)
                Console.WriteLine("Notification: " + t.GetChild(0).GetComponent<TextMeshProUGUI>().text);
        Console.WriteLine("Map (@ you, S start, B boss, $ shop, + heaven, H hard, G glitch, X hell, # room; up is north):");
        // Indexed by a tile's position in rm.tiles: 0 '.', 1 B, 2 to 5 '#', then H, G, X, +, $, S
        // for tiles 6 to 11; a cell whose tile is not in the array gives -1 and prints '.'.
        const string signs = ".B####HGX+$S";
        // Rows run from the top row down, so north is printed first.
        for (int j = rm.height - 1; j >= 0; j--)
        {
            var row = Enumerable.Range(0, rm.width).Select(i =>
            {
                // The player's room cell is drawn as @ over whatever tile it holds.
                if (r != null && r.tileRoom == new Vector3Int(i, j, 0)) return '@';
                int k = Array.IndexOf(rm.tiles, rm.roomMap.GetTile(new Vector3Int(i, j, 0)));
                return k < 0 ? '.' : signs[k];
            });
            Console.WriteLine("   " + string.Join(" ", row));
        }
    }

    static string Foe(GameObject go)
    {
        var enemy = go.GetComponent<Enemy>();
        // Ordinary enemies show their health; the BossController boss prints as unbeatable; any
        // other boss's private currentHealth is read from whichever boss component Boss finds.
        string hp = enemy != null ? F(enemy.health)
            : go.GetComponent<BossController>() != null ? "unbeatable"
            : F(Host.GetField<float>(Boss(go), "currentHealth"));
        if (go.GetComponent<EnidBossController>() is EnidBossController enid && enid.IsDead()) hp += " (defeated)";
        // An inactive enemy is a boss still waiting for the player to come near.
        return $"{go.name.Replace("(Clone)", "")} health {hp} at {P(go.transform.position)}" + (go.activeSelf ? "" : " (asleep until you come near)");
    }

    // ---------------------------------------------------------------- the editor's context menu
    static void ContextMenu(string[] w)
    {
        // Gathers every context menu item in the scene: for each scene object, its own
        // MonoBehaviours (those on its children are filtered out) and each of their instance
        // methods, public or not, that carries a ContextMenu attribute.
        var items = Host.SceneObjects().SelectMany(go => go.GetComponentsInChildren<MonoBehaviour>().Where(c => c.gameObject == go))
            .SelectMany(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(m => (c, m, item: m.GetCustomAttribute<UnityEngine.ContextMenu>()?.menuItem)).Where(x => x.item != null)).ToList();
        if (w.Length < 3) { Console.WriteLine("Usage: menu OBJECT ITEM, e.g. menu Generator Generate Dungeon"); return; }
        // The item is the remaining words joined by single spaces, so it is matched regardless of
        // how many spaces were typed.
        string item = string.Join(" ", w.Skip(2));
        // The object is matched by its name, case-insensitively; with several matches every
        // component's items are searched.
        var own = items.Where(x => x.c.name.Equals(w[1], StringComparison.OrdinalIgnoreCase)).ToList();
        if (own.Count == 0) { Console.WriteLine($"No object '{w[1]}' with menu items here; objects with them: " + (items.Count == 0 ? "none" : string.Join(", ", items.Select(x => x.c.name).Distinct())) + "."); return; }
        // No match leaves the default tuple, so m is null and the next line reports the object's
        // items.
        var (c, m, _) = own.FirstOrDefault(x => x.item.Equals(item, StringComparison.OrdinalIgnoreCase));
        if (m == null) { Console.WriteLine($"{w[1]} has no menu item '{item}'; its items: {string.Join(", ", own.Select(x => x.item))}."); return; }
        // Menu items with parameters are not invoked, since no arguments can be supplied.
        if (m.GetParameters().Length > 0) { Console.WriteLine($"{c.GetType().Name}.{m.Name} takes arguments, so its menu item '{item}' does nothing."); return; }
        Console.WriteLine($"{c.GetType().Name}: {item}");
        // Reflection wraps exceptions thrown inside the method, so the inner message is the one
        // printed.
        try { m.Invoke(c, null); }
        catch (TargetInvocationException e) { Console.WriteLine("Error: " + e.InnerException.Message); }
        Host.RunDestroys();   // the editor's update ends before the next frame
        // A frame runs afterwards so Watch and the scene react to what the item did.
        Run(0);
    }

    // ---------------------------------------------------------------- look in the component scenes
    static void LookTools()
    {
        Console.WriteLine(Host.ActiveScene + ":");
        var gen = UObject.FindObjectOfType<Generation>();
        if (gen != null)
        {
            // Rooms the generator created are listed by name, and each is checked against its own
            // placed size below.
            var rooms = gen.GetCreatedRoomObjects();
            Console.WriteLine($"Rooms placed: {gen.GetRoomCount()}" + (rooms.Count == 0 ? "" : ": " + string.Join(", ", rooms.Select(r => r.name))));
            foreach (var room in rooms)
            {
                // A name such as "Room_3_4_8x6" splits into Room, 3, 4, 8, 6, so the placed width
                // is 8 and the height 6.
                var p = room.name.Split('_', 'x');   // Room_x_y_wxh
                int width = int.Parse(p[3]), height = int.Parse(p[4]);
                var data = room.GetComponent<RoomData>();
                Console.WriteLine($"  {room.name}: RoomData {data.width}x{data.height} ({data.roomType}); placed in {width}x{height}: "
                                  + $"fits {Yes(data.CanFitInSpace(width, height))}, suitable {Yes(data.IsSuitableForRoomSize(width, height))}, "
                                  + $"exact {Yes(data.MatchesDimensions(width, height))}, close {Yes(data.IsCloseToDimensions(width, height))}");
            }
            // The scene's own tilemaps (room tilemaps are shown once combined), on one grid: up is +y.
            var maps = UObject.FindObjectsOfType<Tilemap>().Where(t => t.transform.parent == null).ToList();
            // Empty tilemaps have zero size and are left out of the bounds.
            var all = maps.Select(t => t.cellBounds).Where(b => b.size.x > 0).ToList();
            // The grid covers all tilemaps and at least the dungeon's own rectangle; max bounds
            // are exclusive, so an empty 48 by 32 dungeon prints x 0..47, y 0..31.
            int x0 = all.Select(b => b.xMin).Append(0).Min(), x1 = all.Select(b => b.xMax).Append(gen.dungeonWidth).Max();
            int y0 = all.Select(b => b.yMin).Append(0).Min(), y1 = all.Select(b => b.yMax).Append(gen.dungeonHeight).Max();
            Console.WriteLine($"Tilemaps, cells x {x0}..{x1 - 1}, y {y0}..{y1 - 1} (" + string.Join(", ", Scenes.TileKinds.Select(k => k.sign + " " + k.name)) + "):");
            // Each header is padded to the grid width so the maps' columns line up side by side.
            Console.WriteLine("  " + string.Join(" ", maps.Select(m => ("[" + m.name + "]").PadRight(x1 - x0))));
            for (int y = y1 - 1; y >= y0; y--)
                Console.WriteLine("  " + string.Join(" ", maps.Select(map => new string(Enumerable.Range(x0, x1 - x0).Select(x =>
                {
                    var tile = map.GetTile(new Vector3Int(x, y, 0));
                    // Tiles are told apart by asset name, which Scenes takes from TileKinds; an
                    // empty cell prints as a space.
                    return tile == null ? ' ' : Scenes.TileKinds.FirstOrDefault(k => k.name == tile.name).sign;
                }).ToArray()))).TrimEnd());
        }
        var hs = UObject.FindObjectOfType<HealthSystem>();
        if (hs != null)
        {
            Console.WriteLine($"Health {F(hs.currentHealth)}/{F(hs.maxHealth)}; hearts: "
                              + string.Join(", ", hs.heartImages.Select(i => i == null ? "(missing)" : i.sprite == null ? "(blank)" : i.sprite.name)));
            Console.WriteLine("On-screen panel: " + string.Join(" | ", Host.GuiLabels));
        }
    }

    // ---------------------------------------------------------------- helpers
    static string Yes(bool b) => b ? "yes" : "no";
    /// <summary>
    /// Repeats are counted: "5", "5", "7 crit" prints "2 x 5, 7 crit"; an empty sequence prints
    /// "none".
    /// </summary>
    static string List(IEnumerable<string> items) =>
        items.Any() ? string.Join(", ", items.GroupBy(i => i).Select(g => g.Count() > 1 ? $"{g.Count()} x {g.Key}" : g.Key)) : "none";
    /// <summary>
    /// The first of DroneBoss, CornerBoss, CatBoss and EnidBossController found on the object; null
    /// if it has none.
    /// </summary>
    static Component Boss(GameObject go) =>
        (Component)go.GetComponent<DroneBoss>() ?? (Component)go.GetComponent<CornerBoss>() ?? (Component)go.GetComponent<CatBoss>() ?? go.GetComponent<EnidBossController>();
    /// <summary>
    /// A room counts only within 24 of its centre on both axes, then the nearest wins: at (30, 0) a
    /// room at (0, 0) is too far and one at (48, 0) is 18 away, so it is chosen.
    /// </summary>
    static Room RoomAt(RoomManager rm, Vector3 p) =>
        rm.roomsObject.Where(x => x != null && Mathf.Abs(x.transform.position.x - p.x) <= 24 && Mathf.Abs(x.transform.position.y - p.y) <= 24)
            .OrderBy(x => Vector3.Distance(x.transform.position, p)).FirstOrDefault();
    /// <summary>
    /// "Boss room 1(Clone)" becomes "boss room 1".
    /// </summary>
    static string Kind(Room r) => r.name.Replace("(Clone)", "").Trim().ToLowerInvariant();
    static string Panels(MenuManager mm)
    {
        // Without a content object the menu is taken to be still loading.
        if (mm.content == null) return "nothing (the game is loading)";
        string shown = string.Join(", ", mm.arr.Where(p => p.activeSelf).Select(p => p.name));
        // With every panel hidden the text says so instead of printing nothing.
        return shown == "" ? "no panel" : shown;
    }
    /// <summary>
    /// Single letters and digits are accepted, plus the named keys listed here.
    /// </summary>
    static bool KnownKey(string k) =>
        (k.Length == 1 && char.IsLetterOrDigit(k[0])) || new[] { "space", "up", "down", "left", "right", "mouse0", "mouse1", "mouse2", "escape", "return", "tab" }.Contains(k);
    /// <summary>
    /// Accepts signs, decimals and exponents, always with a dot as decimal point.
    /// </summary>
    static bool Number(string s, out float v) => float.TryParse(s, NumberStyles.Float, Inv, out v);
    /// <summary>
    /// The default format keeps at most one decimal: 12.34 prints "12.3", 5 prints "5".
    /// </summary>
    static string F(float v, string format = "0.#") => v.ToString(format, Inv);
    /// <summary>
    /// Only x and y are printed; z is left out.
    /// </summary>
    static string P(Vector3 v) => $"({F(v.x)}, {F(v.y)})";
}

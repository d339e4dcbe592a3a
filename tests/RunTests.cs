/*
 * Drives whole-run systems: the game-over veil and scene exit, the run timer and its text formats,
 * room music selection and fades, one-shot sound effects, and several small visual components.
 * Each section has a builder that puts components in the scene through Host.Build, while the test
 * drives time and input. Results are read from PlayerPrefs, UI texts, Host.Logs and
 * Host.ActiveScene. The volume and speed values come from PlayerPrefs keys that each test sets
 * before or during the run.
 */
using System.Linq;
using Cinemachine;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

public class RunTests : ArenaTest
{
    private PlayerMovement pm;
    private GameOverManager gm;
    private LeaderboardManager lm;

    // ---- J22 ----
    private void BuildRun()
    {
        // "MenuScene" is registered so that a load of that name shows up in Host.ActiveScene.
        Host.RegisterScene("MenuScene", () => Obj("Menu"));
        Host.Build(() =>
        {
            pm = Player();
            gm = Obj("GameOverManager").AddComponent<GameOverManager>();
            gm.pm = pm;
            gm.uiVeil = veil = gm.gameObject.AddComponent<Image>();
            // veilSpeed 0.5 means the veil alpha should reach 0.5 after 1 s.
            gm.veilSpeed = 0.5f;
            gm.tk = Obj("Timer").AddComponent<Timekeeper>();
            gm.lm = lm = Obj("Leaderboard").AddComponent<LeaderboardManager>();
            lm.leaderboardID = new[] { "board" };
            lm.playerNames = Obj("Names").AddComponent<TextMeshProUGUI>();
            lm.playerScores = Obj("Scores").AddComponent<TextMeshProUGUI>();
        });
    }

    [Fact]
    public void J22_GameOver()
    {
        PlayerPrefs.SetString("PlayerName", "Ada");
        BuildRun();
        Host.Run(1f, 0.25f);
        Assert.Equal(0.5f, veil.color.a, 3); // fading at veilSpeed
        Host.Run(1f, 0.25f);
        // "Hell" is set to 1 so that FinalBossDefeated's reset to 0 can be seen.
        PlayerPrefs.SetInt("Hell", 1);
        gm.FinalBossDefeated();
        Assert.Equal(0, PlayerPrefs.GetInt("Hell"));
        // The leaderboard lists the "PlayerName" value and a score of 2 s, the two seconds run so
        // far, formatted as "0:02.00s".
        Assert.Equal("Names:\nAda\n", lm.playerNames.text);
        Assert.Equal("Scores:\n0:02.00s\n", lm.playerScores.text); // no "gamespeed" stored: 2 s of real time
        // The menu scene is still not active 2.9 s after the call, but it is by 3.1 s.
        Host.Run(2.9f);
        Assert.Null(Host.ActiveScene);
        Host.Run(0.2f);
        Assert.Equal("MenuScene", Host.ActiveScene);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void GameOver_DeathOrLLeavesAtOnce(bool dies)
    {
        BuildRun();
        Host.Run(0.1f);
        // Either lethal damage or pressing "l" loads the menu within 0.05 s, with no three-second
        // delay.
        if (dies) pm.TakeDamage(1000);
        else Host.Press("l");
        Host.Run(0.05f);
        Assert.Equal("MenuScene", Host.ActiveScene);
    }

    [Fact]
    public void GameOver_EnidBossDefeatedLeavesAfterThreeSeconds()
    {
        BuildRun();
        Host.Frame();
        // EnidBossDefeated sets "Hell" to 1 and, like the final boss, loads the menu between 2.9 s
        // and 3.1 s.
        gm.EnidBossDefeated();
        Assert.Equal(1, PlayerPrefs.GetInt("Hell"));
        Host.Run(2.9f);
        Assert.Null(Host.ActiveScene);
        Host.Run(0.2f);
        Assert.Equal("MenuScene", Host.ActiveScene);
    }

    // ---- J23 ----
    private static Timekeeper Timer()
    {
        Timekeeper tk = null;
        Host.Build(() =>
        {
            tk = Obj("Timer").AddComponent<Timekeeper>();
            tk.timeDisplayText = Obj("Clock").AddComponent<TextMeshProUGUI>();
        });
        return tk;
    }

    [Fact]
    public void J23_RunTimer()
    {
        var tk = Timer();
        // With no stored "gamespeed", 1 s of frames adds exactly 1 to timekeep.
        Host.Run(1f, 0.25f);
        Assert.Equal(1f, tk.timekeep); // no "gamespeed" stored: real time
        Assert.Equal("00:01.00", tk.timeDisplayText.text);
        // With "gamespeed" at 2, the next second adds 1 / 2 = 0.5, so the clock reads 1.50.
        PlayerPrefs.SetFloat("gamespeed", 2);
        Host.Run(1f, 0.25f);
        Assert.Equal("00:01.50", tk.timeDisplayText.text);
        // ResetTimer redraws the text at once; no frame is needed.
        tk.ResetTimer();
        Assert.Equal("00:00.00", tk.timeDisplayText.text);
    }

    /// <summary>
    /// 65.25 s is 1 min 5.25 s, and 3725.5 s is 1 h 2 min 5.5 s. The shown text follows the two
    /// flags, while GetFormattedTime always returns the zero-padded form with hundredths.
    /// </summary>
    [Theory]
    [InlineData(65.25f, true, true, "01:05.25", "01:05.25")]
    [InlineData(65.25f, false, false, "1:05", "01:05.25")]
    [InlineData(3725.5f, true, true, "01:02:05.50", "01:02:05.50")]
    [InlineData(3725.5f, false, true, "1:02:05.50", "01:02:05.50")]
    [InlineData(3725.5f, true, false, "01:02:05", "01:02:05.50")]
    public void Timekeeper_Formats(float time, bool leadingZeros, bool hundredths, string shown, string formatted)
    {
        var tk = Timer();
        tk.timekeep = time;
        tk.leadingZeros = leadingZeros;
        tk.showMicroseconds = hundredths;
        // A time scale of 0 lets the frame redraw the text without growing timekeep.
        Time.timeScale = 0;
        Host.Frame();
        Assert.Equal(shown, tk.timeDisplayText.text);
        Assert.Equal(formatted, tk.GetFormattedTime());
    }

    // ---- J24 ----
    private RoomAudioManager music;
    private AudioPlayer[] floors;
    private AudioPlayer shop, item, boss, special;
    private GameObject player;

    /// <summary>
    /// Each track gets its own AudioSource and the shared settings manager. The music flag picks
    /// which volume setting it is scaled by.
    /// </summary>
    private static AudioPlayer Track(string name, SettingsManager sm, bool isMusic = true)
    {
        var go = Obj(name);
        var ap = go.AddComponent<AudioPlayer>();
        ap.player = go.AddComponent<AudioSource>();
        ap.sm = sm;
        ap.music = isMusic;
        return ap;
    }

    private Room BuildMusic(bool shopTrack = true)
    {
        Room room = null;
        Host.Build(() =>
        {
            // The player starts at (100, 100), outside the room at the origin, so entering is done
            // by moving it to zero.
            player = Obj("Player", 100, 100);
            Obj("Virtual Camera").AddComponent<CinemachineConfiner>();
            var rm = Obj("RoomGeneration").AddComponent<RoomManager>();
            rm.enabled = false; // only the map marker is used here
            rm.roomMap = Obj("Map").AddComponent<Tilemap>();
            rm.playerIcon = Obj("PlayerIcon").transform;
            var sm = Obj("Settings").AddComponent<SettingsManager>();
            music = Obj("Music").AddComponent<RoomAudioManager>();
            music.floorAudio = floors = new[] { Track("Floor0", sm), Track("Floor1", sm) };
            // Passing shopTrack false leaves the shop slot null for the error-path test.
            music.shopAudio = shop = shopTrack ? Track("Shop", sm) : null;
            music.itemAudio = item = Track("Item", sm);
            music.bossAudio = boss = Track("Boss", sm);
            music.specialAudio = special = Track("Special", sm);
            room = Obj("Room").AddComponent<Room>();
        });
        // One frame starts the components before the test sets room flags.
        Host.Frame();
        return room;
    }

    [Fact]
    public void J24_Music()
    {
        PlayerPrefs.SetFloat("MusicVolume", 0.4f);
        var room = BuildMusic();
        room.enableShopAudio = true;
        Assert.Equal(RoomAudioManager.AudioType.Floor, music.currentAudioType);
        // Before any room is entered, only the second floor track is unpaused.
        Assert.Equal(new[] { true, false }, floors.Select(f => f.pause));
        Host.Run(1f);
        Assert.True(floors[1].player.isPlaying);
        // The second floor track's volume is 0.5 × 0.4 = 0.2: the logged defaultVolume of 0.5
        // times the 0.4 music setting.
        Assert.Equal(0.2f, floors[1].player.volume, 1); // defaultVolume x music setting

        player.transform.position = Vector3.zero; // into the shop
        Host.Frame();
        Assert.Equal(RoomAudioManager.AudioType.Shop, music.currentAudioType);
        Assert.False(shop.pause);
        // Switching to the shop pauses the floor track at once, but it keeps playing while it
        // fades, as the check after 1 s shows.
        Assert.True(floors[1].pause);
        Host.Run(1f);
        Assert.Equal(0.2f, shop.player.volume, 1);
        Assert.False(floors[1].player.isPlaying); // faded out, then paused
        // Exactly these two RoomAudioManager lines are logged for the shop switch, in this order.
        Assert.Equal(new[] { "RoomAudioManager: Starting shop audio playback", "RoomAudioManager: Shop audio unpaused, defaultVolume=0.5" },
            Host.Logs.Where(l => l.StartsWith("RoomAudioManager")));
    }

    /// <summary>
    /// The cases show the priority order: boss over shop over item over special. With no flag set,
    /// only the first floor track stays unpaused.
    /// </summary>
    [Theory]
    [InlineData(true, true, true, true, "Boss")]
    [InlineData(false, true, true, true, "Shop")]
    [InlineData(false, false, true, true, "Item")]
    [InlineData(false, false, false, true, "Special")]
    [InlineData(false, false, false, false, "Floor0")]
    public void Room_SelectsMusicByPriority(bool isBoss, bool shopRoom, bool itemRoom, bool specialRoom, string track)
    {
        var room = BuildMusic();
        room.isBoss = isBoss;
        room.enableShopAudio = shopRoom;
        room.enableItemAudio = itemRoom;
        room.enableSpecialAudio = specialRoom;
        player.transform.position = Vector3.zero;
        Host.Frame();
        // Exactly one track, matched by object name, must be left unpaused.
        var tracks = floors.Concat(new[] { shop, item, boss, special });
        Assert.Equal(new[] { track }, tracks.Where(t => !t.pause).Select(t => t.name));
    }

    [Fact]
    public void RoomAudio_ShopWithoutTrackLogsError()
    {
        BuildMusic(shopTrack: false);
        // Without a shop track, the error is logged but the audio type still becomes Shop and
        // every floor track is paused.
        music.PlayShopAudio();
        Assert.Contains("Error: RoomAudioManager: shopAudio is null!", Host.Logs);
        Assert.Equal(RoomAudioManager.AudioType.Shop, music.currentAudioType);
        Assert.True(floors.All(f => f.pause));
    }

    [Fact]
    public void AudioPlayer_FadesBySettingAndPausesNearZero()
    {
        PlayerPrefs.SetFloat("MusicVolume", 0.2f);
        PlayerPrefs.SetFloat("AudioVolume", 1f);
        AudioPlayer tune = null, effect = null;
        Host.Build(() =>
        {
            var sm = Obj("Settings").AddComponent<SettingsManager>();
            tune = Track("Tune", sm);
            effect = Track("Effect", sm, isMusic: false);
            tune.pause = effect.pause = false;
        });
        Host.Run(1f);
        // The music track reaches 0.5 × 0.2 = 0.1, and the effect track 0.5 × 1 = 0.5, after 1 s.
        Assert.Equal(0.1f, tune.player.volume, 1); // 0.5 x music
        Assert.Equal(0.5f, effect.player.volume, 1); // 0.5 x audio
        // A paused effect keeps playing while it fades; it stops between 0.3 s and 0.6 s after the
        // pause.
        effect.pause = true;
        Host.Run(0.3f);
        Assert.True(effect.player.isPlaying); // still fading
        Host.Run(0.3f);
        Assert.False(effect.player.isPlaying);
    }

    // ---- J25 ----
    [Fact]
    public void J25_SoundEffects()
    {
        PlayerPrefs.SetFloat("MusicVolume", 0.2f);
        PlayerPrefs.SetFloat("AudioVolume", 0.6f);
        SoundPlayer sp = null;
        var clip = new AudioClip("swing");
        Host.Build(() =>
        {
            sp = Obj("Sword", 3, 4).AddComponent<SoundPlayer>();
            sp.sm = Obj("Settings").AddComponent<SettingsManager>();
            sp.player = clip;
            sp.volume = 0.5f;
            sp.pitch = 1.3f;
            sp.timeOfLife = 1;
        });
        Host.Frame();
        sp.Play();
        // Play spawns one "PlaySound" object at the sword's position (3, 4), carrying the clip and
        // pitch.
        var sound = Assert.Single(Named("PlaySound"));
        var source = sound.GetComponent<AudioSource>();
        Assert.Same(clip, source.clip);
        // 0.5 × the 0.6 audio setting = 0.3. The music setting of 0.2 plays no part here.
        Assert.Equal(0.3f, source.volume, 4); // volume x the audio setting
        Assert.Equal(1.3f, source.pitch);
        Assert.True(source.isPlaying);
        Assert.Equal(new Vector3(3, 4, 0), sound.transform.position);
        // The object still exists at 1.9 s and is gone by 2.1 s.
        Host.Run(1.9f);
        Assert.Single(Named("PlaySound"));
        Host.Run(0.2f);
        Assert.Empty(Named("PlaySound")); // after timeOfLife + 1 s
    }

    // ---- J26 ----
    [Fact]
    public void J26_VisualHelpers()
    {
        var sprites = new[] { new Sprite("a"), new Sprite("b"), new Sprite("c") };
        LightAnimator lamp = null;
        BadBezi flicker = null;
        Clone shadow = null;
        RotateTowards spinner = null, eye = null;
        DamageIndicator indicator = null;
        Host.Build(() =>
        {
            Obj("Player", 5, 5);
            lamp = Obj("Lamp").AddComponent<LightAnimator>();
            lamp.gfx = lamp.gameObject.AddComponent<SpriteRenderer>();
            lamp.spr = sprites;
            lamp.timeInterval = 0.5f;
            flicker = Obj("Flicker").AddComponent<BadBezi>();
            flicker.l = flicker.gameObject.AddComponent<Light2D>();
            flicker.offset = 1;
            flicker.amplitude = 0.5f;
            flicker.waveLength = 2;
            shadow = Obj("Shadow").AddComponent<Clone>();
            shadow.target = lamp.gameObject;
            shadow.sprite = true;
            shadow.sprR = shadow.gameObject.AddComponent<SpriteRenderer>();
            spinner = Obj("Spinner").AddComponent<RotateTowards>();
            spinner.justRotate = true;
            spinner.degPerSec = 90;
            spinner.target = Obj("Blade").transform;
            eye = Obj("Eye", 5, 0).AddComponent<RotateTowards>();
            eye.Player = true;
            // The indicator is built inside the same Host.Build as the other components.
            indicator = Indicator(null, 1, 1);
        });
        var shown = new System.Collections.Generic.List<string>();
        // Six 0.25 s frames cover 1.5 s. The shadow must copy the lamp's sprite on every frame.
        for (int i = 0; i < 6; i++)
        {
            Host.Frame(0.25f);
            shown.Add(lamp.gfx.sprite.name);
            Assert.Same(lamp.gfx.sprite, shadow.sprR.sprite);
        }
        // The first switch happens on the first frame, then one every two frames, wrapping from c
        // back to a.
        Assert.Equal(new[] { "b", "c", "c", "a", "a", "b" }, shown); // every 0.5 s, wrapping
        // At t = 1.5 s, with wavelength 2, amplitude 0.5 and offset 1, the intensity is sin(1.5 ×
        // 2) × 0.5 + 1.
        Assert.Equal(Mathf.Sin(1.5f * 2) * 0.5f + 1, flicker.l.intensity, 4);
        // 90 degrees per second for 1.5 s gives the blade a rotation of 135 degrees.
        Assert.Equal(135f, spinner.target.eulerAngles.z, 2);
        // The eye at (5, 0) turns toward the "Player" object at (5, 5), which is straight up, i.e.
        // 90 degrees.
        Assert.Equal(90f, eye.transform.eulerAngles.z, 2); // aims at "Player" above it

        // A value of 7.9 is shown as "7". The text is red and sits 2 units from the indicator's
        // position at (1, 1).
        indicator.Display(7.9f, 1);
        var text = Assert.Single(Texts());
        Assert.Equal("7", text.text);
        Assert.Equal(Color.red, text.color);
        Assert.Equal(2f, Vector3.Distance(new Vector3(1, 1, 0), text.transform.parent.position), 3);
    }
}

/*
 * Checks the menu, settings and leaderboard components against saved PlayerPrefs values, an audio
 * mixer and a LootLocker score store. Each Build helper wires fields, including private ones set
 * by name through Host.SetField, and then runs one frame so stored values are loaded before a test
 * changes sliders, toggles or text. Assertions read back both the widgets and what was written to
 * PlayerPrefs.
 */
using System.Linq;
using LootLocker.Requests;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    private MenuManager menu;
    private TextMeshProUGUI note;
    private SettingsManager settings;
    private Slider music, sfx;
    private TMP_InputField nameField;
    private AudioMixer mixer;
    private LeaderboardManager board;

    private void BuildMenu()
    {
        Host.Build(() =>
        {
            menu = Obj("MenuManager").AddComponent<MenuManager>();
            menu.dif_speed = new[] { 0.5f, 1f, 1.5f };
            menu.dif_note = new[] { "Slow", "Normal", "Fast" };
            note = menu.dif_note_text = Obj("Note").AddComponent<TextMeshProUGUI>();
            // Every toggle's value change calls ClickedToggle, so each isOn assignment below is
            // handled at once.
            menu.toggles = new Toggle[3];
            for (int i = 0; i < 3; i++)
            {
                menu.toggles[i] = Obj("Toggle" + i).AddComponent<Toggle>();
                menu.toggles[i].onValueChanged.AddListener(_ => menu.ClickedToggle());
            }
            menu.content = Obj("Content");
            menu.arr = new[] { Obj("Main"), Obj("Options"), Obj("Scores") };
        });
        Host.Frame();
    }

    [Fact]
    public void J1_Difficulty()
    {
        BuildMenu();
        // Nothing stored yet: the toggle of speed 1 is turned on.
        Assert.Equal(new[] { false, true, false }, menu.toggles.Select(t => t.isOn));
        Assert.Equal("Normal", note.text);

        // Toggle 1 goes off before 2 goes on. In between no toggle is on, which keeps the previous
        // note and speed.
        menu.toggles[1].isOn = false;
        menu.toggles[2].isOn = true;
        Assert.Equal("Fast", note.text);
        Assert.Equal(1.5f, PlayerPrefs.GetFloat("gamespeed"));
    }

    [Fact]
    public void MenuManager_StoredSpeedFirstToggleWinsAndNoToggle()
    {
        PlayerPrefs.SetFloat("gamespeed", 0.5f);
        BuildMenu();
        // A stored 0.5 selects toggle 0, matching the position of 0.5 in dif_speed.
        Assert.Equal(new[] { true, false, false }, menu.toggles.Select(t => t.isOn));

        // Toggle 0 is still on, so the lowest index that is on decides, and toggle 2 changes
        // nothing.
        menu.toggles[2].isOn = true;
        Assert.Equal("Slow", note.text);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("gamespeed"));

        // No toggle on: note and stored speed are kept.
        menu.toggles[2].isOn = false;
        menu.toggles[0].isOn = false;
        Assert.Equal("Slow", note.text);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("gamespeed"));
    }

    [Fact]
    public void J2_Panels()
    {
        BuildMenu();
        // Men shows only the panel at the given index. 3 is past the three panels, so every panel
        // ends up hidden.
        menu.Men(1);
        Assert.Equal(new[] { false, true, false }, menu.arr.Select(p => p.activeSelf));
        menu.Men(3);
        Assert.All(menu.arr, p => Assert.False(p.activeSelf));
    }

    [Fact]
    public void J3_PlayQuit()
    {
        // The registered factory builds the Level object when SampleScene loads, which shows that
        // Play loaded it.
        Host.RegisterScene("SampleScene", () => Obj("Level"));
        BuildMenu();
        menu.Play();
        Host.Frame();
        Assert.Equal("SampleScene", Host.ActiveScene);
        Assert.NotNull(GameObject.Find("Level"));

        Assert.False(Host.QuitRequested);
        menu.Quit();
        Assert.True(Host.QuitRequested);
    }

    private void BuildSettings(bool mixers = true)
    {
        Host.Build(() =>
        {
            settings = Obj("Settings").AddComponent<SettingsManager>();
            Host.SetField(settings, "musicVolumeSlider", music = Obj("Music").AddComponent<Slider>());
            Host.SetField(settings, "audioVolumeSlider", sfx = Obj("SFX").AddComponent<Slider>());
            Host.SetField(settings, "playerNameInputField", nameField = Obj("Name").AddComponent<TMP_InputField>());
            if (mixers)
            {
                mixer = new AudioMixer("Master");
                Host.SetField(settings, "musicMixerGroup", new AudioMixerGroup("Music", mixer));
                Host.SetField(settings, "sfxMixerGroup", new AudioMixerGroup("SFX", mixer));
            }
        });
        Host.Frame();
    }

    /// <summary>
    /// Reads a mixer parameter and fails the test if it was never set.
    /// </summary>
    private float Db(string parameter)
    {
        Assert.True(mixer.GetFloat(parameter, out float value));
        return value;
    }

    /// <summary>
    /// Sets the field text and raises onEndEdit, as finishing an edit would.
    /// </summary>
    private void Type(string text)
    {
        nameField.text = text;
        nameField.onEndEdit.Invoke(text);
    }

    [Fact]
    public void J4_Settings()
    {
        PlayerPrefs.SetFloat("MusicVolume", 0.5f);
        PlayerPrefs.SetString("PlayerName", "Bob");
        BuildSettings();
        Assert.Equal(0.5f, music.value);
        Assert.Equal(0.8f, sfx.value);
        Assert.Equal("Bob", nameField.text);
        // Slider values become decibels as 20·log10(value). 0.5 gives -6.02, and the default 0.8
        // gives -1.94.
        Assert.Equal(-6.02f, Db("MusicVolume"), 2);
        Assert.Equal(-1.94f, Db("SFXVolume"), 2);

        sfx.value = 0f;
        // A zero slider gives -80 dB instead of the negative infinity of log10(0).
        Assert.Equal(-80f, Db("SFXVolume"));
        Assert.Equal(0f, PlayerPrefs.GetFloat("AudioVolume", -1f));
        Type("  Alice  ");
        Assert.Equal("Alice", PlayerPrefs.GetString("PlayerName"));

        // 3 is clamped to 1, which is 0 dB and is also saved.
        settings.SetMusicVolumeDirectly(3f);
        Assert.Equal(1f, music.value);
        Assert.Equal(0f, Db("MusicVolume"));
        Assert.Equal(1f, PlayerPrefs.GetFloat("MusicVolume"));

        // Reset restores 0.8 on both sliders and clears the name in both the field and prefs.
        settings.ResetToDefaults();
        Assert.Equal(new[] { 0.8f, 0.8f }, new[] { music.value, sfx.value });
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("MusicVolume"));
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("AudioVolume"));
        Assert.Equal("", PlayerPrefs.GetString("PlayerName", null));
        Assert.Equal("", nameField.text);
    }

    [Theory]
    [InlineData("   ", "")]
    [InlineData("  ABCDEFGHIJKLMNOPQRSTU", "ABCDEFGHIJKLMNOPQRST")]
    public void SettingsManager_NameRules(string typed, string saved)
    {
        // Names are trimmed, and a 21-letter name keeps its first 20 letters.
        BuildSettings();
        Type(typed);
        Assert.Equal(saved, PlayerPrefs.GetString("PlayerName", null));
        Assert.Equal(saved, settings.GetPlayerName());
    }

    [Fact]
    public void SettingsManager_MusicFallsBackToListenerWithoutMixer()
    {
        BuildSettings(mixers: false);
        // With no mixer groups, the music slider drives AudioListener.volume, starting at the 0.8
        // default.
        Assert.Equal(0.8f, AudioListener.volume);
        music.value = 0.3f;
        Assert.Equal(0.3f, AudioListener.volume);
        // Without an sfx group the audio volume is only saved.
        sfx.value = 0.1f;
        Assert.Equal(0.3f, AudioListener.volume);
        Assert.Equal(0.1f, PlayerPrefs.GetFloat("AudioVolume"));
    }

    private void BuildBoard(bool justDont = false)
    {
        Host.Build(() =>
        {
            board = Obj("Leaderboard").AddComponent<LeaderboardManager>();
            board.leaderboardID = new[] { "times" };
            board.playerNames = Obj("Names").AddComponent<TextMeshProUGUI>();
            board.playerScores = Obj("Scores").AddComponent<TextMeshProUGUI>();
            board.justDont = justDont;
        });
        Host.Frame();
    }

    [Fact]
    public void J5_Leaderboard()
    {
        // Build clears the Hell flag to 0 unless justDont is set.
        PlayerPrefs.SetInt("Hell", 1);
        // Scores are hundredths of a second: 12345 shows as 2:03.45s, 6001 as 1:00.01s and 250 as
        // 0:02.50s, listed fastest first. The 0 and -5 entries do not appear.
        LootLockerSDKManager.AddScore("times", 1234567, "", 12345);
        // The empty name and "root" both show as Guest labels. Reading 7654321 at zero-based
        // positions 2, 4, 1, 5, 3, 6 gives 536241.
        LootLockerSDKManager.AddScore("times", 7654321, "root", 6001);
        LootLockerSDKManager.AddScore("times", 2222222, "Ann", 250);
        LootLockerSDKManager.AddScore("times", 3333333, "Zero", 0);
        LootLockerSDKManager.AddScore("times", 4444444, "Minus", -5);
        BuildBoard();
        Assert.Equal(0, PlayerPrefs.GetInt("Hell", 1));
        // Guest labels take id digits 2, 4, 1, 5, 3, 6.
        Assert.Equal("Names:\nAnn\nGuest536241\nGuest352647\n", board.playerNames.text);
        Assert.Equal("Scores:\n0:02.50s\n1:00.01s\n2:03.45s\n", board.playerScores.text);

        // Upload inserts 500 (0:05.00s) by time, and the board is redrawn with it.
        board.Upload("Me", 500);
        Assert.Equal("Names:\nAnn\nMe\nGuest536241\nGuest352647\n", board.playerNames.text);
        Assert.Equal("Scores:\n0:02.50s\n0:05.00s\n1:00.01s\n2:03.45s\n", board.playerScores.text);
    }

    [Fact]
    public void LeaderboardManager_JustDontAndBoardWithoutScoresKeepText()
    {
        PlayerPrefs.SetInt("Hell", 1);
        BuildBoard(justDont: true);
        // With justDont set, Build leaves the Hell flag alone and stores no PlayerID until Load.
        Assert.Equal(1, PlayerPrefs.GetInt("Hell"));
        Assert.False(PlayerPrefs.HasKey("PlayerID"));

        LootLockerSDKManager.AddScore("times", 3333333, "Zero", 0);
        board.playerNames.text = "Loading";
        // Load stores a PlayerID, but the only score is 0, which is dropped. The empty result
        // leaves the Loading text in place.
        board.Load();
        Assert.True(PlayerPrefs.HasKey("PlayerID"));
        Assert.Equal("Loading", board.playerNames.text);
    }
}

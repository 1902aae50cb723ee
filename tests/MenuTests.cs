/*
 * Drives the main menu scene through Host. Each test calls Host.Start, which resets the engine,
 * writes a fresh PlayerPrefs file and loads the scene. It then types commands or steps frames with
 * Host.Run, Host.Seconds or Host.Until, and checks UI text, PlayerPrefs values or the in-process
 * game server. Login answers come from that server, so any check that depends on them waits in
 * Host.Until rather than stepping a fixed number of frames.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Looked up on every call instead of cached, so it always returns the object from the most
    /// recent scene load.
    /// </summary>
    static AudioSource Music() { return Host.Find("MusicManager").GetComponent<AudioSource>(); }
    /// <summary>
    /// Login counts as finished once the server's unlock order has been stored; with an empty prefs
    /// file GetString returns "", so this stays false until then.
    /// </summary>
    static bool LoggedIn() { return PlayerPrefs.GetString("Unlocked") != ""; }

    [Fact]
    public void StartLogsInShowsTheMessageOncePlaysMusicAndDropsCards()
    {
        Host.Start("MainMenu");
        // Fifteen falling cards already exist after the single frame that Host.Start runs.
        Assert.Equal(15, Object.FindObjectsOfType<FallingCard>().Length);
        Host.Until(() => LoggedIn() && Host.Open("MessagePanel"));
        string name = PlayerPrefs.GetString("name");
        Assert.Matches("^Player[0-9]{3}$", name);
        Assert.Matches("^[0-9]{4}$", PlayerPrefs.GetString("pin"));
        // The unlock order is a comma-separated list with 30 entries, one for each avatar button
        // checked in the avatar tests.
        Assert.Equal(30, PlayerPrefs.GetString("Unlocked").Split(',').Length);
        Assert.Equal("Welcome!", Host.Text("MessageTitle"));
        Assert.Equal("A new weekly leaderboard starts every Monday.", Host.Text("MessageText"));
        Assert.True(Music().isPlaying);
        Assert.Equal("Menu Music", Music().clip.name);

        FallingCard[] cards = Object.FindObjectsOfType<FallingCard>();
        // One card is moved far above the view and one far below; after a frame only the card
        // below has been destroyed, which the bool conversion of a Unity object reports as false.
        cards[0].transform.position = new Vector3(0, 20, 0);
        cards[1].transform.position = new Vector3(0, -20, 0);
        Host.Run("show");
        Assert.True(cards[0]);
        Assert.False(cards[1]);
        // Twenty-five seconds at 60 frames each is 1500 frames; by then every original card is
        // gone, yet new cards have been spawned in their place.
        Host.Seconds(25);
        Assert.DoesNotContain(cards, c => c);
        Assert.NotEmpty(Object.FindObjectsOfType<FallingCard>());

        // The next start logs in with the stored name and pin; the seen message stays closed.
        Assert.Equal("OK", Host.Post("avatarupdate.php", "name", name, "pin", PlayerPrefs.GetString("pin"), "avatar", "7"));
        // Passing null for prefs keeps the same PlayerPrefs file, so this start logs in with the
        // stored name and pin and picks up the avatar 7 just posted to the server.
        Host.Start("MainMenu", null);
        Host.Until(() => PlayerPrefs.GetInt("Avatar") == 7);
        Assert.Equal(name, PlayerPrefs.GetString("name"));
        // One more second passes without the already-seen message panel opening.
        Host.Seconds(1);
        Assert.False(Host.Open("MessagePanel"));

        // A wrong pin changes nothing.
        PlayerPrefs.SetString("pin", "x");
        // The local avatar is set to 3, so if the failed login had applied the server's avatar 7,
        // the check below would catch it.
        PlayerPrefs.SetInt("Avatar", 3);
        Host.Start("MainMenu", null);
        Host.Until(() => Host.Log.Contains("Wrong pin for that username"));
        Assert.Equal(name, PlayerPrefs.GetString("name"));
        Assert.Equal(3, PlayerPrefs.GetInt("Avatar"));
    }

    [Fact]
    public void SoundAndMusicToggle()
    {
        Host.Start("MainMenu");
        // Each command is followed by its own frame, so the three clicks take effect in order:
        // open settings, then toggle sound, then toggle music.
        Host.Run("click MainMenu OpenWindow SettingsWindow", "click SettingsWindow ToggleSound", "click SettingsWindow ToggleMusic");
        Assert.Equal("Sounds: OFF", Host.Text("SoundLabel"));
        Assert.Equal("Music: OFF", Host.Text("MusicLabel"));
        Assert.True(Host.Open("SoundIconOff") && Host.Open("MusicIconOff") && !Host.Open("MusicIconOn"));
        // A setting that is off is stored as -1 and one that is on as 1, as the checks after the
        // second pair of toggles show.
        Assert.Equal(-1, PlayerPrefs.GetInt("sound"));
        Assert.Equal(-1, PlayerPrefs.GetInt("music"));
        // The music is checked only after two seconds, giving it time to stop.
        Host.Seconds(2);
        Assert.False(Music().isPlaying);

        Host.Run("click SettingsWindow ToggleMusic", "click SettingsWindow ToggleSound");
        Assert.Equal("Sounds: ON", Host.Text("SoundLabel"));
        Assert.Equal("Music: ON", Host.Text("MusicLabel"));
        Assert.Equal(1, PlayerPrefs.GetInt("music"));
        Assert.Equal(1, PlayerPrefs.GetInt("sound"));
        Host.Seconds(2);
        Assert.True(Music().isPlaying);
    }

    [Fact]
    public void RenameClaimAndPin()
    {
        // The reply to an empty name request is a new account split on '|'; this test uses field 0
        // as the name, field 1 as the pin and field 5 as the unlock order.
        string[] other = Host.Post("requestname.php", "name", "").Split('|');
        Host.Start("MainMenu");
        Host.Until(LoggedIn);
        string pin = PlayerPrefs.GetString("pin");
        // The new name is stored in prefs only after the server accepts it, so the test waits for
        // that instead of checking right away.
        Host.Run("click MainMenu OpenWindow SettingsWindow", "type NameField Renamed" + pin);
        Host.Until(() => PlayerPrefs.GetString("name") == "Renamed" + pin);

        // Typing a name that belongs to another account opens the name-in-use window instead of
        // renaming.
        Host.Run("type NameField " + other[0]);
        Host.Until(() => Host.Open("NameInUseWindow"));
        // A wrong pin leaves the window open; the server's reply shows up in the log.
        Host.Run("type PinField 0", "click SettingsWindow checkPin");
        Host.Until(() => Host.Log.Contains("DATA: Wrong pin"));
        Assert.True(Host.Open("NameInUseWindow"));
        // With the right pin the name is claimed, and this client takes over that account's name,
        // pin and unlock order.
        Host.Run("type PinField " + other[1], "click SettingsWindow checkPin");
        Host.Until(() => !Host.Open("NameInUseWindow"));
        Assert.Equal(other[0], PlayerPrefs.GetString("name"));
        Assert.Equal(other[1], PlayerPrefs.GetString("pin"));
        Assert.Equal(other[5], PlayerPrefs.GetString("Unlocked"));

        // The pin window shows the stored pin, and the copy button puts the same pin on the system
        // clipboard.
        Host.Run("click SettingsWindow showPinWindow", "click SettingsWindow copyPin");
        Assert.Equal(other[1], Host.Text("MyPin"));
        Assert.Equal(other[1], GUIUtility.systemCopyBuffer);
    }

    [Fact]
    public void AvatarsUnlockByOrderAndLevelAndTheChoiceIsPosted()
    {
        Host.Start("MainMenu");
        Host.Until(LoggedIn);
        // Level is raised after login, so the avatar window built next sees level 3.
        PlayerPrefs.SetInt("Level", 3);
        Host.Run("click MainMenu OpenWindow SettingsWindow", "click SettingsWindow openAvatarSelection");
        List<string> order = PlayerPrefs.GetString("Unlocked").Split(',').ToList();
        AvatarBtn[] buttons = Object.FindObjectsOfType<AvatarBtn>();
        Assert.Equal(30, buttons.Length);
        foreach (AvatarBtn b in buttons)
        {
            // Avatar 0 is always open; any other avatar opens when its position in the unlock
            // order is at most the level. With level 3, the avatars at positions 0 to 3 of the
            // order are open.
            bool unlocked = b.index == 0 || order.IndexOf(b.index.ToString()) <= 3;
            Assert.Equal(unlocked, b.myButton.interactable);
            Assert.Equal(!unlocked, b.lockIcon.activeSelf);
        }
        // The pick is the avatar at position 3, the last one that level 3 opens; its clone is
        // addressed by number pick + 1.
        int pick = int.Parse(order[3]);
        Host.Run("click AvatarBtn(Clone)#" + (pick + 1) + " selectAvatar");
        Assert.Equal(pick, PlayerPrefs.GetInt("Avatar"));
        // Indexing buttons by avatar number relies on FindObjectsOfType returning the buttons in
        // index order.
        Assert.True(buttons[pick].outline.enabled);
        Assert.False(buttons[0].outline.enabled);
        // The choice reaches the in-process server through a post, so the test waits until the
        // server reports the new avatar.
        Host.Until(() => Host.web.AvatarOf(PlayerPrefs.GetString("name")) == pick);
    }

    [Fact]
    public void WithoutAnOrderAvatarsUnlockUpToTheLevelAndUnlistedOnesStayLocked()
    {
        // Two cases: an empty order, and an order listing avatars 0 to 28 with 29 left out. In
        // both, level 3 must open exactly avatars 0 to 3.
        foreach (string order in new[] { "", string.Join(",", Enumerable.Range(0, 29)) })
        {
            // With web false, nothing listens at the game server address, so no login can
            // overwrite the Level and Unlocked values given here.
            Host.Start("MainMenu", "{\"Level\":3,\"Unlocked\":\"" + order + "\"}", false);
            Host.Run("click MainMenu OpenWindow SettingsWindow", "click SettingsWindow openAvatarSelection");
            // The interactive indexes are sorted so the comparison does not depend on the order in
            // which the objects are found.
            Assert.Equal(new[] { 0, 1, 2, 3 }, Object.FindObjectsOfType<AvatarBtn>().Where(b => b.myButton.interactable).Select(b => b.index).OrderBy(i => i));
        }
    }

    [Fact]
    public void MessageWithoutABodyShowsItsTitle()
    {
        // The message file beside the test binaries is overwritten for each case and restored in
        // finally, so later tests still see the original welcome message.
        string file = Path.Combine(System.AppContext.BaseDirectory, "message.txt");
        string message = File.ReadAllText(file);
        try
        {
            // A title alone and a title with a trailing newline must both show the trimmed title
            // and an empty body.
            foreach (string text in new[] { "Just a title", "Title\n" })
            {
                File.WriteAllText(file, text);
                Host.Start("MainMenu");
                Host.Until(() => Host.Open("MessagePanel"));
                Assert.Equal(text.Trim(), Host.Text("MessageTitle"));
                Assert.Equal("", Host.Text("MessageText"));
            }
        }
        finally
        {
            File.WriteAllText(file, message);
        }
    }

    [Fact]
    public void StatsShowLevelXpAndTheWeeklyList()
    {
        Host.Start("MainMenu");
        Host.Until(LoggedIn);
        // The stored Level is shown one higher. Exp 7000 shows as 2000 of 5000 into the level, and
        // the bar is 2000 / 5000 = 0.4, compared to three decimal places.
        PlayerPrefs.SetInt("Level", 2);
        PlayerPrefs.SetInt("Exp", 7000);
        Host.Run("click MainMenu OpenWindow StatsWindow");
        Assert.Equal("Level 3", Host.Text("LevelLabel"));
        Assert.Equal("2000/5000", Host.Text("XpLabel"));
        Assert.Equal(0.4f, Host.Find("XpBar").GetComponent<Slider>().value, 3);
        // The weekly list is filled from the server's answer: four rows, where the first row's
        // third child holds the first name.
        Host.Until(() => Host.Find("WeeklyScrollView").transform.childCount == 4);
        Assert.Equal("Ann", Host.Find("WeeklyScrollView").transform.GetChild(0).GetChild(2).GetComponent<Text>().text);

        // Escape closes the window so that reopening it rebuilds the labels from Level 29, which
        // is shown as the top level, 30.
        PlayerPrefs.SetInt("Level", 29);
        Host.Run("key Escape", "click MainMenu OpenWindow StatsWindow");
        Assert.Equal("Level 30", Host.Text("LevelLabel"));
        Assert.Equal("Maximum level reached", Host.Text("XpLabel"));
    }

    [Fact]
    public void PopupMessageShowsAndHides()
    {
        Host.Start("MainMenu");
        // Everything after the method name is passed on as the message text.
        Host.Run("click PopupMessage DisplayMessage Hello there");
        Animator animator = Host.Find("PopupMessage").GetComponent<Animator>();
        Assert.Equal("Hello there", Host.Text("PopupText"));
        // After each Run the trigger list holds only the trigger set last, never Show followed by
        // Hide.
        Assert.Equal(new[] { "Show" }, animator.triggers);
        Host.Run("click PopupMessage HideMessage");
        Assert.Equal(new[] { "Hide" }, animator.triggers);
    }

    [Fact]
    public void MusicFadesWaitsAndFadesOut()
    {
        Host.Start("MainMenu");
        Host.Seconds(2);
        AudioSource music = Music();
        // After two seconds the menu music plays at full volume.
        Assert.Equal(1f, music.volume);
        GameObject sounds = new GameObject("Sounds");
        AudioSource first = sounds.AddComponent<AudioSource>();
        // Clips are given fixed lengths here: the jingle lasts 3 seconds and the next clip 60
        // seconds.
        first.clip = new AudioClip { name = "Jingle", length = 3 };
        AudioSource next = sounds.AddComponent<AudioSource>();
        next.clip = new AudioClip { name = "Next", length = 60 };

        // With these flags the jingle replaces the current clip within a tenth of a second.
        MusicManager.Play(first, true, false, false);
        Host.Seconds(0.1f);
        Assert.Equal("Jingle", music.clip.name);
        // The queued clip waits for the 3-second jingle: at 2.5 seconds the jingle still plays,
        // and by 3.5 seconds the next clip has started below full volume, reaching full volume 1.5
        // seconds later.
        MusicManager.Play(next, false, true, true);
        Host.Seconds(2.5f);
        Assert.Equal("Jingle", music.clip.name);
        Host.Seconds(1);
        Assert.Equal("Next", music.clip.name);
        Assert.True(music.volume < 1);
        Host.Seconds(1.5f);
        Assert.Equal(1f, music.volume);

        // Halfway through the fade-out the volume lies between 0.1 and 0.9, and a second later the
        // clip has been cleared.
        MusicManager.FadeOutMusic();
        Host.Seconds(0.5f);
        Assert.InRange(music.volume, 0.1f, 0.9f);
        Host.Seconds(1);
        Assert.Null(music.clip);

        // A change while another still fades takes over from it.
        MusicManager.Play(first, false, true, true);
        Host.Seconds(0.5f);
        MusicManager.Play(next, false, true, true);
        Host.Seconds(3);
        Assert.Equal("Next", music.clip.name);
        Assert.Equal(1f, music.volume);
    }

    [Fact]
    public void HelpHasTenPagesWithTheirCards()
    {
        Host.Start("MainMenu");
        Host.Run("click MainMenu OpenWindow HelpWindow");
        Assert.Equal("#10 High Card", Host.Text("HelpTitle"));
        // Reads the sprite names of the help window's direct children that carry an Image: the
        // five cards of the current hand.
        Assert.Equal(new[] { "Clubs 7", "Diamond 6", "Diamond 10", "Hearts 3", "Spades 12" }, Host.Sprites<Image>("HelpWindow"));
        Assert.False(Host.Open("PrevButton"));
        // Nine NextPage clicks move from the first page (#10) to the last (#1), and the back
        // button stays visible on every page after the first.
        for (int i = 0; i < 9; i++)
        {
            Host.Run("click HelpWindow NextPage");
            Assert.True(Host.Open("PrevButton"));
        }
        Assert.Equal("#1 - Royal Flush", Host.Text("HelpTitle"));
        Assert.Equal(new[] { "Spades 11", "Spades 10", "Spades 1", "Spades 13", "Spades 12" }, Host.Sprites<Image>("HelpWindow"));
        Assert.False(Host.Open("NextButton"));
        Host.Run("click HelpWindow PrevPage");
        Assert.Equal("#2 - Straight Flush", Host.Text("HelpTitle"));
        Assert.True(Host.Open("NextButton"));
        Host.Run("key Escape");
        Assert.False(Host.Open("HelpWindow"));
    }
}

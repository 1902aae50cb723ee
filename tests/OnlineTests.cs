/*
 * Runs a client in this process against a dedicated server that runs as a separate process of the
 * example. The constructor starts a fresh server for each test, and Dispose kills it and waits for
 * it to exit. Join, AssertDealt and the lookup helpers read the Board found in the scene, which a
 * reconnect can replace with a new Player. OfflineTests starts no servers at all and checks how
 * login and connection attempts fail.
 */
using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>A client in this process against the dedicated server, a process of the example.</summary>
public class OnlineTests : IDisposable
{
    /// <summary>
    /// A test may replace this process with another one; Dispose kills whichever process is
    /// current.
    /// </summary>
    Process server;

    public OnlineTests()
    {
        // A tutorial's host left by an earlier test would hold the server's port.
        Engine.Reset();
        // At 600 frames per second the server runs ten times faster than the 60 frames that
        // Host.Seconds counts as one second.
        server = Host.Example("--server --fps 600");
    }

    public void Dispose()
    {
        server.Kill();
        // Waiting for the exit keeps the old server from still holding its port when the next test
        // starts.
        server.WaitForExit();
    }

    static Board Board() { return UnityEngine.Object.FindObjectOfType<Board>(); }
    /// <summary>
    /// Found again on each call, since a reconnect brings a new Player object.
    /// </summary>
    static Player Me() { return Board().player; }
    static NetworkGlobals Ng() { return Board().ng; }

    /// <summary>Connects and joins the round (the join button, where the first-join window shows).</summary>
    static void Join()
    {
        Host.Run("click MainMenu PlayOnline");
        Assert.Equal("Connecting...", Host.Text("ConnectionLabel"));
        // The loop clicks join whenever the first-join window shows its text. It ends once the
        // local player has joined, the round clock runs, the window is closed and the board uses
        // the round's deck.
        Host.Until(() =>
        {
            if (Host.Open("FirstJoinWindow") && Host.Text("FirstJoinLabel") != "")
            {
                Program.Run("click FirstJoinWindow joinClick");
            }
            return Me() != null && Me().joinedRound && Ng().time > 0 && !Host.Open("FirstJoinWindow") && Board().deck == Ng().deck;
        });
    }

    static void AssertDealt(Deck deck)
    {
        for (int i = 0; i < 25; i++)
        {
            // The first 25 cards fill the 5 by 5 grid row by row: card 7 goes to [7 / 5, 7 % 5] =
            // [1, 2].
            Assert.Equal(deck.cards[i].CardName(), Board().allTiles[i / 5, i % 5].card.CardName());
        }
    }

    [Fact]
    public void RoundIsDealtScoredByTheServerAndEnds()
    {
        Host.Start("MainMenu");
        // A second client joins too, so the end table has two rows.
        Process other = Host.Example("--fps 600", "click MainMenu PlayOnline");
        try
        {
            Host.Until(() => PlayerPrefs.GetString("Unlocked") != "");
            // Starting at 1999 lets the end check see exactly 1999 plus this round's points.
            PlayerPrefs.SetInt("Exp", 1999);
            Join();
            Deck deck = Ng().deck;
            AssertDealt(deck);
            // Cards 25 to 29 of the deck are the five shown as coming next.
            Assert.Equal(deck.cards.Skip(25).Take(5).Select(c => c.CardName()), Host.Sprites<SpriteRenderer>("NextCards"));

            // Rows 0 to 4 use the deck up; then rows 0, 4, 3, 2 and 1 leave two cards that are cleared.
            foreach (int row in new[] { 0, 1, 2, 3, 4, 0, 4, 3, 2, 1 })
            {
                // Drags across all five tiles of one row, given as x,y pairs, then waits half a
                // second for the hand to be scored.
                Host.Run("drag 0," + row + " 1," + row + " 2," + row + " 3," + row + " 4," + row, "wait 0.5");
                // The hand label must end in " +" followed by one of the positive base awards.
                Assert.EndsWith(" +" + Board().baseAwards.Where(a => a > 0).Select(a => a.ToString()).FirstOrDefault(a => Host.Text("HandLabelText").EndsWith(" +" + a)), Host.Text("HandLabelText"));
            }
            Assert.Equal(Board().points.ToString(), Host.Text("PointsLabel"));
            Assert.True(Host.Open("ClearedBoardText"));
            Assert.All(Board().allTiles.Cast<BackgroundTile>(), t => Assert.Null(t.card));
            Host.Until(() => Me().points == Board().points);

            // Losing the connection and joining the same table again replays the moves on the server.
            Player before = Me();
            // Simulates a dropped connection; the label changes at once, and the client then
            // reconnects with a new Player whose points must match the board.
            NetworkManager.singleton.OnClientDisconnect(null);
            Assert.Equal("Connection lost!", Host.Text("ConnectionLabel"));
            Host.Until(() => Me() != before && Me() != null && Me().joinedRound && Me().points == Board().points);

            Host.Until(() => Host.Text("TimerLabel") == "<color=red>10</color>");
            Assert.Contains("Audio: playing Tick", Host.Log);
            Host.Until(() => Host.Open("EndScoreTable"));
            Transform rows = Host.Find("ScoreList").transform;
            // Exactly two rows: this client first, with the crown and a colored background, and
            // the other client without the crown.
            Assert.Equal(2, rows.childCount);
            Transform mine = rows.GetChild(0);
            Assert.Equal(Me().playerName, mine.GetChild(2).GetComponent<Text>().text);
            Assert.Equal(Board().points.ToString(), mine.GetChild(1).GetComponent<Text>().text);
            Assert.True(mine.GetComponent<PlayerScore>().crown.activeSelf);
            Assert.False(rows.GetChild(1).GetComponent<PlayerScore>().crown.activeSelf);
            Assert.NotEqual(Color.white, mine.GetComponent<Image>().color);
            Assert.True(Host.Open("ConfettiImage"));
            Assert.Equal(1, PlayerPrefs.GetInt("Level"));
            Assert.Equal(1999 + Board().points, PlayerPrefs.GetInt("Exp"));
            Assert.Contains(Me().playerName + " moves : ", Host.Log);

            Host.Until(() => Host.Open("LevelUpWindow"));
            Assert.Equal("Avatar " + PlayerPrefs.GetString("Unlocked").Split(',')[1], Host.Find("LevelUpImage").GetComponent<Image>().sprite.name);
            // After the ad the client joins the next round on its own, so the join button stays
            // hidden.
            Host.Until(() => Host.Log.Contains("The ad was successfully shown.") && Me().joinedRound);
            Assert.False(Host.Open("JoinButton"));
            Host.Run("click EndScoreTable LoadWeeklyResults");
            Host.Until(() => Host.Find("WeeklyScrollView").transform.childCount == 4);

            // Up to 40 seconds are allowed for the next round, which must be dealt from a new
            // deck.
            Host.Until(() => !Host.Open("EndScoreTable") && Board().deck != deck, 40);
            AssertDealt(Ng().deck);
        }
        finally
        {
            // The second client is killed even when an assertion fails.
            other.Kill();
        }
    }

    [Fact]
    public void FirstJoinWaitsForTheRoundAndALostServerIsConnectedAgain()
    {
        server.Kill();
        server.WaitForExit();
        // The fast server is replaced by one running in real time, so the countdown reads between
        // 20 and 30 seconds.
        server = Host.Example("--server");
        Host.Start("MainMenu");
        Host.Run("click MainMenu PlayOnline");
        Host.Until(() => Host.Open("FirstJoinWindow") && Host.Text("FirstJoinLabel") != "");
        Assert.Matches("^Get ready!\n\nNext round starts in:\n(2[0-9]|30) seconds$", Host.Text("FirstJoinLabel"));
        // The join button stays hidden while the client waits for the round.
        Assert.False(Host.Open("FirstJoinButton"));

        server.Kill();
        // Killing the server shows the lost-connection window; the client reconnects and gets its
        // local player back once a new server listens.
        Host.Until(() => Host.Text("ConnectionLabel") == "Connection lost!" && Host.Open("ConnectionWindow"));
        server = Host.Example("--server");
        Host.Until(() => !Host.Open("ConnectionWindow") && Me() != null && Me().isLocalPlayer);
    }
}

public class OfflineTests
{
    [Fact]
    public void NoServersLoginFailsThenElevenTriesAndBackToTheMenu()
    {
        // With web false and no dedicated server, every connection fails.
        Host.Start("MainMenu", "{}", false);
        Host.Until(() => Host.Log.Contains("Cannot connect to destination host"));
        Assert.Equal("", PlayerPrefs.GetString("name"));
        Host.Run("click MainMenu PlayOnline");
        Assert.Equal("Connecting...", Host.Text("ConnectionLabel"));
        // A disconnect while the tries run starts no more of them.
        NetworkManager.singleton.OnClientDisconnect(null);
        Host.Until(() => Host.Text("ConnectionLabel").StartsWith("Connection failed."));
        // Splitting on the phrase gives one more piece than it has matches, so this asserts
        // exactly 11 reconnect attempts.
        Assert.Equal(11, Host.Log.Split("Attempting Reconnect").Length - 1);
        Host.Until(() => SceneManager.GetActiveScene().name == "MainMenu");
    }
}

/*
 * Plays the game headlessly through Host. Each test starts from the MainMenu scene with
 * Host.Start, then runs text commands: clicks, drags across tiles given as x,y, key presses and
 * waits in seconds. It then checks the active scene, the cards on tiles, label texts, open windows
 * and network state. Every test calls Host.Start first, so no test depends on the scene left by
 * another.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;
using Xunit;

public class GameTests
{
    /// <summary>
    /// Looked up again on each call instead of cached, so a call made after a scene change finds
    /// the Board that is current then.
    /// </summary>
    static Board Board() { return Object.FindObjectOfType<Board>(); }
    /// <summary>
    /// Null for an empty tile. The first index is the x of the drag coordinates, so Card(4, 0) is
    /// the tile dragged as "4,0".
    /// </summary>
    static string Card(int x, int y) { return Board().allTiles[x, y].card?.CardName(); }

    /// <summary>
    /// Also closes the tutorial's first window, so the next drag reaches the board.
    /// </summary>
    static void StartTutorial()
    {
        Host.Start("MainMenu");
        Host.Run("click MainMenu PlayTutorial", "click Tutorial HideWindow");
    }

    [Fact]
    public void TutorialRunsFromTheMenuToItsEnd()
    {
        Host.Start("MainMenu");
        Host.Run("click MainMenu PlayTutorial");
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal("Hearts 6", Card(0, 0));
        Assert.Equal("Spades 6", Card(4, 4));
        Assert.StartsWith("Make points", Host.Text("TutorialText"));
        Host.Run("click Tutorial HideWindow");
        Assert.True(Host.Open("HandCursor"));
        Host.Run("drag 0,0 1,0 2,0 3,0 4,0");
        Assert.StartsWith("Great! You", Host.Text("TutorialText"));

        // A wrong hand repeats the step on that step's deck.
        Host.Run("click Tutorial HideWindow", "drag 1,0 1,1 1,2 1,3 1,4");
        Assert.StartsWith("Hmm that's not it.\n\nYou've selected High Card, but you were supposed to select Pair.", Host.Text("TutorialText"));
        Assert.Equal("Hearts 7", Card(0, 0));
        Host.Run("click Tutorial HideWindow", "drag 0,0 0,1 0,2 0,3 0,4");
        Assert.StartsWith("Nice!", Host.Text("TutorialText"));

        // Eight hands of five tiles, each next to the one before it in a row or column. Every one
        // must be accepted, because the tutorial text must not say "Hmm". After the fourth hand,
        // the test checks that 0,3 has been refilled with Clubs 5.
        string[] hands = { "0,0 0,1 0,2 1,2 2,2", "0,3 1,3 2,3 3,3 3,2", "0,1 1,1 2,1 3,1 3,2", "0,1 0,0 1,0 1,1 2,1",
            "0,1 0,2 0,3 1,3 2,3", "1,4 1,3 2,3 3,3 3,2", "1,1 2,1 3,1 3,2 3,3", "2,4 3,4 4,4 4,3 3,3" };
        foreach (string hand in hands)
        {
            Host.Run("click Tutorial HideWindow", "drag " + hand);
            Assert.DoesNotContain("Hmm", Host.Text("TutorialText"));
            if (hand == hands[3])
            {
                Assert.Equal("Clubs 5", Card(0, 3));
            }
        }
        Assert.StartsWith("Congradulations!", Host.Text("TutorialText"));
        Host.Run("click Tutorial HideWindow", "click Tutorial HideWindow", "click Tutorial HideWindow");
        Assert.StartsWith("Thank you", Host.Text("TutorialText"));
        Host.Run("click Tutorial HideWindow");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.False(global::Board.isTutorial);
    }

    [Fact]
    public void BoardTakesFiveAdjacentCardsScoresAndRefills()
    {
        StartTutorial();
        // Two cards are too few for a hand, so the label asks for five.
        Host.Run("drag 0,0 1,0");
        Assert.Equal("Select 5 cards to make a hand", Host.Text("HandLabelText"));

        // The diagonal 1,1 is refused; going back onto 2,0 undoes 3,0.
        Host.Run("drag 0,0 1,1 1,0 2,0 3,0 2,0 2,1 3,1", "wait 1");
        // The wait of one second lets the scoring finish before the label, points and refilled
        // tiles are read.
        Assert.Equal("Pair +10", Host.Text("HandLabelText"));
        Assert.Equal("10", Host.Text("PointsLabel"));
        Assert.Equal(new[] { "Hearts 8", "Hearts 9", "Spades 3", "Clubs 6", "Spades 9" }, new[] { Card(0, 0), Card(1, 0), Card(2, 0), Card(2, 1), Card(3, 1) });
        Assert.Equal(new[] { "Hearts 7", "Spades 11" }, new[] { Card(1, 1), Card(3, 0) });
        Assert.Equal(new[] { "Hearts 4", "Spades 13", "Clubs 13", "Spades 7", "Diamond 7" }, Host.Sprites<SpriteRenderer>("NextCards"));
    }

    [Fact]
    public void CardsThatCanStillMakeAHandStayAndTheOthersAreCleared()
    {
        StartTutorial();
        // Draws every remaining card, leaving the deck empty before the hand is played.
        while (Board().deck.NextCard() != null)
        {
        }
        // A path of five whose middle card, 0,1, is looked at before both of its ends.
        string[] kept = { "1,0", "0,0", "0,1", "0,2", "1,2" };
        // Empties rows 0 to 3 except the kept path and 4,0. Row 4 stays full for the drag, and 4,0
        // is left alone with no neighbours, so it cannot form part of any five-card path.
        foreach (BackgroundTile t in Board().allTiles)
        {
            if (t.y < 4 && t.x + "," + t.y != "4,0" && !kept.Contains(t.x + "," + t.y))
            {
                t.SetCard(null);
            }
        }
        Host.Run("drag 0,4 1,4 2,4 3,4 4,4");
        // Turns the digit characters into numbers, e.g. "1,2" gives x 1 and y 2. This works only
        // for single-digit coordinates.
        Assert.All(kept, k => Assert.NotNull(Card(k[0] - '0', k[2] - '0')));
        Assert.Null(Card(4, 0));
        // Cards remain on the board, so the cleared-board message must stay hidden.
        Assert.False(Host.Open("ClearedBoardText"));
    }

    [Fact]
    public void CheatSheetClosesOnEscapeThenEscapeQuitsAndStopsTheHost()
    {
        StartTutorial();
        Assert.NotNull(Board().player);
        Host.Run("click Board ShowCheatSheet");
        Assert.Equal("#10 High Card", Host.Text("HelpTitle"));
        Host.Run("click CheatSheet NextPage");
        Assert.Equal("#9 - One Pair", Host.Text("HelpTitle"));
        Host.Run("key Escape");
        Assert.False(Host.Open("CheatSheet"));
        Assert.Equal("Game", SceneManager.GetActiveScene().name);

        // The first Escape only closed the cheat sheet. This second one leaves the game for the
        // main menu.
        Host.Run("key Escape");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Null(NetworkManager.singleton.client);
        // Playing again after quitting must build a new player that is both server and local
        // player.
        Host.Run("click MainMenu PlayTutorial", "wait 0.1");
        Assert.NotNull(Board().player);
        Assert.True(Board().player.isServer && Board().player.isLocalPlayer);
    }

    [Fact]
    public void LobbyCreatesAMatchOrJoinsTheListedOne()
    {
        Host.Start("MainMenu");
        MyLobby lobby = new GameObject("Lobby").AddComponent<MyLobby>();
        lobby.networkPort = 7790;
        Host.Run("wait 0.1");
        NetworkMatch matches = lobby.matchMaker;
        MatchInfoSnapshot created = null;
        // The assertion follows at once, so it needs the callback to have run before ListMatches
        // returns.
        matches.ListMatches(0, 10, "", true, 0, 0, (ok, info, list) => created = list.Single());
        Assert.Equal("default", created.name);
        Assert.NotNull(lobby.client);
        Assert.True(lobby.client.isConnected);

        // A fresh start in which a match named "other" exists before the lobby, which the lobby
        // then joins at the loopback address.
        Host.Start("MainMenu");
        new GameObject("Matches").AddComponent<NetworkMatch>().CreateMatch("other", 4, true, "", "", "", 0, 0, (ok, info, match) => { });
        lobby = new GameObject("Lobby").AddComponent<MyLobby>();
        Host.Run("wait 0.1");
        Assert.Contains("Joined match", Host.Log);
        Assert.NotNull(lobby.client);
        Assert.Equal("127.0.0.1", lobby.networkAddress);
    }
}

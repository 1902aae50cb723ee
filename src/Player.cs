/*
 * Runs one player's board, score and move log on the server, using the shared deck in
 * NetworkGlobals. On start, the local player sends its saved name, pin and avatar to the server.
 * The server finds the object named Deck and deals the board. A client that finds it sets up the
 * Board and asks the server to resend the deck. Moves come in through CmdMyMove, where they are
 * checked, scored and refilled. When ng.time falls to about zero, the server sends the move log
 * and deck identifier so clients can replay them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class Player : NetworkBehaviour {
    /// <summary>
    /// Cards on this player's board, indexed [x, y]; on the server, SetDeck fills it and CmdMyMove
    /// replaces the picked cards.
    /// </summary>
    public Card[,] board;
    public int[] baseAwards;
    Deck playerDeck;
    public NetworkGlobals ng;
    public GameObject ngprefab;
    GameObject nggo;
    public int points;
    /// <summary>
    /// Holds five coordinates per move, back to back; Start gives it 50 slots, so IsValidSelection
    /// stops accepting moves after ten.
    /// </summary>
    Coordinate[] allMoves;
    int numMoves;
    /// <summary>
    /// Latch that lets Update broadcast only once each time ng.time falls to near zero.
    /// </summary>
    bool movesUpdated = false;

    public string pin;

    [SyncVar] public int playerAvatar;
    [SyncVar] public string playerName;
    [SyncVar] public bool serverPlayer;
    [SyncVar] public bool joinedRound;

    int width = 5;
    int height = 5;

	// Use this for initialization
	void Start () {
        allMoves = new Coordinate[50];
        if (isLocalPlayer && isServer) {
            serverPlayer = true;
        }
        if (isLocalPlayer) {
            if (PlayerPrefs.GetString("name") != string.Empty) {
                playerName = PlayerPrefs.GetString("name");
            } else {
                // The int overload of Random.Range excludes its upper bound, so the suffix runs
                // from 101 to 997.
                playerName = "Player" + Random.Range(101, 998).ToString();     
            }
            // SyncVars only spread from the server, so the name and pin also go through a command.
            CallCmdChangeName(playerName, PlayerPrefs.GetString("pin"));
            playerAvatar = PlayerPrefs.GetInt("Avatar");
            CallCmdChangeAvatar(playerAvatar);
        }

        gameObject.name = playerName;
        board = new Card[width, height];
        baseAwards = new int[11] { 0, 5, 10, 50, 100, 300, 400, 600, 900, 1000, 1200 };
        playerDeck = new Deck();

        //Game Globals Creation
        if (isServer && ng == null) {
            if (nggo == null) {
                nggo = GameObject.Find("Deck");
            }
            if (nggo != null) {
                ng = nggo.GetComponent<NetworkGlobals>();
                Debug.Log(ng);
                SetDeck();
            }
        }
        if (isLocalPlayer) {
            GameObject.Find("Board").GetComponent<Board>().player = this;
            // Only runs while ng is still unset; the Board is built from ng.deck and the server is
            // asked to resend the deck.
            if (ng == null) {
                if (nggo == null) {
                    nggo = GameObject.Find("Deck");
                }
                if (nggo != null) {
                    ng = nggo.GetComponent<NetworkGlobals>();
                    ng.player = this;
                    Debug.Log(ng);
                    GameObject.Find("Board").GetComponent<Board>().SetUp(ng.deck, false);
                    CallCmdGiveDeck();
                }
            }
            if (ng != null) {
                ng.player = this;
            }
        }
    }

    [Command]
    public void CmdJoinStatus(bool status) {
        joinedRound = status;
    }

    [Command]
    public void CmdChangeName(string newName, string newPin) {
        playerName = newName;
        pin = newPin;
        gameObject.name = playerName;
    }

    [Command]
    public void CmdChangeAvatar(int newAvatar) {
        playerAvatar = newAvatar;
    }

    [Command]
    public void CmdGiveDeck() {
        ng.CallRpcUpdateDeck(ng.deck);
    }

    [Command]
    public void CmdSetDeck() {
        SetDeck();
    }

    // Update is called once per frame
    void Update () {
		if(isServer) {
            // Fires when ng.time is 0.01 or less; the latch clears only once ng.time goes above
            // 20, so a time of 5 neither resends nor re-arms.
            if (ng.time <= 0.01f && !movesUpdated) {
                CallRpcPlayerMoves(allMoves, numMoves, ng.deck.identifier);
                CallRpcPlayerPoints(points);
                movesUpdated = true;
            }
            if (movesUpdated && ng.time > 20) {
                movesUpdated = false;
            }
        }
	}

    public void SetDeck() {
        if (Board.isTutorial == true) {
            return;
        }
        if (!isServer) {
            Debug.Log("not a server mate");
            return;
        }
        numMoves = 0;
        points = 0;
        CallRpcPlayerPoints(points);
        Debug.Log(playerName + " has a new deck:, " + ng.deck.cards[0].CardName());
        if (playerDeck == null) {
            playerDeck = new Deck();
        }
        int i = 0;
        // Copies card references by index, so playerDeck.cards must be at least as long as the
        // shared deck's array.
        foreach (Card card in ng.deck.cards) {
            playerDeck.cards[i] = ng.deck.cards[i];
            i++;
        }
        playerDeck.ResetDeck();
        // Deals 25 cards with x outer and y inner; RpcPlayerMoves needs this exact order to
        // rebuild the same board.
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                board[x, y] = playerDeck.NextCard();
            }
        }
    }

    [Command]
    public void CmdMyMove(Coordinate[] selection) {
        if (Board.isTutorial == true) {
            return;
        }
        Debug.Log("Server received a move");
        if (!IsValidSelection(selection)) {
            return;
        }
        List<Card> selectedCards = new List<Card>();
        int i = 0;
        foreach (Coordinate c in selection) {
            Debug.Log(board[c.x, c.y].CardName());
            selectedCards.Add(board[c.x, c.y]);
            // Move n fills slots n*5 to n*5+4; for example, the third move (numMoves 2) fills
            // slots 10 to 14.
            allMoves[numMoves * 5 + i] = c;
            i++;
        }
        Hands hand = HandEvaluator.EvaluateHand(selectedCards);
        // The evaluated hand's integer value indexes baseAwards, and the new total goes to clients
        // at once.
        points += baseAwards[(int)hand];
        CallRpcPlayerPoints(points);
        numMoves++;

        // Refills the cells in selection order, which is the same order RpcPlayerMoves uses when
        // replaying.
        for (int j = 0; j <= 4; j++) {
            board[selection[j].x, selection[j].y] = playerDeck.NextCard();
        }

    }

    bool IsValidSelection(Coordinate[] selection) {
        // Rejects null, any count other than five, and overflow: with 50 slots, numMoves 9 passes
        // (50) but 10 fails (55).
        if (selection == null || selection.Length != 5 || allMoves == null || (numMoves + 1) * 5 > allMoves.Length) {
            return false;
        }
        // Each cell must be on the board and differ from every earlier one, so all five cells are
        // distinct.
        for (int a = 0; a < selection.Length; a++) {
            if (selection[a].x < 0 || selection[a].x >= width || selection[a].y < 0 || selection[a].y >= height) {
                return false;
            }
            for (int b = 0; b < a; b++) {
                if (selection[a].x == selection[b].x && selection[a].y == selection[b].y) {
                    return false;
                }
            }
        }
        return true;
    }

    [ClientRpc]
    public void RpcPlayerPoints(int p) {
        Debug.Log(playerName + " now has points: " + p);
        points = p;
    }
    [ClientRpc]
    public void RpcPlayerMoves(Coordinate[] myMoves, int numMoves, string deckString) {
        allMoves = myMoves;
        this.numMoves = numMoves;
        Debug.Log(playerName +  " moves : ");
        Deck movesDeck = new Deck(deckString);
        movesDeck.ResetDeck();
        Card[,] tempBoard = new Card[width, height];
        for (int i = 0; i < width; i++) {
            for(int j = 0; j < height; j++) {
                tempBoard[i, j] = movesDeck.NextCard();
            }
        }
        for(int i = 0; i < numMoves; i++) {
            string s = string.Empty;
            for(int j = 0; j <= 4; j++) {
                s += tempBoard[myMoves[i * 5 + j].x, myMoves[i * 5 + j].y].CardName() + ", ";
            }
            Debug.Log(s);
            for (int j = 0; j <= 4; j++) {
                tempBoard[myMoves[i * 5 + j].x, myMoves[i * 5 + j].y] = movesDeck.NextCard();
            }
        }

    }

    // The engine's build step that routes commands and RPCs is not here; these hand them on.
    public void CallCmdJoinStatus(bool status) { SendCommand(nameof(CmdJoinStatus), status); }
    public void CallCmdChangeName(string newName, string newPin) { SendCommand(nameof(CmdChangeName), newName, newPin); }
    public void CallCmdChangeAvatar(int newAvatar) { SendCommand(nameof(CmdChangeAvatar), newAvatar); }
    public void CallCmdGiveDeck() { SendCommand(nameof(CmdGiveDeck)); }
    public void CallCmdSetDeck() { SendCommand(nameof(CmdSetDeck)); }
    public void CallCmdMyMove(Coordinate[] selection) { SendCommand(nameof(CmdMyMove), selection); }
    public void CallRpcPlayerPoints(int p) { SendRpc(nameof(RpcPlayerPoints), p); }
    public void CallRpcPlayerMoves(Coordinate[] myMoves, int numMoves, string deckString) { SendRpc(nameof(RpcPlayerMoves), myMoves, numMoves, deckString); }
}

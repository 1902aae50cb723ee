using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Server-side round clock and shared deck, synced to every client.
/// </summary>
public class NetworkGlobals : NetworkBehaviour
{
    /// <summary>
    /// Both times are in seconds: an 11 second scoring pause and a 21 second round.
    /// </summary>
    public int scoreTime = 11;
    public int matchTime = 21;

    public Player player;

    /// <summary>
    /// Only the server changes these; clients read the synced values.
    /// </summary>
    [SyncVar]
    public float time;
    [SyncVar]
    public float scoreTimer;

    public Deck deck;

    // Use this for initialization

    void Start()
    {
		if (Board.isTutorial) {
			return;
		}
        transform.name = "Deck";
        GameObject boardObject = GameObject.Find("Board");
        Board board = boardObject.GetComponent<Board>();
        board.ng = this;
        if (isServer)
        {
            NewDeck();
        }
    }

    public void NewDeck()
    {
        if (isServer)
        {

            deck = new Deck(true);

            Debug.Log("NEWDECK");
            if (player != null)
            {
                player.SetDeck();
            }
            CallRpcUpdateDeck(deck);
        }
    }
    public void CallRpcUpdateDeck(Deck d) { SendRpc(nameof(RpcUpdateDeck), d); }
    [ClientRpc]
    public void RpcUpdateDeck(Deck d)
    {
        // Skips a deck the client already holds, matched by identifier, so the same deck is not
        // applied twice. One that comes before the local player is set is skipped too: that player
        // asks for the deck (CmdGiveDeck) when it starts.
        if (player == null || deck != null && d.identifier == deck.identifier)
        {
            return;
        }
        Debug.Log("UPDATE DECK");
        deck = d;
        player.CallCmdSetDeck();
    }


    // Update is called once per frame
    void Update()
    {
        if (Board.isTutorial)
				return;
        if (!isServer)
        {
            return;
        }
		if (time >= 0)
        {
			time = time - Time.deltaTime;
            // When the round ends, the round clock holds at zero and the scoring pause begins.
            if (time < 0 && scoreTimer != scoreTime)
            {
                this.time = 0;
                this.scoreTimer = scoreTime;
            }
        }
        else if (scoreTimer > 0)
        {
            this.scoreTimer = scoreTimer - Time.deltaTime;
        }
        else
        {
            // After the pause ends, a new round starts with a new shuffled deck.
            this.time = matchTime;
            NewDeck();
        }
    }
}

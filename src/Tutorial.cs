/*
 * Runs an interactive tutorial that walks through each poker hand on prepared boards. Start fills
 * the messages, deals a fixed opening deck and shows message 0. Each hand the player selects
 * reaches SelectedHand, which compares it with the expected hand for the current step; it then
 * either advances or re-deals the board and explains the mistake. HideWindow, called when the
 * message window closes, drives the later steps and the return to the main menu. The step field
 * indexes both tutorialMessages and handsArray.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour {

    public string[] tutorialMessages;

    /// <summary>
    /// Expected hand for each step, indexed by step; entry 0 is never compared, since step 0
    /// accepts any selection.
    /// </summary>
    private Hands[] handsArray;
    public Text tutorialText;
    public GameObject tutorialWindow;

    /// <summary>
    /// Current tutorial step; it starts at -1 so that the first NextStep shows message 0.
    /// </summary>
    int step;

    public Board board;

    public GameObject handCursor;

    public void SelectedHand(Hands h)
    {
        Debug.Log("selected");
        // Step 0 only asks for any five cards, so any hand advances and the pointing cursor is
        // hidden.
        if (step == 0)
        {
            handCursor.SetActive(false);
            NextStep();
        }
        else if (h == handsArray[step])
        {
            // A correct hand deals the board for the next step before its message appears. A wrong
            // one re-deals the same step's board, so the player retries with identical cards.
            ResetDeck(step+1);
            NextStep();
        }
        else
        {
            ResetDeck(step);
            RepeatStep(h);
        }
    }
    /// <summary>
    /// The parameter shadows the step field. Every call first deals the common board, and steps 6
    /// to 9 then replace it with their own deck. After dealing, the next five cards of the deck are
    /// shown above the board.
    /// </summary>
    public void ResetDeck(int step = 0)
    {
        board.SetUp(new Deck("H7H5S5C10S6H13H6D11H3S8S10H2C7D3C11S11D4C3D13D10C8H12H10D12D1H8H9S3C6S9H4S13C13S7D7D8S1D5C4C1S12D9C2C9S4D2H1H11D6C5C12S2"));
        if (step == 6)
        {
            board.SetUp(new Deck("H7H5S5C5S6D4H6D11H3S8S10H2C7D3C11S11D13C3H13D10C8H12H10D12C10H8H9S3C6S9H4S13C13S7D7D8S1D5C4C1S12D9C2C9S4D2H1H11D6D1C12S2"));
        }
        if (step == 7)
        {
            board.SetUp(new Deck("H7H5S5C10S6H13H6D11H8S8S10H2C7D8C11S11D4C8D13C12C3H12S12D12D1H3H9S3C6S9H4S13C13S7D7D3S1D5C4C1H10D9C2C9S4D2H1H11D6C5D10S2"));
        }
        if (step == 8)
        {
            board.SetUp(new Deck("D4C3S5C10S6H13H6D11H2S8S10H3C7D3C11S11H7H5H4D10C8H12H10D12D1H8H9S3C6S9D13S13C13S7D7D8S1D5C4C1S12D9C2C9S4D2H1H11D6C5C12S2"));
        }
        if(step == 9)
        {
            board.SetUp(new Deck("D4C3S5C10S6H13H6C11H2S8S10H3C7D3D11S11H7H5D13D10C8H12H10D12D1H8H9S3C6S9H4S13C13S7D7D8S1D5C4C1S12D9C2C9S4D2H1H11D6C5C12S2"));
        }
        board.nextCards.DisplayNext(board.deck.ShowNextCards(5));
    }
    public void RepeatStep(Hands h)
    {
        tutorialText.text = "Hmm that's not it.\n\nYou've selected "+HandEvaluator.HandName(h)+", but you were supposed to select "+HandEvaluator.HandName(handsArray[step])+".\n\nPlease try again!";
        tutorialWindow.SetActive(true);
    }
    public void NextStep()
    {
        step+= 1;
        // Past the last message the step still advances, but nothing is shown.
        if (step < tutorialMessages.Length)
        {
            Debug.Log(tutorialMessages[step]);
            tutorialText.text = tutorialMessages[step];
            tutorialWindow.SetActive(true);
        }
    }

    public void HideWindow()
    {
        tutorialWindow.SetActive(false);
        // Closing message 0 starts the cursor animation pointing at the board. Closing the final
        // message (step 13) ends tutorial mode and loads the main menu. Closing messages 10 to 12
        // calls NextStep, which chains messages 10 to 13 without a selection. Closing a message
        // for steps 1 to 9 just waits for a hand.
        if(step == 0)
        {
            GetComponent<Animator>().enabled = true;
            handCursor.SetActive(true);
        }
        else
        if (step >= tutorialMessages.Length-1)
        {
            Board.isTutorial = false;
            SceneManager.LoadScene("MainMenu");
        }
        else
        if(step>=10)
        {
            NextStep();
        }
    }
    void Start () {
        handsArray = new Hands[] {Hands.High_Card, Hands.One_Pair, Hands.Two_Pair, Hands.Three_of_a_kind, Hands.Straight, Hands.Flush, Hands.Full_house, Hands.Four_of_a_kind, Hands.Straight_Flush, Hands.Royal_Flush };

        // Outside tutorial mode the component hides its window and removes itself.
        if (!Board.isTutorial)
        {
            tutorialWindow.SetActive(false);
            Destroy(this);
        }
        else { 
        // These messages replace any assigned in the inspector; message n describes the hand
        // expected at step n.
        tutorialMessages = new string[14];
        tutorialMessages[0] = "Make points by selecting 5 card hands on a 5x5 board.\n\nYou can select any 5 cards on the board as long as they are orthogonally adjecent \n(up - down - left - right).\n\nSelect 5 cards on the board.";
        tutorialMessages[1] = "Great! You’ve made your first 5 card HAND.\n\nDifferent hands will award you different amount of points.\n\nPair is a hand that contains two cards of the same rank.\nTry selecting a Pair now.";
        tutorialMessages[2] = "Nice! \nYou’re getting the hang of this.\n\nWhat’s better than one Pair?\n\nTwo Pairs!\n\nTry selecting 5 cards to make a Two Pair hand.";
        tutorialMessages[3] = "Cool! \nNow things get interesting.\n\nThree of a kind is a hand containing three cards of the same rank.\n\nTry selecting 5 cards to make a Three of a kind hand.";
        tutorialMessages[4] = "Awesome! \nYou’ll be a master in no time.\nStraight hand contains five cards in a sequence.\n\nSelect 5 cards on the board to make a Straight hand.\n\n(Bonus tip: Ace can be a start or an end of a Straight ie.A, 2, 3, 4, 5 or 10, J, Q, K, A)";
        tutorialMessages[5] = "That’s it!\n\nNow select any five cards of the same suit to make a Flush hand.";
        tutorialMessages[6] = "Great! \n\nIf your 5 cards hand contains both a Pair and a Three of a kind that’s called a Full house.\n\nFind a Full house on this board.";
        tutorialMessages[7] = "Perfect!\n\nFour of a kind hand has 4 cards of the same rank.\n\nFind a Four of a kind hand.";
        tutorialMessages[8] = "You got it!\n\nWhen you combine Straight (5 cards in a row) with a Flush (5 cards of the same suit) you get Straight Flush and a lot of points… so go find a Straight Flush now.";
        tutorialMessages[9] = "Amazing!\n\nAnd at last, the most powerful hand - A Royal flush.\n\nAce, King, Queen, Jack and 10, all of the same suit.\n\nFind a Royal Flush on the board.";
        tutorialMessages[10] = "Congradulations! \nYou now know how to play this game.\n\nYou can check a hand reference anytime by pressing the i button in the lower left corner.";
        tutorialMessages[11] = "Cards above the 5x5 board show the next five cards. \n\nYou can use this to carefully place cards that are coming up next and create opportunities for more points.";
        tutorialMessages[12] = "In an online match, everyone is playing with the same starting Deck of 52 cards.\n\nThe round lasts 90 seconds.\nTime left is displayed in the top left corner. \n\nYour points are in the top right corner.";
        tutorialMessages[13] = "Thank you for finishing the Tutorial. \n\nPlay an online match to practice what you’ve learned.\n\nHave fun!";
            step = -1;
            board.SetUp(new Deck("H6C5S5C10D1H13H7D11H3D10S10D13C7D3C11S11D4C3H2S8C8H12H10D12S6H8H9S3C6S9H4S13C13S7D7D8S1D5C4C1S12D9C2C9S4D2H1H11D6H5C12S2"));
            board.nextCards.DisplayNext(board.deck.ShowNextCards(5));
            NextStep();
        }
    }
	// Update is called once per frame
	void Update () {
		
	}
}

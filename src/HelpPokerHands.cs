/*
 * Pages through ten example poker hands, showing five card images, a title and a description for
 * each. Start finds its widgets by child index: 0–4 are the cards, 5 the title, 6 the description,
 * 7 and 8 the previous and next buttons. It also loads a sprite for each of the 52 cards of a Deck
 * built with false, plus a card back, and builds the pages from fixed deck positions. NextPage and
 * PrevPage move one page and call UpdatePage, which redraws the page and shows or hides the
 * buttons at the ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpPokerHands : MonoBehaviour
{
    private Image[] cards;
    private Text title;
    private Text description;

    private Deck deck;
    private Sprite[] cardSprites;
    private int currentPage;


    private Button prev;
    private Button next;
    private HelpPage[] pages;

    void Start()
    {
        cards = new Image[5];
        // Ten pages, one per hand rank, weakest first.
        pages = new HelpPage[10];

        for (int i = 0; i < 5; i++)
        {
            cards[i] = transform.GetChild(i).GetComponent<Image>();
        }
        title = transform.GetChild(5).GetComponent<Text>();
        description = transform.GetChild(6).GetComponent<Text>();

        prev = transform.GetChild(7).GetComponent<Button>();
        next = transform.GetChild(8).GetComponent<Button>();

        currentPage = 0;

        deck = new Deck(false);
        // Slots 0 to 51 follow the deck's order; slot 52 holds the card back.
        cardSprites = new Sprite[53];
        for(int i = 0; i < 52; i++)
        {
            // The path is the folder plus the suit's enum name and the value, so the sprite files
            // must be named that way.
            cardSprites[i] = Resources.Load<Sprite>("Cards 1/" + deck.cards[i].suit +" " + deck.cards[i].value);
        }
        cardSprites[52] = Resources.Load<Sprite>("Cards/Back Blue 1");

        // Pages pick cards by position in the deck, so they show the intended hands only while the
        // deck keeps that order.
        pages[0] = new HelpPage("#10 High Card", 
            "#10 - High Card - No matching cards, not in consecutive order and at least two different suits.\n(5 points)",
            deck.cards[6], deck.cards[18], deck.cards[22], deck.cards[28], deck.cards[50]);

        pages[1] = new HelpPage("#9 - One Pair", 
            "#9 - One Pair - One pairing of the same card with three other non-matching cards.\n(10 points)", 
            deck.cards[10], deck.cards[17], deck.cards[20], deck.cards[33], deck.cards[0]);

        pages[2] = new HelpPage("#8 - Two Pair", 
            "#8 - Two Pair - Two different pairings of the same card in one hand.\n(50 points)", 
            deck.cards[30], deck.cards[17], deck.cards[26], deck.cards[11], deck.cards[50]);

        pages[3] = new HelpPage("#7 - Three of a Kind", 
            "#7 - Three of a Kind - Sometimes called Trips or a Set. Three of one card and two non-paired cards.\n(100 points)", 
            deck.cards[30], deck.cards[1], deck.cards[27], deck.cards[11], deck.cards[40]);

        pages[4] = new HelpPage("#6 - Straight", 
            "#6 - Straight - Five cards in numerical order, but not of the same suit.\n(300 points)", 
            deck.cards[30], deck.cards[2], deck.cards[29], deck.cards[13], deck.cards[40]);

        pages[5] = new HelpPage("#5 - Flush",
            "#5 - Flush - Five cards, all in one suit, but not in numerical order.\n(400 points)", 
            deck.cards[41], deck.cards[44], deck.cards[47], deck.cards[50], deck.cards[45]);

        pages[6] = new HelpPage("#4 - Full House", 
            "#4 - Full House - Also called a Full Boat. A pair plus three of a kind in the same hand.\n(600 points)", 
            deck.cards[2], deck.cards[36], deck.cards[28], deck.cards[10], deck.cards[41]);

        pages[7] = new HelpPage("#3 - Four of a Kind", 
            "#3 - Four of a Kind - The same card in each of the four suits.\n(900 points)", 
            deck.cards[29], deck.cards[32], deck.cards[6], deck.cards[19], deck.cards[45]);

        pages[8] = new HelpPage("#2 - Straight Flush", 
            "#2 - Straight Flush - Five cards in a row, all in the same suit.\n(1000 points)", 
            deck.cards[29], deck.cards[32], deck.cards[30], deck.cards[31], deck.cards[33]);

        pages[9] = new HelpPage("#1 - Royal Flush", 
            "#1 - Royal Flush - Best possible hand in poker. Ten, Jack, Queen, King, Ace all in the same suit.\n(1200 points)", 
            deck.cards[49], deck.cards[48], deck.cards[39], deck.cards[51], deck.cards[50]);
        UpdatePage();
    }

    private void UpdatePage()
    {
        // Buttons are toggled only when stepping onto an edge page or the page beside it, so moves
        // must be one page at a time. Hiding the button at each end is what keeps currentPage
        // within 0 to 9.
        if (currentPage == 0)
            prev.gameObject.SetActive(false);
        else if (currentPage == 1)
            prev.gameObject.SetActive(true);

        HelpPage h = pages[currentPage];

        if (currentPage == pages.Length - 1)
            next.gameObject.SetActive(false);
        else if (currentPage == pages.Length - 2)
            next.gameObject.SetActive(true);

        for (int i = 0; i < 5; i++)
        {
            Card c = h.cards[i];
            // Turns suit and value back into a sprite slot: suit 2, value 5 gives (2-1)*13 + 5-1 =
            // 17. This matches the loading loop only if the deck lists cards suit by suit from 1,
            // with values 1 to 13.
            cards[i].sprite = cardSprites[((int)c.suit - 1) * 13 + c.value - 1];
        }

        title.text = h.title;
        description.text = h.description;
    }

    public void NextPage()
    {
        currentPage++;
        UpdatePage();
    }

    public void PrevPage()
    {
        currentPage--;
        UpdatePage();
    }
}


/// <summary>
/// Holder for one help page: its title, description and five cards in display order.
/// </summary>
public class HelpPage
{
    public Card[] cards;
    public string title;
    public string description;
    public HelpPage(string title, string description, Card c1, Card c2, Card c3, Card c4, Card c5)
    {
        this.title = title;
        this.description = description;
        cards = new Card[5];
        cards[0] = c1;
        cards[1] = c2;
        cards[2] = c3;
        cards[3] = c4;
        cards[4] = c5;
    }

}

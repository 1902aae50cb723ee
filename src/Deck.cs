/*
 * A 52-card deck with a read cursor: NextCard deals forward from it, and ShowNextCards peeks ahead
 * without moving it. The deck is built in suit order, optionally shuffled, or rebuilt from an
 * identifier string made of a suit letter plus value for each card. Shuffle writes that string,
 * which Board compares to tell tables apart.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;

public class Deck
{
    public Card[] cards;
    int currentIndex;
    public string identifier;

    public Deck() : this(true) { }
    

    public Deck(string identifier)
    {
        cards = new Card[52];
        currentIndex = 0;

        // Splits before every capital letter except the first, so "D10C3H12" becomes "D10", "C3",
        // "H12"; any letter other than D, C or H is read as Spades.
        string[] subStrings = Regex.Split(identifier, "(?<!^)(?=[A-Z])");
        int counter = 0;
        foreach (string s in subStrings)
        {
            Card c = new Card();
            string suitStr = s.Substring(0, 1);
            string valueStr = s.Substring(1);
            if (suitStr == "D")
            {
                c.suit = Suit.Diamond;
            }
            else if (suitStr == "C")
            {
                c.suit = Suit.Clubs;
            }
            else if (suitStr == "H")
            {
                c.suit = Suit.Hearts;
            }
            else
            {
                c.suit = Suit.Spades;
            }

            c.value = int.Parse(valueStr);
            cards[counter] = c;
            counter++;
        }
    
    
    }


    public Deck(bool shuffle)
    {
        cards = new Card[52];
        currentIndex = 0;
        for (int i=0; i<4; i++)
        {
            for (int j=0; j<13; j++)
            {
                // Index 0 is suit 1 value 1, and index 51 is suit 4 value 13.
                cards[i*13+j] = new Card(i + 1, j + 1);
            }
        }
        if (shuffle)
        {
            Shuffle();
        }
    }

    public void ResetDeck()
    {
        currentIndex = 0;
    }

    public void Shuffle()
    {

        // Each slot n swaps with a random slot from n onward, so earlier slots are final once
        // passed.
        for (int n = 0; n < 52; n++)
        {
            
            Card temp = cards[n];
            // The upper bound of Random.Range for ints is exclusive, so n to 51.
            int r = Random.Range(n, 52);
            cards[n] = cards[r];
            cards[r] = temp;


        }
        identifier = string.Empty;
        for (int i=0; i < 52; i++)
        {
            // Hearts 12 gives "H12", the form the string constructor reads back.
            identifier += cards[i].suit.ToString().Substring(0, 1) + cards[i].value;
        }
        Debug.Log(identifier);
        ResetDeck();
    }

    public Card NextCard()
    {
        // Returns null past the last card instead of wrapping.
        if (currentIndex >= cards.Length)
        {
            return null;
        }
        return cards[currentIndex++];
    }

    public int CardsRemaining()
    {
        return cards.Length - currentIndex - 1;
    }

    public List<Card> ShowNextCards(int num)
    {
        // When the request would reach the end, num is replaced by CardsRemaining().
        if (currentIndex + num >= cards.Length)
        {
            num = CardsRemaining();
        }
        List<Card> retCards = new List<Card>();
        for (int i=0; i <= num; i++)
        {
            retCards.Add(cards[currentIndex+i]);
        }
        return retCards;
    }

    
}

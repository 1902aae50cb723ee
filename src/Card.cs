/*
 * Holds one card's value and suit; CardName joins the suit name and value.
 */
using UnityEngine;

public class Card
{
    public int value;
    public Suit suit;

    public Card()
    {

    }

    public Card(int s, int value)
    {
        this.value = value;
        suit = (Suit)s;
    }

    public string CardName()
    {
        return suit + " " + value;
    }

    
}

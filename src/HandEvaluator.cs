/*
 * Classifies a five-card hand into a Hands value and maps each value to a display name.
 * EvaluateHand stores the list in the static selectedCards field and counts the distinct card
 * values. Pairs, three of a kind, full houses and four of a kind follow from that count alone.
 * Only when the count is 5 or more does it call isFlush and isStraight, which read the same field.
 * isStraight sorts that list in place, so the caller's hand comes back ordered by value.
 */
using System.Collections.Generic;
using UnityEngine;

public class HandEvaluator
{
    /// <summary>
    /// Set by EvaluateHand; isFlush and isStraight read whichever hand was stored last.
    /// </summary>
    static List<Card> selectedCards;

    public static Hands EvaluateHand(List<Card> hand)
    {
        selectedCards = hand;
        int i;
        int numUniques = 0;
        bool found4 = false;
        bool found3 = false;
        bool flush;
        bool straight;
        // One counter per card value, value 1 at index 0 and 13 at index 12; only the first five
        // cards are counted.
        int[] counters = new int[13];

        for (i = 0; i < 13; i++)
            counters[i] = 0;
        for (i = 0; i < 5; i++)
            counters[selectedCards[i].value - 1]++;

        for (i = 0; i < 13; i++)
            if (counters[i] > 0)
                numUniques++;
        // Distinct values decide the shape: two means 4+1 or 3+2, three means 3+1+1 or 2+2+1, four
        // means a single pair.
        switch (numUniques)
        {
            case 2:     //4 of a kind or full
                for (i = 0; i < 13; i++)
                    if (counters[i] == 4)
                    {
                        found4 = true;
                        break;
                    }
                if (found4)
                    return Hands.Four_of_a_kind;
                else
                    return Hands.Full_house;
            case 3:     //3 of a kind or 2 pair
                for (i = 0; i < 13; i++)
                    if (counters[i] == 3)
                    {
                        found3 = true;
                        break;
                    }
                if (found3)
                    return Hands.Three_of_a_kind;
                else
                    return Hands.Two_Pair;
            case 4:     //1 pair
                return Hands.One_Pair;
            default:    //flush, straight, straight flush, royal flush of just high card
                flush = isFlush();
                // isStraight sorts the cards by value, and the royal flush test below relies on
                // that: sorted 1,10,11,12,13 puts the ace first and the king last.
                straight = isStraight();
                if(flush && straight)
                {
                    if (selectedCards[0].value == 1 && selectedCards[4].value == 13)
                        return Hands.Royal_Flush;
                    else
                        return Hands.Straight_Flush;
                }
                else if (flush)
                    return Hands.Flush;
                else if (straight)
                    return Hands.Straight;
                else
                    return Hands.High_Card;
        }
    }

    static bool isFlush()
    {
        int i;
        Suit s = selectedCards[0].suit;
        for (i = 1; i < 5; i++)
        {
            if (selectedCards[i].suit != s)
                return false;
        }
        return true;
    }

    static bool isStraight()
    {
        selectedCards.Sort((x, y) => x.value.CompareTo(y.value));
        // Five distinct sorted values form a run when the highest equals the lowest plus four,
        // e.g. 4 to 8. The next branch covers ace-high: for 1,10,11,12,13 the second card 10 plus
        // 3 equals 13.
        if (selectedCards[0].value + 4 == selectedCards[4].value)
            return true;
        else if(selectedCards[0].value == 1 && selectedCards[4].value == 13 && selectedCards[1].value + 3 == selectedCards[4].value)     //Ace is escape!
            return true;
        else
            return false;
    }

    public static string HandName(Hands h)
    {
        switch (h)
        {
            case Hands.Flush:
                return "Flush";
            case Hands.Four_of_a_kind:
                return "Four of a Kind";
            case Hands.Full_house:
                return "Full House";
            case Hands.High_Card:
                return "High Card";
            case Hands.One_Pair:
                return "Pair";
            case Hands.Royal_Flush:
                return "Royal Flush";
            case Hands.Straight:
                return "Straight";
            case Hands.Straight_Flush:
                return "Straight Flush";
            case Hands.Three_of_a_kind:
                return "Three of a Kind";
            case Hands.Two_Pair:
                return "Two Pair";
            default:
                return string.Empty;
        }
    }
}

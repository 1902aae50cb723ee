/*
 * Checks the game rules without a scene: hand ranking, rebuilding a deck from its identifier,
 * drawing a deck to its end, and the generated network code reading back what it wrote. The
 * assembly attribute turns off parallel test runs, because Host and the engine keep static state
 * that tests run one at a time depend on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RulesTests
{
    static List<Card> Hand(string cards)
    {
        // Counts one uppercase suit letter per card, so "H2C5S9D11H13" yields five cards, taken
        // from the front of a deck built from that string.
        return new Deck(cards).cards.Take(cards.Count(char.IsUpper)).ToList();
    }

    /// <summary>
    /// The ace is written as 1 and counts both low (1 to 5) and high (10 to ace), but a run that
    /// wraps from king to 2 ranks as high card.
    /// </summary>
    [Theory]
    [InlineData("H2C5S9D11H13", Hands.High_Card)]
    [InlineData("H2C2S9D11H13", Hands.One_Pair)]
    [InlineData("H2C2S9D9H13", Hands.Two_Pair)]
    [InlineData("H2C2S2D9H13", Hands.Three_of_a_kind)]
    [InlineData("H2C2S2D9H9", Hands.Full_house)]
    [InlineData("H2C2S2D2H9", Hands.Four_of_a_kind)]
    [InlineData("H2H5H9H11H13", Hands.Flush)]
    [InlineData("H5C6S7D8H9", Hands.Straight)]
    [InlineData("H1C2S3D4H5", Hands.Straight)]
    [InlineData("H10C11S12D13H1", Hands.Straight)]
    [InlineData("S9S10S11S12S13", Hands.Straight_Flush)]
    [InlineData("S10S11S12S13S1", Hands.Royal_Flush)]
    [InlineData("H11C12S13D1H2", Hands.High_Card)]
    public void EvaluatesEveryRank(string cards, Hands expected)
    {
        Assert.Equal(expected, HandEvaluator.EvaluateHand(Hand(cards)));
    }

    [Fact]
    public void DeckIdentifierRebuildsTheSameCards()
    {
        Deck shuffled = new Deck(true);
        Deck rebuilt = new Deck(shuffled.identifier);
        Assert.Equal(shuffled.cards.Select(c => c.CardName()), rebuilt.cards.Select(c => c.CardName()));
        // A shuffled deck still holds 52 distinct cards.
        Assert.Equal(52, shuffled.cards.Select(c => c.CardName()).Distinct().Count());

        // Shuffled again, the identifier names the new order alone.
        shuffled.Shuffle();
        Assert.Equal(shuffled.cards.Select(c => c.CardName()), new Deck(shuffled.identifier).cards.Select(c => c.CardName()));
        // The last card of the ordered deck can stay last.
        Assert.Contains(Enumerable.Range(0, 1000), i => new Deck(true).cards[51].CardName() == "Spades 13");
    }

    [Fact]
    public void DeckEndsWithNullAndShowsOnlyWhatIsLeft()
    {
        // An unshuffled deck ends with Spades 11, 12 and 13. After 49 draws only three cards
        // remain, so asking for five shows three without drawing any of them.
        Deck deck = new Deck(false);
        for (int i = 0; i < 49; i++)
        {
            deck.NextCard();
        }
        Assert.Equal(new[] { "Spades 11", "Spades 12", "Spades 13" }, deck.ShowNextCards(5).Select(c => c.CardName()));
        deck.NextCard();
        deck.NextCard();
        Assert.Equal("Spades 13", deck.NextCard().CardName());
        // Drawing past the last card returns null.
        Assert.Null(deck.NextCard());
    }

    [Fact]
    public void GeneratedNetworkCodeReadsBackWhatItWrote()
    {
        Deck deck = new Deck(true);
        // A negative x checks that negative coordinates survive writing and reading.
        Coordinate[] moves = { new Coordinate { x = 4, y = 0 }, new Coordinate { x = -1, y = 3 } };
        NetworkWriter writer = new NetworkWriter();
        Unity.GeneratedNetworkCode._WriteDeck_None(writer, deck);
        Unity.GeneratedNetworkCode._WriteArrayCoordinate_None(writer, moves);
        // A null array is written as well; it reads back as an empty array, not as null.
        Unity.GeneratedNetworkCode._WriteArrayCoordinate_None(writer, null);
        NetworkReader reader = new NetworkReader(writer.ToArray());
        Deck read = Unity.GeneratedNetworkCode._ReadDeck_None(reader);
        Assert.Equal(deck.identifier, read.identifier);
        Assert.Equal(deck.cards.Select(c => c.CardName()), read.cards.Select(c => c.CardName()));
        Assert.Equal(moves, Unity.GeneratedNetworkCode._ReadArrayCoordinate_None(reader));
        Assert.Empty(Unity.GeneratedNetworkCode._ReadArrayCoordinate_None(reader));
    }
}

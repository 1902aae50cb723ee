/// <summary>
/// Four card suits, numbered 1 (Clubs) through 4 (Spades).
/// </summary>
public enum Suit { Clubs = 1, Diamond = 2, Hearts = 3, Spades = 4 }

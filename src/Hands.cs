/*
 * Poker hand ranks, valued 1 (High_Card) to 10 (Royal_Flush), plus an integer x,y grid coordinate.
 */
using UnityEngine;
using Unity;

public enum Hands { Royal_Flush = 10, Straight_Flush = 9, Four_of_a_kind = 8, Full_house = 7, Flush = 6, Straight = 5, Three_of_a_kind = 4, Two_Pair = 3, One_Pair = 2, High_Card = 1}
public struct Coordinate
{
	public int x, y;
}

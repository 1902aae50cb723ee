/*
 * Shows the upcoming cards as sprites on its child objects and hides its own sprite once fewer
 * than five cards are left. Animate plays the flight of selected cards to their tiles and the
 * refill from the deck, and StopAnim ends all of that at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class NextCards : MonoBehaviour {
    SpriteRenderer sr;
    Sprite defaultSprite;
    Board board;

    public void DisplayNext(List<Card> next)
    {
        Debug.Log(next);
        // Fewer than five upcoming cards hides the stack's sprite; it is restored from the copy
        // taken in Start.
        if (next.Count < 5)
        {
            sr.sprite = null;
        } else if (sr.sprite == null)
        {
            sr.sprite = defaultSprite;
        }
        int iter = 0;
        foreach(Transform child in transform)
        {
            if (iter >= next.Count)
                child.GetComponent<SpriteRenderer>().sprite = null;
            else
            {
                Card card = next[iter];
                // Sprites run 13 per suit starting at suit 1, so suit 2 with value 1 gives index
                // 13.
                child.GetComponent<SpriteRenderer>().sprite = board.cardSprites[((int)card.suit - 1) * 13 + card.value - 1];
            }
            iter++;
        }
    }

    // Use this for initialization
    void Start () {
        // Start must run before DisplayNext or Animate, which use these fields.
        board = GameObject.Find("Board").GetComponent<Board>();
        sr = GetComponent<SpriteRenderer>();
        defaultSprite = sr.sprite;
	}

    internal void Animate(List<BackgroundTile> selectedCards, List<Card> next)
    {
        if (next.Count < 5)
        {
            sr.sprite = null;
        }
        else if (sr.sprite == null)
        {
            sr.sprite = defaultSprite;
        }
        int iter = 0;
        foreach (Transform child in transform)
        {
            Sprite nextSprite;
            if (iter >= next.Count)
                nextSprite = null;
            else
            {
                Card card = next[iter];
                nextSprite = board.cardSprites[((int)card.suit - 1) * 13 + card.value - 1];
            }
            // Stopping and snapping first lets a new animation start from rest, even if the last
            // one was cut short.
            child.GetComponent<NextCardAnim>().StopAllCoroutines();
            child.GetComponent<NextCardAnim>().finishUp();
            // Children leave 0.1 s apart: the third child (iter 2) flies at 0.2 s, its 0.2 s move
            // ends by 0.4 s, and it returns with its new card from 0.42 s.
            child.GetComponent<NextCardAnim>().Animate(selectedCards[iter], 0.1f * iter);
            child.GetComponent<NextCardAnim>().Animate(nextSprite, 0.22f + 0.1f * iter);
            iter++;
        }

    }

    public void StopAnim()
    {
        foreach (Transform child in transform)
        {
            child.GetComponent<NextCardAnim>().StopAllCoroutines();
            child.GetComponent<NextCardAnim>().finishUp();
        }
    }
}

/*
 * Moves one preview card: out from its rest position to a board tile, and back in from the deck
 * base with a new sprite, each after a delay; finishUp snaps it home and reveals the tile's card.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NextCardAnim : MonoBehaviour {

    Vector2 startEndPos;
    Vector2 boardGoalPos;
    Vector2 deckBasePos;

    BackgroundTile backgroundTile;

    void Awake()
    {
        // Rest and deck positions are recorded once on wake, so later moves of the parent are not
        // followed.
        startEndPos = transform.position;
        deckBasePos = transform.parent.position;
    }

    public void Animate(BackgroundTile b, float delay)
    {
        boardGoalPos = b.transform.position;
        this.backgroundTile = b;
        StartCoroutine(MoveToPoint(startEndPos, boardGoalPos, 0.2f, delay));
    }

    public void Animate(Sprite sprite, float delay)
    {
        StartCoroutine(ChangeSpriteDelay(sprite, delay));
        StartCoroutine(MoveToPoint(deckBasePos, startEndPos, 0.2f, delay));
    }

    public void finishUp()
    {
        transform.position = startEndPos;
        if (backgroundTile != null)
            backgroundTile.ShowCard();
        backgroundTile = null;
    }

    IEnumerator ChangeSpriteDelay(Sprite sprite, float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        backgroundTile.ShowCard();
        backgroundTile = null;
        GetComponent<SpriteRenderer>().sprite = sprite;
    }
    /// <summary>
    /// Lerp clamps its fraction at 1, so the last frame lands on the destination; with 0.05 s
    /// frames a 0.2 s move takes 5 frames.
    /// </summary>
    IEnumerator MoveToPoint(Vector2 origin, Vector2 destination, float time, float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        float currentTime = 0f;
        do
        {
            currentTime += Time.deltaTime;
            transform.position = Vector2.Lerp(origin, destination, currentTime / time);
            yield return null;
        }
        while (currentTime <= time);
    }
}

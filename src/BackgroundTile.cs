/*
 * One grid cell: it holds a Card and draws its sprite from the Board's sprite table. It also
 * carries the flags Board uses: selected for the drag path, and mark and safe for the reachability
 * search. Select grows the tile in a coroutine and Deselect shrinks it back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BackgroundTile : MonoBehaviour
{
    public Card card;
    SpriteRenderer sr;
    public bool selected;
    public bool mark;
    public bool safe;
    Board board;
    public int x;
    public int y;

    // Start is called before the first frame update
    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Fetches the SpriteRenderer itself because Board calls this right after Instantiate, before
    /// Start has run.
    /// </summary>
    public void Initialize(Board b,  Card c, int x, int y)
    {
        this.x = x;
        this.y = y;
        board = b;
        sr = GetComponent<SpriteRenderer>();
        SetCard(c);
    }

    public void SetCard(Card c)
    {
        if (c == null)
        {
            sr.sprite = null;
            transform.name = "Blank";
        }
        else
        {
            // The sprite index is (suit-1)*13 + value-1, which matches the order Board loads them
            // in; for example, suit 2 with value 1 gives index 13.
            sr.sprite = board.cardSprites[((int)c.suit-1) * 13 + c.value-1];
            transform.name = c.CardName();
        }
        card = c; 
        
    }

    /// <summary>
    /// The card is kept, so ShowCard can redraw it later.
    /// </summary>
    public void HideCard()
    {
        sr.sprite = null;
    }

    public void ShowCard()
    {
        if (card != null)
        {
            sr.sprite = board.cardSprites[((int)card.suit - 1) * 13 + card.value - 1];
        }
    }

    public void Select()
    {
        sr.color = Color.cyan;
        selected = true;
        StartCoroutine(ScaleOverTime(0.2f, 1.1f));
    }

    /// <summary>
    /// Stopping coroutines first keeps an unfinished grow from fighting the shrink; Select does not
    /// do this.
    /// </summary>
    public void Deselect()
    {
        sr.color = Color.white;
        selected = false;
        StopAllCoroutines();
        StartCoroutine(ScaleOverTime(0.2f, 1.0f));
    }

    /// <summary>
    /// Lerps from the scale at call time. The do-while runs at least one frame, and Lerp clamps t
    /// past 1, so the tile ends on the target scale.
    /// </summary>
    private IEnumerator ScaleOverTime(float time, float scale)
    {
        Vector3 originalScale = transform.localScale;
        Vector3 destinationScale = new Vector3(scale, scale, 1);

        float currentTime = 0.0f;

        do
        {
            currentTime += Time.deltaTime;
            transform.localScale = Vector3.Lerp(originalScale, destinationScale, currentTime / time);
            yield return null;
        } while (currentTime <= time);
    }
}

/*
 * Plays a three-phase flight for one card sprite. The card grows while moving from a start point
 * to the spot it was created at, pauses, then shrinks while moving to a fixed point. Initialize
 * must run once before Animate, because it caches the SpriteRenderer and captures the first
 * target. Animate restarts the three countdowns that Update then uses up in order.
 */
using UnityEngine;

public class AnimatedCard : MonoBehaviour
{
    float targetX1;
    float targetY1;

    float targetX2 = 2;
    float targetY2 = -3.5f;

    public float firstStepDuration = 1;
    public float pauseDuration = 1;
    public float finishDuration = 1;

    SpriteRenderer sr;

    Vector3 startScale;
    Vector3 stepScale;
    Vector3 finishScale;

    Vector2 firstStepPos;
    Vector2 finishPos;

    float firstStepCounter;
    float pause;
    float finishCounter;

    /// <summary>
    /// Reads the transform's position at call time, so it must run before the card is moved
    /// anywhere.
    /// </summary>
    public void Initialize()
    {
        targetX1 = transform.position.x;
        targetY1 = transform.position.y;
        firstStepPos = new Vector2(targetX1, targetY1);
        sr = GetComponent<SpriteRenderer>();

        startScale = new Vector3(1f, 1f, 1f);
        stepScale = new Vector3(1.5f, 1.5f, 1f);
        finishScale = new Vector3(0.7f, 0.7f, 1.0f);

        finishPos = new Vector2(targetX2, targetY2);
    }

    /// <summary>
    /// Resetting all three counters lets a card that already finished be reused for the next hand.
    /// </summary>
    public void Animate(Sprite s, Vector2 startPos)
    {
        sr.sprite = s;
        transform.position = startPos;
        transform.localScale = startScale;
        gameObject.SetActive(true);

        firstStepCounter = firstStepDuration;
        pause = pauseDuration;
        finishCounter = finishDuration;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Each phase lerps from the current value, not the start, by elapsed/duration. With a
        // duration of 1 and 0.1 s frames, the first frame covers 10% of the remaining gap. On the
        // last frame t reaches 1, so the card lands exactly on the target.
        if (firstStepCounter > 0)
        {
            firstStepCounter -= Time.deltaTime;
            transform.position = Vector2.Lerp(transform.position, firstStepPos, (firstStepDuration-firstStepCounter) / firstStepDuration);
            transform.localScale = Vector3.Lerp(transform.localScale, stepScale, (firstStepDuration - firstStepCounter) / firstStepDuration);

        }
        else if (pause > 0)
        {
            pause -= Time.deltaTime;
        }
        else if (finishCounter > 0)
        {
            // Nothing deactivates the card after this phase, so it stays at finishPos.
            finishCounter -= Time.deltaTime;
            transform.position = Vector2.Lerp(transform.position, finishPos, (finishDuration-finishCounter) / finishDuration);
            transform.localScale = Vector3.Lerp(transform.localScale, finishScale, (finishDuration - finishCounter) / finishDuration);
        }
    }
}

/*
 * Decorates the scene with card sprites. Start loads one sprite per card of a new deck, then
 * scatters initialSpawn cards with random position, rotation, scale and face. After that, Update
 * drops one more card at a fixed rate from y 6.5, above the initial spread.
 */
using UnityEngine;

public class Spawner : MonoBehaviour {

    public GameObject objectToSpawn;
    public Vector2 minPos; 
    public Vector2 maxPos;
    public float ratePerSecond;
    public float particleLife;
    float time;
    public int initialSpawn = 15;

    private Deck deck;
    private Sprite[] cardSprites;


    // Use this for initialization
    void Start () {
        deck = new Deck(false);
        cardSprites = new Sprite[52];
        for (int i = 0; i<52; i++)
        {
            // The path joins the suit's enum name and the card's number, so deck.cards must hold
            // at least 52 cards.
            cardSprites[i] = Resources.Load<Sprite>("Cards 1/"+deck.cards[i].suit+" "+ deck.cards[i].value);
        }
        for (int i = 0; i < initialSpawn; i++)
        {
            Vector3 pos = new Vector3(Random.Range(-2.5f, 2.5f), Random.Range(-3.0f, 6f), 0);
            GameObject temp = Instantiate(objectToSpawn, pos, Quaternion.identity);
            temp.transform.Rotate(0, 0, Random.Range(-90f, 90f));
            temp.GetComponent<SpriteRenderer>().sprite = cardSprites[Random.Range(0,52)];
            float scale = Random.Range(1.0f, 2.3f);
            temp.transform.localScale = new Vector3(scale, scale, scale);
        }
        // The interval is the reciprocal of the rate, so 4 per second gives 0.25 seconds; a rate
        // of 0 gives an infinite interval, so nothing spawns later.
        time = 1 / ratePerSecond;
    }

    // Update is called once per frame
    void Update () {
        time -= Time.deltaTime;
        if (time<=0)
        {
            time = 1/ratePerSecond;
            Vector3 pos = new Vector3(Random.Range(-2.5f, 2.5f), 6.5f, 0);
            GameObject temp = Instantiate(objectToSpawn, pos, Quaternion.identity);
            temp.transform.Rotate(0, 0, Random.Range(-90f, 90f));
            temp.GetComponent<SpriteRenderer>().sprite = cardSprites[Random.Range(0, 52)];
            float scale = Random.Range(1.0f, 2.3f);
            temp.transform.localScale = new Vector3(scale, scale, scale);
        }
	}
}

/*
 * Panel shown to a player who connects mid-game: it shows the time left in the round or the
 * countdown to the next one. Closing it by any route reports the player as joined through
 * OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

public class FirstJoin : MonoBehaviour
{
    public NetworkGlobals ng;
    public Text firstJoinLabel;
    public Button firstJoinBtn;

    private void Awake()
    {
        // With 45 seconds or more on ng.time the panel is not needed and hides immediately.
        if(ng.time >= 45f)
        {
            //player hasn't joined during voting / pre round
            Debug.Log("I connected and the time was above 45s");
            gameObject.SetActive(false);
        }
        else if(ng.time < 45f && ng.time > 0)
        {
            //player joined during a round
            Debug.Log("I connected and the time was below 45s");
        }
        else if(ng.scoreTimer > 0 && ng.time < 0)
        {
            //player joined between rounds
            Debug.Log("I connected between rounds");
        }
    }

    void Update()
    {
        if (ng.time < 45f && ng.time > 0)
        {
            firstJoinLabel.text = "Time left in this round:\n" + (int)ng.time + " seconds\n\nYou can play now or wait for the next round.";
        }
        else if (ng.scoreTimer > 0 && ng.time < 0)
        {
            firstJoinLabel.text = "Get ready!\n\nNext round starts in:\n" + (int)ng.scoreTimer + " seconds";
            // Between rounds only the countdown is shown; the play-now button is hidden.
            firstJoinBtn.gameObject.SetActive(false);
        }
        else
        {
            // Outside both windows the panel closes itself, which sends the join status.
            gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        ng.player.CallCmdJoinStatus(true);
    }

    public void joinClick()
    {
        gameObject.SetActive(false);
    }
}

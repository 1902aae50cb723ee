/*
 * Drives the round countdown label from the shared NetworkGlobals time, which Update copies every
 * frame outside the tutorial. It compares whole seconds between frames to update the label once
 * per second and to play warning sounds. It also hides the end scores when the time goes up, and
 * calls GameOver once the time is negative.
 */
using UnityEngine;
using Unity;
using UnityEngine.UI;

public class TimerScript : MonoBehaviour {

	public float time;
	public float oldtime;
    bool paused;
    public Text timerLabel;
	public AudioSource tick;
	public AudioSource fastTicking;
	public Board board;
    public GameObject deck;
    NetworkGlobals ng;

	public void UnpauseTimer(){
		paused = false;
	}

	public void PauseTimer(){
		paused = true;
	}

	public void StartTimer(Board b, int seconds){
		board = b;
		time = seconds;
        paused = false;
	}

	public void TickTock(){
		// A stored sound setting of -1 mutes the tick.
		if (PlayerPrefs.GetInt ("sound") != -1) {
			tick.Play ();
		}
	}

	void Start ()
    {
        ng = deck.GetComponent<NetworkGlobals>();
    }
	
	// Update is called once per frame
	void Update () {
        if (Board.isTutorial)
        {
            return;
        }
		int inttime = (int)time;
        oldtime = time;
        time = ng.time;
        int timenow = (int)time;
		// A rising whole second means the countdown was reset, for example from 0 to 90, so the
		// previous round's end scores are hidden.
		if (inttime < timenow) {
			board.HideEndScores ();
		}
        if (!paused)
        {
            if (timenow != inttime)
            {
                timerLabel.text = timenow.ToString();
                if (timenow == 60 || timenow == 30)
                {
                    if (!board.endScoreboard.activeInHierarchy && !board.firstJoinWindow.activeInHierarchy)
                    {
                        if (PlayerPrefs.GetInt("sound") != -1)
                        {
                            fastTicking.Play();
                        }
                    }
                }
                if (timenow <= 10 && timenow >= 0)
                {
                    timerLabel.text = "<color=red>" + timenow.ToString() + "</color>";
                    if (!board.endScoreboard.activeInHierarchy && !board.firstJoinWindow.activeInHierarchy)
                    {
                        TickTock();
                    }
                }
            }
            // Fires on every frame where the time is below zero and has changed since the previous
            // frame.
            if (time < 0 && oldtime != time)
            {
                board.GameOver();
            }
        }
	
	}
}

/*
 * Runs the between-rounds score screen: when enabled it lists the players who joined the round,
 * except the server player, highest points first, and turns the local player's points into saved
 * experience with animated level-up feedback. Being enabled with 20 or more seconds on
 * ng.scoreTimer marks the player as not joined and shows an ad. The ad placement reports back
 * through AdFinished, which either rejoins at once or waits for the join button. AwardExp writes
 * level and experience to PlayerPrefs immediately and queues FillXPBarNew coroutines two seconds
 * apart to replay the gain. A second tab downloads a weekly leaderboard text file into its own
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EndScoreTable : MonoBehaviour
{
    /// <summary>
    /// Row template shared by both lists; its children 0 to 3 hold the place, points, name and
    /// avatar image, in that order.
    /// </summary>
    public GameObject listItemPrefab;
    public Transform listHolder;
    public Text nextRoundCounter;
    public NetworkGlobals ng;
    public Color localPlayerBg;
    public bool skipHost;
    /// <summary>
    /// Sprites indexed by Player.playerAvatar and by the avatar field of weekly entries.
    /// </summary>
    public Sprite[] avatars;
    private AudioSource song;

    public Text levelLbl;
    public Text xpLbl;
    public Slider xpBar;
    public GameObject lvlUpWindow;
    public Text lvlUpText;
    public Image lvlUpImage;
    public AudioSource levelUpSound;
    public AudioSource firstSound;

    /// <summary>
    /// False while the ad is showing or the join button is waiting to be pressed; set back to true
    /// once the player rejoins.
    /// </summary>
    public bool canClose = true;

    public GameObject confettiCamera;
    public GameObject confettiImage;

    public GameObject weeklyList;
    public Transform weeklyScrollView;
    public Image currentBtn;
    public Image weeklyBtn;

    public GameObject ad;
    public Button joinBtn;
    public GameObject firstJoin;

    //Level | Extra EXP for next level
    //0 | 0 - 2000
    //1 | 2001 - 5000
    //2 | 5001 - 10000
    //3 | 10001 - 15000
    //4 | 15001 - 23000
    //5 | 23001 - 31000
    //6 | 31001 - 41000
    //7 | 41001 - 51000
    //8 | 51001 - 61000
    //9 | 61001 - 71000
    //10 | 71001 - 81000
    //11 | 81001 - 93000
    //12 | 93001 - 105000
    //13 | 105001 - 117000
    //14 | 117001 - 129000
    //15 | 129001 - 141000
    //16 | 141001 - 153000
    //17 | 153001 - 168000
    //18 | 168001 - 183000
    //19 | 183001 - 198000
    //20 | 198001 - 213000
    //21 | 213001 - 228000
    //22 | 228001 - 243000
    //23 | 243001 - 258000
    //24 | 258001 - 273000
    //25 | 273001 - 291000
    //26 | 291001 - 311000
    //27 | 311001 - 331000
    //28 | 331001 - 351000

    private int[] lvlTreshold = new int[29] {2000,3000,5000,5000,8000,8000,10000,10000,10000,10000,10000,12000,12000,12000,
    12000,12000,12000,15000,15000,15000,15000,15000,15000,15000,15000,18000,20000,20000,20000 };

    private void Awake()
    {
        // Clip handed to MusicManager each time the table is enabled.
        song = GetComponent<AudioSource>();
        if(ad != null)
        {
            UnityAdsPlacement u = ad.GetComponent<UnityAdsPlacement>();
            if(u != null)
            {
                // Gives the ad placement a way to call AdFinished when the ad ends.
                u.scoreTable = this;
            }
        }
    }

    internal void AdFinished()
    {
        // With three seconds or less before the next round the player must press the join button;
        // otherwise joining is reported straight away.
        if(ng.scoreTimer <= 3)
        {
            canClose = false;
            ShowJoinBtn();
            
        }
        else
        {
            canClose = true;
            ng.player.CallCmdJoinStatus(true);
        }
    }
    
    void Update()
    {
        // Refreshes the countdown every frame; the cast truncates, so 4.7 seconds shows as 4.
        nextRoundCounter.text = "Next round starts in: " + (int)ng.scoreTimer;
    }

    private void OnDisable()
    {
        HideWeeklyResults();
        // Stops XP bar animations and any weekly download in progress; experience was already
        // saved by AwardExp, so only the animation is cut short.
        StopAllCoroutines();
        if (MusicManager.instance != null)
            MusicManager.FadeOutMusic();
        if (confettiImage != null)
            confettiImage.SetActive(false);
        if (confettiCamera != null)
            confettiCamera.SetActive(false);
        if (ad != null)
            ad.SetActive(false);
    }

    private void OnEnable()
    {
        canClose = true;
        // Entering with 20 or more seconds left reports the player as not joined and plays the ad;
        // AdFinished later decides how they rejoin.
        if (ng.scoreTimer >=20f)
        {
            canClose = false;
            ng.player.CallCmdJoinStatus(false);
            ad.SetActive(true);
        }
        UpdateScores();
        Debug.Log("Enable");
        MusicManager.Play(song, false,true, true);
    }

    public void ClearList(Transform thelist)
    {
        // Destroy takes effect at the end of the frame, so old rows still exist while the new ones
        // are added in the same call.
        foreach (Transform child in thelist)
        {
            Destroy(child.gameObject);
        }
    }

    public void UpdateScores()
    {
        ClearList(listHolder);

        nextRoundCounter.text = "Next round starts in: " + (int)ng.scoreTimer;

        Player[] playerList = FindObjectsOfType<Player>();
        // Highest points first; Array.Sort is not stable, so the order of tied players is not
        // fixed.
        Array.Sort(playerList, (x, y) => y.points.CompareTo(x.points));

        // Counts joined players, the server player included; used only to decide whether first
        // place earns confetti.
        int playersWhoJoined = 0;
        for(int i = 0; i < playerList.Length; i++)
        {
            if(playerList[i].joinedRound)
            {
                playersWhoJoined++;
            }
        }

        bool firstPlaced = false;
        // Advances only for rows actually added, so skipped players leave no gap in the places
        // shown.
        int normalPlace = 0;
        for (int i = 0; i < playerList.Length; i++)
        {
            if(playerList[i].joinedRound && !playerList[i].serverPlayer)
            {
                GameObject listitem = Instantiate(listItemPrefab);
                listitem.transform.GetChild(0).GetComponent<Text>().text = (normalPlace + 1).ToString();
                // The first row added is the leader and gets the crown; confetti and the
                // first-place sound follow only if the leader is the local player and more than
                // one player joined.
                if (!firstPlaced)
                {
                    listitem.GetComponent<PlayerScore>().ShowCrown();
                    firstPlaced = true;
                    if (playerList[i].isLocalPlayer)
                    {
                        if(playersWhoJoined > 1)
                        {
                            confettiImage.SetActive(true);
                            confettiCamera.SetActive(true);
                            if (PlayerPrefs.GetInt("sound") != -1)
                            {
                                MusicManager.Play(firstSound, true, false, false);
                            }
                        }
                        
                    }
                }
                listitem.transform.GetChild(1).GetComponent<Text>().text = playerList[i].points.ToString();
                listitem.transform.GetChild(2).GetComponent<Text>().text = playerList[i].playerName;
                listitem.transform.GetChild(3).GetComponent<Image>().sprite = avatars[playerList[i].playerAvatar];
                // The local player's row is tinted and its points become experience, once per
                // call.
                if (playerList[i].isLocalPlayer)
                {
                    listitem.GetComponent<Image>().color = localPlayerBg;
                    AwardExp(playerList[i].points);
                }
                // Passing false keeps the prefab's local layout instead of its world position.
                listitem.transform.SetParent(listHolder, false);
                normalPlace++;
            }
            
        }
    }

    /// <summary>
    /// Level is stored zero-based and shown plus one; Exp is the running total across all levels,
    /// not progress within the current level.
    /// </summary>
    private void AwardExp(int xp)
    {
        int playerLevel = PlayerPrefs.GetInt("Level");
        // Saved level 29 is the top: nothing is added and the bar stays full.
        if (playerLevel == 29)
        {
            levelLbl.text = "Level 30";
            xpLbl.text = "Maximum level reached";
            xpBar.value = 1.0f;
            return;
        }
        int currentXP = PlayerPrefs.GetInt("Exp");
        int newXP = currentXP + xp;
        int maxXptillLvlUp = 0;
        int lastTreshold = 0;
        // lvlTreshold[i] is the experience needed to go from level i to i+1, so lastTreshold sums
        // the entries below the current level and maxXptillLvlUp adds the current one. At level 2:
        // lastTreshold = 2000+3000 = 5000, maxXptillLvlUp = 10000.
        for (int i = 0; i <= playerLevel; i++)
        {
            if (i < playerLevel)
            {
                lastTreshold += lvlTreshold[i];
            }
            maxXptillLvlUp += lvlTreshold[i];
        }
        Debug.Log("Current level: " + playerLevel);

        levelLbl.text = "Level " + (playerLevel + 1);

        // Progress within the level; with 7000 total at level 2 this reads 2000/5000 and the bar
        // sits at 0.4.
        xpLbl.text = "" + (currentXP - lastTreshold) + "/" + (maxXptillLvlUp - lastTreshold);
        xpBar.value = (float)(currentXP - lastTreshold) / (maxXptillLvlUp - lastTreshold);

        int iterations = 0;
        // Each crossed threshold raises the level, picks an avatar and queues a fill up to that
        // threshold ending in the level-up window. Continuing the example with 4000 gained: newXP
        // 11000 passes 10000, the level becomes 3 and the next span is 10000 to 15000.
        while(newXP >= maxXptillLvlUp && playerLevel < 29)
        {
            playerLevel++;
            int avatarId = UnlockRandomAvatar(playerLevel);
            string msg = "Congradulations!\nYou've reached Level " + (playerLevel+1) + ".";
            // Delays of 1, 3, 5 seconds and so on keep each fill and its popup two seconds apart,
            // so they play in order.
            StartCoroutine(FillXPBarNew((2 * iterations) + 1, currentXP, newXP, lastTreshold, maxXptillLvlUp, playerLevel, avatars[avatarId], msg));
            // At the top level the bounds are not advanced, and the loop condition ends the loop.
            if(playerLevel < 29)
            {
                currentXP = maxXptillLvlUp;
                lastTreshold = maxXptillLvlUp;
                maxXptillLvlUp += lvlTreshold[playerLevel];
            }
            iterations++;
        }
        // Queues the last partial fill inside the new level, 10000 to 11000 of 15000 in the
        // example (shown as 1000/5000); no popup opens because newXP stays below that threshold.
        if(playerLevel < 29)
        {
            StartCoroutine(FillXPBarNew((2 * iterations) + 1, currentXP, newXP, lastTreshold, maxXptillLvlUp, playerLevel, null,null));
        }
        
        // Saved at once, before any of the queued animations has run.
        PlayerPrefs.SetInt("Level", playerLevel);
        PlayerPrefs.SetInt("Exp", newXP);
    }

    /// <summary>
    /// Moves the bar from exp toward newxp but never past tresh, in steps of one thirtieth of the
    /// gain (at least 1) about every 0.0166 seconds; reaching tresh opens the level-up window with
    /// msg and newAv.
    /// </summary>
    public IEnumerator FillXPBarNew(float delay, int exp, int newxp, int lastTresh, int tresh, int level, Sprite newAv, string msg)
    {
        yield return new WaitForSeconds(delay);
        Debug.Log(exp + " " + newxp + " " + level + " " + tresh);
        int animatedXP = exp;
        while (animatedXP < newxp && animatedXP < tresh)
        {
            int addedVal = (int)((newxp - exp) / 30f);
            if (addedVal == 0)
                addedVal = 1;
            animatedXP += addedVal;
            if (animatedXP > newxp)
                animatedXP = newxp;
            if (animatedXP > tresh)
                animatedXP = tresh;
            xpLbl.text = "" + (animatedXP - lastTresh) + "/" + (tresh - lastTresh);
            xpBar.value = (float)(animatedXP - lastTresh) / (tresh - lastTresh);
            yield return new WaitForSeconds(0.0166f);
        }
        // At level 29 the label reports the maximum; below it the bar is reset for the next
        // level's fill.
        if(newxp >= tresh && level <= 29)
        {
            if(level == 29)
            {
                xpLbl.text = "Maximum level reached";
            }
            else
            {
                xpBar.value = 0.0f;
            }
            levelLbl.text = "Level " + (level + 1);
            lvlUpText.text = msg;
            lvlUpImage.sprite = newAv;
            ShowLvlUpWindow();
        }
    }

    internal void ShowJoinBtn()
    {
        joinBtn.gameObject.SetActive(true);
    }

    public void JoinNextRound()
    {
        joinBtn.gameObject.SetActive(false);
        gameObject.SetActive(false);
        // Between rounds (scoreTimer positive, time negative) the FirstJoin panel opens and
        // reports joining when it closes; otherwise joining is reported here.
        if (ng.scoreTimer > 0 && ng.time < 0)
            firstJoin.SetActive(true);
        else
            ng.player.CallCmdJoinStatus(true);
        canClose = true;
    }

    /// <summary>
    /// Steps by a sixtieth of the gain every 0.033 seconds; on reaching tresh it reads the level
    /// back from PlayerPrefs and schedules itself three seconds later for the next level's span.
    /// </summary>
    public IEnumerator FillXPBar(float delay, int exp, int newxp, int lastTresh, int tresh)
    {
        yield return new WaitForSeconds(delay);
        int animatedXP = exp;
        while(animatedXP < newxp && animatedXP < tresh)
        {
            animatedXP += (int)((newxp - exp) / 60f);
            if(animatedXP > newxp)
                animatedXP = newxp;
            if(animatedXP > tresh)
                animatedXP = tresh;
            xpLbl.text = "" + (animatedXP - lastTresh) + "/" + (tresh - lastTresh);
            xpBar.value = (float)(animatedXP-lastTresh) / (tresh - lastTresh);
            yield return new WaitForSeconds(0.033f);
        }
        if(newxp >= tresh)
        {
            int level = PlayerPrefs.GetInt("Level");
            Debug.Log("Level: " + level);
            levelLbl.text = "Level " + (level + 1);
            ShowLvlUpWindow();
            if(level != 29)
            {
                int maxXptillLvlUp = tresh + lvlTreshold[level];
                StartCoroutine(FillXPBar(3, tresh, newxp, tresh, maxXptillLvlUp));

            }
            
        }
    }


    /// <summary>
    /// Returns the entry at index level of the comma-separated "Unlocked" preference as an avatar
    /// index: with "3,7,12" and level 1 it returns 7. No stored string, or an entry that does not
    /// parse, gives 0.
    /// </summary>
    public int UnlockRandomAvatar(int level)
    {
        string avatarsIds = string.Empty;
        if (PlayerPrefs.GetString("Unlocked") != string.Empty)
        {
            avatarsIds = PlayerPrefs.GetString("Unlocked");
        }
        if (avatarsIds == string.Empty)
            return 0;
        string[] allIds = avatarsIds.Split(',');
        int val = 0;
        int.TryParse(allIds[level], out val);
        return val;
    }

    public void ShowLvlUpWindow()
    {
        lvlUpWindow.SetActive(true);
        // The sound plays unless both music and sound are set to -1.
        if (PlayerPrefs.GetInt("music") != -1 || PlayerPrefs.GetInt("sound") != -1)
        {
            levelUpSound.Play();
        }
            
    }

    public void HideLvlUpWindow()
    {
        lvlUpWindow.SetActive(false);
    }

    public void LoadWeeklyResults()
    {
        // The download runs as a coroutine; the list is shown at once and filled when the download
        // completes.
        StartCoroutine(LoadResults());
        weeklyList.SetActive(true);
        weeklyBtn.color = Color.white;
        currentBtn.color = Color.gray;

    }

    public void HideWeeklyResults()
    {
        weeklyList.SetActive(false);
        weeklyBtn.color = Color.gray;
        currentBtn.color = Color.white;
    }

    /// <summary>
    /// Each line of the weekly file is split on '/', and lines with fewer than 7 fields are skipped.
    /// Field 0 is the place, 2 the score, 1 the name, and 6 the avatar index, which falls back to 0
    /// if it cannot be parsed or is outside the avatars array.
    /// </summary>
    private IEnumerator LoadResults()
    {
        using (WWW www = new WWW("http://www.cardgame-server.example/fivecards/server/weekly.txt"))
        {
            // Resumes once the request finishes; old rows are cleared only then.
            yield return www;
            Debug.Log(www.text);
            ClearList(weeklyScrollView);

            // Blank or short lines fail the seven-field check below and are skipped.
            string[] entries = www.text.Split('\n');
            int place = 1;
            foreach (string entry in entries)
            {
                string[] vals = entry.Split('/');
                if (vals.Length < 7)
                    continue;

                GameObject listitem = Instantiate(listItemPrefab);
                listitem.transform.GetChild(0).GetComponent<Text>().text = vals[0];
                listitem.transform.GetChild(1).GetComponent<Text>().text = vals[2];
                listitem.transform.GetChild(2).GetComponent<Text>().text = vals[1];
                int avatarID = 0;
                int.TryParse(vals[6], out avatarID);
                if (avatarID < 0 || avatarID >= avatars.Length)
                    avatarID = 0;
                listitem.transform.GetChild(3).GetComponent<Image>().sprite = avatars[avatarID];

                listitem.transform.SetParent(weeklyScrollView, false);
                place++;
            }
        }
    }
}

/*
 * Runs the card grid: it deals a Deck into width×height BackgroundTiles and turns a touch drag
 * over orthogonally adjacent cards into a five-card hand. The hand is scored with HandEvaluator,
 * and the used cells are refilled from the deck. Update polls the networked deck for a new
 * identifier, reads touch press and release, and raycasts under the finger so Selection can grow
 * or shorten selectedCards. Each submitted hand is sent through player and kept in myMoves, so
 * rejoining the same table replays it. After each refill, checkBlocked clears any card that can no
 * longer be part of a five-card path.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class Board : MonoBehaviour
{
    /// <summary>
    /// Static, so it outlives scene loads; QuitToMenu resets it.
    /// </summary>
    public static bool isTutorial = false;
    public int points;
    /// <summary>
    /// Indexed by the int value of the Hands result; filled in Start.
    /// </summary>
    public int[] baseAwards;

    public int width;
    public int height;
    public GameObject tilePrefab;
    public BackgroundTile[,] allTiles;

    public Sprite[] cardSprites;
    public Deck deck;
    public bool mouseDown;
    /// <summary>
    /// Ordered drag path; the last entry is where the path grows or shrinks.
    /// </summary>
    List<BackgroundTile> selectedCards;
    public Text pointsLabel;
    public HandMatchedPopUp lastHandLabel;
    public GameObject animatedCard;
    /// <summary>
    /// Five reused AnimatedCard objects, one per card of a submitted hand.
    /// </summary>
    GameObject[] animatedHand;
    HandEvaluator handEval;
    public TimerScript timer;

    bool playing;
    public PlayRandomSound handSound;
    public GameObject selectSounds;
    AudioSource[] bipSounds;

    public Tutorial tutorial;

    public NextCards nextCards;

    public NetworkGlobals ng;
    public Player player;
    public GameObject endScoreboard;

    /// <summary>
    /// Coordinates of every hand submitted on the current table, in order; cleared when a different
    /// table is set up.
    /// </summary>
    List<Coordinate[]> myMoves;

    public GameObject cheatSheet;
    bool cheatSheetShown;

    public GameObject clearedBoardText;

    public GameObject connectionWindow;

    public Text connectionLabel;

    public GameObject firstJoinWindow;
    /// <summary>
    /// Set true at the end of Start outside the tutorial, so the first full SetUp shows
    /// firstJoinWindow once.
    /// </summary>
    public bool firstJoin;

    // Start is called before the first frame update
    void Start()
    {
        
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        myMoves = new List<Coordinate[]>();

        if (selectSounds != null)
        {
            bipSounds = selectSounds.GetComponentsInChildren<AudioSource>();
        }
        
        // Each animated card is created at (i, 3), which AnimatedCard.Initialize captures as its
        // first target.
        animatedHand = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            animatedHand[i] = Instantiate(animatedCard, new Vector2(i, 3), Quaternion.identity);
            animatedHand[i].GetComponent<AnimatedCard>().Initialize();
            animatedHand[i].SetActive(false);
        }

        baseAwards = new int[11] { 0, 5, 10, 50, 100, 300, 400, 600, 900, 1000, 1200 };
        selectedCards = new List<BackgroundTile>();
        cardSprites = new Sprite[53];
        allTiles = new BackgroundTile[width, height];
        // An unshuffled deck, so card i has suit i/13+1 and value i%13+1; for example, i = 14
        // loads suit 2, value 2, matching BackgroundTile's formula. Shuffle never runs, so its
        // identifier stays null and any networked deck with an identifier counts as new in Update.
        deck = new Deck(false);
        for (int i = 0; i < 52; i++)
        {
            cardSprites[i] = Resources.Load<Sprite>("Cards 1/"+deck.cards[i].suit+" "+deck.cards[i].value);


        }
        // The tile formula tops out at 51 (suit 4, value 13), so this slot holds only the card
        // back.
        cardSprites[52] = Resources.Load<Sprite>("Cards/Back Blue 1");
        // allTiles is freshly allocated here, so NewGame only resets the score and playing.
        NewGame();

        if (isTutorial == false)
        {
            firstJoin = true;
        }
    }

    /// <summary>
    /// Leaves every cell null; SetUp relies on this before dealing again.
    /// </summary>
    public void DestroyStuff()
    {
        points = 0;
        pointsLabel.text = "0";
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                if (allTiles[x, y] != null)
                {
                    Destroy(allTiles[x, y].gameObject);
                    allTiles[x, y] = null;
                }
            }
        }
    }

    public void NewGame()
    {
        playing = true;
        points = 0;
        pointsLabel.text = "0";
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                if (allTiles[x, y] != null)
                {
                    Destroy(allTiles[x, y].gameObject);
                    allTiles[x, y] = null;
                }
            }
        }
        
    }

    public void SetUp(Deck d)
    {
        SetUp(d, true);
    }

    /// <summary>
    /// With forceRefresh false and the same identifier, the table is kept. The player reports
    /// joining and every stored move is resent in order, with no teardown.
    /// </summary>
    public void SetUp(Deck d, bool forceRefresh)
    {
        //If any of this is the same, just rejoin the current table
        if (forceRefresh == false && d != null && deck != null && d.identifier == deck.identifier)
        {
            player.CallCmdJoinStatus(true);
            foreach (Coordinate[] m in myMoves)
            {
                player.CallCmdMyMove(m);
            }

            return;
        }

        if (firstJoin)
        {
            firstJoinWindow.SetActive(true);
        }
        firstJoin = false;
        connectionWindow.SetActive(false);
        myMoves.Clear();

        firstJoin = false;

        // Teardown happens before the null check, so a null deck leaves an empty board.
        DestroyStuff();
        nextCards.StopAnim();
        boardNotEmpty();
        lastHandLabel.ShowGreeting();

        if (d != null)
        {
            deck = d;
            if (PlayerPrefs.GetInt("sound") != -1)
            {
                Debug.Log("Playing a sound");
                GetComponent<AudioSource>().Play();
            }
        }
        else
        {
            Debug.Log("d is null");
            return;
        }

        playing = true;
        selectedCards.Clear();

        // Cards are dealt column by column: deck card 0 goes to (0,0), card 1 to (0,1), and so on.
        for (int x=0; x < width; x++)
        {
            for (int y=0; y < height; y++)
            {
                Vector2 pos = new Vector2(x, y*1.32f);
                GameObject s = Instantiate(tilePrefab, pos, Quaternion.identity);
                s.transform.parent = transform;
                BackgroundTile st = s.GetComponent<BackgroundTile>();
                // NextCard returns null once the 52 cards run out, leaving that tile blank.
                st.Initialize(this, deck.NextCard(), x, y);
                allTiles[x, y] = st;
            }
        }
    }

    /// <summary>
    /// Called every frame the finger is down, with the tile under it, so hitting the same tile
    /// again must change nothing.
    /// </summary>
    public void Selection(BackgroundTile selected)
    {
        if (!playing)
        {
            return;
        }
        if (!mouseDown)
        {
            return;
        }
        //Empty spots get ignored
        if (selected.card == null)
        {
            return;
        }
        BackgroundTile last = selectedCards.LastOrDefault();

        BackgroundTile lastBut1 = null;
        if (selectedCards.Count() > 1)
        {
            lastBut1 = (selectedCards[selectedCards.Count-2]);
        }

        // Moving back onto the second-to-last card undoes the last step and plays the sound for
        // the shorter length.
        if (selected == lastBut1)
        {
            last.Deselect();
            selectedCards.RemoveAt(selectedCards.Count-1);
            if (selectedCards.Count > 0)
            {
                if (selectSounds != null)
                {
                    bipSounds[selectedCards.Count - 1].Play();
                }
            }
            return;
        }

        if (selected.selected)
        {
            return;
        }

        if (selectedCards.Contains(selected))
        {
            return;
        }

        if (selectedCards.Count >= 5)
        {
            return;
        }
        int dist;
        if (last)
        {
            // Manhattan distance from the last card. For example, (2,3) to (2,4) gives 1 and
            // extends the path, while (2,3) to (3,4) gives 2 and is ignored.
            dist = Mathf.Abs(Mathf.Abs(last.x - selected.x) + Mathf.Abs(last.y - selected.y));
        }
        else
        {
            // The first card of a path may be any card.
            dist = 1;
        }
        if (dist==1)
        {
            selected.Select();
            selectedCards.Add(selected);
            if (selectSounds != null)
            {
                bipSounds[selectedCards.Count - 1].Play();
            }
        }
    }

    /// <summary>
    /// Clearing playing makes Selection ignore input until the next SetUp or NewGame.
    /// </summary>
    public void GameOver()
    {
        Debug.Log("Gameover called");
        playing = false;
        
        foreach (BackgroundTile bg in selectedCards)
        {
            bg.Deselect();
        }
        selectedCards.Clear();
        endScoreboard.SetActive(true);
    }
    
    /// <summary>
    /// canClose chooses between closing and reporting the player as joining, or showing a join
    /// button and reporting not joining.
    /// </summary>
    public void HideEndScores()
    {
        if (endScoreboard.GetComponent<EndScoreTable>().canClose)
        {
            endScoreboard.SetActive(false);

            if (player != null)
            {
                player.CallCmdJoinStatus(true);
            }

        }
        else
        {
            endScoreboard.GetComponent<EndScoreTable>().ShowJoinBtn();
            if (player != null)
            {
                player.CallCmdJoinStatus(false);
            }
        }
        
    }

    private void Update()
    {
        // Without network globals, the whole update, input included, is skipped.
        if (ng == null)
        {
            return;
        }
        //This is how we detect if there's a new table to join
        Deck d = ng.deck;
        if (d != null)
        {
            // A changed identifier means a new table. SetUp with forceRefresh false still
            // rebuilds, because the identifiers differ.
            if (d.identifier != deck.identifier)
            {
                DestroyStuff();
                SetUp(d, false);
                nextCards.DisplayNext(deck.ShowNextCards(5));
                
                
            }
        }

        //This is the hacky way to quit
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log(cheatSheetShown);
            if (cheatSheetShown)
            {
                HideCheatSheet();
            }
            else
            {
                QuitToMenu();
            }
            
        }

        // Press and release come only from the first touch's phase, so only touch input sets
        // mouseDown.
        bool pressed = Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began;
        bool up = Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended;

        // Overlays block starting a drag, not ending one already in progress.
        if (canInteract() && pressed)
        {
            mouseDown = true;
        }
        else if (mouseDown && up)
        {
            mouseDown = false;
            // Only a full five-card path is scored; the move is sent to the player before the
            // local scoring.
            if (selectedCards.Count == 5)
            {
                if (PlayerPrefs.GetInt("sound") != -1)
                {
                    handSound.PlayRandom();
                }
                
                Coordinate[] coords = new Coordinate[5];
                int counter = 0;
                foreach (BackgroundTile bg in selectedCards)
                {
                    coords[counter] = new Coordinate();
                    coords[counter].x = bg.x;
                    coords[counter].y = bg.y;
                    counter++;
                }
                myMoves.Add(coords);
                
                player.CallCmdMyMove(coords);

                // The sorted copy orders the animation by card value, while selectedCards keeps
                // the drag order for the refill; sortingOrder i+2 draws higher values on top.
                List<BackgroundTile> sortedByValue = new List<BackgroundTile>(selectedCards);
                sortedByValue.Sort((x, y) => x.card.value.CompareTo(y.card.value));
                List<Card> hand = new List<Card>(5);

                for (int i = 0; i < 5; i++)
                {
                    animatedHand[i].GetComponent<AnimatedCard>().Animate(sortedByValue[i].GetComponent<SpriteRenderer>().sprite, sortedByValue[i].transform.position);
                    animatedHand[i].GetComponent<SpriteRenderer>().sortingOrder = i + 2;
                    animatedHand[i].SetActive(true);

                    hand.Add(sortedByValue[i].card);
                    
                }
                Hands matchedHand = HandEvaluator.EvaluateHand(hand);
                points += baseAwards[(int)matchedHand];
                Debug.Log(points);
                
                pointsLabel.text = points.ToString();

                lastHandLabel.DisplayMatch(matchedHand, baseAwards[(int)matchedHand]);

                // Each used cell takes the next deck card in drag order and is hidden until the
                // nextCards animation, which gets the same tiles.
                for (int i=0; i <= 4; i++)
                {
                    Card c = deck.NextCard();
                    allTiles[selectedCards[i].x, selectedCards[i].y].SetCard(c);
                    //Hide it for the animation
                    allTiles[selectedCards[i].x, selectedCards[i].y].HideCard();
                }
                // Runs after the refill, so the new cards count when deciding what is still
                // playable.
                checkBlocked();
                nextCards.Animate(selectedCards, deck.ShowNextCards(5));

                foreach (BackgroundTile bg in selectedCards)
                {
                    bg.Deselect();
                }
                if (isTutorial)
                {
                    tutorial.SelectedHand(matchedHand);
                }
            }
            else if (selectedCards.Count > 1)
            {
                // Two to four cards get a warning; a single card is dropped silently.
                lastHandLabel.ShowWarning();
                
            }
            // Scored and unscored paths both end here, so the next press starts an empty path.
            foreach (BackgroundTile bg in selectedCards)
            {
                bg.Deselect();
            }
            selectedCards.Clear();

            

        }

        if (mouseDown)
        {
            Vector2 mousepos = Vector2.zero;
            if (Input.touchCount > 0)
            {
                mousepos = Input.GetTouch(0).position;
            }
            else
            {
                mousepos = Input.mousePosition;
            }
            // A raycast with zero direction returns the collider under the point, so each tile
            // passed over reaches Selection.
            RaycastHit2D hit2D = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(mousepos), Vector2.zero);
            if (hit2D.collider != null)
            {
                if (hit2D.collider.CompareTag("bgtile"))
                {
                    Selection(hit2D.collider.GetComponent<BackgroundTile>());
                }
            }
        }
    }

    bool canInteract()
    {
        if (endScoreboard.activeInHierarchy || connectionWindow.activeInHierarchy || tutorial.tutorialWindow.activeInHierarchy || firstJoinWindow.activeInHierarchy || cheatSheetShown)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Expects every cell to be non-null, as after SetUp.
    /// </summary>
    void checkBlocked()
    {
        //reset everything
        foreach (BackgroundTile st in allTiles)
        {
            st.safe = false;
            st.mark = false;
        }
        // Every path of five is searched from its ends first, so a card in its middle is marked
        // safe before any card is cleared.
        for (int x=0; x < width; x++)
        {
            for (int y=0; y <height; y++)
            {
                checkBlock(0, x, y);
            }
        }
        bool empty = true;
        for (int x=0; x < width; x++)
        {
            for (int y=0; y <height; y++)
            {
                // Tiles that no path of five reaches are cleared.
                if (!allTiles[x,y].safe)
                {
                    // Example: a group of four touching cards cut off from the rest can never make
                    // five, so all four are cleared.
                    allTiles[x, y].SetCard(null);
                }
                if (allTiles[x,y].card!=null)
                {
                    empty = false;
                }
            }
        }
        if (empty)
        {
            // boardNotEmpty in the next SetUp reverts this.
            boardEmpty();
        }
    }

    void boardEmpty()
    {
        timer.timerLabel.transform.parent.GetComponent<Animator>().SetBool("BoardEmpty", true);
        clearedBoardText.SetActive(true);
    }

    void boardNotEmpty()
    {
        timer.timerLabel.transform.parent.GetComponent<Animator>().SetBool("BoardEmpty", false);
        clearedBoardText.SetActive(false);
    }

    /// <summary>
    /// Resetting the static flag keeps the next load of this scene out of tutorial mode.
    /// </summary>
    public void QuitToMenu()
    {
        isTutorial = false;
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Depth-first search for every path of five distinct touching cards starting at x,y. mark
    /// blocks revisits on the current path and is cleared on the way back; each tile on a found
    /// path is marked safe.
    /// </summary>
    public bool checkBlock(int count, int x, int y)
    {
        if (x< 0 || y< 0 || x>=width || y>= height)
        {
            return false;
        }
        if (allTiles[x,y].card==null)
        {
            return false;
        }
        if (allTiles[x,y].mark)
        {
            return false;
        }

        // count is the path length before this card and the top-level call passes 0, so reaching 5
        // here means this is the fifth card.
        allTiles[x, y].mark = true;
        count++;
        if (count == 5)
        {
            allTiles[x, y].safe = true;
            // The end card is unmarked at once so other paths can still pass through it.
            allTiles[x, y].mark = false;
            return true;
        }


        // All four neighbours are tried, without stopping at the first success. Every card on any
        // completed path gets safe as true results return up the chain. For example, a row from
        // (0,0) to (4,0) marks (4,0) at count 5, then (3,0) back to (0,0).
        bool found = false;
        if (checkBlock(count, x-1,y))
        {
            allTiles[x, y].safe = true;
            found = true;
        }
        if (checkBlock(count, x,y-1))
        {
            allTiles[x, y].safe = true;
            found = true;
        }
        if (checkBlock(count, x+1,y))
        {
            allTiles[x, y].safe = true;
            found = true;
        }
        if (checkBlock(count, x,y+1))
        {
            allTiles[x, y].safe = true;
            found = true;
        }
        // Unmarking on return lets other paths reuse this card, so all marks are clear once a
        // top-level call ends.
        allTiles[x, y].mark = false;
        return found;
    }

    public void ShowCheatSheet()
    {
        // While the sheet is shown, Escape hides it instead of quitting, and canInteract blocks
        // new drags.
        if (cheatSheetShown)
        {
            return;
        }
        cheatSheetShown = true;
        cheatSheet.SetActive(true);
    }

    public void HideCheatSheet()
    {
        if (!cheatSheetShown)
        {
            return;
        }
        cheatSheetShown = false;
        cheatSheet.SetActive(false);
    }

}

/*
 * Builds the MainMenu and Game scenes in code. Register hands each builder to
 * Engine.RegisterScene, and Engine.LoadScene later runs it with its building flag set, activating
 * the new root objects only after the builder returns. Each builder first empties the shared
 * windows list, then creates GameObjects through the small helpers at the end and wires every
 * component field by hand. Window and Off leave objects inactive, and Window also records them in
 * windows. Prefab hands templates to Engine.MakePrefab so they stay out of the frame loop. The
 * static dedicatedServer must be set before the Game scene loads, because BuildGame copies it
 * once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the two scenes as the editor's inspector would have saved them. Objects are made in the
/// order their Start must run (Board and NextCards before Tutorial).
/// </summary>
public static class Scenes
{
    /// <summary>Copied into MyNetworkManager.dedicatedServer when the Game scene is built.</summary>
    public static bool dedicatedServer;

    /// <summary>The current scene's windows, for the host to print the open ones.</summary>
    public static readonly List<GameObject> windows = new List<GameObject>();

    /// <summary>
    /// Must run before the first SceneManager.LoadScene of either name: Engine.LoadScene throws
    /// ArgumentException for a name with no builder, and registering a name again replaces its
    /// builder.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene("MainMenu", BuildMainMenu);
        Engine.RegisterScene("Game", BuildGame);
    }

    static void BuildMainMenu()
    {
        // The list is static, so without this it would still hold the windows of the scene just
        // left, which Engine.LoadScene destroys before it calls the builder.
        windows.Clear();
        // Camera at (0, 1.5, -10) with an orthographic half-height of 5 world units.
        MainCamera(0, 1.5f, 5);
        Obj("MusicManager", null, typeof(AudioSource), typeof(MusicManager));
        // Thirty new sprites; this one array goes to both the avatar grid and the stats window,
        // while BuildGame makes a separate set of its own.
        Sprite[] avatars = Avatars();

        MainMenu menu = Obj("MainMenu", null).AddComponent<MainMenu>();
        // An AudioSource on the menu object holding a 60-second clip named Menu Music;
        // MainMenu.StartMusic passes it to MusicManager.Play when Start runs.
        menu.menuMusic = Sound(menu.gameObject, "Menu Music", 60);

        WelcomeMessage welcome = Obj("WelcomeMessage", null).AddComponent<WelcomeMessage>();
        welcome.MessagePanel = Window("MessagePanel", welcome.transform);
        welcome.title = Label("MessageTitle", welcome.MessagePanel.transform);
        welcome.msg = Label("MessageText", welcome.MessagePanel.transform);

        Spawner spawner = Obj("Spawner", null).AddComponent<Spawner>();
        // The falling card is built as a root object and turned into a prefab, so Spawner gets a
        // template that never receives Start or Update itself.
        spawner.objectToSpawn = Prefab(Obj("FallingCard", null, typeof(SpriteRenderer), typeof(FallingCard)));
        spawner.ratePerSecond = 1;
        spawner.particleLife = 25;
        // Both ends share y = 6.5, so the range differs only in x, from -2.5 to 2.5.
        spawner.minPos = new Vector2(-2.5f, 6.5f);
        spawner.maxPos = new Vector2(2.5f, 6.5f);

        // Settings, with its avatar, name-in-use and pin windows inside.
        GameObject settingsWindow = Window("SettingsWindow", null);
        Transform st = settingsWindow.transform;
        Settings settings = settingsWindow.AddComponent<Settings>();
        menu.settingsWindow = settingsWindow;
        settings.menu = menu;
        settings.server = welcome;
        settings.nameField = Ui<InputField>("NameField", st);
        settings.musicIconOn = Obj("MusicIconOn", st);
        settings.musicIconOff = Obj("MusicIconOff", st);
        settings.soundIconOn = Obj("SoundIconOn", st);
        settings.soundIconOff = Obj("SoundIconOff", st);
        settings.musicLabel = Label("MusicLabel", st);
        settings.soundLabel = Label("SoundLabel", st);
        settings.currentAvatar = Ui<Image>("CurrentAvatar", st);

        // Nested in the settings window and inactive itself, so it stays hidden until both it and
        // the settings window are active.
        settings.avatarSelectionWindow = Window("AvatarWindow", st);
        Transform aw = settings.avatarSelectionWindow.transform;
        AvatarGrid grid = Obj("AvatarGrid", aw, typeof(RectTransform)).AddComponent<AvatarGrid>();
        grid.avatarSprites = avatars;
        grid.avatarBtnPrefab = AvatarButton();
        grid.keepPlayingText = Label("KeepPlayingText", aw);
        settings.avatarGrid = grid;

        settings.nameInUse = Window("NameInUseWindow", st);
        settings.pinField = Ui<InputField>("PinField", settings.nameInUse.transform);
        settings.pinWindow = Window("PinWindow", st);
        settings.mypin = Label("MyPin", settings.pinWindow.transform);

        GameObject statsWindow = Window("StatsWindow", null);
        StatsWindow stats = statsWindow.AddComponent<StatsWindow>();
        stats.levelLbl = Label("LevelLabel", statsWindow.transform);
        stats.xpLbl = Label("XpLabel", statsWindow.transform);
        stats.xpBar = Ui<Slider>("XpBar", statsWindow.transform);
        // false leaves out the crown and PlayerScore that the end table's rows get.
        stats.listItemPrefab = ListItem("WeeklyItem", false);
        stats.weeklyScrollView = Obj("WeeklyScrollView", statsWindow.transform, typeof(RectTransform)).transform;
        stats.avatars = avatars;

        Help("HelpWindow");

        // Not made with Window: the popup starts active and is left out of the windows list.
        GameObject popup = Obj("PopupMessage", null, typeof(RectTransform), typeof(Animator));
        popup.AddComponent<PopupMessage>().txt = Label("PopupText", popup.transform);
    }

    static void BuildGame()
    {
        windows.Clear();
        // x = 2 is the middle of the NextCard positions 0 to 4 set below; the camera sits at (2,
        // 3.5, -10) with a half-height of 6.5.
        MainCamera(2, 3.5f, 6.5f);
        Sprite[] avatars = Avatars();

        MyNetworkManager manager = Obj("NetworkManager", null).AddComponent<MyNetworkManager>();
        // Copied once here, so changing Scenes.dedicatedServer after the Game scene has loaded
        // does not reach this manager.
        manager.dedicatedServer = dedicatedServer;
        manager.playerPrefab = Prefab(Obj("Player", null, typeof(Player)));

        // Not named "Deck": NetworkGlobals.Start renames it online, and Player finds it by that.
        NetworkGlobals ng = Obj("NetworkGlobals", null).AddComponent<NetworkGlobals>();
        ng.matchTime = 90;
        ng.scoreTime = 30;

        GameObject boardObject = Obj("Board", null);
        Sound(boardObject, "Shuffle", 1);
        Board board = boardObject.AddComponent<Board>();
        board.width = 5;
        board.height = 5;
        board.ng = ng;

        GameObject tile = Obj("Tile", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(BackgroundTile));
        // Engine.Clone copies a source's tag, so a copy of this prefab carries bgtile too.
        tile.tag = "bgtile";
        tile.GetComponent<BoxCollider2D>().size = new Vector2(1, 1.32f);
        board.tilePrefab = Prefab(tile);
        board.animatedCard = Prefab(Obj("AnimatedCard", null, typeof(SpriteRenderer), typeof(AnimatedCard)));

        // The deck's back at the left of the strip above the board, the five next cards beside it.
        GameObject next = Obj("NextCards", null, typeof(SpriteRenderer));
        next.transform.position = new Vector3(-1, 7.2f, 0);
        next.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Cards/Back Blue 1");
        for (int i = 0; i < 5; i++)
        {
            // The position is set after parenting and is a world position: x = 0 to 4 at y = 7.2,
            // one unit apart and to the right of the deck back at x = -1. Children are made in
            // index order, so NextCard i is child i.
            Obj("NextCard" + i, next.transform, typeof(SpriteRenderer), typeof(NextCardAnim)).transform.position = new Vector3(i, 7.2f, 0);
        }
        // NextCards is added only after its five children exist.
        board.nextCards = next.AddComponent<NextCards>();

        board.pointsLabel = Label("PointsLabel", null);
        GameObject hand = Obj("HandLabel", null, typeof(RectTransform), typeof(Animator), typeof(Image));
        board.lastHandLabel = hand.AddComponent<HandMatchedPopUp>();
        board.lastHandLabel.label = Label("HandLabelText", hand.transform);

        // The timer label's parent holds the Animator that Board sets "BoardEmpty" on.
        GameObject timerPanel = Obj("TimerPanel", null, typeof(RectTransform), typeof(Animator));
        TimerScript timer = timerPanel.AddComponent<TimerScript>();
        timer.timerLabel = Label("TimerLabel", timerPanel.transform);
        timer.tick = Sound(Obj("TickSound", timerPanel.transform), "Tick", 0.5f);
        timer.fastTicking = Sound(Obj("FastTickingSound", timerPanel.transform), "Fast Ticking", 3);
        timer.board = board;
        // The timer's deck is the NetworkGlobals object, the one the comment above says is renamed
        // Deck online.
        timer.deck = ng.gameObject;
        board.timer = timer;

        board.selectSounds = Obj("SelectSounds", null);
        for (int i = 1; i <= 5; i++)
        {
            // Five children, Select1 to Select5, with clips Select 1 to Select 5 of 0.3 seconds
            // each; Board keeps only their parent.
            Sound(Obj("Select" + i, board.selectSounds.transform), "Select " + i, 0.3f);
        }
        GameObject handSound = Obj("HandSound", null);
        for (int i = 1; i <= 3; i++)
        {
            Sound(handSound, "Hand " + i, 1);
        }
        // The three Hand clips are already on this object when PlayRandomSound is attached.
        board.handSound = handSound.AddComponent<PlayRandomSound>();

        // Board keeps the GameObject, not the Text. The text is set and the object hidden here,
        // and it is not a Window, so it is not in windows.
        board.clearedBoardText = Label("ClearedBoardText", null).gameObject;
        board.clearedBoardText.GetComponent<Text>().text = "Board cleared!";
        board.clearedBoardText.SetActive(false);

        board.connectionWindow = Window("ConnectionWindow", null);
        board.connectionLabel = Label("ConnectionLabel", board.connectionWindow.transform);

        board.firstJoinWindow = Window("FirstJoinWindow", null);
        FirstJoin firstJoin = board.firstJoinWindow.AddComponent<FirstJoin>();
        firstJoin.ng = ng;
        firstJoin.firstJoinLabel = Label("FirstJoinLabel", board.firstJoinWindow.transform);
        firstJoin.firstJoinBtn = Ui<Button>("FirstJoinButton", board.firstJoinWindow.transform);

        // The end table gets the first-join window and this scene's own avatar array.
        board.endScoreboard = EndTable(ng, board.firstJoinWindow, avatars);
        board.cheatSheet = Help("CheatSheet");

        GameObject tutorialObject = Obj("Tutorial", null, typeof(Animator));
        // Only the Animator component is disabled, not the object, so the Tutorial script added
        // next still runs.
        tutorialObject.GetComponent<Animator>().enabled = false;
        Tutorial tutorial = tutorialObject.AddComponent<Tutorial>();
        tutorial.board = board;
        tutorial.handCursor = Off(Obj("HandCursor", tutorialObject.transform));
        tutorial.tutorialWindow = Window("TutorialWindow", tutorialObject.transform);
        tutorial.tutorialText = Label("TutorialText", tutorial.tutorialWindow.transform);
        // Tutorial is built last, after Board and NextCards, and is linked back to the board.
        board.tutorial = tutorial;
    }

    /// <summary>The round's end table: rows, XP, level-up window, weekly tab, ad and join button.</summary>
    static GameObject EndTable(NetworkGlobals ng, GameObject firstJoin, Sprite[] avatars)
    {
        GameObject table = Window("EndScoreTable", null);
        Transform t = table.transform;
        // The End Song source, a 30-second clip, sits on the table object itself next to
        // EndScoreTable.
        Sound(table, "End Song", 30);
        EndScoreTable end = table.AddComponent<EndScoreTable>();
        end.ng = ng;
        end.avatars = avatars;
        end.firstJoin = firstJoin;
        // Red 1, green 0.9, blue 0.5; Color's three-argument constructor sets alpha to 1.
        end.localPlayerBg = new Color(1, 0.9f, 0.5f);
        // Rows for this table include the crown and a PlayerScore.
        end.listItemPrefab = ListItem("ScoreItem", true);
        end.listHolder = Obj("ScoreList", t, typeof(RectTransform)).transform;
        end.nextRoundCounter = Label("NextRoundCounter", t);
        end.levelLbl = Label("LevelLabel", t);
        end.xpLbl = Label("XpLabel", t);
        end.xpBar = Ui<Slider>("XpBar", t);
        end.lvlUpWindow = Window("LevelUpWindow", t);
        end.lvlUpText = Label("LevelUpText", end.lvlUpWindow.transform);
        end.lvlUpImage = Ui<Image>("LevelUpImage", end.lvlUpWindow.transform);
        end.levelUpSound = Sound(Obj("LevelUpSound", t), "Level Up", 2);
        end.firstSound = Sound(Obj("FirstSound", t), "First Place", 4);
        end.confettiCamera = Off(Obj("ConfettiCamera", t));
        end.confettiImage = Off(Obj("ConfettiImage", t));
        end.weeklyList = Window("WeeklyList", t);
        end.weeklyScrollView = Obj("WeeklyScrollView", end.weeklyList.transform, typeof(RectTransform)).transform;
        end.currentBtn = Ui<Image>("CurrentTab", t);
        end.weeklyBtn = Ui<Image>("WeeklyTab", t);
        end.joinBtn = Ui<Button>("JoinButton", t);
        end.joinBtn.gameObject.SetActive(false);
        // A root of its own: the table turns it on from its own OnEnable.
        end.ad = Window("Ad", null);
        end.ad.AddComponent<UnityAdsPlacement>();
        return table;
    }

    /// <summary>HelpPokerHands with its children in order: 5 cards, title, description, prev, next.</summary>
    static GameObject Help(string name)
    {
        GameObject help = Window(name, null);
        for (int i = 0; i < 5; i++)
        {
            Ui<Image>("HelpCard" + i, help.transform);
        }
        Label("HelpTitle", help.transform);
        Label("HelpDescription", help.transform);
        Ui<Button>("PrevButton", help.transform);
        Ui<Button>("NextButton", help.transform);
        // HelpPokerHands is added after all nine children exist, in the order the summary gives.
        help.AddComponent<HelpPokerHands>();
        return help;
    }

    /// <summary>A leaderboard row: place, points and name Texts, avatar Image, and on the end table a crown.</summary>
    static GameObject ListItem(string name, bool crown)
    {
        GameObject item = Obj(name, null, typeof(RectTransform), typeof(Image));
        Label("Place", item.transform);
        Label("Points", item.transform);
        Label("Name", item.transform);
        Ui<Image>("Avatar", item.transform);
        if (crown)
        {
            // PlayerScore is attached only on crowned rows, and the crown starts inactive.
            item.AddComponent<PlayerScore>().crown = Off(Obj("Crown", item.transform, typeof(RectTransform), typeof(Image)));
        }
        // Turned into a prefab, so the row template takes no part in the frames; once the builder
        // returns, Engine.LoadScene also drops its children from the live objects.
        return Prefab(item);
    }

    static GameObject AvatarButton()
    {
        GameObject root = Obj("AvatarBtn", null, typeof(RectTransform));
        AvatarBtn avatarBtn = root.AddComponent<AvatarBtn>();
        avatarBtn.outline = Ui<Image>("Outline", root.transform);
        avatarBtn.outline.enabled = false;
        avatarBtn.myButton = Ui<Button>("AvatarButton", root.transform);
        // The Button's image field is set to an Image added on the button's own object.
        avatarBtn.myButton.image = avatarBtn.myButton.gameObject.AddComponent<Image>();
        avatarBtn.myButton.interactable = false;
        // The cast holds because Ui creates every object with a RectTransform.
        avatarBtn.btnRect = (RectTransform)avatarBtn.myButton.transform;
        avatarBtn.lockIcon = Obj("LockIcon", root.transform, typeof(RectTransform), typeof(Image));
        return Prefab(root);
    }

    static Sprite[] Avatars()
    {
        // Thirty entries, indexes 0 to 29; GameServer's unlock list likewise holds 0 followed by 1
        // to 29.
        Sprite[] avatars = new Sprite[30];
        for (int i = 0; i < avatars.Length; i++)
        {
            avatars[i] = new Sprite { name = "Avatar " + i };
        }
        return avatars;
    }

    static void MainCamera(float x, float y, float size)
    {
        GameObject cam = Obj("Main Camera", null, typeof(Camera));
        cam.tag = "MainCamera";
        // z = -10 puts the camera in front of objects at z = 0, such as the next cards.
        cam.transform.position = new Vector3(x, y, -10);
        cam.GetComponent<Camera>().orthographicSize = size;
    }

    static GameObject Obj(string name, Transform parent, params Type[] types)
    {
        // A null parent leaves a root object. Engine.LoadScene activates only the roots made
        // during the build and reaches their children from them.
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(parent);
        return go;
    }

    static T Ui<T>(string name, Transform parent) where T : Component
    {
        // RectTransform is listed first, so UI objects get it in place of a plain Transform.
        return Obj(name, parent, typeof(RectTransform), typeof(T)).GetComponent<T>();
    }

    static Text Label(string name, Transform parent)
    {
        return Ui<Text>(name, parent);
    }

    /// <summary>Windows start inactive; the game or the host opens them.</summary>
    static GameObject Window(string name, Transform parent)
    {
        GameObject window = Off(Obj(name, parent, typeof(RectTransform)));
        windows.Add(window);
        return window;
    }

    static GameObject Off(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    static GameObject Prefab(GameObject go)
    {
        // MakePrefab marks the object as an asset and moves it from the live objects to the prefab
        // list.
        return Engine.MakePrefab(go);
    }

    static AudioSource Sound(GameObject go, string clip, float length)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = new AudioClip { name = clip, length = length };
        return source;
    }
}

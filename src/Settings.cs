/*
 * Drives the settings screen. Initialize loads sound, music, name and avatar from PlayerPrefs and
 * wires up the name field. The toggles update icons, labels and stored values. The avatar,
 * name-in-use and pin windows tell the main menu which window is current. A changed name or an
 * entered pin goes to server.Login with this object as the callback, and Callback applies the
 * reply.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class Settings : MonoBehaviour, ICallback {

    public MainMenu menu;
    public bool sound = true;
    public bool music = true;
    public string playerName = "Player";
    public InputField nameField;
    public InputField pinField;
    public GameObject musicIconOn;
    public GameObject musicIconOff;
    public GameObject soundIconOn;
    public GameObject soundIconOff;
    public Text musicLabel;
    public Text soundLabel;
    public GameObject avatarSelectionWindow; //Popup window for selecting the avatar
    public Image currentAvatar; //Current avatar
    public AvatarGrid avatarGrid;
    public WelcomeMessage server;
    public GameObject nameInUse;
    public GameObject pinWindow;
    public Text mypin;

    // Use this for initialization
    void Start () {
        Initialize();
	}

    //Turn referenced static variable and set the settings to corresponding values
    public void Initialize() {
        //initialize avatar grid
        avatarGrid.Initialize(false);
        //set avatar, this value is locally stored on the device. It is in turn given to the server upon login.
        currentAvatar.sprite = avatarGrid.avatarSprites[PlayerPrefs.GetInt("Avatar")];

        sound = true;
        music = true;
        playerName = "Player";
        // Only -1 means off, and PlayerPrefs returns 0 for a missing key, so an unset preference
        // counts as on; passing true then stores it as 1.
        if (PlayerPrefs.GetInt("sound") == -1) {
            SoundOff(true);
        } else {
            SoundOn(true);
        }
        if (PlayerPrefs.GetInt("music") == -1) {
            MusicOff(true);
        } else {
            MusicOn(true);
        }
        if(PlayerPrefs.GetString ("name") != string.Empty) {
            playerName = PlayerPrefs.GetString ("name");
        }
        nameField.text = playerName;

        // Old listeners are removed first so that calling Initialize again does not attach a
        // second ValueChangeCheck handler.
        nameField.onEndEdit.RemoveAllListeners();
        nameField.onEndEdit.AddListener(delegate { ValueChangeCheck(); });
    }

    internal void RefreshData() {
        nameField.text = PlayerPrefs.GetString("name");
    }

    /// <summary>
    /// A login request is sent only when the field differs from the saved name; it passes the saved
    /// name and pin, the new name and an empty pin, and the reply comes back through Callback.
    /// </summary>
    public void ValueChangeCheck() {
        if (nameField.text != PlayerPrefs.GetString("name")) {
            server.Login(PlayerPrefs.GetString("name"), PlayerPrefs.GetString("pin"), nameField.text, string.Empty, null, this);
        }
        Debug.Log("Value Changed");
    }

    public void UpdateName (string newName) {
        playerName = newName;
        nameField.text = newName;
    }

    /// <summary>
    /// Flips the current state and always writes it to PlayerPrefs.
    /// </summary>
    public void ToggleSound () {
        if (sound) {
            SoundOff(true);
        } else {
            SoundOn(true);
        }
    }

    public void ToggleMusic () {
        if (music) {
            MusicOff(true);
        } else {
            MusicOn(true);
        }
    }

    public void SoundOn (bool updatePrefs) {
        sound = true;
        soundIconOn.SetActive(true);
        soundIconOff.SetActive(false);
        soundLabel.text = "Sounds: ON";
        if (updatePrefs) {
            PlayerPrefs.SetInt("sound", 1);
        }
    }
    public void SoundOff (bool updatePrefs) {
        sound = false;
        soundIconOn.SetActive(false);
        soundIconOff.SetActive(true);
        soundLabel.text = "Sounds: OFF";
        if (updatePrefs) {
            PlayerPrefs.SetInt("sound", -1);
        }
    }
    public void MusicOn (bool updatePrefs) {
        music = true;
        musicIconOn.SetActive(true);
        musicIconOff.SetActive(false);
        musicLabel.text = "Music: ON";
        if (updatePrefs) {
            PlayerPrefs.SetInt("music", 1);
        }
        // Music starts on every call, including the one from Initialize.
        menu.StartMusic();
    }

    public void MusicOff (bool updatePrefs) {
        music = false;
        musicIconOn.SetActive(false);
        musicIconOff.SetActive(true);
        musicLabel.text = "Music: OFF";
        menu.StopMusic();
        if (updatePrefs) {
            PlayerPrefs.SetInt("music", -1);
        }
    }


    //Avatar Window methods

    // Opens the avatar selector window
    public void openAvatarSelection () {
        avatarSelectionWindow.SetActive(true);
        //change the selected window on the main menu class
        menu.windowOpened = avatarSelectionWindow;
    }
    //closes avatar selector window
    public void closeAvatarSelection () {
        //update the current avatar with the one selected
        currentAvatar.sprite = avatarGrid.avatarSprites[PlayerPrefs.GetInt("Avatar")];
        avatarSelectionWindow.SetActive(false);
        ///change the selected window on the main menu class
        menu.windowOpened = menu.settingsWindow;
    }

    public void showNameInUse() {
        menu.windowOpened = nameInUse;
        nameInUse.SetActive(true);
        menu.windowOpened = nameInUse;
        // The pin field is cleared so a new pin can be typed for the taken name.
        pinField.text = string.Empty;
    }

    public void closeNameInUse() {
        menu.windowOpened = menu.settingsWindow;
        // Puts the field back to the saved name and avatar, dropping the edit the server did not
        // confirm.
        nameField.text = PlayerPrefs.GetString("name");
        currentAvatar.sprite = avatarGrid.avatarSprites[PlayerPrefs.GetInt("Avatar")];
        nameInUse.SetActive(false);
    }

    public void showPinWindow() {
        menu.windowOpened = pinWindow;
        mypin.text = PlayerPrefs.GetString("pin");
        pinWindow.SetActive(true);
    }
    public void closePinWindow() {
        menu.windowOpened = menu.settingsWindow;
        pinWindow.SetActive(false);
    }
    public void checkPin() {
        // Unlike ValueChangeCheck, this sends the typed pin, so the server can accept a name that
        // is already taken when the pin matches its record.
        server.Login(PlayerPrefs.GetString("name"), PlayerPrefs.GetString("pin"), nameField.text, pinField.text, null, this);
    }
    //For Copying the pin
    public void copyPin() {
        // TextEditor's SelectAll and Copy put the shown pin on the system clipboard.
        TextEditor te = new TextEditor();
        te.text = mypin.text;
        te.SelectAll();
        te.Copy();
    }


    public void Callback(UnityWebRequest w) {
        // On network or HTTP errors the reply is only logged, and nothing is saved.
        if (w.isNetworkError || w.isHttpError) {
            Debug.Log(w.error);
        } else {
            Debug.Log("DATA: " + w.downloadHandler.text);
            // A reply equal to the entered name confirms the change, and it becomes the saved
            // name.
            if (w.downloadHandler.text == nameField.text) {
                PlayerPrefs.SetString("name", nameField.text);

            } else {
                string[] lines = w.downloadHandler.text.Split('|');
                // Any reply that is not six '|'-separated fields is treated as the name being in
                // use, and the pin window is shown.
                if (lines.Length != 6) {
                    showNameInUse();
                    gameObject.SetActive(true);
                } else {
                    closeNameInUse();
                    int c = 0;
                    // The third field is read as a count; for example, a reply like a|b|4|c|d|e
                    // gives 4 and sets Rate, while a failed parse leaves 0.
                    int.TryParse(lines[2], out c);
                    if (c >= 3) {
                        PlayerPrefs.SetInt("Rate", 1);
                    }
                    avatarGrid.Initialize(true);
                }
            }

        }
    }
}

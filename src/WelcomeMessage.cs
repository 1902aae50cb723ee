/*
 * Handles startup tasks. It initializes the ads service, logs in silently with the name and pin
 * stored in PlayerPrefs, and shows the server's news message once per distinct text. A successful
 * login writes the player's name, pin, level, experience, avatar and unlocked data back into
 * PlayerPrefs, where the stats window reads Level and Exp. Other scripts can call Login or
 * startLogin with an ICallback to learn the outcome.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Monetization;
/// <summary>
/// Receives the finished login request; the request is disposed right after Callback returns, so it
/// must not be kept.
/// </summary>
public interface ICallback
{
    void Callback(UnityWebRequest w);
}
public class WelcomeMessage : MonoBehaviour {
    public GameObject MessagePanel;
    public Text title;
    public Text msg;
    string gameId = "YOUR_UNITY_ADS_GAME_ID";

    // Use this for initialization
    void Start () {
        Monetization.Initialize (gameId, false);

        startLogin(null);
        StartCoroutine(LoadMsg());
	}

    public void startLogin(ICallback callback)
    {
        string name = PlayerPrefs.GetString("name");
        string pin = PlayerPrefs.GetString("pin");
        string device = SystemInfo.deviceUniqueIdentifier;
        // With an empty new name, any reply that does not have six fields is logged as a wrong
        // pin.
        Login(name, pin, string.Empty, string.Empty, device, callback);
    }
    public void Login(string myname, string pin, string newName, string newNamePin, string deviceId, ICallback caller)
    {
       StartCoroutine(loginTry(myname, pin, newName, newNamePin, deviceId, caller));
    }
    IEnumerator loginTry(string playername, string pin, string newName, string newNamePin, string deviceId, ICallback caller)
    {
        if (deviceId == null)
        {
            deviceId = SystemInfo.deviceUniqueIdentifier;
        }

        string myurl = "https://game-server.example/fivecards/server/requestname.php";
        WWWForm form = new WWWForm();
        form.AddField("name", playername);
        form.AddField("pin", pin);
        form.AddField("newname", newName);
        form.AddField("newpin", newNamePin);
        form.AddField("deviceID", SystemInfo.deviceUniqueIdentifier);
        Debug.Log("Login attempt...");
        using (UnityWebRequest w = UnityWebRequest.Post(myurl, form))
        {
            yield return w.SendWebRequest();
            if (w.isNetworkError || w.isHttpError)
            {
                Debug.Log(w.error);
            }
            else
            {

                Debug.Log("DATA: " + w.downloadHandler.text.Length + " bytes");
                string[] data = w.downloadHandler.text.Split('|');
                // A reply of six '|'-separated fields is taken as success, and fields that fail to
                // parse as numbers are stored as 0.
                if (data.Length == 6)
                {
                    PlayerPrefs.SetString("name", data[0]);
                    PlayerPrefs.SetString("pin", data[1]);
                    int lvl = 0;
                    int.TryParse(data[2], out lvl);
                    PlayerPrefs.SetInt("Level", lvl);
                    int exp = 0;
                    int.TryParse(data[3], out exp);
                    PlayerPrefs.SetInt("Exp", exp);
                    int avatar = 0;
                    int.TryParse(data[4], out avatar);
                    PlayerPrefs.SetInt("Avatar", avatar);
                    PlayerPrefs.SetString("Unlocked", data[5]);
                }
                else
                {
                    if (newName != string.Empty)
                    {
                        // A rename is confirmed only when the whole reply equals the requested new
                        // name.
                        if (w.downloadHandler.text == newName)
                        {
                            Debug.Log("Name changed succesfully");
                        }
                    }
                    else
                        Debug.Log("Wrong pin for that username");
                }
            }
            // The caller is notified after every outcome, including network and HTTP errors, and
            // can inspect the request's error and text.
            if(caller!=null)
            caller.Callback(w);
        }
    }
    IEnumerator LoadMsg()
    {
        using (WWW www = new WWW("http://game-server.example/fivecards/server/message.txt"))
        {
            yield return www;
            // The last message shown is stored under msg, so the same text is not shown again on
            // later starts.
            if (www.text != string.Empty&&www.text != PlayerPrefs.GetString("msg"))
            {
                // The first line is the title; the body starts two characters after the newline,
                // which assumes a blank line. A text with no newline is all title, and the body is
                // empty when nothing follows.
                int titleEnd = www.text.IndexOf("\n", 0);
                if (titleEnd < 0)
                {
                    titleEnd = www.text.Length;
                }
                // For example, the text News, newline, newline, Hello gives titleEnd 4, the title
                // "News" and the body "Hello" starting at index 6.
                title.text = www.text.Substring(0, titleEnd);
                msg.text = www.text.Substring(Mathf.Min(titleEnd + 2, www.text.Length));
                MessagePanel.SetActive(true);
                PlayerPrefs.SetString("msg", www.text);
            }
        }
    }
    public void closeWindow()
    {
        MessagePanel.SetActive(false);
    }
}

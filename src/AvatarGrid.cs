/*
 * Builds one AvatarBtn per sprite under this object, decides which are unlocked from the stored
 * level and unlock list, and marks the stored avatar as selected. A click goes from
 * AvatarBtn.selectAvatar to avatarSelected. That method moves the outline, stores the index and
 * posts it with the stored name and pin in a coroutine. currentlySelected is the shared state that
 * lets each new choice deselect the previous one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class AvatarGrid : MonoBehaviour
{
    public GameObject avatarBtnPrefab;
    AvatarBtn currentlySelected;
    public Sprite[] avatarSprites;
    string unlocked;
    bool initialized;
    public Text keepPlayingText;

    // Start is called before the first frame update
    void Start()
    {
        Initialize(false);
        // The level threshold only picks this message; it does not change which buttons unlock.
        if (PlayerPrefs.GetInt("Level") >= 29)
        {
            keepPlayingText.text = "Cool! You've unlocked all avatars!";
        }
        else
        {
            keepPlayingText.text = "Keep playing to unlock all avatars.";
        }
    }

    public void Initialize(bool forceReinit)
    {
        // Repeat calls do nothing unless forced, so Start does not rebuild a grid that was already
        // built.
        if (initialized == true && forceReinit == false)
        {
            return;
        }

        // Destroy takes effect at the end of the frame, so the old buttons still exist while the
        // new ones are added.
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }

        initialized = true;

        int currentIndex = 0;
        

        int avatar = PlayerPrefs.GetInt("Avatar");

        unlocked = string.Empty;
        if (PlayerPrefs.GetString("Unlocked") != string.Empty)
        {
            unlocked = PlayerPrefs.GetString("Unlocked");
        }

        int myLevel = PlayerPrefs.GetInt("Level");



        foreach (Sprite s in avatarSprites)
        {
            bool unlock = false;
            GameObject a = Instantiate(avatarBtnPrefab, transform);
            
            AvatarBtn ab = a.GetComponent<AvatarBtn>();
            // Example: with a short list and level 3, buttons 0 to 3 unlock. With a long list
            // whose second entry is "7", avatar 7 unlocks once the level is at least 1.
            string[] avatarIndexes = unlocked.Split(',');
            // IndexOf gives -1 when the avatar is not listed, which stays locked.
            var results = System.Array.IndexOf(avatarIndexes, currentIndex.ToString());
            // A stored list longer than 50 characters unlocks by position; otherwise the avatars up
            // to the level are unlocked in their own order.
            if (unlocked.Length > 50 ? results >= 0 && results <= myLevel : currentIndex <= myLevel)
            {
                unlock = true;
            }


            //Always unlock the first avatar
            else if (currentIndex == 0)
            {
                unlock = true;
            }

            

            ab.setAvatar(this, s, unlock, currentIndex);

            
            // If the stored index matches no sprite, no button is marked here.
            if (avatar == currentIndex)
            {
                ab.selectAvatar(false);
                currentlySelected = ab;
            }

            currentIndex++;
        }
    }

    /// <summary>
    /// Called by a button's selectAvatar(true), never during Initialize.
    /// </summary>
    internal void avatarSelected(AvatarBtn avatarBtn)
    {
        if (currentlySelected != null)
        {
            currentlySelected.deselect();
        }
        currentlySelected = avatarBtn;
        PlayerPrefs.SetInt("Avatar", avatarBtn.index);

        StartCoroutine(changeAvatar(PlayerPrefs.GetString("name"), PlayerPrefs.GetString("pin"), avatarBtn.index));
    }

    /// <summary>
    /// The outcome is only logged; the choice already stored in PlayerPrefs is kept either way.
    /// </summary>
    IEnumerator changeAvatar(string playername, string pin, int avatar)
    {
        string myurl = "https://www.game-server.example/fivecards/server" + "/avatarupdate.php";

        WWWForm form = new WWWForm();
        form.AddField("name", playername);
        form.AddField("pin", pin);
        form.AddField("avatar", avatar);




        using (UnityWebRequest w = UnityWebRequest.Post(myurl, form))
        {
            yield return w.SendWebRequest();
            if (w.isNetworkError || w.isHttpError)
            {
                Debug.Log(w.error);
            }
            else
            {
                Debug.Log("AvatarUpdate: " + w.downloadHandler.text);
            }
        }
    }
}

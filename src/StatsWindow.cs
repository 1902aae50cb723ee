/*
 * Shows the player's level and experience from PlayerPrefs, and a weekly ranking list downloaded
 * as text, refreshing both each time the window is enabled. Progress is measured inside the
 * current level using summed per-level thresholds. The list is cleared and rebuilt from the
 * downloaded lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StatsWindow : MonoBehaviour {
    public Text levelLbl;
    public Text xpLbl;
    public Slider xpBar;
    public GameObject listItemPrefab;
    public Transform weeklyScrollView;
    /// <summary>
    /// Experience each level needs, not running totals; the 29 entries cover stored levels 0 to 28.
    /// </summary>
    int[] lvlTreshold = new int[] { 2000, 3000, 5000, 5000, 8000, 8000, 10000, 10000, 10000, 10000, 10000, 12000, 12000, 12000, 12000, 12000, 12000, 15000, 15000, 15000, 15000, 15000, 15000, 15000, 15000, 18000, 20000, 20000, 20000 };
    public Sprite[] avatars;

    private void OnEnable()
    {
        DataUpdate();
        StartCoroutine(LoadResults());
    }
    public void ClearList(Transform thelist)
    {
        foreach (Transform child in thelist)
        {
            Destroy(child.gameObject);
        }
    }
    void DataUpdate()
    {
        int lvl = PlayerPrefs.GetInt("Level");
        if (lvl == 29)
        {
            levelLbl.text = "Level 30";
            xpLbl.text = "Maximum level reached";
            xpBar.value = 1;
        }
        else
        {
            int exp = PlayerPrefs.GetInt("Exp");
            int newTresh = 0;
            int oldTresh = 0;
            // Sums the thresholds to get the experience at the start and end of the current level.
            // For example, stored level 1 with 2500 exp gives old 2000 and new 5000, so the label
            // reads Level 2 and 500/3000, and the bar is 0.167.
            for (int i = 0; i <= lvl; i++)
            {
                if (i < lvl)
                    oldTresh += lvlTreshold[i];

                newTresh += lvlTreshold[i];
            }
            levelLbl.text = "Level " + (lvl + 1);
            xpLbl.text = (exp - oldTresh) + "/" + (newTresh - oldTresh);
            xpBar.value = (exp - oldTresh) / (float)(newTresh - oldTresh);
        }
    }
    IEnumerator LoadResults()
    {
        using (WWW www = new WWW("http://game-server.example/fivecards/server/weekly.txt"))
        {
            yield return www;
            Debug.Log(www.text);
            ClearList(weeklyScrollView);
            // Each line is one entry with '/'-separated fields, and lines with fewer than seven
            // fields, such as a trailing empty line, are skipped. Field 0 goes to the first child,
            // field 2 to the second and field 1 to the third.
            string[] entries = www.text.Split('\n');
            foreach (string entry in entries)
            {
                string[] fields = entry.Split('/');
                if (fields.Length < 7)
                    continue;
                GameObject newEntry = Instantiate(listItemPrefab);
                newEntry.transform.GetChild(0).GetComponent<Text>().text = fields[0];
                newEntry.transform.GetChild(1).GetComponent<Text>().text = fields[2];
                newEntry.transform.GetChild(2).GetComponent<Text>().text = fields[1];
                int avatarNum = 0;
                // An unparsable avatar, or a number outside the avatars array, falls back to 0.
                int.TryParse(fields[6],out avatarNum);
                if (avatarNum < 0 || avatarNum >= avatars.Length)
                    avatarNum = 0;
                newEntry.transform.GetChild(3).GetComponent<Image>().sprite = avatars[avatarNum];
                newEntry.transform.SetParent(weeklyScrollView, false);
            }
        }
    }
}

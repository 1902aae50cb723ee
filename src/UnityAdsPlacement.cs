/*
 * Shows a video ad from the placement named by placementId whenever the object is enabled, waiting
 * until the placement is ready. adShowing is true from the moment the ad is shown until its result
 * arrives. The result handler then tells the attached score table, if any, that the ad is over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Monetization;

public class UnityAdsPlacement : MonoBehaviour
{

    public bool adShowing;
    public string placementId = "video";

    void OnEnable()
    {
        ShowAd();
    }
    public void ShowAd()
    {
        StartCoroutine(ShowAdWhenReady());
    }

    IEnumerator ShowAdWhenReady()
    {
        // Polls once per frame with no time limit.
        while (!Monetization.IsReady(placementId))
        {
            yield return null;
        }
        ShowAdPlacementContent ad = Monetization.GetPlacementContent(placementId) as ShowAdPlacementContent;
        if (ad != null)
        {
            adShowing = true;
            ad.Show(HandleShowResult);
        }
        else
        {
            // Content that is not an ad counts as an ad that failed to show.
            HandleShowResult(ShowResult.Failed);
        }
    }

    void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
        adShowing = false;
        // scoreTable is set from outside; when it is unset, the result is only logged.
        if(scoreTable != null)
        {
            scoreTable.AdFinished();
        }
    }

    internal EndScoreTable scoreTable;
}

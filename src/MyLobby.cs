/*
 * On start it asks the matchmaker for matches, joins the first one listed or creates a match when
 * none exist, and logs the outcome of each step.
 */
using UnityEngine;

using UnityEngine.Networking;
using UnityEngine.Networking.Types;

using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Networking.Match;




public partial class MyLobby : NetworkLobbyManager
{
	
    void Start()
    {
        StartMatchMaker();
        // Requests the first page of up to 10 matches with no name filter; the reply arrives in
        // OnMatchList.
        matchMaker.ListMatches(0, 10, string.Empty, true, 0, 0, OnMatchList);
    }

    void Update()
    {
    }

    void JoinMatch(MatchInfoSnapshot match)
    {
        matchMaker.JoinMatch(match.networkId, string.Empty, string.Empty, string.Empty, 0, 0, OnMatchJoined);
    }

    void CreateMatch()
    {
        // Uses the manager's matchName and matchSize, advertises the match and sets no password;
        // the reply arrives in OnMatchCreate.
        matchMaker.CreateMatch(matchName, matchSize, true, string.Empty, string.Empty, string.Empty, 0, 0, OnMatchCreate);
    }

    public override void OnMatchList(bool success, string extendedInfo, List<MatchInfoSnapshot> matchList)
    {
        base.OnMatchList(success, extendedInfo, matchList);

        if (!success)
        {
            Debug.Log("Match list failed to load");
            
        }
        else
        {
            Debug.Log("Succesfully listed matches");
            // With several matches listed, the first is always taken; an empty list makes this
            // client create one instead.
            if (matchList.Count > 0)
            {
                this.JoinMatch(matchList[0]);
            } else
            {
                this.CreateMatch();
            }
        }
    }

    public override void OnMatchJoined(bool success, string extendedInfo, MatchInfo matchInfo)
    {
        base.OnMatchJoined(success, extendedInfo, matchInfo);

        if (!success)
        {
            Debug.Log("Failed to join match");
        }
        else
        {
            Debug.Log("Joined match " + matchInfo.networkId);
        }
    }
    public override void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo) 
    {
        base.OnMatchCreate(success, extendedInfo, matchInfo);

        if (!success)
        {
            Debug.Log("Failed to create match " + extendedInfo);
        } else
        {
            Debug.Log("Created match " + matchInfo.networkId);
        }
    }
}

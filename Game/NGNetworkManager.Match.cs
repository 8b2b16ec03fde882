using UnityEngine.Networking.Match;
using System.Collections;
using System.Collections.Generic;

public partial class NGNetworkManager
{
    /// <summary>
    /// The players a match is for: two in a ranked match, the player alone (against the bot) otherwise.
    /// </summary>
    internal int PlayersForMatch
    {
        get { return _matchType == MatchType.RankedMatch ? 2 : 1; }
    }

    /// <summary>
    /// Hosts a ranked match for two players and lists it, so a later search can join it.
    /// </summary>
    void CreateNewMatch()
    {
        _isMatchmaking = true;
        StartCoroutine(CreateNewRankedMatch());
    }

    /// <summary>
    /// Stopping the host leaves the lobby for the main menu (a ranked host that waited in vain, or
    /// left); after a played match CalculateScores then shows the results.
    /// </summary>
    public override void OnLobbyStopHost()
    {
        GUIManager.instance.HideConnectingScreen();
        GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
    }

    IEnumerator CreateNewRankedMatch()
    {
        var createMatchRequest = new CreateMatchRequest();
        createMatchRequest.name = "v" + serverVersion + "--" + ProfileManager.m_PlayerName;
        createMatchRequest.matchAttributes = new Dictionary<string, long>();
        createMatchRequest.matchAttributes.Add("host", 1);
        createMatchRequest.matchAttributes.Add("server", 0);
        createMatchRequest.matchAttributes.Add("client", 0);
        createMatchRequest.matchAttributes.Add("public", 1);
        createMatchRequest.matchAttributes.Add("local", 0);
        createMatchRequest.matchAttributes.Add("version", server_version);
        createMatchRequest.matchAttributes.Add("domain", server_domain);
        createMatchRequest.matchAttributes.Add("maxSize", PlayersForMatch);
        createMatchRequest.matchAttributes.Add("curSize", 1);
        createMatchRequest.publicAddress = "";
        createMatchRequest.isPrivate = false;
        createMatchRequest.advertise = true;
        yield return null;

        if(matchMaker == null)  StartMatchMaker();
        matchMaker.CreateMatch(createMatchRequest, OnMatchCreate);

        while (_currentMatchID == 0)
        {
            yield return null;
        }
    }
}

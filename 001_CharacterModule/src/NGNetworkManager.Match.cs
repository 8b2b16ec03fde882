using UnityEngine.Networking.Match;
using System.Collections;
using System.Collections.Generic;

public partial class NGNetworkManager
{
    /// <summary>
    /// Hosts a ranked match for two players and lists it, so a later search can join it.
    /// </summary>
    void CreateNewMatch()
    {
        _isMatchmaking = true;
        StartCoroutine(CreateNewRankedMatch());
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
        createMatchRequest.matchAttributes.Add("maxSize", 2);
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

/*
 * Asks the server for the leaderboard each time the component is enabled. It fills one list with
 * the "toplist" entries followed by the "position" entries and raises OnLeaderboardUpdated so
 * other code can read rows by index. While loading, the grids are hidden behind a loading
 * indicator. Afterwards the player grid is shown only once the player's rank reaches the
 * configured level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

internal class LeaderboardPlayer
{
	internal string id;
	internal int position;
	internal string name;
	internal int score;
    internal int xp;

	internal LeaderboardPlayer(string _id, int _position, string _name, int _score, int _xp)
	{
		id = _id;
		position = _position;
		name = _name;
		score = _score;
        xp = _xp;
	}
}

public class Leaderboard : MonoBehaviour
{
	public UILabel m_LoadingLabel;
	public UISprite m_LoadingIndicator;
	public UIGrid m_TopGrid;
	public UIGrid m_PlayerGrid;
	public UILabel RankedUnlocksLabel;

	/// <summary>
	/// Static and shared by all instances; OnDestroy clears it, dropping every subscriber,
	/// including those registered by other objects.
	/// </summary>
	internal static Action OnLeaderboardUpdated;

	private List<LeaderboardPlayer> m_TopList = new List<LeaderboardPlayer>();

	void Start()
	{

	}

	void OnDestroy()
	{
		OnLeaderboardUpdated = null;
	}
	
	void OnEnable()
	{
		// Kept hidden until a successful response decides whether the unlock message applies.
		NGUITools.SetActive(RankedUnlocksLabel.gameObject, false);
		Refresh();
	}
	
	void Refresh()
	{
		StartCoroutine(RequestLeaderboard());
	}

	IEnumerator RequestLeaderboard()
	{
		ShowLoadingUI(true);

        Dictionary<string, string> header = ProfileManager.GetWWWHeader();
        WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/toplist/" + ProfileManager.m_PlayerId, null, header);

        yield return www;

        // On error, the loading UI stays up and the grids stay hidden, because
        // ShowLoadingUI(false) runs only on success; the request object is disposed either way.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Player data returned error on saving: " + www.error);
        }
        else
        {
            OnDataReceived(www.text);

            // A short pause after processing comes before the loading UI is swapped for the grids.
            yield return new WaitForSeconds(0.25f);

            ShowLoadingUI(false);

			int playerLevel = ProfileManager.m_PlayerRank;
			// The level comes from game config and defaults to 5; with that default, rank 4 hides
			// the player grid and shows "Ranked play unlocked at player level 5".
			int rankedRequired = (int) ConfigData.GetGameConfig().GetConfigValue("RANKED_UNLOCKS_AT_LEVEL", 5f);
			bool showPosition = playerLevel >= rankedRequired;

			NGUITools.SetActive(m_PlayerGrid.gameObject, showPosition);
			NGUITools.SetActive(RankedUnlocksLabel.gameObject, !showPosition);

			RankedUnlocksLabel.text = "Ranked play unlocked at player level " + rankedRequired.ToString();
    	}

        ToolKit.DisposeWWW(www);
	}

	internal void OnDataReceived(string data)
	{
		// Unity's overloaded comparison makes a destroyed component equal null, so a response that
		// arrives after destruction is ignored.
		if (this == null)
		{
			return;
		}
		
		// Each response replaces the previous rows. Toplist entries come first and the player's
		// position entries follow, so indexes past the toplist count address the position rows.
		m_TopList.Clear();
		JSONObject json = new JSONObject(data);
		
		if (json && json["toplist"].IsArray)
		{
			for (int i = 0 ; i < json["toplist"].Count ; i++)
			{
                if (!json["toplist"][i].HasField("id"))
                {
                    // Placeholders keep the list indexes aligned with the server array positions.
                    m_TopList.Add(new LeaderboardPlayer(string.Empty, -1, string.Empty, -1, -1));
                }
                else
                {
                    string playerId = json["toplist"][i]["id"].str;
                    // JSON numbers are read as floats and truncated to int.
                    int position = (int)json["toplist"][i]["position"].n;
                    string playerName = json["toplist"][i]["name"].str;
                    int playerScore = (int)json["toplist"][i]["score"].n;
                    int playerXP = (int)json["toplist"][i]["xp"].n;

                    m_TopList.Add(new LeaderboardPlayer(playerId, position, playerName, playerScore, playerXP));
                }
			}
		}

		if (json && json["position"].IsArray)
		{
			for (int i = 0 ; i < json["position"].Count ; i++)
			{
                if (!json["position"][i].HasField("id"))
                {
                    m_TopList.Add(new LeaderboardPlayer(string.Empty, -1, string.Empty, -1, -1));
                }
                else
                {
			
                    string playerId = json["position"][i]["id"].str;
                    int position = (int)json["position"][i]["position"].n;
                    string playerName = json["position"][i]["name"].str;
                    int playerScore = (int)json["position"][i]["score"].n;
                    int playerXP = (int)json["position"][i]["xp"].n;
                    
                    m_TopList.Add(new LeaderboardPlayer(playerId, position, playerName, playerScore, playerXP));
                }
			}
		}

        if (OnLeaderboardUpdated != null)
            OnLeaderboardUpdated();
	}

	/// <summary>
	/// An out-of-range index returns null instead of throwing.
	/// </summary>
	internal LeaderboardPlayer GetLeaderboardPlayerAt(int idx)
	{
		if (m_TopList == null || idx < 0 || idx >= m_TopList.Count)
		{
			return null;
		}

		return m_TopList[idx];
	}

    internal bool IsInitialized()
    {
        // True once any row exists, placeholders included.
        return m_TopList.Count > 0;
    }
	
	private void ShowLoadingUI(bool b)
	{
		NGUITools.SetActive(m_LoadingLabel, b);
		NGUITools.SetActive(m_LoadingIndicator, b);
		NGUITools.SetActive(m_TopGrid.gameObject, !b);
		NGUITools.SetActive(m_PlayerGrid.gameObject, !b);
	}
}

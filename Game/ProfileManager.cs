/*
 * Holds the player's profile in static fields and keeps it in step with the game server. On Start,
 * LoadPlayerData waits for the network manager and the configs, then fetches /player and clamps
 * and stores the values. It then sets up free chests, notifications and the day-1 XP boost, raises
 * OnProfileLoaded, and either hides the loading screen or starts the tutorial. SavePlayerData
 * posts the same fields back, but only after a load has finished. Every request carries the
 * headers from GetWWWHeader, whose token RenewToken refreshes when the app resumes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Prime31;

using Area730.Notifications;

public class ProfileManager : MonoBehaviour
{
	private static ProfileManager _instance;

	internal static string m_ServerToken = string.Empty;
	internal static string m_PlayerId = string.Empty;
	internal static string m_PlayerName;

	internal static int m_PlayerMedals = 1000;
	internal static int m_PlayerXP = 0;
	internal static int m_PlayerRank = 1;
	internal static int _PlayerGold = 0;
	internal static int _PlayerSilverKeys = 0;
	internal static int _PlayerGoldenKeys = 0;

	internal static int m_LastResultMedals = 0;
	internal static int m_LastResultXP = 0;
	internal static int m_LastResultGold = 0;
	internal static int m_LastResultSilverKeys = 0;
	internal static int m_LastResultGoldenKeys = 0;

	internal static int m_days = 0;
	internal static int m_sessions = 0;

	internal static int m_CampaignProgress = 0;

	internal static bool m_TutorialCompleted = false;

	protected bool m_day1XPBoost = false;

	internal static Action OnProfileLoaded = null;
	internal static Action OnCurrencyUpdate = null;

	private bool _loading;
	private bool _loaded;
	private bool _nameChanged;
	private bool m_RenewingToken = false;

	/// <summary>
	/// The gold and both key setters store the value and fire OnCurrencyUpdate only when it
	/// differs, so writing the same amount raises no event.
	/// </summary>
	internal static int m_PlayerGold
	{
		set
		{
			if(_PlayerGold != value)
			{
				_PlayerGold = value;

				if(OnCurrencyUpdate != null)
					OnCurrencyUpdate();
			}
		}

		get
		{
			return _PlayerGold;
		}
	}

	internal static int m_PlayerSilverKeys
	{
		set
		{
			if(_PlayerSilverKeys != value)
			{
				_PlayerSilverKeys = value;

				if(OnCurrencyUpdate != null)
					OnCurrencyUpdate();
			}
		}

		get
		{
			return _PlayerSilverKeys;
		}
	}

	internal static int m_PlayerGoldenKeys
	{
		set
		{
			if(_PlayerGoldenKeys != value)
			{
				_PlayerGoldenKeys = value;

				if(OnCurrencyUpdate != null)
					OnCurrencyUpdate();
			}
		}

		get
		{
			return _PlayerGoldenKeys;
		}
	}

	internal static ProfileManager Instance
	{
		get
		{
			return _instance;
		}
	}

	internal bool Loaded
	{
		get
		{
			return _loaded;
		}
	}

	internal static bool day1XPBoost
	{
		get
		{
			// Unity's object-to-bool check makes this false when there is no instance or it has
			// been destroyed.
			return Instance && Instance.m_day1XPBoost;
		}
	}

	protected void CheckDay1XPBoost()
	{
		// True only when exactly one day is recorded; re-evaluated after each load and each save.
		m_day1XPBoost = m_days == 1;
	}

	public void OnNameChange()
	{
		_nameChanged = true;

		SavePlayerName();
	}

	private void SavePlayerName()
	{
		// The name comes from the lobby's input field, so LobbyMainMenu.instance must exist when a
		// rename is saved.
		ProfileManager.m_PlayerName = LobbyMainMenu.instance.playerNameInput.value;

		SavePlayer();

		_nameChanged = false;
	}

	internal void SavePlayer()
	{
		StartCoroutine(SavePlayerData());
	}

	private void Awake()
	{
		if(_instance)
		{
			Destroy(gameObject);
			return;
		}

		_instance = this;

		// The device name is the player name until LoadPlayerData reads a non-empty name from the
		// server.
		ProfileManager.m_PlayerName = SystemInfo.deviceName;

		ToolKit.DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		StartCoroutine(LoadPlayerData());
	}

	private void OnDestroy()
	{
		if(_instance == this)
		{
			_instance = null;
			OnProfileLoaded = null;
		}
	}

	private IEnumerator LoadPlayerData()
	{
		AnalyticsEventSender.StartLoading("Authenticating", "PRE");

		// Waits frame by frame for the network manager and then for the configs, which
		// GetRankForXP needs further down.
		while(NGNetworkManager.instance == null)
		{
			yield return null;
		}

		GUIManager.instance.ShowLoadingScreen();
		_loading = true;

		while(!ConfigData.ConfigsLoaded())
		{
			yield return null;
		}

		Dictionary<string, string> header = ProfileManager.GetWWWHeader();

		// A null body makes WWW send a GET; on the first load the x-token header is still empty.
		WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/player", null, header);

		yield return www;

		// On a request error the coroutine ends here with _loaded still false, so saves stay
		// disabled and OnProfileLoaded is not raised.
		if (!String.IsNullOrEmpty(www.error))
		{
			Debug.LogError("Player data returned error on loading: " + www.error);
			yield break;
		}
		else
		{
			JSONObject json = new JSONObject(www.text);

			if(json)
			{
				ProfileManager.m_PlayerId = json.GetString("playerId");
				ProfileManager.m_ServerToken = json.GetString("token");

				if(!String.IsNullOrEmpty(json.GetString("name")))
				{
					ProfileManager.m_PlayerName = json.GetString("name");
					LobbyMainMenu.instance.playerNameInput.value = ProfileManager.m_PlayerName;
				}
				else
				{
					// Deferred with Invoke so the save runs after this coroutine sets _loaded
					// below; a direct call would reach SavePlayerData while _loaded is false and
					// do nothing.
					Invoke("SavePlayer", 0f);
				}

				// Each value is clamped into its range, e.g. a score of -5 becomes 0 and 250000
				// becomes 100000. The currency lines go through the property setters and may raise
				// OnCurrencyUpdate.
				ProfileManager.m_PlayerMedals = Mathf.Clamp(json.GetInt("score"), 0, 100000);
				ProfileManager.m_PlayerXP = Mathf.Clamp(json.GetInt("xp"), 0, 100000);
				ProfileManager.m_CampaignProgress = Mathf.Clamp(json.GetInt("campaign_progress"), 0, 100000);
				ProfileManager.m_PlayerGold = Mathf.Clamp(json.GetInt("gold"), 0, 1000000000);
				ProfileManager.m_PlayerSilverKeys = Mathf.Clamp(json.GetInt("silver_keys"), 0, 1000);
				ProfileManager.m_PlayerGoldenKeys = Mathf.Clamp(json.GetInt("golden_keys"), 0, 1000);
				// Rank is derived from the clamped XP rather than read from the response.
				ProfileManager.m_PlayerRank = GetRankForXP(ProfileManager.m_PlayerXP);

				ProfileManager.m_LastResultMedals = 0;
				ProfileManager.m_LastResultXP = 0;
				ProfileManager.m_LastResultGold = 0;
				ProfileManager.m_LastResultSilverKeys = 0;
				ProfileManager.m_LastResultGoldenKeys = 0;

				m_TutorialCompleted = json.GetBool("tutorial_completed");

				// Received notifications are cleared only when GetField reports a days value and
				// that value is above 1.
				if(json.GetField(ref m_days, "days") && m_days > 1)
				{
					if(NotificationManager.Instance != null)
					{
						NotificationManager.Instance.ClearReceivedNotifications();
					}
				}

				json.GetField(ref m_sessions, "sessions");

				if(json.HasField("free_chest"))
				{
					JSONObject freeChestData = json["free_chest"];

					string timerString = freeChestData.GetString("timestamp", "0");

					long timer = 0;

					DateTime lastChestReceived;

					// A timestamp string that is not a valid long counts as a chest received at
					// the current UTC time.
					if (!long.TryParse(timerString, out timer))
					{
						lastChestReceived = DateTime.UtcNow;
					}
					else
					{
						lastChestReceived = UnixTimeStampToDateTime(timer);
					}

					int chestsInStack = json.GetInt("stack");

					FreeChestManager.InitChestStatus(lastChestReceived, chestsInStack);
				}
				else
				{
					FreeChestManager.initToDefault = true;
					FreeChestManager.InitToDefault();
				}

				//Get Daily notifications only for new users
				if(!_loaded && m_sessions < 2 && m_days == 0 && NotificationManager.Instance != null)
				{
					// !_loaded limits this to the first finished load. Sessions under 2 with days
					// at 0 picks out new players.
					NotificationManager.Instance.ScheduleComeBackNotifications();
				}

				CheckDay1XPBoost();
			}
		}

		_loading = false;
		_loaded = true;

		// Subscribers run before the loading screen is hidden and before any tutorial starts.
		if(OnProfileLoaded != null)
		{
			OnProfileLoaded();
		}

		if(m_TutorialCompleted)
		{
			GUIManager.instance.HideLoadingScreen();
		}
		else
		{
			// Without a completed tutorial, the loading screen gives way to the connecting screen
			// while the FTUE tutorial match is set up and started.
			GUIManager.instance.HideLoadingScreen();
			NGNetworkManager.instance.SetupTutorialMatch();
			GUIManager.instance.ShowConnectingScreen(MatchType.Tutorial);
			TutorialManager.Instance.StartTutorial(TutorialManager.TutorialType.FTUE);
		}

		AnalyticsEventSender.EndLoading();
	}

	private IEnumerator SavePlayerData()
	{
		// Saves are dropped until LoadPlayerData has set _loaded.
		if(!_loaded)
		{
			yield break;
		}
		
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);

		json.AddField("name", ProfileManager.m_PlayerName);
		json.AddField("score", ProfileManager.m_PlayerMedals);
		json.AddField("xp", m_PlayerXP);
		json.AddField("gold", m_PlayerGold);
		json.AddField("silver_keys", m_PlayerSilverKeys);
		json.AddField("golden_keys", m_PlayerGoldenKeys);
		json.AddField("campaign_progress", m_CampaignProgress);
		json.AddField("tutorial_completed", m_TutorialCompleted);

		JSONObject postJsonData = new JSONObject(JSONObject.Type.OBJECT);

		// The profile fields travel nested under "bundle" in the posted body.
		postJsonData.AddField("bundle", json);

		Dictionary<string, string> header = ProfileManager.GetWWWHeader();

		// GetWWWHeader returns a new dictionary each call, so these keys cannot collide with an
		// earlier request. Content-Length is the UTF-8 byte count, which is larger than the
		// character count for non-ASCII names.
		header.Add("Content-Type", "application/json");
		header.Add("Content-Length", Encoding.UTF8.GetByteCount(postJsonData.ToString()) + "");

		var encoding = new UTF8Encoding();

		// A non-null body makes WWW send a POST to the update path for this player id.
		WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/player/update/" + m_PlayerId, encoding.GetBytes(postJsonData.ToString()), header);

		yield return www;

		if (!String.IsNullOrEmpty(www.error))
		{
			Debug.LogError("Player data returned error on saving: " + www.error);
		}

		// Runs whether or not the save succeeded.
		CheckDay1XPBoost();
	}

	internal static Dictionary<string, string> GetWWWHeader()
	{
		Dictionary<string, string> header = new Dictionary<string, string>();

		// Dictionary.Add throws on duplicate keys, so callers may only add keys other than these
		// three.
		header.Add("x-dev", SystemInfo.deviceUniqueIdentifier);
		header.Add("x-token", m_ServerToken);
		header.Add("x-name", m_PlayerName);

		return header;
	}

	private void OnApplicationPause(bool bPause)
	{
		if(bPause)
		{
		}
		else
		{
			// Only a resume with a known player id triggers a token renewal.
			if(!String.IsNullOrEmpty(ProfileManager.m_PlayerId))
			{
				base.StartCoroutine(RenewToken());
			}
		}
	}

	private IEnumerator RenewToken()
	{
		// The flag stops renewals from overlapping when pause and resume come quickly; it is
		// cleared only after the request returns.
		if(m_RenewingToken)
		{
			Debug.LogError("Trying to Renew token while previous renewal pending");
			yield break;
		}

		if(ProfileManager.m_PlayerId == String.Empty)
		{
			Debug.LogError("Trying to Renew token without player id");
			yield break;
		} 

		m_RenewingToken = true;

		WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/player/renew_token/" + ProfileManager.m_PlayerId, null, ProfileManager.GetWWWHeader());

		yield return www;

		if (!String.IsNullOrEmpty(www.error))
		{
			Debug.LogError("/player/renew_token error: " + www.error);
		}

		JSONObject json = new JSONObject(www.text);

		// The stored token changes only when there was no error and the response parsed; otherwise
		// the old token is kept.
		if(json && String.IsNullOrEmpty(www.error))
		{
			ProfileManager.m_ServerToken = json.GetString("token");
		}

		m_RenewingToken = false;
	}


	internal static string GetRankIconNameForXP(int xp)
	{
		return GetRankIcon(GetRankForXP(xp));
	}

	internal static string GetRankIcon(int rank)
	{
		// Pads single-digit ranks: 7 gives "Rank_07", 12 gives "Rank_12".
		return "Rank_" + (rank < 10 ? "0" : string.Empty) + rank;
	}

	internal static int GetRankForXP(int xp)
	{
		return ConfigData.GetRankConfig().GetRankForXP(xp);
	}

	internal static int GetXPForRank(int rank)
	{
		return ConfigData.GetRankConfig().GetXPForRank(rank);
	}

	private static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
	{
		// Unix timestamp is seconds past epoch
		System.DateTime dtDateTime = new DateTime(1970,1,1,0,0,0,0,System.DateTimeKind.Utc);
		// The seconds are scaled to milliseconds and added to the Unix epoch in UTC, e.g. 90 adds
		// 90000 ms.
		dtDateTime = dtDateTime.AddMilliseconds(unixTimeStamp * 1000);
		return dtDateTime;
	}
}

/*
 * Fetches five configuration sets from the game server at startup and holds the parsed results in
 * static fields for the rest of the game. Start launches one coroutine per endpoint. Each
 * coroutine counts itself as requested, waits for its request with the profile headers, then
 * either logs the error or parses the JSON and counts itself as loaded. ConfigsLoaded compares the
 * two counters. The static getters hand out an empty default config for any set that has not
 * loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
	
public class ConfigData : MonoBehaviour
{
    private static BotConfig _botConfig;
    private static CampaignConfig _campaignConfig;
    private static ChestConfig _chestConfig;
    private static GameConfig _gameConfig;
    private static RankConfig _rankConfig;

    internal static int _requestedConfigs;
    internal static int _loadedConfigs;

    void Start()
    {
        // The counters are static and outlive this component, so they are reset before the
        // requests begin.
        _requestedConfigs = 0;
        _loadedConfigs = 0;

        // StartCoroutine runs each coroutine up to its first yield immediately, so all five
        // increments of _requestedConfigs happen before Start returns.
        StartCoroutine(LoadGameConfig());
        StartCoroutine(LoadRankConfig());
        StartCoroutine(LoadCampaignConfig());
        StartCoroutine(LoadBotConfig());
        StartCoroutine(LoadChestConfig());
    }

    public static bool ConfigsLoaded()
    {
        // Failed requests never raise _loadedConfigs, so one failure keeps this false for good.
        // For example, 4 loaded of 5 requested returns false, and the requirement of more than
        // zero keeps it false before any response arrives.
        return _loadedConfigs > 0 && _loadedConfigs >= _requestedConfigs;
    }

    IEnumerator LoadGameConfig()
    {
        _requestedConfigs++;

        var www = new WWW(NetworkRequestManager.SERVER_URL + "/gameconfig", null, ProfileManager.GetWWWHeader());
        yield return www;

        // On error the static field keeps its previous value, which is null on first load, so the
        // getter falls back to a default.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Game config data loading returned error: " + www.error);
        }
        else
        {
            _gameConfig = new GameConfig(new JSONObject(www.text));
            _loadedConfigs++;
        }
        // The request object is disposed whether it succeeded or failed.
        ToolKit.DisposeWWW(www);
    }

    IEnumerator LoadRankConfig()
    {
        _requestedConfigs++;

        var www = new WWW(NetworkRequestManager.SERVER_URL + "/rank", null, ProfileManager.GetWWWHeader());
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Rank config data loading returned error: " + www.error);
        }
        else
        {
            _rankConfig = new RankConfig(new JSONObject(www.text));
            _loadedConfigs++;
        }
        ToolKit.DisposeWWW(www);
    }

    IEnumerator LoadCampaignConfig()
    {
        _requestedConfigs++;

        var www = new WWW(NetworkRequestManager.SERVER_URL + "/campaign", null, ProfileManager.GetWWWHeader());
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Campaign config data loading returned error: " + www.error);
        }
        else
        {
            _campaignConfig = new CampaignConfig(new JSONObject(www.text));
            _loadedConfigs++;
        }
        ToolKit.DisposeWWW(www);
    }
    IEnumerator LoadBotConfig()
    {
        _requestedConfigs++;

        var www = new WWW(NetworkRequestManager.SERVER_URL + "/bot", null, ProfileManager.GetWWWHeader());
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Bot config data loading returned error: " + www.error);
        }
        else
        {
            _botConfig = new BotConfig(new JSONObject(www.text));
            _loadedConfigs++;
        }
        ToolKit.DisposeWWW(www);

    }

    IEnumerator LoadChestConfig()
    {
        _requestedConfigs++;

        var www = new WWW(NetworkRequestManager.SERVER_URL + "/chest", null, ProfileManager.GetWWWHeader());
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Chest config data loading returned error: " + www.error);
        }
        else
        {
            _chestConfig = new ChestConfig(new JSONObject(www.text));
            _loadedConfigs++;
        }
        ToolKit.DisposeWWW(www);
    }

    public static GameConfig GetGameConfig()
    {
        // The fallback is not stored, so every call before loading builds a new empty config.
        return _gameConfig ?? new GameConfig();
    }

    public static RankConfig GetRankConfig()
    {
        return _rankConfig ?? new RankConfig();
    }

    public static CampaignConfig GetCampaignConfig()
    {
        return _campaignConfig ?? new CampaignConfig();
    }
    public static BotConfig GetBotConfig()
    {
        return _botConfig ?? new BotConfig();

    }

    public static ChestConfig GetChestConfig()
    {
        return _chestConfig ?? new ChestConfig();
    }

}

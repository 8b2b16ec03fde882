/*
 * Maps ranks to the XP each one requires, kept sorted by rank so that XP can be turned into a rank
 * by walking upward. MaxRank tracks the highest rank seen and never drops below 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class RankConfig
{
    private SortedDictionary<int, RankConfigData> _config;
    internal int MaxRank = 1;

    public RankConfig()
    {
    }

    public RankConfig(JSONObject j)
    {
        _config = new SortedDictionary<int, RankConfigData>();

        for (var i = 0; i < j.list.Count; i++)
        {
            var data = new RankConfigData(j.list[i]);
            // Add throws if two entries share a rank.
            _config.Add(data.Rank, data);
            if (data.Rank > MaxRank)
            {
                MaxRank = data.Rank;
            }
        }
    }

    public RankConfigData GetConfigData(int rank)
    {
        if (_config != null && _config.ContainsKey(rank))
        {
            return _config[rank];
        }

        return new RankConfigData();
    }

    public bool HasConfig()
    {
        return !(_config == null);
    }

    public int GetXPForRank(int rank)
    {
        if (_config == null || !_config.ContainsKey(rank))
        {
            // A rank without data reports a requirement of 99999999, the same as when no config
            // was loaded.
            return 99999999;
        }

        return _config[rank].RequireXP;
    }

    public int GetRankForXP(int xp)
    {
        var rank = 1;
        if (_config != null)
        {
            // Ranks come in ascending order, and the walk stops at the first requirement above xp.
            // With thresholds 1:0, 2:100 and 3:300, an xp of 150 gives rank 2. The walk assumes
            // requirements grow with rank.
            foreach (var entry in _config)
            {
                if (entry.Value.RequireXP <= xp)
                {
                    rank = entry.Key;
                }
                else
                {
                    break;
                }
            }
        }

        // The clamp keeps the result between 1 and MaxRank, so with no config it is always 1.
        return Mathf.Clamp(rank, 1, MaxRank);
    }
}

public class RankConfigData
{
    public int Rank;
    public int RequireXP;

    public RankConfigData()
    {
    }

    public RankConfigData(JSONObject j)
    {
        Rank = j.GetInt("rank", 0);
        RequireXP = j.GetInt("require_xp", 0);
    }
}

/*
 * Parses an array of key/value entries from the server into lookup tables for number settings and
 * string settings. The entries RANK_COST and FREE_CHEST_STACK are kept as raw JSON instead.
 * Getters return a caller-supplied default for missing keys, and the parameterless constructor
 * gives an empty config in which every lookup falls back that way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameConfig
{
    private Dictionary<string, float> _configValues;
    private Dictionary<string, string> _stringConfigValues;

    JSONObject _rankCosts;
    JSONObject _freeChestData;

    public GameConfig()
    {
        _configValues = new Dictionary<string, float>();
        _stringConfigValues = new Dictionary<string, string>();
    }

    public GameConfig(JSONObject j)
    {
        _configValues = new Dictionary<string, float>(StringComparer.Ordinal);
        _stringConfigValues = new Dictionary<string, string>(StringComparer.Ordinal);
        JSONObject value = null;

        for (int i = 0; i < j.Count; i++)
        {
            JSONObject jGameConfig = j[i];

            string key = jGameConfig.GetString("key", string.Empty);

            // Only an earlier number entry with the same key blocks this one; the string table
            // does its own duplicate check further down.
            if (string.IsNullOrEmpty(key) || _configValues.ContainsKey(key))
            {
                continue;
            }

            if (!jGameConfig.HasField("value"))
            {
                continue;
            }

            value = jGameConfig["value"];


            // The two special keys are stored whatever their JSON type, and a later entry with the
            // same key replaces an earlier one, since neither is recorded in a dictionary.
            if (key.CompareTo("RANK_COST") == 0)
            {
                _rankCosts = value;
            }
            else if (key.CompareTo("FREE_CHEST_STACK") == 0)
            {
                _freeChestData = value;
            }
            else if (value.IsNumber && !_configValues.ContainsKey(key))
            {
                _configValues.Add(key, jGameConfig.GetFloat("value", 0));
            }
            else if (value.IsString && !_stringConfigValues.ContainsKey(key))
            {
                _stringConfigValues.Add(key, jGameConfig.GetString("value", string.Empty));
            }
        }
    }

    public float GetConfigValue(string key, float defaultValue)
    {
        float value;
        if (_configValues.TryGetValue(key, out value))
        {
            return value;
        }

        return defaultValue;
    }
    public string GetConfigValue(string key, string defaultValue)
    {
        string value;
        if (_stringConfigValues.TryGetValue(key, out value))
        {
            return value;
        }

        return defaultValue;
    }


    public int GetRankCost(int to_rank)
    {
        int cost = 0;
        if (_rankCosts != null)
        {
            for (int i = 0; i < _rankCosts.Count; i++)
            {
                // The search is linear and the first entry whose "to" matches wins. With
                // [{to:2,cost:100}], rank 2 costs 100, while rank 3, or an empty config, costs 0.
                if (_rankCosts[i].GetInt("to", 0) == to_rank)
                {
                    cost = _rankCosts[i].GetInt("cost", 0);
                    break;
                }
            }
        }
        return cost;
    }

    public JSONObject GetFreeChestData()
    {
        return _freeChestData;
    }
}

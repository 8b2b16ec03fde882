/*
 * Builds a chest lookup keyed by chest id from a JSON array, turning each entry's currency name
 * into an InGameCurrency value. An unknown id, or a config built with the empty constructor,
 * returns a blank ChestData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChestConfig
{
	private Dictionary<string , ChestData> _config;

	public ChestConfig()
	{
		
	}
	
	public ChestConfig (JSONObject j)
	{
		// build data list
		_config = new Dictionary<string , ChestData>();
		
		for(int i = 0; i < j.list.Count; i++)
		{
			ChestData chest = new ChestData(j.list[i]);
			// Add throws on a repeated chest_id, and that stops the load.
			_config.Add(chest.Id , chest);
		}
	}
	
	public Dictionary<string , ChestData> GetData ()
	{
		return _config;
	}
	
	public ChestData GetChestData(string id)
	{
		if(_config != null && _config.ContainsKey(id))
		{
			return _config[id];
		}
		return new ChestData();
	}

}

public class ChestData
{
	public string Id;
	public string Name;
	public string ContentDescription;

	public InGameCurrency Currency;
	public int Cost;
	public int FreeInterval;
	
	public ChestData()
	{
		
	}
	
	public ChestData(JSONObject j)
	{
		Id = j.GetString( "chest_id" , string.Empty );
		Name = j.GetString( "name" , string.Empty );
		// Two-character backslash-n sequences in the text become real line breaks.
		ContentDescription = j.GetString("content_description" , string.Empty).Replace("\\n" , "\n");
		string type = j.GetString( "currency" , string.Empty );
		// A missing cost falls back to 9999, and a missing free interval falls back to 0.
		Cost = j.GetInt("cost" , 9999);
		FreeInterval = j.GetInt("free_interval" , 0);

		switch ( type)
		{
		case "GOLDEN_KEYS" :
			Currency = InGameCurrency.GOLDEN_KEYS;
			break;
		case "SILVER_KEYS" :
			Currency = InGameCurrency.SILVER_KEYS;
			break;
		case "GOLD" :
			Currency = InGameCurrency.GOLD;
			break;
		case "FREE" :
			Currency = InGameCurrency.FREE;
			break;
		// Any unrecognised or missing currency name maps to NONE.
		default :
			Currency = InGameCurrency.NONE;
			break;
		}

	}

}

/*
 * Parses a JSON array of bot definitions into a lookup keyed by bot id. Each bot gets default
 * spawn and think timings and a list of units it can field. A lookup does not return null: an
 * unknown id, or a config built with the empty constructor, gives a fresh BotData with unset
 * fields and no units.
 */
using System.Collections.Generic;
using UnityEngine;
using CharacterModule;

public class BotConfig
{
	private Dictionary<string , BotData> _config;

	public BotConfig()
	{

	}
	
	public BotConfig (JSONObject j)
	{
		_config = new Dictionary<string , BotData>();
		
		// Dictionary.Add throws on a repeated bot_id, so two entries that share an id stop the
		// load. That includes two entries with no id, since both read as the empty string.
		for(int i = 0; i < j.list.Count; i++)
		{
			BotData botData = new BotData(j.list[i]);
			_config.Add(botData.BotId , botData);
		}
	}
	
	public Dictionary<string , BotData> GetData ()
	{
		return _config;
	}
	
	public BotData GetBotData(string id)
	{
		if(_config != null && _config.ContainsKey(id))
		{
			return _config[id];
		}
		// The fallback has a null id and name, zero timings and no units. It does not use the JSON
		// defaults of the parsing constructor.
		return new BotData();
	}

	public BotData GetDefaultBotData()
	{
		return GetBotData("Default");
	}
}

public class BotData
{
	public string BotId;
	public string BotName;
	public float SpawnCooldownMin;
	public float SpawnCooldownMax;
	public float ThinkInterval;
	public float BattleStartDelayMin;
	public float BattleStartDelayMax;

	public List<Unit> Units = new List<Unit>();
	
	public BotData()
	{
		
	}
	
	public BotData(JSONObject j)
	{
		BotId = j.GetString( "bot_id" , string.Empty );
		BotName = j.GetString( "bot_name" , string.Empty );
		SpawnCooldownMin = j.GetFloat("spawn_cooldown_min", 3f);
		SpawnCooldownMax = j.GetFloat("spawn_cooldown_max", 6f);
		ThinkInterval = j.GetFloat("think_interval", 2f);
		BattleStartDelayMin = j.GetFloat("battle_start_delay_min", 2f);
		BattleStartDelayMax = j.GetFloat("battle_start_delay_max", 4f);
		Units.Clear( );
		JSONObject units = j.GetField( "units" );

		// The units field is tested before it is used. When the test fails, Units stays empty.
		if(units) {
			for(int i = 0, count = units.Count; i < count; i++) {
				JSONObject unit = units[i];
				Unit unitData = new Unit();

				// A unit may be a plain string or an object. A string only picks the type, with
				// rank and level fixed at 1 and the class's default weights. An unrecognised
				// string leaves type at the enum's default value.
				if( unit.IsString ) {
					switch(unit.str) {
					case "RIFLE":
						unitData.type = CharacterManager.CharacterTypes.LIGHT_INFANTRY;
						break;
					case "MG":
						unitData.type = CharacterManager.CharacterTypes.HEAVY_INFANTRY;
						break;
					case "MORTAR":
						unitData.type = CharacterManager.CharacterTypes.MORTAR;
						break;
					}
					unitData.rank = 1;
					unitData.level = 1;
				}
				else {
					// The object form reads each field with its own default. For example,
					// {"rank":2} gives type NONE, rank 2, level 1, weight1 1 and weight2 0.
					unitData.type = unit.GetEnum("type", CharacterManager.CharacterTypes.NONE);
					unitData.rank = unit.GetInt("rank", 1);
					unitData.level = unit.GetInt("level", 1);

					unitData.weight1 = unit.GetInt("weight1", 1);
					unitData.weight2 = unit.GetInt("weight2", 0);
				}

				Units.Add(unitData);
			}
		}
	}

	public class Unit
	{
		public string name;
		public CharacterManager.CharacterTypes type;
		public int rank;
		public int level;
		public int weight1 = 1;
		public int weight2 = 0;
	}
}

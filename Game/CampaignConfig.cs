/*
 * Loads campaign battles from a JSON array into a map sorted by battle index. A battle can then be
 * found by its index, or as the next battle after a progress value. Each battle field falls back
 * to a fixed default when it is missing from the JSON.
 */
using System.Collections.Generic;

public class CampaignConfig
{
	private SortedDictionary<int , CampaignBattleData> _config;
	public CampaignConfig()
	{

	}

	public CampaignConfig (JSONObject j)
	{
		_config = new SortedDictionary<int, CampaignBattleData>();

		for(int i = 0; i < j.list.Count; i++)
		{
			CampaignBattleData battle = new CampaignBattleData(j.list[i]);
			// Add throws on a repeated battle_index. Entries with no index all read as 0 and clash
			// with each other.
			_config.Add(battle.BattleIndex , battle);
		}
	}
	
	public SortedDictionary<int , CampaignBattleData> GetData ()
	{
		return _config;
	}

	public CampaignBattleData GetConfigData(int id)
	{
		if(_config != null && _config.ContainsKey(id))
		{
			return _config[id];
		}
		// An unknown index returns a blank battle with zero and null fields, not the JSON defaults
		// such as the 120-second duration.
		return new CampaignBattleData();
	}

	public CampaignBattleData GetNextBattle( int progress )
	{
		CampaignBattleData battle = null;

		// SortedDictionary keys come out in ascending order, so the first key above progress is
		// the next battle. With keys 1, 2 and 5 and progress 2, this returns battle 5. The result
		// is null once progress reaches the last key. This requires an instance built from JSON.
		foreach(int i in _config.Keys)
		{
			if( i > progress )
			{
				battle = _config[i];
				break;
			}
		}

		return battle;
	}
}
	
public class CampaignBattleData
{
	public int BattleIndex;
	public string BattleTitle;
	public string BattleName;
	public string BattleDescription;
	public string TitleText;
	public string Scene;
	public int BattleDuration;
	public string EnemyBot;
	public int WinXP;
	public int LossXP;
	public int PlayerPoints;
	public int EnemyPoints;
	public int WinGoldenKeys;
	public int WinSilverKeys;
	public int WinGold;
	public bool BonusMap;
	
	public CampaignBattleData()
	{
		
	}
	
	public CampaignBattleData(JSONObject j)
	{
		BattleIndex = j.GetInt("battle_index" , 0);
		BattleTitle = j.GetString("battle_title" , string.Empty);
		BattleName = j.GetString("battle_name" , string.Empty);
		BattleDescription = j.GetString("battle_description" , string.Empty);
		TitleText = j.GetString("title_text" , string.Empty);
		Scene = j.GetString("scene" , string.Empty);
		BattleDuration = j.GetInt("battle_duration" , 120);
		EnemyBot = j.GetString("enemy_bot" , string.Empty);
		WinXP = j.GetInt("win_xp" , 35);
		LossXP = j.GetInt("loss_xp" , 5);
		PlayerPoints = j.GetInt("player_points" , 100);
		EnemyPoints = j.GetInt("enemy_points" , 100);
		BonusMap = j.GetBool("bonus_map" , false);
		WinGoldenKeys = j.GetInt("winG_key", 0);
		WinSilverKeys = j.GetInt("winS_key", 0);
		WinGold = j.GetInt("winGold", 0);

	}
}

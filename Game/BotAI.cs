using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CharacterModule;
using PlayerUnitsModule;

public class BotAI : NGNetworkBehaviour
{
	#region BOTNAME
	static List<string> m_BotNames = new List<string>() {"Ashfall","Brindle","Cobalt7","Dunmore","Emberly","Fennix","Gravlo","Hollowby","Ivorin","Jasperk",
														"Kestrel9","Lumox","Marrow22","Nettle","Obrix","Pellow","Quorra","Rustan","Sablewin","Tarnik",
														"Umbro","Vexley","Wrenfold","Xandor","Yarrow5","Zephrin","Alderon","Birchlo","Cindrel","Dovetail",
														"Elmira_x","Flintor","Gossan","Halvard","Inkwell","Jorvane","Kilnby","Larkspur","Mosswick","Norrin_3",
														"Oakhelm","Pyrelo","Quintar","Ravelo","Slatemoor","Thistle","Ulverin","Vantor","Willowby","Xerath_2",
														"Yelmo","Zarvik","Ambrel","Bramlow","Cresto","Driftan","Everlo","Fallowe","Glimmar","Hearthy",
														"Ironmoss","Juniro","Kaldor","Lumenix","Mirewin","Noctalo","Orbelle","Pallox","Quarrel","Rivenly",
														"Stormel","Tidemar","Umberlo","Valeroth","Wispen","Xylo_44","Yondar","Zestro","Arbolin","Basaltor",
														"Cairnel","Dunewise","Echovar","Frostel","Galeborn","Hazelton","Islewick","Jadewin","Kindral","Lochmar",
														"Mistral_8","Nimbor","Onyxel","Pebblor","Quillan","Rimefall","Sorrel","Thornby","Uplandr","Vesper_5",
														"Wyvelo","Xanthe","Yewbark","Zinnor","Amberlo","Bouldra","Cragmor","Dawnel","Emberdyne","Fernick",
														"Gorsely","Heathly","Indigor","Jettar","Knollby","Lichen","Maplor","Nettler","Opalin","Pikestaff",
														"Pinefold","Quartzin","Rookwell","Saltmere","Tallow","Umbrin","Vireo_1","Wheatly","Xeno_77","Yarrowin",
														"Zircon","Antler","Bellweth","Copperly","Duskan","Eastwold","Flaxon","Grimsel","Hollin","Ironel",
														"Jubalo","Kelpie","Lanterna","Mosslow","Nightel","Orchid_0","Pumice","Quenlo","Reedwin","Shalewick",
														"Tundrel","Underly","Vortan","Wolfram_2","Xerin","Yorvik","Zenolo","Argent","Blazer_6","Corvid",
														"Driftwood","Eldrin","Fjorden","Gannet","Hornbeam","Icefern"
                                                       };
	#endregion

	[SerializeField] Squad squad;
	SquadMovement squadMovement;
	CharacterController controller;

	#region BOTDATA
	/// <summary>
	/// Static, so all bot instances share one configuration until Configure runs again.
	/// </summary>
	static BotData data = null;
	static internal BotData GetData()
	{
		if(data == null)
			Configure();

		return data;
	}
	#endregion

	WaitForSeconds m_ThinkWait = new WaitForSeconds(2f);
	Coroutine m_ThinkRoutine;

	public override void OnStartAuthority()
	{
		base.OnStartAuthority();

		StartThinking();
	}

	public override void OnStartClient()
	{
		base.OnStartClient();

		if(squad == null)
			squad = GetComponent<Squad>();

		if(squadMovement == null)
			squadMovement = GetComponent<SquadMovement>();

		if(controller == null)
			controller = GetComponent<CharacterController>();
	}

	public override void OnStartServer()
	{
		base.OnStartServer();

		if(squad == null)
			squad = GetComponent<Squad>();

		if(squadMovement == null)
			squadMovement = GetComponent<SquadMovement>();

		if(controller == null)
			controller = GetComponent<CharacterController>();
	}

    #region COROUTINE

    internal void StartThinking()
	{
		if(data == null)
			Configure();

		// The interval is read from data on every start, so a reconfigured ThinkInterval takes
		// effect here.
		m_ThinkWait = new WaitForSeconds(data.ThinkInterval);

		// Stop any running loop first so only one Think coroutine issues orders.
		if(m_ThinkRoutine != null)
			StopCoroutine(m_ThinkRoutine);
		m_ThinkRoutine = StartCoroutine(Think());
	}

	internal static void Configure()
	{
		data = ConfigData.GetBotConfig().GetDefaultBotData();

		// The name is drawn for the default data only. If the campaign data replaces it below,
		// that data's own BotName is used.
		data.BotName = m_BotNames[Random.Range(0,m_BotNames.Count)];

		if(MatchManager.m_CampaignBattleData!=null)
		{
			BotData campaignData = ConfigData.GetBotConfig().GetBotData(MatchManager.m_CampaignBattleData.EnemyBot);
			// The campaign bot is used only when it has a BotId, otherwise the default data stays.
			if(!string.IsNullOrEmpty( campaignData.BotId) )
				data = campaignData;
		}
	}

	#endregion

	internal static Vector3 GetSpawnPosition()
	{
		// x is fixed at 50, and z is spread over -30 up to 30.
		return new Vector3(50f, 0f, (Random.value-0.5f)*60f);
	}

    #region MINDSET

    /// <summary>
    /// Bot Brain, principal think function
    /// </summary>
    IEnumerator Think()
	{
		// The loop exits for good once authority is lost, and only StartThinking restarts it.
		while(hasAuthority)
		{
			// For the tutorial situation
			// We want the Bot to remain idle until the player press attack
			if(!MatchManager.instance.matchStarted)
			{
				yield return m_ThinkWait;
				continue;
			}

			// Wait for the Bot to be idle
			if(IsBotIdle())
			{
				Vector3 targetPos = BotFindTargetPosition(cachedTransform.position);

				// Skip the order when the target is within 10 units, which also covers the case
				// where no point was found and the target is the current position.
				if(ToolKit.Distance2D(targetPos,cachedTransform.position) > 10f)
				{
					// Launch the order !
					squadMovement.CallCmdWantPosition(targetPos);
				}
			}

			yield return m_ThinkWait;

		}// while hasAuthority
	}

	Vector3 BotFindTargetPosition(Vector3 currentPos)
	{
		Vector3 targetPosition = currentPos;

		// Where to capture a point ?
		// find nearest point to capture
		// move to the point
		{
			CapturePoint pt = BotFindNearestPointToCapture(currentPos);
			if(pt)
			{
				// Random offset of up to 5 units on x and z, so the squad spreads around the point
				// instead of stacking on its center.
				targetPosition = pt.cachedTransform.position + new Vector3( (Random.value-0.5f)*10, 0, (Random.value-0.5f)*10);
			}
		}

		return targetPosition;
	}


	CapturePoint BotFindNearestPointToCapture(Vector3 pos)
	{
		CapturePoint bestPt = null;
		// Sentinel distance: a point 99999 or more away is never chosen.
		float dist = 99999;

		bool inTutorial = TutorialManager.Instance.IsInTutorial();
        // for the tutorial situation
        // we also don't want the Bot to capture the flag
        // of the second part of the level
		int nbMine = 0;
		for(int i=0;i<CapturePoint.capturePoints.Count;i++)
		{
			CapturePoint pt = CapturePoint.capturePoints[i];
			if(pt==null) continue;

			// Points where IsMine(1) is true are only counted and never targeted.
			if(pt.IsMine(1) == true) 
				nbMine++;
			else
			{
                // for the tutorial situation
                // we also don't want the Bot to capture the flag
                // of the second part of the level				
				if(inTutorial && pt.type == CapturePoint.PointType.Flag) 
					continue;
				
				float ptDist = ToolKit.Distance2D(pos, pt.cachedTransform.position);
				if(ptDist < dist)
				{
					bestPt = pt;
					dist = ptDist;
				}
			}
		}

        // for the tutorial situation
        // we don't want the Bot to ever capture all the points
        if (inTutorial && nbMine >= 2) 
			return null;

		return bestPt;
	}

	bool IsBotIdle()
	{
		// Can a Bot be in control ? When Alive and not in the middle of capturing
		if(squad.isAlive == false) return false;

		// If already going somewhere, don't disturb
		if(squadMovement.wantedPosition != Vector3.zero && ToolKit.Distance2D(squadMovement.wantedPosition, cachedTransform.position) > 2f)
			return false;

		return true;
	}
    #endregion

	internal static void NextUnitToSpawn(out CharacterManager.CharacterTypes type, out int rank, out int level)
	{
        // The int overload of Random.Range excludes the max, so this fallback type is 1 to 9.
        type = (CharacterManager.CharacterTypes)Random.Range(1, 10);
		rank = 1;
		level = 1;

		if(data!=null)
		{
			// With weights
			int totalWeight = 0;
			int selectedUnitIndex = -1;

			for(int i=0;i<data.Units.Count;i++)
			{
				BotData.Unit u = data.Units[i];
				// weight1 applies when the player owns this unit type and weight2 when they don't.
				int weight = u.weight1;
				 // Is the unit acquired ? Then use a different weight
				// Avoids having 3 Leosu for 1 Longots
				PlayerUnit pu = PlayerUnitsManager.GetPlayerUnit(u.type);
				if(!pu)
					weight = u.weight2;

				// this is a cool way to pick at a random some data with different probability
				// kind of like roulette
				int rnd = Random.Range(0,totalWeight+weight);
				// Roulette pick: unit i replaces the current choice with chance
				// weight/(totalWeight+weight), so each unit ends up chosen in proportion to its
				// weight. With weights 3 and 1, the first always wins its draw (rnd in 0..2 is at
				// least 0), then the second takes over when rnd is 3 out of 0..3, a 1 in 4 chance.
				if(rnd >= totalWeight) // this one wins
					selectedUnitIndex = i;

				totalWeight+=weight;
			}

			BotData.Unit selectedUnit = data.Units[selectedUnitIndex];
			if(selectedUnit!=null)
			{
				type = selectedUnit.type;
				rank = selectedUnit.rank;
				level = selectedUnit.level;

				// In Ranked, make sure he's not too far from us
				if(NGNetworkManager.instance._matchType==MatchType.RankedMatch)
				{
					// If we own the char, use the same rank, adjust the level
					PlayerUnit pu = PlayerUnitsManager.GetPlayerUnit(type);

					// If we own the unit, check
					if(pu)
					{
						pu = PlayerUnitsManager.GetPlayerUnitInBattle(type);
						if(pu)
						{
							// When the player picked a unit for battle, get it's characteristics !
							// Use the same Star rank, but adjust the level
							rank = pu.Rank;
							level = pu.Level;
						}
						else
						{
							// Not chosen for battle, but owned ! Take the average level of the player then !
							rank = PlayerUnitsManager.GetAverageRank();
							level = PlayerUnitsManager.GetAverageLevel(rank);
						}
					}
					else
					{
						// What is the averaged level and stars of the player ?
						rank = PlayerUnitsManager.GetAverageRank();
						level = PlayerUnitsManager.GetAverageLevel(rank);
					}
				}// if Ranked match
			}
		}
	}

	internal static string BotName()
	{
		// The tutorial always shows a configured name, defaulting to "Veltrin", whatever data
		// holds.
		if(TutorialManager.Instance.IsInTutorial())
			return ConfigData.GetGameConfig().GetConfigValue("TUTORIAL_BOT_NAME","Veltrin");
		
		if(data==null)
		{
			// A fresh random name is drawn on each call while data is unset.
			return m_BotNames[Random.Range(0,m_BotNames.Count)];
		}

		return data.BotName;
	}

	internal static int BotXP()
	{
		// The XP shown is 0.4x to 2x the player's, so 1000 player XP gives 400 to 2000.
		return (int)(Random.Range(0.4f,2f) * ProfileManager.m_PlayerXP);
	}



}

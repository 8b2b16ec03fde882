/*
 * Runs one networked two-team match from setup to result. On the server, StartMatch seeds scores,
 * manpower, names and XP, then holds a prebattle phase. It then starts the battle clock, which
 * Update counts down, and coroutines add manpower every second and, when at most one human squad
 * exists, buy units for a bot on team 1. Match state lives in sync vars whose Network setters mark
 * dirty bits; OnSerialize writes those fields and OnDeserialize reads them back in the same bit
 * order. Commands go through CallCmd wrappers and events through CallRpc wrappers. CalculateScores
 * turns the finished match into profile rewards and shows the result panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using CharacterModule;

public class MatchManager : NGNetworkBehaviour
{
    /// <summary>
    /// Phases of the prebattle wait. StartMatchCoroutine sets StartPrebattleAnim and loops until
    /// StopPrebattleAnim switches to EndPrebattleAnim or the time limit passes; none is the default
    /// value before the first match.
    /// </summary>
    public enum BattleState
    {
        none,
        StartPrebattleAnim,
        EndPrebattleAnim,
    }

    /// <summary>
    /// Single live instance, set in Awake and cleared in OnDestroy; other code reaches the manager
    /// only through the instance property.
    /// </summary>
    private static MatchManager _instance = null;
    public static MatchManager instance { get { return _instance; } }
    /// <summary>
    /// Shared between StartMatchCoroutine, which polls it every frame, and StopPrebattleAnim, which
    /// ends the wait early.
    /// </summary>
    protected  MatchManager.BattleState _currentState;

    /// <summary>
    /// Maps each captured Energy point to the team that holds it; PointCaptured writes it and
    /// GetEnergyPointOwner reads it.
    /// </summary>
    public Dictionary<CapturePoint, int>capturedEnergyPoints = new Dictionary<CapturePoint, int>();

	/// <summary>
	/// Called on each client with team 0 and team 1 names when the prebattle RPC arrives outside
	/// the tutorial.
	/// </summary>
	public static Action<string, string> onStartPrebattleAnim;
	/// <summary>
	/// Called with both current names whenever either name hook runs.
	/// </summary>
	public static Action<string,string> onNamesChanged;
	/// <summary>
	/// Called with the ranks for team 0 and team 1 XP whenever either XP hook runs.
	/// </summary>
	public static Action<int,int> onRanksChanged;

	/// <summary>
	/// Non-null only in a campaign match. It replaces battle length, starting points and rewards,
	/// and zeroes medal changes.
	/// </summary>
	public static CampaignBattleData m_CampaignBattleData;

	private void Awake()
	{
		// A second manager destroys its own object, so the first instance stays the live one.
		if (_instance)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		// Clears campaign data left from an earlier scene; Start sets it again for the current
		// match.
		m_CampaignBattleData = null;	
	}

	private void OnDestroy()
	{
		// Only the live instance clears the static, so destroying a duplicate does not clear the
		// active one.
		if (_instance == this)
		{
			_instance = null;
		}
	}

    /// <summary>
    /// Sync vars use dirty bits 1 (matchStarting), 2 (playerAmount) and 4 (botAmount); the rest
    /// follow in declaration order up to 4096.
    /// </summary>
    [SyncVar] public bool matchStarting;
    [SyncVar] public int playerAmount;
    [SyncVar] public int botAmount;
    /// <summary>
    /// Indexed by team + 1: index 0 for team -1, 1 and 2 for the two teams as GetTeamColor maps
    /// them, and 3 for team 2.
    /// </summary>
    public static Color[] TeamColors = new Color[]
	   {
	   		Color.white,
		   	new Color(15f/255f,114f/255f,252f/255f),
		   	new Color(1, 24f/255f, 24f/255f),
		   	Color.green
	   };
    /// <summary>
    /// One one-second wait object, reused by both loops instead of making a new one each pass.
    /// </summary>
    private WaitForSeconds m_ThinkWait = new WaitForSeconds(1);

    /// <summary>
    /// Realtime at which the battle phase began; CalculateScores measures the match length from it.
    /// </summary>
    private float _startTime;
    /// <summary>
    /// Absolute realtimeSinceStartup deadline. StartMatchCoroutine sets it once the prebattle phase
    /// ends, replacing the 5 set here.
    /// </summary>
    public float endTime = 5f;
    private float preBattleAnimEndTime;

    /// <summary>
    /// Starting values for InitPoints outside the tutorial; in a campaign, InitPoints overwrites
    /// the two team point fields first.
    /// </summary>
    public int m_InitialManPower = 300;
    public int m_InitialTeam0Points = 100;

    public int m_InitialTeam1Points = 100;

    [SyncVar] public bool matchStarted;

    /// <summary>
    /// Whole seconds left in the battle, recomputed by the server each frame while the match runs.
    /// </summary>
    [SyncVar][HideInInspector]
	public int totalTimeLeft;

    /// <summary>
    /// Scores are kept at 0 or above by AddTeamPoints. A score reaching 0 outside the tutorial ends
    /// the match.
    /// </summary>
    [SyncVar] public int team0score = 100;
    [SyncVar] public int team1score = 100;

    [SyncVar] public int team0manpower = 300;
    [SyncVar] public int team1manpower = 300;
    
    /// <summary>
    /// Name and XP changes run hook methods so UI listeners get the new values on clients.
    /// </summary>
    [SyncVar(hook = "Name0Changed")] public string team0name = "Player 0";
    [SyncVar(hook = "Name1Changed")] public string team1name = "Player 1";

    /// <summary>
    /// Next unit the bot plans to buy. BotPlayerThink keeps retrying the same unit until it can
    /// afford it.
    /// </summary>
    private CharacterManager.CharacterTypes m_SpawnType;
    private int m_SpawnRank;
    private int m_SpawnLevel;

    [SyncVar(hook="XP0Changed")]public int team0xp;
    [SyncVar(hook="XP1Changed")]public int team1xp;

    /// <summary>
    /// Values copied into the team names and XP sync vars by InitPoints at match start.
    /// </summary>
    public static string initname0 = "Player 0";
    public static string initname1 = "Player 1";

    public static int initxp0 = 0;
    public static int initxp1 = 0;

    /// <summary>
    /// Registers the handlers for each command and RPC id, so an incoming message with one of those
    /// ids reaches the matching Invoke method.
    /// </summary>
    static MatchManager()
    {
        
        NetworkBehaviour.RegisterCommandDelegate(typeof(MatchManager), kCmdCmdSpawnCapturePoints, InvokeCmdCmdSpawnCapturePoints);
        NetworkBehaviour.RegisterCommandDelegate(typeof(MatchManager), kCmdCmdSpawnBotAt, InvokeCmdCmdSpawnBotAt);
        NetworkBehaviour.RegisterCommandDelegate(typeof(MatchManager), kCmdCmdSetTeamName, InvokeCmdCmdSetTeamName);
        NetworkBehaviour.RegisterCommandDelegate(typeof(MatchManager), kCmdCmdSetTeamXP, InvokeCmdCmdSetTeamXP);
        
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcBaseCaptured, InvokeRpcRpcBaseCaptured);
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcPrebattleAnim, InvokeRpcRpcPrebattleAnim);
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcTimeRanOut, InvokeRpcRpcTimeRanOut);
        NetworkCRC.RegisterBehaviour("MatchManager", 0);
        
    }
    /// <summary>
    /// Decides campaign mode only when the match type is CampaignMatch and a campaign item is
    /// selected; otherwise the data stays null.
    /// </summary>
    private void Start()
    {
        MatchType matchType = NGNetworkManager.instance._matchType;

        m_CampaignBattleData = ( matchType == MatchType.CampaignMatch && CampaignItem.m_SelectedItem != null ) ? CampaignItem.m_SelectedItem.m_Data : null;

        if (m_CampaignBattleData != null)
        {
            // Prepares the bot for the campaign battle ahead of the match. BotPlayerThink
            // configures it again before it starts buying units.
            BotAI.Configure();
        }
    }

    public override void OnStartServer()
	{
		base.OnStartServer();
	}

    /// <summary>
    /// Sends the lobby player's name as the name of the team matching that player's lobby index.
    /// </summary>
    internal void InitPlayer(LobbyPlayer lobby, Squad squad)
    {
        CallCmdSetTeamName(lobby.playerIndex, lobby.playerName);
    }

	[Server]
	public void StartMatch()
	{
		// Returns with a warning when no server is running, so the start sequence only ever runs
		// on the server.
		if(!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void MatchManager::StartMatch()' called on client");
			return;
		}

        // Clears matchStarted first, which halts the timer in Update and ends the while loops of
        // any running coroutines before the new sequence starts.
        NetworkmatchStarted = false;

		StartCoroutine(StartMatchCoroutine());
	}

    internal void StopPrebattleAnim()
    {
        _currentState = BattleState.EndPrebattleAnim;
    }

	/// <summary>
	/// Server start sequence: seed values, count squads, run the prebattle phase with a time cap,
	/// set the battle deadline, then start capture points, the bot and manpower gain.
	/// </summary>
	private IEnumerator StartMatchCoroutine()
	{
	    // Waits one frame, so setup begins after StartMatch has returned.
	    yield return null;

        InitPoints();

        // Counts squads present now. For example, one human squad gives playerAmount 1 and
        // botAmount 1; two give 0 bots.
        NetworkplayerAmount = Squad.allInstances.Count;

        NetworkbotAmount = Mathf.Max(0, 2 - playerAmount);

        // With no second human, team 1 takes the bot's name and XP, replacing what InitPoints just
        // wrote.
        if (playerAmount <= 1)
        {
            Networkteam1name = BotAI.BotName();
            Networkteam1xp = BotAI.BotXP();
        }

        yield return new WaitForSeconds(1.0f);

        NetworkmatchStarting = true;

        _currentState = BattleState.StartPrebattleAnim;

        // Caps the prebattle phase at 15 real seconds, so the battle starts even if
        // StopPrebattleAnim is never called.
        preBattleAnimEndTime = Time.realtimeSinceStartup + 15.0f; 

        CallRpcPrebattleAnim();

		while (_currentState == BattleState.StartPrebattleAnim && Time.realtimeSinceStartup < preBattleAnimEndTime)
		{
			yield return null;
		}

		// Battles last 120 seconds unless campaign data gives its own duration.
		float battleLength = 120.0f;
		if (m_CampaignBattleData != null)
		{
			battleLength = m_CampaignBattleData.BattleDuration;
		}

        // For example, if realtime is 300 here, endTime is 420 and Update counts totalTimeLeft
        // down from 120.
        endTime = Time.realtimeSinceStartup + battleLength;
        _startTime = Time.realtimeSinceStartup;

        NetworkmatchStarting = false;

        // Set before the loops start below, because each loop runs only while matchStarted is
        // true.
        NetworkmatchStarted = true;

        AnalyticsEventSender.SendBattleStartEvent(m_CampaignBattleData == null, NGNetworkManager.instance.CurrentMatchID.ToString(), playerAmount, botAmount, (NGNetworkManager.instance.IsHosting == false) ? "GUEST" : "HOST");
        AnalyticsEventSender.SendMatchmakingEvent((NGNetworkManager.instance.IsHosting == false) ? "GUEST" : "HOST");

        // On a host this runs the capture point command directly instead of sending it.
        CallCmdSpawnCapturePoints();

        // Bot AI only runs when there is no second human and no tutorial; manpower gain runs in
        // every case.
        if (playerAmount <= 1 && !TutorialManager.Instance.IsInTutorial())
        {
            StartCoroutine(BotPlayerThink());
        }

        StartCoroutine(BaseManPowerGain());
	}

    /// <summary>
    /// Finds every transform whose name contains either marker text. It replaces any CapturePoint
    /// under that marker with a freshly spawned CapturePointArea at the marker's position. The
    /// transform list is taken before any spawn, so areas created in this pass are not matched in
    /// the same pass.
    /// </summary>
    [Command(channel = 0)]
    public void CmdSpawnCapturePoints()
	{
        if (!NetworkServer.active)
            return;

        Transform[] pos = FindObjectsOfType<Transform>();
        foreach (Transform p in pos)
        {
            if (p.name.Contains("ManPower") || p.name.Contains("VictoryPoint"))
            {
                // GetComponentInChildren also checks the marker object itself. Its removal is
                // deferred to the end of the frame by Destroy.
                CapturePoint cp = p.GetComponentInChildren<CapturePoint>();
                
                if( cp)
                {
                    Destroy(cp.gameObject);
                }

                GameObject capturepointarea = Instantiate(Resources.Load("Characters/CapturePointArea")) as GameObject;
                Transform t = capturepointarea.transform;
                t.position = p.position;
                
                // Appends the marker's name to the new object's name, so each area can be traced
                // back to its marker.
                t.name = t.name + " " + p.name;

                NetworkServer.Spawn(capturepointarea);
            }
        }
    }

	/// <summary>
	/// Maps a team to a color so the local player's team always shows blue (index 1) and the other
	/// team red (index 2). For example, with the local player on team 1, team 1 gives index 1 and
	/// team 0 gives index 2. Team -1 stays white, and teams below -1 or above 2 return white.
	/// Without a local player squad, no swap happens.
	/// </summary>
	public static Color GetTeamColor(int team)
	{
        int index = team + 1;

        if (index < 0 || index >= TeamColors.Length)
            return Color.white;

        if (index > 0 && Squad.playerInstance != null && Squad.playerInstance.team == 1)
        {
            index = (team == 0) ? 2 : 1;
        }

        return TeamColors[index];
	}

    [ClientRpc(channel = 3)]
    public void RpcBaseCaptured()
    {
        // Runs the network manager's back action if one is set, then marks the match as no longer
        // started on this peer.
        if(NGNetworkManager.instance.backDelegate != null)
        {
            NGNetworkManager.instance.backDelegate();
        }
        NetworkmatchStarted = false;
    }

    [ClientRpc(channel = 3)]
	public void RpcPrebattleAnim()
	{
	    // Skipped in the tutorial. Outside it, the listener receives both names as they stood when
	    // the RPC arrived.
	    if( !TutorialManager.Instance.IsInTutorial() )
		    onStartPrebattleAnim(team0name, team1name);
	}

	/// <summary>
	/// Only Energy points are recorded; the latest capturing team overwrites the earlier owner, and
	/// other point types are ignored.
	/// </summary>
	public void PointCaptured(CapturePoint point, int team)
	{
	    if (point.type == CapturePoint.PointType.Energy)
	    {
            if (capturedEnergyPoints.ContainsKey(point))
            {
                capturedEnergyPoints[point] = team;
            }
            else
            {
                capturedEnergyPoints.Add(point, team);
            }
	    }
	}

	/// <summary>
	/// Returns -1 for a point that no team has captured yet.
	/// </summary>
	public int GetEnergyPointOwner( CapturePoint point )
	{
		int owner;
        if (capturedEnergyPoints.TryGetValue(point, out owner))
	    {
	        return owner;
	    }
        return -1;
	}

    /// <summary>
    /// Average capture amount over live Flag points; null entries and other types are skipped. For
    /// example, flags at 0.2 and 0.6 give 0.4; with no flags the result is 0.
    /// </summary>
    private float totalCaptureAmount
    {
        get
        {
            float amount = 0f;
            int flagCount = 0;
            for (int i = 0; i < CapturePoint.capturePoints.Count; i++)
            {
                CapturePoint capturePoint = CapturePoint.capturePoints[i];
                if (capturePoint == null)
                    continue;

                if (capturePoint.type != CapturePoint.PointType.Flag)
                    continue;

                amount += capturePoint.totalCaptureAmount;
                flagCount++;
            }
            if (flagCount > 0)
            {
                amount /= flagCount;
            }
            return amount;
        }
    }

    /// <summary>
    /// Server timer: does nothing until the match starts, pins the clock in the tutorial, and ends
    /// the match when the deadline passes.
    /// </summary>
    [ServerCallback]
    public void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        if ( !matchStarted )
        {
            return;
        }

		bool inTutorial = TutorialManager.Instance.IsInTutorial();
		if (inTutorial)
		{
			// Holds the clock at 120 in the tutorial, so the timer can never run out there.
			NetworktotalTimeLeft = 120;
			return;
		}

        // For example, endTime 420 at realtime 359.7 leaves 60.3, which floors to 60.
        NetworktotalTimeLeft = Mathf.FloorToInt(endTime - Time.realtimeSinceStartup);
        // Clamps negative time to 0 and tells clients. Clearing matchStarted also ends
        // BotPlayerThink and BaseManPowerGain at their next loop check.
        if (totalTimeLeft <= 0)
        {
            NetworktotalTimeLeft = 0;
            // time ran out
            CallRpcTimeRanOut();
            NetworkmatchStarted = false;

            return;
        }
    }

    [ClientRpc(channel = 3)]
    public void RpcTimeRanOut()
    {
        if (NGNetworkManager.instance.backDelegate != null)
        {
            NGNetworkManager.instance.backDelegate();
        }
        NetworkmatchStarted = false;
    }

    /// <summary>
    /// Server-only bot for team 1. After a random start delay, it checks every second whether team
    /// 1 manpower covers the planned unit's deploy cost.
    /// </summary>
    private IEnumerator BotPlayerThink()
    {
        if (!isServer)
        {
            yield break;
        }

        BotAI.Configure();
        BotData botData = BotAI.GetData();

        // Random.Range with floats may return either limit.
        yield return new WaitForSeconds(UnityEngine.Random.Range(botData.BattleStartDelayMin, botData.BattleStartDelayMax));

        BotAI.NextUnitToSpawn(out m_SpawnType, out m_SpawnRank, out m_SpawnLevel);

        while (matchStarted)
        {
            int manPower = instance.GetManPower(1);

            CharacterStat stats = CharacterManager.GetCharacterStats(m_SpawnType, m_SpawnRank, m_SpawnLevel);
            // When the unit is affordable, the bot spawns it, picks the next unit and waits a
            // random cooldown plus the one-second think wait. Otherwise it waits one second and
            // retries the same unit; a unit with no stats is never bought.
            if (stats != null && manPower >= stats.Deploycost)
            {
                Vector3 spawnPos = BotAI.GetSpawnPosition();
                // The spawn point doubles as the first waypoint, so the new squad starts where it
                // stands.
                instance.SpawnBotAt(1,m_SpawnType, m_SpawnRank, m_SpawnLevel, spawnPos, spawnPos);

                BotAI.NextUnitToSpawn(out m_SpawnType, out m_SpawnRank, out m_SpawnLevel);

                yield return new WaitForSeconds(UnityEngine.Random.Range(botData.SpawnCooldownMin, botData.SpawnCooldownMax));
            }

            yield return m_ThinkWait;
        }
    }

    /// <summary>
    /// Adds manpower to both teams every second while the match runs: 10 each normally, 1 each in
    /// the tutorial. For example, 300 grows to 600 after 30 seconds with nothing spent; there is no
    /// upper limit.
    /// </summary>
    [ServerCallback]
    private IEnumerator BaseManPowerGain()
    {
        if (!NetworkServer.active)
        {
            yield break;
        }

        while (matchStarted)
        {
            bool inTutorial = TutorialManager.Instance.IsInTutorial();
            if (inTutorial)
            {
                AddManPower(0, 1);
				AddManPower(1, 1);
			}
            else 
            {
                AddManPower(0, 10);
				AddManPower(1, 10);
            }

            yield return m_ThinkWait;
        }
    }

    /// <summary>
    /// Routes the spawn through the command wrapper, so it runs directly on a host and is sent to
    /// the server from a client.
    /// </summary>
    public void SpawnBotAt(int playerIndex, CharacterManager.CharacterTypes characterType, int rank, int level, Vector3 position, Vector3 waypoint)
    {
        CallCmdSpawnBotAt(playerIndex, characterType, rank, level, position, waypoint);
    }

    /// <summary>
    /// Buys and spawns one squad. An index above 0 marks a bot squad; 0 is a human squad, and a
    /// negative index skips the cost check and the charge. The squad is spawned, given a team and
    /// index equal to playerIndex, and ordered toward the waypoint.
    /// </summary>
    [Command(channel = 0)]
    public void CmdSpawnBotAt(int playerIndex, CharacterManager.CharacterTypes characterType, int rank, int level, Vector3 position, Vector3 waypoint)
    {
        if (!NetworkServer.active)
            return;

        bool bBot = playerIndex > 0;

        // player  - check
        if (playerIndex >= 0)
        {
            CharacterStat statsToBuy = CharacterManager.GetCharacterStats(characterType, rank, level);

            if (statsToBuy == null)
            {
                return;
            }

            int cost = statsToBuy.Deploycost;

            // The tutorial lets a purchase through without enough manpower. The charge is still
            // made, but AddManPower clamps the result to 0: 50 manpower minus a cost of 80 leaves
            // 0.
            if (GetManPower(playerIndex) < cost && !TutorialManager.Instance.IsInTutorial())
            {
                return;
            }

            RemoveManPower(playerIndex, cost);
        }

        // Squads on the positive x side face -90 degrees and others face +90, turning each side
        // toward the other.
        Quaternion rot = (position.x > 0) ? Quaternion.Euler(0, -90, 0) : Quaternion.Euler(0, 90, 0);

        GameObject charSpawn = (GameObject)Instantiate(NGNetworkManager.instance.playerPrefab, position, rot);
        charSpawn.name = "BotSquad_" + characterType;

        if (bBot)
        {
            // A bot squad gets BotAI and no local player authority, so the server drives it.
            charSpawn.AddComponent<BotAI>();
            NetworkIdentity nwId = charSpawn.GetComponent<NetworkIdentity>();
            nwId.localPlayerAuthority = false;
        }

        Squad squad = charSpawn.GetComponent<Squad>();
        int amount = 1;
        // Starts the squad with a single-slot character array.
        squad.characters = new Character[amount];

        squad.NetworkplayerIndex = playerIndex;
        squad.NetworkisBot = bBot;

        squad.NetworkType = characterType;
        squad.NetworkRank = rank;
        squad.NetworkLevel = level;

        // A human squad is spawned with authority given to the local player squad's client
        // connection.
        if (bBot)
            NetworkServer.Spawn(charSpawn);
        else
            NetworkServer.SpawnWithClientAuthority(charSpawn, Squad.playerInstance.connectionToClient);

        // Team and squad index are both set to playerIndex through the squad's own commands.
        squad.CallCmdTeamChange(playerIndex);
        squad.CallCmdIndexChange(playerIndex);

        if (!bBot)
        {
            squad.SetSelected(true);
        }

        // waypoint
        SquadMovement sm = charSpawn.GetComponent<SquadMovement>();
        if (sm)
        {
            sm.CallCmdWantPosition(waypoint);
        }
    }

    /// <summary>
    /// Returns this manager's transform.
    /// </summary>
    private Transform GetStartPosition()
    {
        return transform;
    }

    /// <summary>
    /// Seeds the sync vars at match start. The tutorial uses fixed manpower 70 and score 80;
    /// otherwise the initial fields apply, with campaign values for team points. Names and XP come
    /// from the static init values.
    /// </summary>
    internal void InitPoints()
    {
        if (m_CampaignBattleData != null)
        {
            m_InitialTeam0Points = m_CampaignBattleData.PlayerPoints;
            m_InitialTeam1Points = m_CampaignBattleData.EnemyPoints;
        }

        if (TutorialManager.Instance.IsInTutorial())
        {
            Networkteam0manpower = 70;
            Networkteam1manpower = 70;

            Networkteam0score = 80;
            Networkteam1score = 80;
        }
        else
        {
            Networkteam0manpower = m_InitialManPower;
            Networkteam1manpower = m_InitialManPower;

            Networkteam0score = m_InitialTeam0Points;
            Networkteam1score = m_InitialTeam1Points;
        }
        
		// On a host, these setters also run the name and XP hooks, so listeners fire at seeding.
		Networkteam0name = initname0;
		Networkteam1name = initname1;
        Networkteam0xp = initxp0;
        Networkteam1xp = initxp1;
    }

    /// <summary>
    /// Name hook. Called from the setter's guarded block, it just stores the value. Called from
    /// OnDeserialize on a client, it stores the name, then reports both current names.
    /// </summary>
    private void Name0Changed(string str)
    {
        Networkteam0name = str;
        if (onNamesChanged != null)
            onNamesChanged(team0name, team1name);
    }
    private void Name1Changed(string str)
    {
        Networkteam1name = str;
        if (onNamesChanged != null)
            onNamesChanged(team0name, team1name);
    }
    /// <summary>
    /// XP hook. It stores the value, then reports the rank of each team's current XP.
    /// </summary>
    private void XP0Changed(int xp)
    {
        Networkteam0xp = xp;
        if (onRanksChanged != null)
            onRanksChanged(ProfileManager.GetRankForXP(team0xp), ProfileManager.GetRankForXP(team1xp));
    }
    private void XP1Changed(int xp)
    {
        Networkteam1xp = xp;
        if (onRanksChanged != null)
            onRanksChanged(ProfileManager.GetRankForXP(team0xp), ProfileManager.GetRankForXP(team1xp));
    }

    /// <summary>
    /// Any team other than 0 is treated as team 1, as in GetTeamPoints and GetManPower.
    /// </summary>
    internal string GetTeamName(int team)
    {
        return team == 0 ? team0name : team1name;
    }

    [Command]
    internal void CmdSetTeamName(int team, string name)
    {
        // An empty name is ignored and the current name is kept; any team other than 0 sets team
        // 1.
        if (name == string.Empty)
            return;

        if (team == 0)
            Networkteam0name = name;
        else
            Networkteam1name = name;
    }

    [Command]
    internal void CmdSetTeamXP(int team, int xp)
    {
        // Zero or negative XP is ignored, so the team keeps its current XP.
        if (xp <= 0)
            return;

        if (team == 0)
            Networkteam0xp = xp;
        else
            Networkteam1xp = xp;
    }

    internal int GetTeamPoints(int team)
    {
        return team == 0 ? team0score : team1score;
    }

    /// <summary>
    /// Adds a signed amount and clamps the score at 0. For example, score 15 with amount -20 gives
    /// -5, stored as 0. Outside the tutorial, every call that leaves the score at 0 broadcasts
    /// RpcBaseCaptured.
    /// </summary>
    internal void AddTeamPoints(int team, int amount)
    {
		bool inTutorial = TutorialManager.Instance.IsInTutorial();

        if (team == 0)
        {
            Networkteam0score = team0score + amount;
            Networkteam0score = Mathf.Max(0, team0score);
            
            if( team0score <= 0 && !inTutorial )
            {
                CallRpcBaseCaptured();
            }
        }
        else
        {
            Networkteam1score = team1score + amount;
            Networkteam1score = Mathf.Max(0, team1score);
            
            if( team1score <= 0 && !inTutorial )
            {
                CallRpcBaseCaptured();
            }
        }
    }

    /// <summary>
    /// Subtracts by adding the negated amount, so the clamp and the end-of-match check apply.
    /// </summary>
    internal void RemoveTeamPoints(int team, int amount)
    {
        AddTeamPoints(team, -amount);
    }

    internal int GetManPower(int team)
    {
        return team == 0 ? team0manpower : team1manpower;
    }

    /// <summary>
    /// Adds a signed amount and clamps at 0; there is no upper limit.
    /// </summary>
    internal void AddManPower(int team, int amount)
    {
        if (team == 0)
        {
            Networkteam0manpower = team0manpower + amount;
            Networkteam0manpower = Mathf.Max(0, team0manpower);

        }
        else
        {
            Networkteam1manpower = team1manpower + amount;
            Networkteam1manpower = Mathf.Max(0, team1manpower);
        }
    }

    internal void RemoveManPower(int team, int amount)
    {
        AddManPower(team, -amount);
    }

    /// <summary>
    /// Sets the opposing team's score to 0 directly, bypassing AddTeamPoints, so no RPC is sent
    /// here. GetWinningTeam then favours the local player's team unless it also has 0.
    /// </summary>
    internal void WinMatch()
    {
        if (Squad.playerInstance.team == 0)
            Networkteam1score = 0;
        else
            Networkteam0score = 0;
    }

    /// <summary>
    /// Zeroes the local player's own team score directly, again without the RPC in AddTeamPoints.
    /// </summary>
    internal void LoseMatch()
    {
        if (Squad.playerInstance.team == 0)
            Networkteam0score = 0;
        else
            Networkteam1score = 0;
    }

    /// <summary>
    /// The higher score wins. On a tie, team 1 wins only with strictly more manpower. For example,
    /// scores 40 and 40 with manpower 120 and 150 give team 1; equal manpower gives team 0.
    /// </summary>
    internal int GetWinningTeam()
    {
        int winningTeam;

        if (team0score > team1score)
            winningTeam = 0;
        else if (team0score < team1score)
            winningTeam = 1;
        else
        {
            if (team0manpower < team1manpower)
                winningTeam = 1;
            else
                winningTeam = 0;
        }

        return winningTeam;
    }

    /// <summary>
    /// Settles the match on the local profile. A tutorial returns to the main menu instead.
    /// Otherwise it picks the winner, works out medals, XP, gold and keys, applies and saves them,
    /// sends analytics and opens the win or lose panel.
    /// </summary>
    internal void CalculateScores()
    {
        if (NGNetworkManager.instance._matchType == MatchType.Tutorial)
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            return;
        }

        int winningTeam = GetWinningTeam();
        
        int xpWin = (int)ConfigData.GetGameConfig().GetConfigValue("XP_FOR_WIN_DEFAULT", 25.0f);
        int xpLoss = (int)ConfigData.GetGameConfig().GetConfigValue("XP_FOR_LOSS_DEFAULT", 5.0f);
       
        float MedCurrent = ProfileManager.m_PlayerMedals;
        // The opponent is always taken as 10 medals above the player, so medalDifference is always
        // 10 and the swap below always happens.
        float MedOpponent = MedCurrent + 10f;

        float medalDifference = Mathf.Abs(MedCurrent - MedOpponent);

        // With a difference of 10, winMedal comes to about 28.66 and rewMedal about 20.07. After
        // the swap, a win gives RoundToInt(20.07) = 20 medals and a loss gives RoundToInt(-28.66)
        // = -29.
        float winMedal = -0.63599f + 60.07066f / ( 1 + 0.991798f * Mathf.Exp(0.00576f * medalDifference) );
        float rewMedal = 39.0907f - 39.0619f / ( 1 + 0.993f * Mathf.Exp(0.00595f * medalDifference) );

        if (MedCurrent < MedOpponent)
        {
            float temp;

            temp = winMedal;
            winMedal = rewMedal;
            rewMedal = temp;
        }

        int winGold = 0;
        int winGoldenKeys = 0;
        int winSilverKeys = 0;
        
        bool playerwins = winningTeam == Squad.playerInstance.team;

        // A campaign battle gives no medal change and takes its XP, gold and keys from the battle
        // data. A win raises campaign progress only when this battle's index is higher than the
        // stored progress.
        if (m_CampaignBattleData != null)
        {
            winMedal = 0.0f;
            rewMedal = 0.0f;
            xpWin = m_CampaignBattleData.WinXP;
            xpLoss = m_CampaignBattleData.LossXP;
            winGold = m_CampaignBattleData.WinGold;
            winGoldenKeys = m_CampaignBattleData.WinGoldenKeys;
            winSilverKeys = m_CampaignBattleData.WinSilverKeys;

            if (playerwins && ProfileManager.m_CampaignProgress < m_CampaignBattleData.BattleIndex)
            {
                ProfileManager.m_CampaignProgress = m_CampaignBattleData.BattleIndex;
            }
        }

		if (playerwins)
		{
			// Doubles win XP after any campaign override, so the boost applies to campaign wins
			// too: 25 becomes 50.
			if (ProfileManager.day1XPBoost)
			{
				xpWin *= 2;
			}
		}


        // Gold and keys go only to a winner; a loss records zero for each.
        ProfileManager.m_LastResultGold = playerwins ? winGold : 0;
        ProfileManager.m_LastResultSilverKeys = playerwins ? winSilverKeys : 0;
        ProfileManager.m_LastResultGoldenKeys = playerwins ? winGoldenKeys : 0;

		ProfileManager.m_LastResultMedals = Mathf.RoundToInt(((!playerwins) ? (-rewMedal) : winMedal));
        ProfileManager.m_LastResultXP = (!playerwins) ? xpLoss : xpWin;
        
        // Medals never drop below 0. For example, 15 medals and a loss of 29 leave 0.
        ProfileManager.m_PlayerMedals = Mathf.Max(0, ProfileManager.m_PlayerMedals + ProfileManager.m_LastResultMedals);
        ProfileManager.m_PlayerXP += ProfileManager.m_LastResultXP;
        ProfileManager.m_PlayerRank = ProfileManager.GetRankForXP(ProfileManager.m_PlayerXP);

        ProfileManager.m_PlayerGold += ProfileManager.m_LastResultGold;
        ProfileManager.m_PlayerGoldenKeys += ProfileManager.m_LastResultGoldenKeys;
        ProfileManager.m_PlayerSilverKeys += ProfileManager.m_LastResultSilverKeys;

        // Reports the gold, golden key and silver key amounts earned as one reward event.
        IAPProductCurrency goldpurchase = new IAPProductCurrency("GOLD", "Gold", ProfileManager.m_LastResultGold);
        IAPProductCurrency goldenkeypurchase = new IAPProductCurrency("KEY", "Gold key", ProfileManager.m_LastResultGoldenKeys);
        IAPProductCurrency silverkeypurchase = new IAPProductCurrency("KEY", "Silver key", ProfileManager.m_LastResultSilverKeys);
        AnalyticsEventSender.SendIAPEvent((NGNetworkManager.instance._matchType == MatchType.CampaignMatch) ? "Campaign reward" : "Match reward", "TRADE", string.Empty, string.Empty, goldpurchase, goldenkeypurchase, silverkeypurchase, null, null, null);

        ProfileManager.Instance.SavePlayer();
        
        // Milliseconds since the battle phase began. For example, 95.5 seconds gives 95500.
        float elapsedMS = (Time.realtimeSinceStartup - _startTime) * 1000f;
        string matchID = NGNetworkManager.instance.CurrentMatchID.ToString();
        bool firstCampaignCompletion = false;
        string campaignName = string.Empty;

        if (m_CampaignBattleData != null)
        {
            // Counts as a first completion only on a win when no PlayerPrefs key exists for this
            // battle index. For index 7, the key is "Campaign7" and the name sent is
            // "Campaign_000007".
            int firstWin = (!playerwins || PlayerPrefs.HasKey("Campaign" + m_CampaignBattleData.BattleIndex)) ? 0 : 1;
            firstCampaignCompletion = firstWin != 0;

            campaignName = "Campaign_" + m_CampaignBattleData.BattleIndex.ToString("000000");
        }

        AnalyticsEventSender.SendBattleEndEvent(m_CampaignBattleData == null, matchID, playerAmount, botAmount, (!playerwins) ? "LOSS" : "WIN", (int)elapsedMS, (NGNetworkManager.instance.IsHosting == false) ? "GUEST" : "HOST",
                                                firstCampaignCompletion, campaignName);

        // The key is written after the end event is sent, so later wins of the same battle are not
        // reported as first completions.
        if (firstCampaignCompletion == true)
        {
            PlayerPrefs.SetInt("Campaign" + m_CampaignBattleData.BattleIndex, 1);
        }

        // Empties the static capture point list before the result panel opens.
        CapturePoint.capturePoints.Clear();

        GUIManager.instance.ChangeTo((!playerwins) ? GUIManager.Panel.LoseMatch : GUIManager.Panel.WinMatch);
    }

    /// <summary>
    /// Server-side entry points for incoming commands. Each reads arguments in the same order the
    /// matching CallCmd wrapper wrote them.
    /// </summary>
    protected static void InvokeCmdCmdSpawnCapturePoints(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSpawnCapturePoints called on client.");
            return;
        }
        ((MatchManager)obj).CmdSpawnCapturePoints();
    }

    /// <summary>
    /// The character type is read as a plain Int32 and the other integers as packed values,
    /// mirroring CallCmdSpawnBotAt.
    /// </summary>
    protected static void InvokeCmdCmdSpawnBotAt(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSpawnBotAt called on client.");
            return;
        }
        ((MatchManager)obj).CmdSpawnBotAt((int)reader.ReadPackedUInt32(), (CharacterManager.CharacterTypes)((int)reader.ReadInt32()),
               (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadVector3(),
               reader.ReadVector3());
    }

    protected static void InvokeCmdCmdSetTeamName(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetTeamName called on client.");
            return;
        }
        ((MatchManager)obj).CmdSetTeamName((int)reader.ReadPackedUInt32(), reader.ReadString());
    }

    protected static void InvokeCmdCmdSetTeamXP(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetTeamXP called on client.");
            return;
        }
        ((MatchManager)obj).CmdSetTeamXP((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Client-side command wrappers. On a host, each runs the command directly. Otherwise it writes
    /// the header values, command id, this object's netId and the arguments, and sends them on
    /// channel 0.
    /// </summary>
    public void CallCmdSpawnCapturePoints()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSpawnCapturePoints called on server.");
            return;
        }

        if (isServer)
        {
            CmdSpawnCapturePoints();
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSpawnCapturePoints);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendCommandInternal(networkWriter, 0, "CmdSpawnCapturePoints");
    }

    /// <summary>
    /// Negative indices survive the packed round trip: -1 is written as the uint 4294967295 and
    /// cast back to -1 by the reader.
    /// </summary>
    public void CallCmdSpawnBotAt(int playerIndex, CharacterManager.CharacterTypes characterType, int rank, int level, Vector3 position, Vector3 waypoint)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSpawnBotAt called on server.");
            return;
        }

        if (isServer)
        {
            CmdSpawnBotAt(playerIndex, characterType, rank, level, position, waypoint);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSpawnBotAt);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerIndex);
        networkWriter.Write((int)characterType);
        networkWriter.WritePackedUInt32((uint)rank);
        networkWriter.WritePackedUInt32((uint)level);
        networkWriter.Write(position);
        networkWriter.Write(waypoint);
        SendCommandInternal(networkWriter, 0, "CmdSpawnBotAt");
    }

    public void CallCmdSetTeamName(int team, string name)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetTeamName called on server.");
            return;
        }

        if (isServer)
        {
            CmdSetTeamName(team, name);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSetTeamName);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)team);
        networkWriter.Write(name);
        SendCommandInternal(networkWriter, 0, "CmdSetTeamName");
    }

    public void CallCmdSetTeamXP(int team, int xp)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetTeamXP called on server.");
            return;
        }

        if (isServer)
        {
            CmdSetTeamXP(team, xp);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSetTeamXP);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)team);
        networkWriter.WritePackedUInt32((uint)xp);
        SendCommandInternal(networkWriter, 0, "CmdSetTeamXP");
    }

    /// <summary>
    /// Client-side entry points for RPCs. They carry no arguments, only the id and netId.
    /// </summary>
    protected static void InvokeRpcRpcBaseCaptured(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcBaseCaptured called on server.");
            return;
        }
        ((MatchManager)obj).RpcBaseCaptured();
    }

    protected static void InvokeRpcRpcPrebattleAnim(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcPrebattleAnim called on server.");
            return;
        }
        ((MatchManager)obj).RpcPrebattleAnim();
    }

    protected static void InvokeRpcRpcTimeRanOut(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcTimeRanOut called on server.");
            return;
        }
        ((MatchManager)obj).RpcTimeRanOut();
    }

    /// <summary>
    /// Server-side RPC senders. Each writes the header values, RPC id and netId, and sends them on
    /// channel 3 to clients.
    /// </summary>
    public void CallRpcBaseCaptured()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcBaseCaptured called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcBaseCaptured);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 3, "RpcBaseCaptured");
    }

    public void CallRpcPrebattleAnim()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcPrebattleAnim called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcPrebattleAnim);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 3, "RpcPrebattleAnim");
    }

    public void CallRpcTimeRanOut()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcTimeRanOut called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcTimeRanOut);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 3, "RpcTimeRanOut");
    }

    /// <summary>
    /// With forceAll, writes all thirteen fields in declaration order. Otherwise it writes the
    /// dirty mask once, before the first dirty field, followed by only the dirty fields in bit
    /// order. For example, a mask of 96 writes both scores.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool syncVarSent;
        bool result = base.OnSerialize(writer, forceAll);

        if (forceAll)
        {
            writer.Write(matchStarting);
            writer.WritePackedUInt32((uint)playerAmount);
            writer.WritePackedUInt32((uint)botAmount);
            writer.Write(matchStarted);
            writer.WritePackedUInt32((uint)totalTimeLeft);
            writer.WritePackedUInt32((uint)team0score);
            writer.WritePackedUInt32((uint)team1score);
            writer.WritePackedUInt32((uint)team0manpower);
            writer.WritePackedUInt32((uint)team1manpower);
            writer.Write(team0name);
            writer.Write(team1name);
            writer.WritePackedUInt32((uint)team0xp);
            writer.WritePackedUInt32((uint)team1xp);
            return true;
        }
        syncVarSent = false;

        if ((syncVarDirtyBits & 1u) != 0u)
        {
            if (!syncVarSent)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                syncVarSent = true;
            }
            writer.Write(matchStarting);
        }
        if ((syncVarDirtyBits & 2u) != 0u)
        {
            if (!syncVarSent)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                syncVarSent = true;
            }
            writer.WritePackedUInt32((uint)playerAmount);
        }
        if ((syncVarDirtyBits & 4u) != 0u)
        {
            if (!syncVarSent)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                syncVarSent = true;
            }
            writer.WritePackedUInt32((uint)botAmount);
        }
        if ((syncVarDirtyBits & 8u) != 0u)
        {
            if (!syncVarSent)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                syncVarSent = true;
            }
            writer.Write(matchStarted);
        }
        if ((syncVarDirtyBits & 16u) != 0u)
        {
            if (!syncVarSent)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                syncVarSent = true;
            }
            writer.WritePackedUInt32((uint)totalTimeLeft);
        }
        if ((syncVarDirtyBits & 32u) != 0u)
        {
            if (!syncVarSent)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                syncVarSent = true;
            }
            writer.WritePackedUInt32((uint)team0score);
        }
        if ((syncVarDirtyBits & 64u) != 0u)
        {
            if (!syncVarSent)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                syncVarSent = true;
            }
            writer.WritePackedUInt32((uint)team1score);
        }
        if ((syncVarDirtyBits & 128u) != 0u)
        {
            if (!syncVarSent)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                syncVarSent = true;
            }
            writer.WritePackedUInt32((uint)team0manpower);
        }
        if ((syncVarDirtyBits & 256u) != 0u)
        {
            if (!syncVarSent)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                syncVarSent = true;
            }
            writer.WritePackedUInt32((uint)team1manpower);
        }
        if ((syncVarDirtyBits & 512u) != 0u)
        {
            if (!syncVarSent)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                syncVarSent = true;
            }
            writer.Write(team0name);
        }
        if ((syncVarDirtyBits & 1024u) != 0u)
        {
            if (!syncVarSent)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                syncVarSent = true;
            }
            writer.Write(team1name);
        }
        if ((syncVarDirtyBits & 2048u) != 0u)
        {
            if (!syncVarSent)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                syncVarSent = true;
            }
            writer.WritePackedUInt32((uint)team0xp);
        }
        if ((syncVarDirtyBits & 4096u) != 0u)
        {
            if (!syncVarSent)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                syncVarSent = true;
            }
            writer.WritePackedUInt32((uint)team1xp);
        }

        // The mask is written even when none of these fields changed, so OnDeserialize always
        // finds one to read.
        if (!syncVarSent)
        {
            writer.WritePackedUInt32(syncVarDirtyBits);
        }
        // Reports a change when this class or the base wrote dirty data.
        return syncVarSent || result;
    }

    /// <summary>
    /// Mirrors OnSerialize. The initial state assigns every field directly without hooks, while
    /// later updates send names and XP through their hooks so listeners fire on clients.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);

        if (initialState)
        {
            matchStarting = reader.ReadBoolean();
            playerAmount = (int)reader.ReadPackedUInt32();
            botAmount = (int)reader.ReadPackedUInt32();
            matchStarted = reader.ReadBoolean();
            totalTimeLeft = (int)reader.ReadPackedUInt32();
            team0score = (int)reader.ReadPackedUInt32();
            team1score = (int)reader.ReadPackedUInt32();
            team0manpower = (int)reader.ReadPackedUInt32();
            team1manpower = (int)reader.ReadPackedUInt32();
            team0name = reader.ReadString();
            team1name = reader.ReadString();
            team0xp = (int)reader.ReadPackedUInt32();
            team1xp = (int)reader.ReadPackedUInt32();
            return;
        }
        int num = (int)reader.ReadPackedUInt32();
        if ((num & 1) != 0)
        {
            matchStarting = reader.ReadBoolean();
        }
        if ((num & 2) != 0)
        {
            playerAmount = (int)reader.ReadPackedUInt32();
        }
        if ((num & 4) != 0)
        {
            botAmount = (int)reader.ReadPackedUInt32();
        }
        if ((num & 8) != 0)
        {
            matchStarted = reader.ReadBoolean();
        }
        if ((num & 16) != 0)
        {
            totalTimeLeft = (int)reader.ReadPackedUInt32();
        }
        if ((num & 32) != 0)
        {
            team0score = (int)reader.ReadPackedUInt32();
        }
        if ((num & 64) != 0)
        {
            team1score = (int)reader.ReadPackedUInt32();
        }
        if ((num & 128) != 0)
        {
            team0manpower = (int)reader.ReadPackedUInt32();
        }
        if ((num & 256) != 0)
        {
            team1manpower = (int)reader.ReadPackedUInt32();
        }
        if ((num & 512) != 0)
        {
            Name0Changed(reader.ReadString());
        }
        if ((num & 1024) != 0)
        {
            Name1Changed(reader.ReadString());
        }
        if ((num & 2048) != 0)
        {
            XP0Changed((int)reader.ReadPackedUInt32());
        }
        if ((num & 4096) != 0)
        {
            XP1Changed((int)reader.ReadPackedUInt32());
        }
    }

    private void UNetVersion()
    {
    }

    /// <summary>
    /// Each Network setter stores the value through SetSyncVar with that field's dirty bit, which
    /// OnSerialize uses to decide what to send.
    /// </summary>
    public bool NetworkmatchStarting
    {
        get
        {
            return matchStarting;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref matchStarting, 1u);
        }
    }

    public int NetworkplayerAmount
    {
        get
        {
            return playerAmount;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref playerAmount, 2u);
        }
    }

    public int NetworkbotAmount
    {
        get
        {
            return botAmount;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref botAmount, 4u);
        }
    }

    public bool NetworkmatchStarted
    {
        get
        {
            return matchStarted;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref matchStarted, 8u);
        }
    }

    public int NetworktotalTimeLeft
    {
        get
        {
            return totalTimeLeft;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref totalTimeLeft, 16u);
        }
    }

    public int Networkteam0score
    {
        get
        {
            return team0score;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref team0score, 32u);
        }
    }

    public int Networkteam1score
    {
        get
        {
            return team1score;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref team1score, 64u);
        }
    }

    public int Networkteam0manpower
    {
        get
        {
            return team0manpower;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref team0manpower, 128u);
        }
    }

    public int Networkteam1manpower
    {
        get
        {
            return team1manpower;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref team1manpower, 256u);
        }
    }

    /// <summary>
    /// On a host, the hook runs before the value is stored. The guard stops the hook's own
    /// assignment back into this setter from running the hook a second time.
    /// </summary>
    public string Networkteam0name
    {
        get
        {
            return team0name;
        }
        [param: In]
        set
        {
            string finalValue = value;
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                Name0Changed(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(finalValue, ref team0name, 512u);
        }
    }

    public string Networkteam1name
    {
        get
        {
            return team1name;
        }
        [param: In]
        set
        {
            string finalValue = value;
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                Name1Changed(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(finalValue, ref team1name, 1024u);
        }
    }

    public int Networkteam0xp
    {
        get
        {
            return team0xp;
        }
        [param: In]
        set
        {
            int finalValue = value;
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                XP0Changed(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(finalValue, ref team0xp, 2048u);
        }
    }

    public int Networkteam1xp
    {
        get
        {
            return team1xp;
        }
        [param: In]
        set
        {
            int finalValue = value;
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                XP1Changed(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(finalValue, ref team1xp, 4096u);
        }
    }

    /// <summary>
    /// Command and RPC ids, used both when sending and in the handler registration in the static
    /// constructor; every peer must use the same values.
    /// </summary>
    static int kCmdCmdSpawnCapturePoints = -785700426;
    static int kCmdCmdSpawnBotAt = -1620602041;
    static int kCmdCmdSetTeamName = -196133790;
    static int kCmdCmdSetTeamXP = -1291822481;
    static int kRpcRpcBaseCaptured = -473184691;
    static int kRpcRpcPrebattleAnim = -50650354;
    static int kRpcRpcTimeRanOut = -20452902;
}

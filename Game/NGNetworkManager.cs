/*
 * Runs the game's lobby networking on top of the lobby manager base: it finds and joins an open
 * matchmaking room or hosts a new one, sets up single-player campaign and tutorial rooms, and
 * moves players from the lobby to a randomly picked play scene. A join runs as a coroutine that
 * tries each room in turn and waits for the server's join response message, which OnServerConnect
 * sends after checking capacity and whether a play scene is already loaded. Once every filled
 * lobby slot is ready, a countdown runs, then the scene changes, and BeginMatch spawns the match
 * manager after the game scene has loaded for every player. backDelegate holds the teardown for
 * the current role, and the back button, disconnects and the host idle timeout all go through it.
 * A pure client swaps the library's scene message handler for one that drops scene changes while a
 * join attempt is running.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using System;
using System.Collections.Generic;
using System.Text;

public partial class NGNetworkManager : NetworkLobbyManager
{
    /// <summary>
    /// Set in Start; a later manager's Start replaces it.
    /// </summary>
    public static NGNetworkManager instance;

    [HideInInspector]
    public int _playerNumber;
    [HideInInspector]
    public bool _isMatchmaking;

    /// <summary>
    /// Set by StopHostClbk when it asks the matchmaker to destroy the room, so that OnDestroyMatch
    /// then stops the matchmaker and the host; nothing here sets it back to false.
    /// </summary>
    protected bool _disconnectServer = false;

    /// <summary>
    /// Zero means no room; the create coroutines poll until OnMatchCreate sets it, and
    /// OnDestroyMatch and a client's dropped connection reset it to zero.
    /// </summary>
    protected ulong _currentMatchID;
    protected bool _isHosting;
    protected int _currentNodeID;

    protected LobbyHook _lobbyHooks;

    /// <summary>
    /// SetPlayScene reads this to choose the scene; a join attempt sets it to ranked and
    /// SetupTutorialMatch sets it to tutorial.
    /// </summary>
    internal MatchType _matchType;

    public ulong CurrentMatchID {
        get { return _currentMatchID; }

    }

    public bool IsHosting
    {
        get { return _isHosting; }
    }

    internal static DateTime Now
    {
        get { return DateTime.UtcNow; }
    }

    #region SERVER INFO MSGS
    /// <summary>
    /// Custom message ids registered on each client connection in OnClientConnect; host and client
    /// must use the same values.
    /// </summary>
    private static short MsgKicked = 48;
    private static short MsgJoinResponse = 49;
    private static short MsgPlayerDisconnected = 50;
    #endregion


    void Start()
    {
        instance = this;
        _lobbyHooks = GetComponent<LobbyHook>();
        // The default name is drawn before the random seed is set below, so it comes from the
        // generator's earlier state.
        SetDefaultPlayerName();

        // Every room name carries this string, so TryToJoinRoutine only joins rooms made by builds
        // with an equal value, e.g. version "1.2" and number 2 give "1.2.2" and the prefix
        // "v1.2.2--".
        serverVersion = Application.version + "." + serverVersionNumber;
        SetServerInfo("Offline", "None");
        gameSceneLoadedCount = 0;
        UnityEngine.Random.seed = System.DateTime.Now.Millisecond;
    }

    /// <summary>
    /// Candidate play scenes; a tutorial always uses the first entry.
    /// </summary>
    public List<string> scenes;
    /// <summary>
    /// Game scenes loaded for players on the server; BeginMatch waits until it reaches numPlayers.
    /// </summary>
    int gameSceneLoadedCount;

    /// <summary>
    /// Picks a random entry from scenes, then a campaign match with a selected item uses that
    /// item's scene and a tutorial uses scenes[0]. A null random entry leaves playScene unchanged,
    /// and a null or empty list leaves it untouched.
    /// </summary>
    void SetPlayScene()
    {
        if (scenes == null || scenes.Count == 0)
            return;

        // The integer overload excludes the upper bound, so three scenes give an index of 0, 1 or
        // 2.
        int randScene = UnityEngine.Random.Range(0, scenes.Count);
        if (scenes[randScene] != null)
            playScene = scenes[randScene];

        if(_matchType == MatchType.CampaignMatch && CampaignItem.m_SelectedItem != null)
            playScene = CampaignItem.m_SelectedItem.GetSceneName();

        if (_matchType == MatchType.Tutorial)
            playScene = scenes[0];
    }

    /// <summary>
    /// True only when sceneName matches a non-null entry of scenes; an empty or null list gives
    /// false.
    /// </summary>
    bool IsPlayScene(string sceneName)
    {
        if (scenes == null || scenes.Count == 0)
            return false;

        for (int i = 0; i < scenes.Count; i++)
        {
            if (scenes[i] != null && scenes[i] == sceneName)
            {
                return true;
            }
        }

        return false;
    }

    public void SetServerInfo(string status, string host)
    {
    }

    #region NETWORK MESSAGES

    /// <summary>
    /// Carries one scene name; Serialize and Deserialize must write and read that single string in
    /// the same order.
    /// </summary>
    public class SceneMessage : MessageBase
    {
        public string scene;

        public SceneMessage(string inScene)
        {
            scene = inScene;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(scene);
        }

        public override void Deserialize(NetworkReader reader)
        {
            scene = reader.ReadString();
        }
    }
    #endregion

    #region NetworkManager & NetworkLobbyManager CallBacks OVERRIDE
    public override void OnLobbyClientSceneChanged(NetworkConnection conn)
    {
        // Takes the name of the first scene in the loaded list to decide which UI to show.
        string sceneName = UnityEngine.SceneManagement.SceneManager.GetSceneAt(0).name;

        if (sceneName == lobbyScene)
        {
            // This is the special case when we get a scene change message back AFTER coming back from game scene.            
        }
        else if (IsPlayScene(sceneName))
        {
            //CANCEL INTERNET CONNECTING SCREEN
            GUIManager.instance.HideConnectingScreen();

            //CALL EVERYONE TO READY UI
            GUIManager.instance.ChangeTo(GUIManager.Panel.InGame);
        }

        // The base handling runs for the lobby scene, for play scenes and for any other scene
        // alike.
        base.OnLobbyClientSceneChanged(conn);
    }


    /// <summary>
    /// Runs on the server once a player's game scene has loaded: it forwards to the LobbyHook when
    /// one was found in Start, counts the load for BeginMatch, and returns true so the lobby
    /// manager goes on with the swap to the game player.
    /// </summary>
    public override bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer)
    {
        if (_lobbyHooks)
        {
            _lobbyHooks.OnLobbyServerSceneLoadedForPlayer(this, lobbyPlayer, gamePlayer);
        }

        gameSceneLoadedCount += 1;


        // From here on StopHostClbk stops the host directly instead of destroying the matchmaker
        // room.
        _isMatchmaking = false;
        return true;
    }


    public override void OnLobbyServerSceneChanged(string sceneName)
    {
        base.OnLobbyServerSceneChanged(sceneName);

    }

    public override void OnLobbyClientEnter()
    {

        base.OnLobbyClientEnter();
    }

    public override void OnServerSceneChanged(string sceneName)
    {
        // While a join attempt runs, a scene change to anything but the lobby skips the base
        // handling and does not start BeginMatch.
        if (joining && sceneName != lobbyScene)
            return;

        base.OnServerSceneChanged(sceneName);

        if (IsPlayScene(sceneName))
        {
            StartCoroutine(BeginMatch());
        }
    }

    /// <summary>
    /// Waits frame by frame until gameSceneLoadedCount reaches numPlayers, then spawns the
    /// MatchManager prefab from Resources on the network and starts the match a tenth of a second
    /// later. The wait has no time limit if a player's scene never loads.
    /// </summary>
    IEnumerator BeginMatch() {

        while (gameSceneLoadedCount < numPlayers) {
            yield return null;
        }

        var manager = Instantiate(Resources.Load("MatchManager")) as GameObject;
        NetworkServer.Spawn(manager);
        yield return new WaitForSeconds(0.1f);
        // StartMatch is called through the static instance, not through the spawned object.
        MatchManager.instance.StartMatch();
    }
    

    public override void OnClientSceneChanged(NetworkConnection conn)
    {
        // The base client scene handling is skipped while a join attempt runs.
        if (joining) {
            return;
        }
        base.OnClientSceneChanged(conn);
    }

    public delegate void BackButtonDelegate();

    /// <summary>
    /// The teardown for the current role: StopHostClbk when hosting, StopClientClbk when joined.
    /// StopHostClbk and StopClientClbk clear it, so a later back press, disconnect or timeout does
    /// not run them again.
    /// </summary>
    public BackButtonDelegate backDelegate;

    //Callback that WE create, called when we click the 'back' button in-game so we can clean up correctly
    public void GoBackButton()
    {
        // In a tutorial that is not yet completed, the back button is ignored.
        if (TutorialManager.Instance.IsInTutorial() && !TutorialManager.Instance.IsCurrentTutorialCompleted())
        {
            return;
        }

        if (MatchManager.instance)
        {
            // Leaving a match that has started or is starting, while a player squad instance
            // exists, counts as a loss before the teardown runs.
            if (MatchManager.instance.matchStarted || MatchManager.instance.matchStarting)
            {
                if (Squad.playerInstance)
                {
                    MatchManager.instance.LoseMatch();
                }
            }
        }

        if (backDelegate != null) {
            backDelegate();
        }
    }

    #endregion

    public void AddLocalPlayer()
    {
        TryToAddPlayer();
    }
   
    public void RemovePlayer(LobbyPlayer player)
    {
        player.RemovePlayer();
    }

    public void SimpleBackClbk()
    {
        // After a played game, opens the rate panel when the feedback form asks for a prompt;
        // otherwise returns to the main menu.
        if (ResultsScreen.playedGame && FeedbackForm.ShouldPrompt())
            GUIManager.instance.ChangeTo(GUIManager.Panel.RateGamePanel);
        else GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
    }

    //CALLed WHENEVER THE GAME IS OVER
    public void StopHostClbk()
    {
        // In a matchmaker room the room is destroyed first, and OnDestroyMatch stops the host once
        // the matchmaker replies; otherwise the host stops at once.
        if (_isMatchmaking && matchMaker != null)
        {
            matchMaker.DestroyMatch((NetworkID)_currentMatchID, OnDestroyMatch);
            _disconnectServer = true;
        }
        else
        {
            StopHost();
        }


        // Stops the lobby idle timeout so it cannot call a teardown later.
        if (timeoutCoroutine != null)
            StopCoroutine(timeoutCoroutine);

        // Scores only a match whose MatchManager was spawned; called on every way out of a game.
        if (MatchManager.instance)
            MatchManager.instance.CalculateScores();

        backDelegate = null;
    }

    public void StopClientClbk()
    {
        if (_isMatchmaking && matchMaker != null)
        {
            // Drops this client from the matchmaker room; the reply callback resets the stored ids
            // whether or not it succeeded.
            matchMaker.DropConnection((NetworkID)_currentMatchID, (NodeID)_currentNodeID,
                    (BasicResponse re) =>
                    {
                        _currentMatchID = 0;
                        _currentNodeID = 0;
                    }
            );
            StopMatchMaker();
        }
        StopClient();
        if (MatchManager.instance)
            MatchManager.instance.CalculateScores();
        backDelegate = null;
    }

    /// <summary>
    /// Stops the server alone, scores a spawned match and stops the idle timeout; backDelegate is
    /// left as it was.
    /// </summary>
    public void StopServerClbk()
    {
        StopServer();
        if (MatchManager.instance)
            MatchManager.instance.CalculateScores();
        if (timeoutCoroutine != null)
            StopCoroutine(timeoutCoroutine);
    }

    public void KickPlayer(NetworkConnection conn)
    {
        // The kick message has no body; the client's KickedMessageHandler disconnects on the id
        // alone.
        conn.Send(MsgKicked, new KickMsg());
    }

    public void KickedMessageHandler(NetworkMessage netMsg)
    {
        netMsg.conn.Disconnect();
    }

    public void JoinPlayer(NetworkConnection conn, int status)
    {
        // Status 0 rejects the client and 1 admits it; the client acts on it in
        // JoinResponseMessageHandler.
        conn.Send(MsgJoinResponse, new NetworkSystem.IntegerMessage(status));
    }

    public void PlayerDisconnectedHandler(NetworkMessage netMsg)
    {
        // Reads the name broadcast by OnLobbyServerDisconnect; a missing message or empty name
        // returns early.
        var stringMessage = netMsg.ReadMessage<NetworkSystem.StringMessage>();
        string playerName = stringMessage == null ? null : stringMessage.value;

        if (string.IsNullOrEmpty(playerName))
            return;
    }

    // Sync with server on join server status
    public void JoinResponseMessageHandler(NetworkMessage netMsg) {
        var integerMessage = netMsg.ReadMessage<NetworkSystem.IntegerMessage>();
        // A message that cannot be read counts as status 0, a rejection.
        int status = integerMessage == null ? 0 : integerMessage.value;

        if (status == 0) {
            // A rejected client disconnects, so OnClientDisconnect also reports 0 through
            // OnJoined.
            netMsg.conn.Disconnect();
        }else if (NetworkServer.active == false) {
            UnRegisterSceneHandlerOverride(netMsg.conn);
            //switch to local room
            GUIManager.instance.ChangeTo(GUIManager.Panel.Lobby);

            backDelegate = new BackButtonDelegate(StopClientClbk);
            SetServerInfo("Client", networkAddress);
        }
        // During a join attempt this is SetResponseStatus, which ends TryToJoinRoutine's wait with
        // the status.
        if (OnJoined != null) {
            OnJoined(status);
        }
    }

    /// <summary>
    /// True while TryToJoinRoutine runs; the scene handlers skip their work while it is set, and
    /// TryToJoin refuses a second attempt.
    /// </summary>
    public bool joining = false;
    /// <summary>
    /// Receives a join outcome: the server's status, or 0 on any disconnect. TryToJoinRoutine sets
    /// it to SetResponseStatus and nothing here clears it.
    /// </summary>
    public Action<int> OnJoined;

    /// <summary>
    /// Sent as the "version" attribute of the rooms this class creates.
    /// </summary>
    const int server_version = 1;
    /// <summary>
    /// Sent as the domain of join requests and as a room attribute.
    /// </summary>
    public static int server_domain = 100;

    public static int serverVersionNumber = 2;
    /// <summary>
    /// Start overwrites this default with the application version and serverVersionNumber.
    /// </summary>
    public static string serverVersion = "0.3.1";

    public void TryToJoin(ListMatchResponse response) {
        if (!joining) {
            StartCoroutine(TryToJoinRoutine(response));
        }
    }

    void SetResponseStatus(int status) {
        responseStatus = status;
    }

    /// <summary>
    /// -1 means still waiting, 0 means rejected or failed, and any other value means admitted.
    /// </summary>
    int responseStatus = -1;

    /// <summary>
    /// Records the room being joined; pending turns false only when a join succeeds.
    /// </summary>
    private class PendingConnection
    {
        public bool pending = false;
        public NetworkID networkId = NetworkID.Invalid;
        public NodeID nodeId;
    }
    private PendingConnection pendingConnection = new PendingConnection();

    /// <summary>
    /// Tries the listed rooms in order and stays in the first that admits this client; if none
    /// does, it hosts a new room instead. A room qualifies when it has a free slot and its name
    /// contains the version prefix, e.g. with serverVersion "1.0.2" a room named "v1.0.2--x"
    /// holding 1 of 2 players is tried. Each attempt resets responseStatus to -1 and yields until a
    /// response changes it.
    /// </summary>
    IEnumerator TryToJoinRoutine(ListMatchResponse response) {
        joining = true;
        _matchType = MatchType.RankedMatch;
        MatchManager.m_CampaignBattleData = null;
        // 1. show ui
        GUIManager.instance.ShowConnectingScreen(_matchType);
        yield return null;
        // 2. enumerate game rooms
        StringBuilder sb = new StringBuilder("Matches:\n");
        for (int i=0; i< response.matches.Count; ++i) {
            MatchDesc m = response.matches[i];
            sb.Append(m.name).Append(' ').AppendNumber(m.currentSize).Append('/').AppendNumber(m.maxSize).AppendLine();
        }
        // 3. join game room
        bool joined = false;
        OnJoined = SetResponseStatus;
        string matchFilter = "v" + serverVersion + "--";
        for(int i=0; i< response.matches.Count; ++i) {
            MatchDesc m = response.matches[i];
            if (m.currentSize < m.maxSize && m.name.Contains(matchFilter)) {
                // Set before the request so a stop during the attempt goes through the matchmaker.
                _isMatchmaking = true;
                pendingConnection.networkId = m.networkId;
                pendingConnection.nodeId = m.hostNodeId;
                pendingConnection.pending = true;
                JoinMatchRequest req = new JoinMatchRequest();
                req.networkId = m.networkId;
                req.password = string.Empty;
                req.domain = server_domain;
                responseStatus = -1;
                NodeID node = NodeID.Invalid;
                if(matchMaker == null)  StartMatchMaker();
                // The callback stores the host-assigned node id and turns a failed join into
                // status 0; on success the base handling connects the client, and the server then
                // replies with the join response message.
                matchMaker.JoinMatch(req, (JoinMatchResponse re) => { OnMatchJoinedOverride(re); node = re.nodeId; if (!re.success) SetResponseStatus(0); });
                // Waits until the server's join response, a disconnect or a failed join sets
                // responseStatus; none of these paths has a time limit here.
                while (responseStatus == -1) {
                    yield return null;
                }
                yield return null;
                // Any non-zero status counts as admitted; the room's ids are kept for the later
                // DropConnection in StopClientClbk.
                if (responseStatus != 0) {
                    joined = true;
                    _currentMatchID = (ulong)m.networkId;
                    _currentNodeID = (int)node;
                    pendingConnection.pending = false;

                    break;
                }
                // Rejected: clear the flag and go on to the next qualifying room.
                _isMatchmaking = false;
                yield return null;
            }
        }
        joining = false;
        // With no room admitting this client, it creates a room of its own and takes the host
        // teardown.
        if (!joined)
        {
            CreateNewMatch();
            backDelegate = new BackButtonDelegate(StopHostClbk);

        }
        else {
            backDelegate = new BackButtonDelegate(StopClientClbk);
        }
        GUIManager.instance.ChangeTo(GUIManager.Panel.Lobby);

    }

    /// <summary>
    /// Opens the lobby with the host teardown and creates a one-slot unadvertised room; _matchType
    /// is left as it was.
    /// </summary>
    internal void SetupCampaignMatch()
    {
        backDelegate = new BackButtonDelegate(StopHostClbk);
        GUIManager.instance.ChangeTo(GUIManager.Panel.Lobby);

        StartCoroutine(CreateNewSinglePlayerMatch());
    }

    internal void SetupTutorialMatch()
    {
        _matchType = MatchType.Tutorial;
        backDelegate = new BackButtonDelegate(StopHostClbk);
        GUIManager.instance.ChangeTo(GUIManager.Panel.Lobby);

        StartCoroutine(CreateNewTutorialMatch());
    }

    /// <summary>
    /// Builds a one-slot, unadvertised room request whose name carries the version prefix, asks the
    /// matchmaker to create it, and waits until OnMatchCreate stores a non-zero match id; that wait
    /// has no time limit.
    /// </summary>
    IEnumerator CreateNewSinglePlayerMatch() {
        var createMatchRequest = new CreateMatchRequest();
        createMatchRequest.name = "v" + serverVersion + "--single player match";
        createMatchRequest.matchAttributes = new Dictionary<string, long>();
        createMatchRequest.matchAttributes.Add("host", 1);
        createMatchRequest.matchAttributes.Add("server", 0);
        createMatchRequest.matchAttributes.Add("client", 0);
        createMatchRequest.matchAttributes.Add("public", 0);
        createMatchRequest.matchAttributes.Add("local", 0);
        createMatchRequest.matchAttributes.Add("version", server_version);
        createMatchRequest.matchAttributes.Add("domain", server_domain);
        createMatchRequest.matchAttributes.Add("maxSize", 1);
        createMatchRequest.matchAttributes.Add("curSize", 1);
        createMatchRequest.publicAddress = "";
        createMatchRequest.isPrivate = false;
        createMatchRequest.advertise = false;
        yield return null;

        if(matchMaker == null)  StartMatchMaker();
        matchMaker.CreateMatch(createMatchRequest, OnMatchCreate);

        // If an id from an earlier room is still stored, this wait ends at once.
        while (_currentMatchID == 0)
        {
            yield return null;
        }

    }

    /// <summary>
    /// Same request as CreateNewSinglePlayerMatch apart from the room name.
    /// </summary>
    IEnumerator CreateNewTutorialMatch()
    {
        var createMatchRequest = new CreateMatchRequest();
        createMatchRequest.name = "v" + serverVersion + "--tutorial match";
        createMatchRequest.matchAttributes = new Dictionary<string, long>();
        createMatchRequest.matchAttributes.Add("host", 1);
        createMatchRequest.matchAttributes.Add("server", 0);
        createMatchRequest.matchAttributes.Add("client", 0);
        createMatchRequest.matchAttributes.Add("public", 0);
        createMatchRequest.matchAttributes.Add("local", 0);
        createMatchRequest.matchAttributes.Add("version", server_version);
        createMatchRequest.matchAttributes.Add("domain", server_domain);
        createMatchRequest.matchAttributes.Add("maxSize", 1);
        createMatchRequest.matchAttributes.Add("curSize", 1);
        createMatchRequest.publicAddress = "";
        createMatchRequest.isPrivate = false;
        createMatchRequest.advertise = false;
        yield return null;

        if(matchMaker == null)  StartMatchMaker();
        matchMaker.CreateMatch(createMatchRequest, OnMatchCreate);

        while (_currentMatchID == 0)
        {
            yield return null;
        }

    }

    /// <summary>
    /// Decides admission for remote connections while the lobby has players: a full lobby (e.g. 2
    /// of 2 with maxPlayers 2) or an already loaded play scene gets status 0, and any other case
    /// gets status 1 and extends the idle timeout. A remote connection arriving while numPlayers is
    /// 0, and the host's own connection 0, get no join response and go straight to the base
    /// handling.
    /// </summary>
    public override void OnServerConnect(NetworkConnection conn)
    {
        if (conn.connectionId != 0 && numPlayers != 0)
        {
            if (numPlayers >= maxPlayers)
            {
                JoinPlayer(conn, 0);
                // A rejected connection returns before the base handling; the client disconnects
                // itself on reading status 0.
                return;
            }
            else
            {
                string sceneName = UnityEngine.SceneManagement.SceneManager.GetSceneAt(0).name;
                if (IsPlayScene(sceneName))
                {
                    JoinPlayer(conn, 0);
                    return;
                }
                else
                {
                    JoinPlayer(conn, 1);
                    // Each admitted player adds another 120 seconds to the idle timeout in
                    // matchTimeout.
                    timeoutPlayersJoined++;
                }
            }
        }
        else if(conn.connectionId == 0 && numPlayers == 0)
        {
        }
        
        if(NetworkServer.active == true)
            UnRegisterSceneHandlerOverride(conn);

        base.OnServerConnect(conn);
    }

    /// <summary>
    /// Hosting makes StopHostClbk the teardown and resets the scene-load count used by BeginMatch.
    /// </summary>
    public override void OnStartHost()
    {
        base.OnStartHost();
        backDelegate = new BackButtonDelegate(StopHostClbk);
        SetServerInfo("Hosting", networkAddress);
        gameSceneLoadedCount = 0;
    }

    public void OnMatchJoinedOverride(JoinMatchResponse matchInfo)
    {
        // Joining a room marks this side as not hosting before the base join handling runs.
        _isHosting = false;
        base.OnMatchJoined(matchInfo);
    }

    /// <summary>
    /// After the base handling, stores the new room id, which ends the create coroutines' wait,
    /// marks this side as host and restarts the idle timeout.
    /// </summary>
    public override void OnMatchCreate(CreateMatchResponse matchInfo)
    {
        base.OnMatchCreate(matchInfo);
        _currentMatchID = (System.UInt64)matchInfo.networkId;
        _isHosting = true;
        if (timeoutCoroutine != null)
            StopCoroutine(timeoutCoroutine);
        timeoutCoroutine = StartCoroutine(matchTimeout());

    }

    /// <summary>
    /// Counts down 120 seconds of scaled frame time, and each admission pending in
    /// timeoutPlayersJoined adds 120 more; if it runs out before the lobby is all ready, which
    /// stops this coroutine, backDelegate tears the room down. Example: one player joining after 30
    /// seconds leaves 90 + 120 = 210 seconds.
    /// </summary>
    IEnumerator matchTimeout()
    {
        float timeout = 120;
        while (timeout > 0)
        {
            timeout -= Time.deltaTime;
            while(timeoutPlayersJoined > 0)
            {
                timeoutPlayersJoined--;
                timeout += 120;
            }
            yield return null;
        }

        if (backDelegate != null)
            backDelegate();
    }

    /// <summary>
    /// Matchmaker reply to DestroyMatch: when StopHostClbk asked for it, the matchmaker and host
    /// stop now; the stored ids are reset whatever the reply.
    /// </summary>
    public void OnDestroyMatch(BasicResponse extendedInfo)
    {
        if (_disconnectServer)
        {
            StopMatchMaker();
            StopHost();
        }

        _currentNodeID = 0;
        _currentMatchID = 0;

    }

    public void OnPlayersNumberModified(int count)
    {
        // Adds count to the stored player number.
        _playerNumber += count;

        int localPlayerCount = 0;
        foreach (var player in ClientScene.localPlayers)
        {

            localPlayerCount += (player == null || player.playerControllerId == -1) ? 0 : 1;
        }
        
    }

    /// <summary>
    /// Admissions not yet added to the idle timeout; OnServerConnect raises it and matchTimeout
    /// drains it.
    /// </summary>
    private int timeoutPlayersJoined = 0;

    private Coroutine timeoutCoroutine;

    /// <summary>
    /// Starts the countdown only when every occupied lobby slot is ready; empty slots are skipped,
    /// so one ready player in a two-slot lobby is enough. The idle timeout is stopped first.
    /// </summary>
    public override void OnLobbyServerPlayersReady()
    {
        bool allready = true;
        for (int i = 0; i < lobbySlots.Length; ++i)
        {
            if (lobbySlots[i] != null)
                allready &= lobbySlots[i].readyToBegin;
        }

        if (allready)
        {
            //CALLED WHEN ALL PLAYERS ARE READY
            if (timeoutCoroutine != null)
                StopCoroutine(timeoutCoroutine);
            StartCoroutine(ServerCountdownCoroutine());
        }
    }

    [Header("Unity UI Lobby")]
    [Tooltip("Time in second between all players ready & match start")]
    public float prematchCountdown = 5.0f;

    /// <summary>
    /// Asks the matchmaker to stop listing this room, then counts down prematchCountdown seconds of
    /// unscaled time, sends each whole-second change to every lobby player plus a final 0, and
    /// moves the server to a freshly picked play scene. A failed listing request is only logged,
    /// and the countdown still runs.
    /// </summary>
    public IEnumerator ServerCountdownCoroutine()
    {
        float remainingTime = prematchCountdown;
        int floorTime = Mathf.FloorToInt(remainingTime);

        // The form names the room by its stored match id with an access token for that id, and
        // sets isListed to false.
        WWWForm form = new WWWForm();

        form.AddField("version", "0");
        form.AddField("projectId", Application.cloudProjectId);
        form.AddField("sourceId", Utility.GetSourceID().ToString());
        form.AddField("accessTokenString", Utility.GetAccessTokenForNetwork((NetworkID)_currentMatchID).GetByteString());
        form.AddField("domain", "0");
        form.AddField("networkId", _currentMatchID.ToString());
        form.AddField("isListed", "false");
        form.headers["Accept"] = "application/json";

        WWW www = new WWW("https://mm.unet.unity3d.com/json/reply/SetMatchAttributesRequest", form);

        yield return www;

        if (www.error != null)
        {
            Debug.LogError(www.error);
        }


        while (remainingTime > 0)
        {
            yield return null;

            remainingTime -= Time.unscaledDeltaTime;

            // With the default 5.0, floorTime starts at 5 and clients get 4, 3, 2, 1 and 0 as each
            // second passes, plus -1 on the last frame if the time drops below zero.
            int newFloorTime = Mathf.FloorToInt(remainingTime);
            if (newFloorTime != floorTime)
            {//to avoid flooding the network of message, we only send a notice to client when the number of plain seconds change.
                floorTime = newFloorTime;

                for (int i = 0; i < lobbySlots.Length; ++i)
                {
                    LobbyPlayer p = lobbySlots[i] as LobbyPlayer;

                    if (p != null)
                    {
                        p.CallRpcUpdateCountdown(floorTime);
                    }
                }
            }
        }

        for (int i = 0; i < lobbySlots.Length; ++i)
        {
            LobbyPlayer p = lobbySlots[i] as LobbyPlayer;

            if (p != null)
            {
                p.CallRpcUpdateCountdown(0);
            }
        }

        // The scene is picked only now, so the campaign item selected at this moment decides a
        // campaign match.
        SetPlayScene();
        ServerChangeScene(playScene);
    }
    #region SCENE MANAGEMENT

    /// <summary>
    /// Registers the three custom message handlers and, on a pure client, the scene handler swap,
    /// before the base connect handling.
    /// </summary>
    public override void OnClientConnect(NetworkConnection conn)
    {
        conn.RegisterHandler(MsgKicked, KickedMessageHandler);
        conn.RegisterHandler(MsgJoinResponse, JoinResponseMessageHandler);
        conn.RegisterHandler(MsgPlayerDisconnected, PlayerDisconnectedHandler);
        RegisterSceneHandlerOverride(conn);
        base.OnClientConnect(conn);
    }

    /// <summary>
    /// The scene handler found by RegisterSceneHandlerOverride, or null if none was registered; it
    /// is put back on admission and called by the override.
    /// </summary>
    NetworkMessageDelegate savedSceneDelegate;

    /// <summary>
    /// Only on a pure client with a client object: saves the current scene message handler and
    /// routes scene messages through OnClientSceneInternalOverride.
    /// </summary>
    private void RegisterSceneHandlerOverride(NetworkConnection conn)
    {
        if (NetworkServer.active == true)
            return;

        if (client != null)
        {
            if (!client.handlers.TryGetValue(MsgType.Scene, out savedSceneDelegate))
            {
                savedSceneDelegate = null;
            }

            conn.UnregisterHandler(MsgType.Scene);
            conn.RegisterHandler(MsgType.Scene, OnClientSceneInternalOverride);
        }

    }

    /// <summary>
    /// Puts back the saved scene handler, or leaves none if nothing was saved; it does nothing on
    /// an active server or without a client.
    /// </summary>
    private void UnRegisterSceneHandlerOverride(NetworkConnection conn)
    {
        if (NetworkServer.active == true)
            return;

        if (client == null)
            return;

        if (conn == client.connection)
        {

        }

        conn.UnregisterHandler(MsgType.Scene);
        if (savedSceneDelegate != null)
            conn.RegisterHandler(MsgType.Scene, savedSceneDelegate);
    }
    
    internal void OnClientSceneInternalOverride(NetworkMessage netMsg)
    {
        // Scene messages that arrive while a join attempt runs are dropped.
        if (joining){
            return;
        }
        // Passes the message to the scene handler saved when this override was registered.
        if (savedSceneDelegate != null)
            savedSceneDelegate(netMsg);
    }
#endregion

    #region NetworkLobbyManager OVERRIDING

    /// <summary>
    /// Removes the custom handlers and runs the base handling; if a match had started and a
    /// teardown is set, the disconnect counts as a win and the teardown runs, otherwise the main
    /// menu opens. Reporting 0 through OnJoined ends any waiting join attempt as rejected.
    /// </summary>
    public override void OnClientDisconnect(NetworkConnection conn)
    {
        Debug.LogError("OnClientDisconnect: Client disconnected " + conn.connectionId);
        conn.UnregisterHandler(MsgKicked);
        conn.UnregisterHandler(MsgJoinResponse);
        conn.UnregisterHandler(MsgPlayerDisconnected);

        base.OnClientDisconnect(conn);

        if (MatchManager.instance != null)
        {
            if (MatchManager.instance.matchStarted && backDelegate != null) 
            {
                MatchManager.instance.WinMatch();
                backDelegate();
            }
            else {
                GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            }
        }
        else
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
        }
        
        if (OnJoined != null) {
            OnJoined(0);
        }
    }




    /// <summary>
    /// Same outcome as OnClientDisconnect, for a connection the server loses: this side wins a
    /// started match.
    /// </summary>
    public override void OnServerDisconnect(NetworkConnection conn)
    {
        Debug.LogError("OnServerDisconnect: Client disconnected " + conn.connectionId);
		conn.UnregisterHandler (MsgKicked);
        conn.UnregisterHandler(MsgJoinResponse);
        conn.UnregisterHandler(MsgPlayerDisconnected);
        base.OnServerDisconnect(conn);
        if (MatchManager.instance != null)
        {
            if (MatchManager.instance.matchStarted && backDelegate != null)
            {
                MatchManager.instance.WinMatch();
                backDelegate();
            }
            else
            {
                GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            }
        }
        else
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
        }

        if (OnJoined != null)
        {
            OnJoined(0);
        }
    }
    #endregion

    #region dodgy hack to send player name

    /// <summary>
    /// Player names by connection id; OnLobbyServerDisconnect broadcasts the departing player's
    /// name from here.
    /// </summary>
    Dictionary<int, string> playerNames = new Dictionary<int, string>();


    public void SetPlayerName(int connectionID, string name)
    {
        // A second name for the same connection replaces the first.
        if (playerNames.ContainsKey(connectionID))
            playerNames[connectionID] = name;
        else
            playerNames.Add(connectionID, name);
       
    }

    void SetDefaultPlayerName()
    {


        // Range excludes 10000, so the number runs from 1 to 9999, e.g. "Player#42"; Trim removes
        // the trailing space.
        string simplePlayerName = "Player#" + UnityEngine.Random.Range(1, 10000) + " ";
        LobbyMainMenu.instance.playerNameInput.value = simplePlayerName.Trim();
    }

    #endregion

    /// <summary>
    /// Broadcasts the departing player's name to all clients before the base handling; a connection
    /// with no stored name returns early and skips the base handling too.
    /// </summary>
    public override void OnLobbyServerDisconnect(NetworkConnection conn)
    {
        string playerName;
        if(!playerNames.TryGetValue(conn.connectionId, out playerName))
            return;

        NetworkServer.SendToAll(MsgPlayerDisconnected, new NetworkSystem.StringMessage(playerName));
        base.OnLobbyServerDisconnect(conn);
    }

    /// <summary>
    /// Has no fields; the message id alone tells the client it was kicked.
    /// </summary>
    private class KickMsg : MessageBase
    {
        public KickMsg() { }
    }
}

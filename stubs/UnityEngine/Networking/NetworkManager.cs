// Stand-in for UNet's NetworkManager: host mode in one process, the scene change and the matchmaker hooks (see README).
using System.Collections;
using UnityEngine.Networking.Match;
using static UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager singleton;
		public static string networkSceneName = "";

		public string networkAddress = "localhost";
		public GameObject playerPrefab;
		public string offlineScene = "";
		public bool autoCreatePlayer = true;
		public NetworkMatch matchMaker;
		public MatchInfo matchInfo;
		[System.NonSerialized] public NetworkClient client;

		static NetworkManager() { EngineLoop.onReset += () => { singleton = null; networkSceneName = ""; }; }

		void Awake() { singleton = this; }

		public int numPlayers
		{
			get
			{
				int n = 0;
				foreach (NetworkConnection c in NetworkServer.connections)
					foreach (PlayerController pc in c.playerControllers) if (pc.IsValid) n++;
				return n;
			}
		}

		public bool StartServer()
		{
			if (NetworkServer.active) { Debug.LogError("StartServer: the server is already running"); return false; }
			singleton = this;
			NetworkServer.Listen();
			NetworkServer.RegisterHandler(MsgType.Connect, m => OnServerConnect(m.conn));
			NetworkServer.RegisterHandler(MsgType.Disconnect, m => OnServerDisconnect(m.conn));
			NetworkServer.RegisterHandler(MsgType.AddPlayer, m => OnServerAddPlayer(m.conn, (short)m.ReadMessage<IntegerMessage>().value));
			NetworkServer.RegisterHandler(MsgType.RemovePlayer, OnServerRemovePlayerMessage);
			networkSceneName = SceneManager.GetActiveScene().name;
			OnStartServer();
			return true;
		}

		// The server must be running in this process: the client joins it on connection 0.
		public NetworkClient StartClient()
		{
			if (client != null) return client;
			// Unlike UNet, which opens a connection to networkAddress and its port, this stub
			// ignores the address and can join only a server already active in this process.
			if (!NetworkServer.active) { Debug.LogError("StartClient: no server is running in this process to connect to"); return null; }
			singleton = this;
			client = new NetworkClient();
			client.RegisterHandler(MsgType.Connect, m => OnClientConnect(m.conn));
			client.RegisterHandler(MsgType.Disconnect, m => OnClientDisconnect(m.conn));
			NetworkConnection serverEnd = NetworkServer.AddLocalClient(client);
			serverEnd.InvokeHandlerNoData(MsgType.Connect);
			OnStartClient(client);
			StartCoroutine(ClientConnected(client));
			return client;
		}

		// The local client hears of its connection on the next frame, as the connect message arrives.
		IEnumerator ClientConnected(NetworkClient c)
		{
			yield return null;
			if (c == client && c.isConnected) c.connection.InvokeHandlerNoData(MsgType.Connect);
		}

		public virtual NetworkClient StartHost()
		{
			OnStartHost();
			if (!StartServer()) return null;
			return StartClient();
		}

		public void StopHost()
		{
			OnStopHost();
			StopServer();
			StopClient();
		}

		public void StopServer()
		{
			if (!NetworkServer.active) return;
			OnStopServer();
			NetworkServer.Shutdown();
			if (matchInfo != null) { NetworkMatch.s_Matches.Remove(matchInfo.networkId); matchInfo = null; }
			networkSceneName = "";
			if (!string.IsNullOrEmpty(offlineScene)) SceneManager.LoadScene(offlineScene);
		}

		public void StopClient()
		{
			OnStopClient();
			if (client != null) { client.Shutdown(); client = null; }
			ClientScene.Clear();
			if (!string.IsNullOrEmpty(offlineScene)) SceneManager.LoadScene(offlineScene);
		}

		public void StartMatchMaker()
		{
			matchMaker = gameObject.AddComponent<NetworkMatch>();
		}

		public void StopMatchMaker()
		{
			if (matchMaker != null) { Destroy(matchMaker); matchMaker = null; }
			matchInfo = null;
		}

		// The scene loads (its name changes at the end of the frame); then the server's and the client's callbacks run.
		public virtual void ServerChangeScene(string newSceneName)
		{
			if (string.IsNullOrEmpty(newSceneName)) { Debug.LogError("ServerChangeScene empty scene name"); return; }
			networkSceneName = newSceneName;
			StartCoroutine(FinishLoadScene(SceneManager.LoadSceneAsync(newSceneName), newSceneName));
		}

		IEnumerator FinishLoadScene(AsyncOperation load, string sceneName)
		{
			yield return load;
			if (!NetworkServer.active || networkSceneName != sceneName) yield break;
			OnServerSceneChanged(sceneName);
			if (client != null && client.isConnected) OnClientSceneChanged(client.connection);
		}

		void OnServerRemovePlayerMessage(NetworkMessage netMsg)
		{
			short id = (short)netMsg.ReadMessage<IntegerMessage>().value;
			PlayerController pc = netMsg.conn.playerControllers.Find(p => p.playerControllerId == id);
			if (pc == null) return;
			netMsg.conn.playerControllers.Remove(pc);
			OnServerRemovePlayer(netMsg.conn, pc);
		}

		public virtual void OnServerConnect(NetworkConnection conn) { }
		public virtual void OnServerDisconnect(NetworkConnection conn) { NetworkServer.DestroyPlayersForConnection(conn); }

		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
		{
			if (playerPrefab == null) { Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object."); return; }
			GameObject player = (GameObject)Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
			NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
		}

		public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
		{
			if (player.gameObject != null) NetworkServer.Destroy(player.gameObject);
		}

		public virtual void OnServerSceneChanged(string sceneName) { }

		public virtual void OnClientConnect(NetworkConnection conn)
		{
			ClientScene.Ready(conn);
			if (autoCreatePlayer) ClientScene.AddPlayer(0);
		}

		public virtual void OnClientDisconnect(NetworkConnection conn) { StopClient(); }

		public virtual void OnClientSceneChanged(NetworkConnection conn)
		{
			ClientScene.Ready(conn);
			if (autoCreatePlayer && !ClientScene.localPlayers.Exists(p => p.IsValid)) ClientScene.AddPlayer(0);
		}

		public virtual void OnStartHost() { }
		public virtual void OnStartServer() { }
		public virtual void OnStartClient(NetworkClient client) { }
		public virtual void OnStopHost() { }
		public virtual void OnStopServer() { }
		public virtual void OnStopClient() { }

		public virtual void OnMatchCreate(CreateMatchResponse matchInfo)
		{
			if (!matchInfo.success) { Debug.LogError("Create Failed:" + matchInfo); return; }
			Utility.SetAccessTokenForNetwork(matchInfo.networkId, new Types.NetworkAccessToken(matchInfo.accessTokenString));
			this.matchInfo = new MatchInfo(matchInfo);
			StartHost();
		}

		public virtual void OnMatchJoined(JoinMatchResponse matchInfo)
		{
			if (!matchInfo.success) { Debug.LogError("Join Failed:" + matchInfo); return; }
			Utility.SetAccessTokenForNetwork(matchInfo.networkId, new Types.NetworkAccessToken(matchInfo.accessTokenString));
			this.matchInfo = new MatchInfo(matchInfo);
			StartClient();
		}
	}
}

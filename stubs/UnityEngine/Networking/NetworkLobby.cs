// Stand-in for UNet's NetworkLobbyManager and NetworkLobbyPlayer: lobby slots, ready flags and the move from the lobby to the play scene (see README).
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
	public class NetworkLobbyManager : NetworkManager
	{
		public string lobbyScene = "";
		public string playScene = "";
		public int maxPlayers = 4;
		public int maxPlayersPerConnection = 1;
		public int minPlayers;
		public NetworkLobbyPlayer lobbyPlayerPrefab;
		[NonSerialized] public NetworkLobbyPlayer[] lobbySlots = new NetworkLobbyPlayer[0];
		[NonSerialized] bool m_InLobby;

		public void TryToAddPlayer()
		{
			if (!NetworkClient.active || ClientScene.readyConnection == null) { Debug.LogWarning("NetworkLobbyManager TryToAddPlayer called with no connection"); return; }
			short id = 0;
			while (ClientScene.localPlayers.Exists(p => p.playerControllerId == id && p.IsValid)) id++;
			if (id >= maxPlayersPerConnection) { Debug.LogWarning("NetworkLobbyManager no more players for this connection."); return; }
			ClientScene.AddPlayer(id);
		}

		// Every filled slot ready (and at least minPlayers of them) while in the lobby.
		internal void CheckReadyToBegin()
		{
			if (!m_InLobby) return;
			int ready = 0;
			foreach (NetworkLobbyPlayer lp in lobbySlots)
			{
				if (lp == null) continue;
				if (!lp.readyToBegin) return;
				ready++;
			}
			if (ready == 0 || (minPlayers > 0 && ready < minPlayers)) return;
			OnLobbyServerPlayersReady();
		}

		public override void OnStartHost() { OnLobbyStartHost(); }
		public override void OnStopHost() { OnLobbyStopHost(); }

		public override void OnStartServer()
		{
			lobbySlots = new NetworkLobbyPlayer[maxPlayers];
			m_InLobby = true;
		}

		/// <summary>
		/// This stub accepts every connection, unlike UNet, which disconnects one that arrives
		/// while the lobby is full or while the server is outside the lobby scene.
		/// </summary>
		public override void OnServerConnect(NetworkConnection conn)
		{
			base.OnServerConnect(conn);
			OnLobbyServerConnect(conn);
		}

		public override void OnServerDisconnect(NetworkConnection conn)
		{
			base.OnServerDisconnect(conn);
			for (int i = 0; i < lobbySlots.Length; i++)
			{
				NetworkLobbyPlayer lp = lobbySlots[i];
				if (lp == null || lp.connectionToClient != conn) continue;
				NetworkServer.Destroy(lp.gameObject);
				lobbySlots[i] = null;
			}
			OnLobbyServerDisconnect(conn);
		}

		public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
		{
			if (!m_InLobby) return;
			int onConn = 0;
			foreach (NetworkLobbyPlayer lp in lobbySlots) if (lp != null && lp.connectionToClient == conn) onConn++;
			if (onConn >= maxPlayersPerConnection) { Debug.LogWarning("NetworkLobbyManager no more players for this connection."); return; }
			int slot = Array.FindIndex(lobbySlots, s => s == null);
			if (slot < 0) { Debug.LogWarning("NetworkLobbyManager no space for more players"); return; }

			GameObject go = OnLobbyServerCreateLobbyPlayer(conn, playerControllerId);
			if (go == null)
			{
				if (lobbyPlayerPrefab == null) { Debug.LogError("NetworkLobbyManager: the lobbyPlayerPrefab is empty"); return; }
				go = (GameObject)Instantiate(lobbyPlayerPrefab.gameObject, Vector3.zero, Quaternion.identity);
			}
			NetworkLobbyPlayer player = go.GetComponent<NetworkLobbyPlayer>();
			if (player == null) { Debug.LogError("NetworkLobbyManager: the lobby player " + go + " has no NetworkLobbyPlayer"); Destroy(go); return; }
			player.slot = (byte)slot;
			lobbySlots[slot] = player;
			NetworkServer.AddPlayerForConnection(conn, go, playerControllerId);
		}

		public override void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
		{
			NetworkLobbyPlayer lp = player.gameObject != null ? player.gameObject.GetComponent<NetworkLobbyPlayer>() : null;
			if (lp != null && lp.slot < lobbySlots.Length && lobbySlots[lp.slot] == lp) lobbySlots[lp.slot] = null;
			base.OnServerRemovePlayer(conn, player);
			OnLobbyServerPlayerRemoved(conn, player.playerControllerId);
		}

		public override void ServerChangeScene(string sceneName)
		{
			m_InLobby = sceneName == lobbyScene;
			base.ServerChangeScene(sceneName);
		}

		// Out of the lobby: each lobby player's game player is made and becomes its connection's player.
		public override void OnServerSceneChanged(string sceneName)
		{
			if (sceneName != lobbyScene)
				foreach (NetworkLobbyPlayer lp in lobbySlots) if (lp != null) SceneLoadedForPlayer(lp);
			OnLobbyServerSceneChanged(sceneName);
		}

		void SceneLoadedForPlayer(NetworkLobbyPlayer lobbyPlayer)
		{
			NetworkConnection conn = lobbyPlayer.connectionToClient;
			if (conn == null || !conn.isConnected) return;
			short id = lobbyPlayer.playerControllerId;
			GameObject gamePlayer = OnLobbyServerCreateGamePlayer(conn, id);
			if (gamePlayer == null)
			{
				if (playerPrefab == null) { Debug.LogError("NetworkLobbyManager: the playerPrefab is empty"); return; }
				gamePlayer = (GameObject)Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
			}
			if (!OnLobbyServerSceneLoadedForPlayer(lobbyPlayer.gameObject, gamePlayer)) return;
			NetworkServer.ReplacePlayerForConnection(conn, gamePlayer, id);
		}

		public override void OnClientConnect(NetworkConnection conn)
		{
			OnLobbyClientConnect(conn);
			CallOnClientEnterLobby();
			base.OnClientConnect(conn);
		}

		public override void OnClientSceneChanged(NetworkConnection conn)
		{
			if (SceneManager.GetActiveScene().name == lobbyScene) { if (client != null && client.isConnected) CallOnClientEnterLobby(); }
			else CallOnClientExitLobby();
			base.OnClientSceneChanged(conn);
			OnLobbyClientSceneChanged(conn);
		}

		void CallOnClientEnterLobby()
		{
			OnLobbyClientEnter();
			foreach (NetworkLobbyPlayer lp in lobbySlots)
			{
				if (lp == null) continue;
				lp.readyToBegin = false;
				lp.OnClientEnterLobby();
			}
		}

		void CallOnClientExitLobby()
		{
			OnLobbyClientExit();
			foreach (NetworkLobbyPlayer lp in lobbySlots) if (lp != null) lp.OnClientExitLobby();
		}

		public virtual void OnLobbyStartHost() { }
		public virtual void OnLobbyStopHost() { }
		public virtual void OnLobbyServerConnect(NetworkConnection conn) { }
		public virtual void OnLobbyServerDisconnect(NetworkConnection conn) { }
		public virtual GameObject OnLobbyServerCreateLobbyPlayer(NetworkConnection conn, short playerControllerId) { return null; }
		public virtual GameObject OnLobbyServerCreateGamePlayer(NetworkConnection conn, short playerControllerId) { return null; }
		public virtual void OnLobbyServerPlayerRemoved(NetworkConnection conn, short playerControllerId) { }
		public virtual void OnLobbyServerSceneChanged(string sceneName) { }
		public virtual bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer) { return true; }
		public virtual void OnLobbyServerPlayersReady() { ServerChangeScene(playScene); }
		public virtual void OnLobbyClientConnect(NetworkConnection conn) { }
		public virtual void OnLobbyClientEnter() { }
		public virtual void OnLobbyClientExit() { }
		public virtual void OnLobbyClientSceneChanged(NetworkConnection conn) { }
	}

	public class NetworkLobbyPlayer : NetworkBehaviour
	{
		[NonSerialized] byte m_Slot;
		[NonSerialized] bool m_ReadyToBegin;

		public byte slot { get { return m_Slot; } set { m_Slot = value; } }
		public bool readyToBegin { get { return m_ReadyToBegin; } set { m_ReadyToBegin = value; } }

		public override void OnStartClient()
		{
			NetworkLobbyManager lobby = NetworkManager.singleton as NetworkLobbyManager;
			if (lobby == null) { Debug.LogError("LobbyPlayer could not find a NetworkLobbyManager."); return; }
			if (m_Slot < lobby.lobbySlots.Length) lobby.lobbySlots[m_Slot] = this;
			m_ReadyToBegin = false;
			OnClientEnterLobby();
		}

		// The server marks the player ready, tells it, and checks whether the whole lobby is.
		public void SendReadyToBeginMessage()
		{
			NetworkLobbyManager lobby = NetworkManager.singleton as NetworkLobbyManager;
			// This stub works only with the server in this process and sets the flag directly,
			// whereas UNet sends a ready message over ClientScene.readyConnection and lets the
			// server set it and answer.
			if (lobby == null || ClientScene.readyConnection == null || !NetworkServer.active) { Debug.LogWarning("SendReadyToBeginMessage: no lobby server to tell"); return; }
			m_ReadyToBegin = true;
			OnClientReady(true);
			lobby.CheckReadyToBegin();
		}

		public virtual void OnClientEnterLobby() { }
		public virtual void OnClientExitLobby() { }
		public virtual void OnClientReady(bool readyState) { }
	}
}

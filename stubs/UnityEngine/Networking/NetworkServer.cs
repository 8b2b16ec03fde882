// Stand-in for UNet's NetworkServer and ClientScene: the in-process server, the host's client (connection 0) and the spawned objects (see README).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
	public class NetworkServer
	{
		static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
		static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
		static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
		static uint s_NextNetId = 1;
		internal static NetworkConnection s_LocalConnection;

		/// <summary>
		/// Unlike UNet, all of this static state is wiped whenever EngineLoop.onReset fires, and
		/// netIds start again at 1.
		/// </summary>
		static NetworkServer() { EngineLoop.onReset += () => { Shutdown(); s_NextNetId = 1; }; }

		public static bool active { get; private set; }
		public static bool localClientActive { get { return s_LocalConnection != null; } }
		public static ReadOnlyCollection<NetworkConnection> connections { get { return s_Connections.AsReadOnly(); } }
		public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get { return s_Objects; } }

		/// <summary>
		/// No socket is opened and only the Command handler is registered. UNet's public
		/// Listen(port) binds a port and also installs its other internal handlers.
		/// </summary>
		internal static void Listen()
		{
			active = true;
			RegisterHandler(MsgType.Command, OnCommandMessage);
		}

		public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { s_Handlers[msgType] = handler; }

		// The host's own client joins on connection 0; objects spawned before it start on the client now.
		internal static NetworkConnection AddLocalClient(NetworkClient client)
		{
			NetworkConnection server = new NetworkConnection(0, s_Handlers, false);
			s_Connections.Add(server);
			s_LocalConnection = server;
			client.Connect(server);
			foreach (NetworkIdentity id in new List<NetworkIdentity>(s_Objects.Values)) if (id != null) id.StartOnClient();
			return server;
		}

		internal static void RemoveConnection(NetworkConnection conn)
		{
			s_Connections.Remove(conn);
			if (conn == s_LocalConnection) s_LocalConnection = null;
		}

		// Destroys the spawned objects and closes every connection.
		public static void Shutdown()
		{
			foreach (NetworkIdentity id in new List<NetworkIdentity>(s_Objects.Values)) if (id != null) Object.Destroy(id.gameObject);
			s_Objects.Clear();
			foreach (NetworkConnection c in s_Connections) c.Close();
			s_Connections.Clear();
			s_Handlers.Clear();
			s_LocalConnection = null;
			active = false;
		}

		public static bool SendToAll(short msgType, MessageBase msg)
		{
			bool ok = true;
			foreach (NetworkConnection c in s_Connections.ToArray()) ok &= c.Send(msgType, msg);
			return ok;
		}

		internal static void SendWriterToReady(NetworkWriter writer, int channelId)
		{
			foreach (NetworkConnection c in s_Connections.ToArray()) if (c.isReady) c.SendWriter(writer, channelId);
		}

		public static GameObject FindLocalObject(NetworkInstanceId netId)
		{
			NetworkIdentity id;
			return s_Objects.TryGetValue(netId, out id) && id != null ? id.gameObject : null;
		}

		public static void Spawn(GameObject obj) { SpawnObject(obj); }

		static NetworkIdentity SpawnObject(GameObject obj)
		{
			if (!active) { Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server."); return null; }
			NetworkIdentity id = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
			if (id == null) { Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj); return null; }
			if (obj.isAsset) { Debug.LogError("SpawnObject " + obj + " is a prefab: instantiate it first."); return null; }
			if (id.isServer) return id;
			id.m_NetId = new NetworkInstanceId(s_NextNetId++);
			s_Objects[id.m_NetId] = id;
			id.StartOnServer();
			return id;
		}

		public static bool SpawnWithClientAuthority(GameObject obj, GameObject player)
		{
			NetworkIdentity p = player != null ? player.GetComponent<NetworkIdentity>() : null;
			if (p == null || p.connectionToClient == null) { Debug.LogError("SpawnWithClientAuthority player object " + player + " has no NetworkIdentity or no connection."); return false; }
			return SpawnWithClientAuthority(obj, p.connectionToClient);
		}

		public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
		{
			NetworkIdentity id = SpawnObject(obj);
			return id != null && id.AssignClientAuthority(conn);
		}

		public static void UnSpawn(GameObject obj)
		{
			NetworkIdentity id = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
			if (id != null) id.Unspawned();
		}

		public static void Destroy(GameObject obj)
		{
			UnSpawn(obj);
			if (obj != null) Object.Destroy(obj);
		}

		public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId) { return SetPlayer(conn, player, playerControllerId, false); }
		public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId) { return SetPlayer(conn, player, playerControllerId, true); }

		static bool SetPlayer(NetworkConnection conn, GameObject player, short controllerId, bool replace)
		{
			NetworkIdentity id = player != null ? player.GetComponent<NetworkIdentity>() : null;
			if (id == null || conn == null) { Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity (or no connection): " + player); return false; }
			List<PlayerController> pcs = conn.playerControllers;
			int i = pcs.FindIndex(p => p.playerControllerId == controllerId);
			if (i >= 0 && !replace && pcs[i].IsValid) { Debug.LogError("AddPlayer: player object already exists for playerControllerId of " + controllerId); return false; }
			PlayerController pc = new PlayerController(player, controllerId);
			if (i >= 0) pcs[i] = pc; else pcs.Add(pc);
			id.m_ConnectionToClient = conn;
			id.m_PlayerControllerId = controllerId;
			if (SpawnObject(player) == null) return false;
			if (conn == s_LocalConnection) ClientScene.SetLocalPlayer(id);
			return true;
		}

		// A leaving connection's players and the objects it had authority over go.
		public static void DestroyPlayersForConnection(NetworkConnection conn)
		{
			foreach (PlayerController pc in conn.playerControllers) if (pc.gameObject != null) Destroy(pc.gameObject);
			conn.playerControllers.Clear();
			foreach (NetworkIdentity id in new List<NetworkIdentity>(s_Objects.Values))
				if (id != null && id.clientAuthorityOwner == conn) Destroy(id.gameObject);
		}

		static void OnCommandMessage(NetworkMessage netMsg)
		{
			int hash = (int)netMsg.reader.ReadPackedUInt32();
			NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
			NetworkIdentity id;
			if (!s_Objects.TryGetValue(netId, out id) || id == null) { Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]"); return; }
			if (id.connectionToClient != netMsg.conn && id.clientAuthorityOwner != netMsg.conn) { Debug.LogWarning("Command for object without authority [netId=" + netId + "]"); return; }
			NetworkBehaviour.Invoke(id, hash, netMsg.reader, true);
		}
	}

	public class ClientScene
	{
		static readonly List<PlayerController> s_LocalPlayers = new List<PlayerController>();
		static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

		static ClientScene() { EngineLoop.onReset += Clear; }

		public static List<PlayerController> localPlayers { get { return s_LocalPlayers; } }
		public static bool ready { get; private set; }
		public static NetworkConnection readyConnection { get; private set; }
		public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get { return s_Objects; } }

		public static GameObject FindLocalObject(NetworkInstanceId netId)
		{
			NetworkIdentity id;
			return s_Objects.TryGetValue(netId, out id) && id != null ? id.gameObject : null;
		}

		public static bool Ready(NetworkConnection conn)
		{
			if (conn == null) { Debug.LogError("Ready() called with invalid connection object: conn=null"); return false; }
			// UNet's Ready sends a Ready message for the server to handle. Here no message goes
			// out: the server-side peer connection is marked ready directly, so SendWriterToReady
			// reaches it at once.
			ready = true;
			readyConnection = conn;
			conn.isReady = true;
			if (conn.m_Peer != null) conn.m_Peer.isReady = true;
			return true;
		}

		public static bool AddPlayer(short playerControllerId) { return AddPlayer(null, playerControllerId); }
		public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId)
		{
			if (readyConn != null) Ready(readyConn);
			if (!ready || readyConnection == null) { Debug.LogError("Must call AddPlayer() with a connection the first time to become ready."); return false; }
			if (playerControllerId < 0 || playerControllerId >= 32) { Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is out of range"); return false; }
			if (s_LocalPlayers.Exists(p => p.playerControllerId == playerControllerId && p.IsValid)) { Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " already in use."); return false; }
			return readyConnection.Send(MsgType.AddPlayer, new IntegerMessage(playerControllerId));
		}

		public static bool RemovePlayer(short playerControllerId)
		{
			int i = s_LocalPlayers.FindIndex(p => p.playerControllerId == playerControllerId);
			if (i < 0) { Debug.LogError("Failed to find player ID " + playerControllerId); return false; }
			s_LocalPlayers.RemoveAt(i);
			return readyConnection != null && readyConnection.Send(MsgType.RemovePlayer, new IntegerMessage(playerControllerId));
		}

		internal static void SetLocalPlayer(NetworkIdentity id)
		{
			int i = s_LocalPlayers.FindIndex(p => p.playerControllerId == id.playerControllerId);
			PlayerController pc = new PlayerController(id.gameObject, id.playerControllerId);
			if (i >= 0) s_LocalPlayers[i] = pc; else s_LocalPlayers.Add(pc);
			id.SetLocalPlayer();
		}

		internal static void OnRpcMessage(NetworkMessage netMsg)
		{
			int hash = (int)netMsg.reader.ReadPackedUInt32();
			NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
			NetworkIdentity id;
			if (!s_Objects.TryGetValue(netId, out id) || id == null) { Debug.LogWarning("Did not find target for RPC message for " + netId); return; }
			NetworkBehaviour.Invoke(id, hash, netMsg.reader, false);
		}

		// Stopping the client: its objects are destroyed.
		internal static void Clear()
		{
			foreach (NetworkIdentity id in new List<NetworkIdentity>(s_Objects.Values)) if (id != null) Object.Destroy(id.gameObject);
			s_Objects.Clear();
			s_LocalPlayers.Clear();
			ready = false;
			readyConnection = null;
		}
	}
}

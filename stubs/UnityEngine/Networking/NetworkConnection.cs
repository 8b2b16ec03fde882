// Stand-in for UNet's NetworkConnection, PlayerController and NetworkClient: in-process connections, each end with its handlers (see README).
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class PlayerController
	{
		public short playerControllerId = -1;
		public NetworkIdentity unetView;
		public GameObject gameObject;

		public PlayerController() { }
		internal PlayerController(GameObject go, short id) { gameObject = go; playerControllerId = id; unetView = go.GetComponent<NetworkIdentity>(); }
		public bool IsValid { get { return playerControllerId != -1 && gameObject != null; } }
	}

	public class NetworkConnection
	{
		public int connectionId = -1;
		public int hostId = -1;
		public bool isReady;
		readonly List<PlayerController> m_PlayerControllers = new List<PlayerController>();
		readonly Dictionary<short, NetworkMessageDelegate> m_Handlers;
		internal NetworkConnection m_Peer;
		internal readonly bool m_ClientEnd;
		bool m_Connected;

		internal NetworkConnection(int id, Dictionary<short, NetworkMessageDelegate> handlers, bool clientEnd)
		{
			connectionId = id; hostId = 0; m_Handlers = handlers; m_ClientEnd = clientEnd; m_Connected = true;
		}

		public bool isConnected { get { return m_Connected; } }
		public List<PlayerController> playerControllers { get { return m_PlayerControllers; } }
		internal NetworkConnection serverEnd { get { return m_ClientEnd ? m_Peer : this; } }

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { m_Handlers[msgType] = handler; }
		public void UnregisterHandler(short msgType) { m_Handlers.Remove(msgType); }

		public bool InvokeHandler(NetworkMessage netMsg)
		{
			NetworkMessageDelegate h;
			if (!m_Handlers.TryGetValue(netMsg.msgType, out h) || h == null) return false;
			h(netMsg);
			return true;
		}

		public bool InvokeHandlerNoData(short msgType)
		{
			return InvokeHandler(new NetworkMessage { msgType = msgType, conn = this, reader = new NetworkReader(new byte[0]) });
		}

		public virtual bool Send(short msgType, MessageBase msg)
		{
			NetworkWriter w = new NetworkWriter();
			// The header's length field stays zero because SendWriter reads past it unused. UNet
			// fills that field with the message size.
			w.Write((short)0);
			w.Write(msgType);
			msg.Serialize(w);
			return SendWriter(w, 0);
		}

		// The bytes cross to the other end, which reads the header and runs its handler for the type.
		public virtual bool SendWriter(NetworkWriter writer, int channelId)
		{
			// Delivery is immediate: the peer's handler runs inside this call, before it returns.
			// In UNet the bytes go to the transport and the receiving handler runs later.
			if (!m_Connected || m_Peer == null) return false;
			NetworkReader r = new NetworkReader(writer);
			r.ReadInt16();
			short msgType = r.ReadInt16();
			if (!m_Peer.InvokeHandler(new NetworkMessage { msgType = msgType, conn = m_Peer, reader = r, channelId = channelId }))
				Debug.LogError("Unknown message ID " + msgType + " connId:" + m_Peer.connectionId);
			return true;
		}

		// Both ends close; the server end's then the client end's Disconnect handler runs.
		public virtual void Disconnect()
		{
			if (!m_Connected) return;
			NetworkConnection server = serverEnd, client = m_ClientEnd ? this : m_Peer;
			server.Close();
			NetworkServer.RemoveConnection(server);
			server.InvokeHandlerNoData(MsgType.Disconnect);
			if (client != null) client.InvokeHandlerNoData(MsgType.Disconnect);
		}

		internal void Close()
		{
			m_Connected = false; isReady = false;
			if (m_Peer != null) { m_Peer.m_Connected = false; m_Peer.isReady = false; }
		}

		public override string ToString() { return "connectionId: " + connectionId + " isReady: " + isReady; }
	}

	public class NetworkClient
	{
		static int s_Active;
		readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
		NetworkConnection m_Connection;

		static NetworkClient() { EngineLoop.onReset += () => s_Active = 0; }

		public NetworkClient() { RegisterHandler(MsgType.Rpc, ClientScene.OnRpcMessage); }

		public static bool active { get { return s_Active > 0; } }
		public NetworkConnection connection { get { return m_Connection; } }
		public bool isConnected { get { return m_Connection != null && m_Connection.isConnected; } }
		public Dictionary<short, NetworkMessageDelegate> handlers { get { return m_Handlers; } }

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { m_Handlers[msgType] = handler; }

		// The connection is in-process: nothing travels, so the round trip takes no time.
		public int GetRTT() { return 0; }

		internal NetworkConnection Connect(NetworkConnection serverEnd)
		{
			m_Connection = new NetworkConnection(serverEnd.connectionId, m_Handlers, true);
			m_Connection.m_Peer = serverEnd;
			serverEnd.m_Peer = m_Connection;
			s_Active++;
			return m_Connection;
		}

		// Closes quietly (no Disconnect handlers), as stopping a client does.
		internal void Shutdown()
		{
			if (m_Connection == null) return;
			m_Connection.Close();
			NetworkServer.RemoveConnection(m_Connection.m_Peer);
			m_Connection = null;
			if (s_Active > 0) s_Active--;
		}
	}
}

// Stand-in for UNet's NetworkIdentity and NetworkBehaviour: net ids, authority, the OnStart* callbacks, SyncVar dirty bits, and Commands/RPCs run through registered delegates (see README).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public sealed class NetworkIdentity : MonoBehaviour
	{
		[SerializeField] bool m_LocalPlayerAuthority;
		[NonSerialized] internal NetworkInstanceId m_NetId;
		[NonSerialized] bool m_IsServer, m_IsClient, m_IsLocalPlayer, m_HasAuthority;
		[NonSerialized] internal NetworkConnection m_ConnectionToServer, m_ConnectionToClient;
		[NonSerialized] NetworkConnection m_ClientAuthorityOwner;
		[NonSerialized] internal short m_PlayerControllerId = -1;

		public NetworkInstanceId netId { get { return m_NetId; } }
		public bool isServer { get { return m_IsServer && NetworkServer.active; } }
		public bool isLocalPlayer { get { return m_IsLocalPlayer; } }
		public bool hasAuthority { get { return m_HasAuthority; } }
		public bool localPlayerAuthority { get { return m_LocalPlayerAuthority; } set { m_LocalPlayerAuthority = value; } }
		public short playerControllerId { get { return m_PlayerControllerId; } }
		public NetworkConnection connectionToServer { get { return m_ConnectionToServer; } }
		public NetworkConnection connectionToClient { get { return m_ConnectionToClient; } }
		public NetworkConnection clientAuthorityOwner { get { return m_ClientAuthorityOwner; } }

		NetworkBehaviour[] behaviours { get { return GetComponents<NetworkBehaviour>(); } }

		// The server holds authority over objects no client drives; in host mode the client side starts at once.
		internal void StartOnServer()
		{
			m_IsServer = true;
			m_HasAuthority = !m_LocalPlayerAuthority;
			foreach (NetworkBehaviour b in behaviours) b.OnStartServer();
			if (NetworkServer.localClientActive) StartOnClient();
			if (m_HasAuthority) foreach (NetworkBehaviour b in behaviours) b.OnStartAuthority();
		}

		internal void StartOnClient()
		{
			// The client side starts only when a host's local connection exists in this process,
			// whereas in UNet a remote client also starts it when the server's spawn message for
			// the object arrives.
			if (m_IsClient || NetworkServer.s_LocalConnection == null) return;
			m_IsClient = true;
			m_ConnectionToServer = NetworkServer.s_LocalConnection.m_Peer;
			ClientScene.objects[m_NetId] = this;
			foreach (NetworkBehaviour b in behaviours) b.OnStartClient();
		}

		internal void SetLocalPlayer()
		{
			m_IsLocalPlayer = true;
			bool had = m_HasAuthority;
			if (m_LocalPlayerAuthority) m_HasAuthority = true;
			foreach (NetworkBehaviour b in behaviours) b.OnStartLocalPlayer();
			if (m_HasAuthority && !had) foreach (NetworkBehaviour b in behaviours) b.OnStartAuthority();
		}

		public bool AssignClientAuthority(NetworkConnection conn)
		{
			if (!isServer) { Debug.LogError("AssignClientAuthority can only be called on the server for spawned objects."); return false; }
			if (!m_LocalPlayerAuthority) { Debug.LogError("AssignClientAuthority can only be used for NetworkIdentity component with LocalPlayerAuthority set."); return false; }
			if (conn == null) { Debug.LogError("AssignClientAuthority for " + gameObject + " owner cannot be null. Use RemoveClientAuthority() instead."); return false; }
			conn = conn.serverEnd;
			if (m_ClientAuthorityOwner != null && m_ClientAuthorityOwner != conn) { Debug.LogError("AssignClientAuthority for " + gameObject + " already has an owner. Use RemoveClientAuthority() first."); return false; }
			m_ClientAuthorityOwner = conn;
			// Authority takes effect here only when the owner is this process's own local
			// connection, where the flag is set and OnStartAuthority runs at once; for any other
			// owner the stub just records it, whereas UNet also sends that client a message
			// granting it authority.
			if (conn == NetworkServer.s_LocalConnection && m_IsClient && !m_HasAuthority)
			{
				m_HasAuthority = true;
				foreach (NetworkBehaviour b in behaviours) b.OnStartAuthority();
			}
			return true;
		}

		internal void Unspawned()
		{
			NetworkIdentity o;
			if (NetworkServer.objects.TryGetValue(m_NetId, out o) && ReferenceEquals(o, this)) NetworkServer.objects.Remove(m_NetId);
			if (ClientScene.objects.TryGetValue(m_NetId, out o) && ReferenceEquals(o, this)) ClientScene.objects.Remove(m_NetId);
			m_IsServer = m_IsClient = m_IsLocalPlayer = m_HasAuthority = false;
			m_ClientAuthorityOwner = null;
		}

		void OnDestroy() { Unspawned(); }
	}

	public class NetworkBehaviour : MonoBehaviour
	{
		public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

		sealed class Invoker { internal Type invokeClass; internal CmdDelegate func; internal bool command; }
		static readonly Dictionary<int, Invoker> s_Invokers = new Dictionary<int, Invoker>();

		[NonSerialized] uint m_SyncVarDirtyBits;
		[NonSerialized] bool m_SyncVarGuard;

		NetworkIdentity view { get { return GetComponent<NetworkIdentity>(); } }
		public bool isServer { get { NetworkIdentity v = view; return v != null && v.isServer; } }
		public bool isLocalPlayer { get { NetworkIdentity v = view; return v != null && v.isLocalPlayer; } }
		public bool hasAuthority { get { NetworkIdentity v = view; return v != null && v.hasAuthority; } }
		public bool localPlayerAuthority { get { NetworkIdentity v = view; return v != null && v.localPlayerAuthority; } }
		public NetworkInstanceId netId { get { NetworkIdentity v = view; return v != null ? v.netId : NetworkInstanceId.Zero; } }
		public short playerControllerId { get { NetworkIdentity v = view; return v != null ? v.playerControllerId : (short)-1; } }
		public NetworkConnection connectionToServer { get { NetworkIdentity v = view; return v != null ? v.connectionToServer : null; } }
		public NetworkConnection connectionToClient { get { NetworkIdentity v = view; return v != null ? v.connectionToClient : null; } }

		public virtual void OnStartServer() { }
		public virtual void OnStartClient() { }
		public virtual void OnStartLocalPlayer() { }
		public virtual void OnStartAuthority() { }
		public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
		public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

		protected uint syncVarDirtyBits { get { return m_SyncVarDirtyBits; } }
		protected bool syncVarHookGuard { get { return m_SyncVarGuard; } set { m_SyncVarGuard = value; } }
		public void SetDirtyBit(uint dirtyBit) { m_SyncVarDirtyBits |= dirtyBit; }

		protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
		{
			if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
			SetDirtyBit(dirtyBit);
			fieldValue = value;
		}

		protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { Register(invokeClass, cmdHash, func, true); }
		protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { Register(invokeClass, cmdHash, func, false); }
		static void Register(Type invokeClass, int hash, CmdDelegate func, bool command)
		{
			s_Invokers[hash] = new Invoker { invokeClass = invokeClass, func = func, command = command };
		}

		// The writer holds a message as the weaver's code builds it: size, type, hash, net id, arguments.
		protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
		{
			if (!isLocalPlayer && !hasAuthority) { Debug.LogWarning("Trying to send command for object without authority."); return; }
			if (ClientScene.readyConnection == null) { Debug.LogError("Send command attempted with no client running [client=" + connectionToServer + "]."); return; }
			ClientScene.readyConnection.SendWriter(writer, channelId);
		}

		protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
		{
			if (!isServer) { Debug.LogWarning("ClientRpc call on un-spawned object"); return; }
			NetworkServer.SendWriterToReady(writer, channelId);
		}

		internal static void Invoke(NetworkIdentity id, int hash, NetworkReader reader, bool command)
		{
			Invoker inv;
			string kind = command ? "Command" : "ClientRpc";
			if (!s_Invokers.TryGetValue(hash, out inv) || inv.command != command)
			{
				Debug.LogError("Found no receiver for incoming " + kind + " [" + hash + "] on " + id.gameObject + " [netId=" + id.netId + "].");
				return;
			}
			foreach (NetworkBehaviour b in id.GetComponents<NetworkBehaviour>())
				if (inv.invokeClass.IsInstanceOfType(b)) { inv.func(b, reader); return; }
			Debug.LogError(kind + " [" + hash + "] for " + inv.invokeClass + " found no such component on " + id.gameObject);
		}
	}
}

// Stand-in for UNet's matchmaking (NetworkMatch, its requests and responses, NetworkID/NodeID, access tokens): a service kept in memory that answers on the next frame (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Types
{
	public enum NetworkID : ulong { Invalid = ulong.MaxValue }
	public enum NodeID : ushort { Invalid = 0 }
	public enum SourceID : ulong { Invalid = ulong.MaxValue }

	public class NetworkAccessToken
	{
		public byte[] array;
		public NetworkAccessToken() { array = new byte[64]; }
		public NetworkAccessToken(string strArray) { array = string.IsNullOrEmpty(strArray) ? new byte[64] : Convert.FromBase64String(strArray); }
		public string GetByteString() { return Convert.ToBase64String(array); }
	}
}

namespace UnityEngine.Networking
{
	public class Utility
	{
		static readonly SourceID s_SourceId = (SourceID)(BitConverter.ToUInt64(RandomNumberGenerator.GetBytes(8), 0) >> 1);
		static readonly Dictionary<NetworkID, NetworkAccessToken> s_Tokens = new Dictionary<NetworkID, NetworkAccessToken>();

		static Utility() { EngineLoop.onReset += s_Tokens.Clear; }

		public static SourceID GetSourceID() { return s_SourceId; }
		public static void SetAccessTokenForNetwork(NetworkID netId, NetworkAccessToken accessToken) { s_Tokens[netId] = accessToken; }
		public static NetworkAccessToken GetAccessTokenForNetwork(NetworkID netId)
		{
			NetworkAccessToken t;
			return s_Tokens.TryGetValue(netId, out t) ? t : new NetworkAccessToken();
		}
	}
}

namespace UnityEngine.Networking.Match
{
	public abstract class Request
	{
		public int domain;
	}

	public abstract class Response
	{
		public bool success;
		public string extendedInfo = "";
		public override string ToString() { return GetType().Name + " success:" + success + " extendedInfo:" + extendedInfo; }
	}

	public class BasicResponse : Response { }

	public class CreateMatchRequest : Request
	{
		public string name;
		public uint size;
		public bool advertise;
		public string password = "";
		public string publicAddress;
		public int eloScore;
		public bool isPrivate;
		public Dictionary<string, long> matchAttributes;
	}

	public class CreateMatchResponse : BasicResponse
	{
		public string address;
		public int port;
		public NetworkID networkId;
		public string accessTokenString;
		public NodeID nodeId;
		public bool usingRelay;
	}

	public class JoinMatchRequest : Request
	{
		public NetworkID networkId;
		public string password = "";
	}

	public class JoinMatchResponse : BasicResponse
	{
		public string address;
		public int port;
		public NetworkID networkId;
		public string accessTokenString;
		public NodeID nodeId;
		public bool usingRelay;
	}

	public class MatchDesc
	{
		public NetworkID networkId;
		public string name;
		public int averageEloScore;
		public int maxSize;
		public int currentSize;
		public bool isPrivate;
		public Dictionary<string, long> matchAttributes;
		public NodeID hostNodeId;
	}

	public class ListMatchResponse : BasicResponse
	{
		public List<MatchDesc> matches = new List<MatchDesc>();
	}

	public class MatchInfo
	{
		public string address;
		public int port;
		public NetworkID networkId;
		public NetworkAccessToken accessToken;
		public NodeID nodeId;
		public bool usingRelay;

		public MatchInfo(CreateMatchResponse r) { address = r.address; port = r.port; networkId = r.networkId; accessToken = new NetworkAccessToken(r.accessTokenString); nodeId = r.nodeId; usingRelay = r.usingRelay; }
		public MatchInfo(JoinMatchResponse r) { address = r.address; port = r.port; networkId = r.networkId; accessToken = new NetworkAccessToken(r.accessTokenString); nodeId = r.nodeId; usingRelay = r.usingRelay; }
	}

	public class NetworkMatch : MonoBehaviour
	{
		public delegate void ResponseDelegate<T>(T response);

		internal sealed class Entry
		{
			internal MatchDesc desc;
			internal bool advertise;
			internal string password;
			internal string token;
			internal ushort nextNode = 1;
			internal readonly HashSet<NodeID> nodes = new HashSet<NodeID>();
		}

		internal static readonly Dictionary<NetworkID, Entry> s_Matches = new Dictionary<NetworkID, Entry>();
		static ulong s_NextId = 1;

		static NetworkMatch() { EngineLoop.onReset += () => { s_Matches.Clear(); s_NextId = 1; }; }

		// The service answers on a later frame, as a web request would.
		Coroutine Answer<T>(T response, ResponseDelegate<T> callback) { return StartCoroutine(Deliver(response, callback)); }
		static IEnumerator Deliver<T>(T response, ResponseDelegate<T> callback)
		{
			yield return null;
			if (callback != null) callback(response);
		}

		static NodeID NewNode(Entry e)
		{
			NodeID n = (NodeID)e.nextNode++;
			e.nodes.Add(n);
			e.desc.currentSize = e.nodes.Count;
			return n;
		}

		public Coroutine CreateMatch(CreateMatchRequest req, ResponseDelegate<CreateMatchResponse> callback)
		{
			CreateMatchResponse r = new CreateMatchResponse();
			long size = req.size;
			if (size == 0 && req.matchAttributes != null) req.matchAttributes.TryGetValue("maxSize", out size);
			if (string.IsNullOrEmpty(req.name) || size <= 0) { r.extendedInfo = "a match needs a name and a size"; return Answer(r, callback); }

			Entry e = new Entry { advertise = req.advertise, password = req.password ?? "", token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64)) };
			e.desc = new MatchDesc
			{
				networkId = (NetworkID)s_NextId++, name = req.name, averageEloScore = req.eloScore, maxSize = (int)size,
				isPrivate = req.isPrivate || e.password.Length > 0, matchAttributes = req.matchAttributes,
			};
			e.desc.hostNodeId = NewNode(e);
			s_Matches[e.desc.networkId] = e;

			r.success = true;
			// The address is always the loopback one and the port stays zero, whereas the Unity
			// service answers with the address and port of its relay.
			r.address = "127.0.0.1";
			r.networkId = e.desc.networkId;
			r.accessTokenString = e.token;
			r.nodeId = e.desc.hostNodeId;
			return Answer(r, callback);
		}

		public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, ResponseDelegate<ListMatchResponse> callback)
		{
			ListMatchResponse r = new ListMatchResponse { success = true };
			int skip = Math.Max(0, startPageNumber) * resultPageSize;
			foreach (Entry e in s_Matches.Values)
			{
				MatchDesc d = e.desc;
				if (!e.advertise || d.currentSize >= d.maxSize) continue;
				if (!string.IsNullOrEmpty(matchNameFilter) && d.name.IndexOf(matchNameFilter, StringComparison.OrdinalIgnoreCase) < 0) continue;
				if (skip > 0) { skip--; continue; }
				if (r.matches.Count >= resultPageSize) break;
				r.matches.Add(new MatchDesc
				{
					networkId = d.networkId, name = d.name, averageEloScore = d.averageEloScore, maxSize = d.maxSize, currentSize = d.currentSize,
					isPrivate = d.isPrivate, matchAttributes = d.matchAttributes, hostNodeId = d.hostNodeId,
				});
			}
			return Answer(r, callback);
		}

		// A join succeeds only when the match's host is running in this process.
		public Coroutine JoinMatch(JoinMatchRequest req, ResponseDelegate<JoinMatchResponse> callback)
		{
			JoinMatchResponse r = new JoinMatchResponse { networkId = req.networkId };
			Entry e;
			NetworkManager host = NetworkManager.singleton;
			if (!s_Matches.TryGetValue(req.networkId, out e)) r.extendedInfo = "no such match";
			else if (e.desc.currentSize >= e.desc.maxSize) r.extendedInfo = "the match is full";
			else if (e.password.Length > 0 && e.password != req.password) r.extendedInfo = "wrong password";
			else if (!NetworkServer.active || host == null || host.matchInfo == null || host.matchInfo.networkId != req.networkId) r.extendedInfo = "the match's host can't be reached";
			else
			{
				r.success = true;
				r.address = "127.0.0.1";
				r.accessTokenString = e.token;
				r.nodeId = NewNode(e);
			}
			return Answer(r, callback);
		}

		public Coroutine DestroyMatch(NetworkID netId, ResponseDelegate<BasicResponse> callback)
		{
			BasicResponse r = new BasicResponse { success = s_Matches.Remove(netId) };
			if (!r.success) r.extendedInfo = "no such match";
			return Answer(r, callback);
		}

		public Coroutine DropConnection(NetworkID netId, NodeID dropNodeId, ResponseDelegate<BasicResponse> callback)
		{
			BasicResponse r = new BasicResponse();
			Entry e;
			if (s_Matches.TryGetValue(netId, out e) && e.nodes.Remove(dropNodeId))
			{
				e.desc.currentSize = e.nodes.Count;
				r.success = true;
			}
			else r.extendedInfo = "no such match or node";
			return Answer(r, callback);
		}
	}
}

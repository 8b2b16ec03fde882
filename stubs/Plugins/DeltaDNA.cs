// Stand-in for the DeltaDNA analytics SDK: events are kept in memory and logged, nothing is sent (see README).
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace DeltaDNA
{
	public class DDNA
	{
		static DDNA s_Instance;
		public static DDNA Instance { get { return s_Instance ?? (s_Instance = new DDNA()); } }

		// Every event recorded since the last EngineLoop.Reset, in order.
		public static readonly List<GameEvent> RecordedEvents = new List<GameEvent>();

		/// <summary>
		/// Each EngineLoop reset clears RecordedEvents and drops the instance, so the next Instance
		/// starts unstarted with fresh Settings; the SDK itself has no such reset.
		/// </summary>
		static DDNA() { EngineLoop.onReset += () => { RecordedEvents.Clear(); s_Instance = null; }; }

		/// <summary>
		/// Lets NaN or Infinity parameters show in the log line; without it the serializer throws
		/// on them.
		/// </summary>
		static readonly JsonSerializerOptions s_LogJson = new JsonSerializerOptions { NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals };

		public Settings Settings { get; } = new Settings();
		public string ClientVersion { get; set; }
		public bool HasStarted { get; private set; }
		public string EnvironmentKey { get; private set; }
		public string CollectURL { get; private set; }
		public string EngageURL { get; private set; }

		public void StartSDK(string envKey, string collectURL, string engageURL)
		{
			if (HasStarted) { Debug.LogWarning("[DDNA] SDK already started"); return; }
			EnvironmentKey = envKey;
			CollectURL = collectURL;
			EngageURL = engageURL;
			HasStarted = true;
			Debug.Log("[DDNA] SDK started, client version " + ClientVersion);
		}

		public void RecordEvent(GameEvent gameEvent)
		{
			RecordedEvents.Add(gameEvent);
			Debug.Log("[DDNA] " + gameEvent.Name + " " + JsonSerializer.Serialize(gameEvent.Parameters, s_LogJson) + (HasStarted ? "" : " (SDK not started: not sent)"));
		}
	}

	public class Settings
	{
		public bool DebugMode;
	}

	public class GameEvent
	{
		public string Name { get; }
		public readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();

		public GameEvent(string name) { Name = name; }

		// A Product is kept as its parameter dictionary.
		public GameEvent AddParam(string key, object value)
		{
			Parameters[key] = value is Product p ? p.Parameters : value;
			return this;
		}
	}

	public class Product
	{
		public readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();

		public Product SetRealCurrency(string type, int amount)
		{
			Parameters["realCurrency"] = new Dictionary<string, object> { { "realCurrencyType", type }, { "realCurrencyAmount", amount } };
			return this;
		}

		public Product AddVirtualCurrency(string name, string type, int amount)
		{
			return AddTo("virtualCurrencies", "virtualCurrency", new Dictionary<string, object> { { "virtualCurrencyName", name }, { "virtualCurrencyType", type }, { "virtualCurrencyAmount", amount } });
		}

		public Product AddItem(string name, string type, int amount)
		{
			return AddTo("items", "item", new Dictionary<string, object> { { "itemName", name }, { "itemType", type }, { "itemAmount", amount } });
		}

		Product AddTo(string listKey, string entryKey, Dictionary<string, object> entry)
		{
			object o;
			if (!Parameters.TryGetValue(listKey, out o)) Parameters[listKey] = o = new List<object>();
			((List<object>)o).Add(new Dictionary<string, object> { { entryKey, entry } });
			return this;
		}
	}
}

/*
 * Builds named analytics events from game moments and records each one through
 * DDNA.Instance.RecordEvent. Some timings are split across two calls and kept in static fields.
 * StartLoading must come before EndLoading, and MatchmakingStarted must come before
 * SendMatchmakingEvent, because the later call reads the start time the earlier call saved.
 * Transaction events collect received and spent items into DeltaDNA Product objects before
 * recording. All state is static, so only one loading step and one matchmaking timer are tracked
 * at a time, and a second start call overwrites the first.
 */
using System;
using UnityEngine;
using DeltaDNA;
using CharacterModule;

public class AnalyticsEventSender {
	/// <summary>
	/// Set by StartLoading and read by EndLoading. A nested second StartLoading replaces all three,
	/// so only the latest step is reported.
	/// </summary>
	private static string _loadingStepName;
	private static float _loadingStartTime;
	private static string _loadingPoint;
	private static float _matchmakingStartTime;

	public AnalyticsEventSender() {}

	public static void StartLoading(string stepName, string stepPoint) {
		// realtimeSinceStartup ignores Time.timeScale, so a paused or slowed game does not change
		// the measured loading times.
		_loadingStartTime = Time.realtimeSinceStartup;
		_loadingStepName = stepName;
		_loadingPoint = stepPoint;
	}

	public static void EndLoading() {
		// Without an earlier StartLoading, the step name and point are null and the start time is
		// 0.
		SendLoadingEvent(_loadingStepName, _loadingStartTime, Time.realtimeSinceStartup, _loadingPoint);
	}

	private static void SendLoadingEvent(string stepName, float startTime, float endTime, string loadingPoint) {
		// Start and end are sent as raw seconds since startup, not as a duration. The int cast
		// truncates totalTimeSinceStartup, so 12.8 s is sent as 12.
		var gameEvent =  new GameEvent("loading")
			.AddParam("loadingStepName", stepName)
			.AddParam("loadingStepStartTime", startTime)
			.AddParam("loadingStepEndTime", endTime)
			.AddParam("loadingPoint", loadingPoint)
			.AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
			.AddParam("sessionCount", ProfileManager.m_sessions)
			.AddParam("networkType", NetworkType());
		DDNA.Instance.RecordEvent(gameEvent);
	}

	public static void SendLobbyEvent() {}

	public static void SendBattleStartEvent(bool pvp, string battleId, int playerAmount, int botAmount, string association) {
		var eventName = "battleStart";
		// Non-PvP battles use a separate event name with the same parameters.
		if(!pvp) eventName = "matchStart";

		var gameEvent = new GameEvent(eventName)
			.AddParam("matchID", battleId)
			.AddParam("playerAmount", playerAmount)
			.AddParam("botAmount", botAmount)
			.AddParam("association", association);
		DDNA.Instance.RecordEvent(gameEvent);
	}

	public static void SendBattleEndEvent(bool pvp, string battleId, int playerAmount, int botAmount, string battleResult, int battleDuration, string association, bool firstTime = false, string missionID = "") {
		var eventName = "battleEnd";
		if(!pvp) eventName = "matchEnd";
		var gameEvent = new GameEvent(eventName)
			.AddParam("matchID", battleId)
			.AddParam("playerAmount", playerAmount)
			.AddParam("botAmount", botAmount)
			.AddParam("battleResult", battleResult)
			.AddParam("battleDuration", battleDuration)
			.AddParam("association", association)
			.AddParam("playerRank", ProfileManager.m_PlayerRank)
			.AddParam("sessionCount", ProfileManager.m_sessions);
		// firstTime and missionID are attached only to non-PvP events. For PvP, the values passed
		// in are ignored.
		if(!pvp) {
			gameEvent.AddParam("firstTime", firstTime);
			gameEvent.AddParam("missionID", missionID);
		}
		DDNA.Instance.RecordEvent(gameEvent);
	}

	public static void MatchmakingStarted() {
		_matchmakingStartTime = Time.realtimeSinceStartup;
	}

	public static void SendMatchmakingEvent(string association) {
		// Measured from the last MatchmakingStarted call. If that was never called, the start is 0
		// and the value equals time since startup. The int cast truncates, so 4.9 s is sent as 4.
		var matchmakingDuration = Time.realtimeSinceStartup - _matchmakingStartTime;

		var gameEvent = new GameEvent("matchMaking")
			.AddParam("sessionCount", SessionCount())
			.AddParam("networkType", NetworkType())
			.AddParam("matchMakingDuration", (int)matchmakingDuration)
			.AddParam("association", association);
		DDNA.Instance.RecordEvent(gameEvent);
	}

	public static void SendRateGameEvent(bool rateUp) {
		var gameEvent = new GameEvent("userFeedback")
			.AddParam("userFeedback", rateUp ? "LIKE" : "DISLIKE");
		DDNA.Instance.RecordEvent(gameEvent);
	}

	public static void SendLobbyCreationEvent() {}

	public static void SendGuestCreationEvent() {}

	static int SessionCount() {
		return 0;
	}

	static string NetworkType() {
		// Any reachability value not listed below keeps UNKNOWN.
		string type = "UNKNOWN"; 
		switch(Application.internetReachability) {
		case NetworkReachability.NotReachable:
			type = "OFFLINE";
			break;
		case NetworkReachability.ReachableViaCarrierDataNetwork:
			type = "CARRIER";
			break;
		case NetworkReachability.ReachableViaLocalAreaNetwork:
			type = "WIFI";
			break;
		}
		return type;
	}

	public static void SendIAPEvent(
		string transactionName, 
		string transactionType, 
		string packageName = "", 
		string chestName = "",
		IAPProductCurrency currencyReceived = null,
		IAPProductCurrency goldKeyReceived = null,
		IAPProductCurrency silverKeyReceived = null,
		IAPProductCurrency unitReceived = null,
		IAPProductCurrency virtualCurrencySpent = null,
		IAPProductCurrency realCurrencySpent = null
		) {
		GameEvent gameEvent = new GameEvent("transaction")
			.AddParam("transactionName", transactionName)
			.AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
			.AddParam("transactionType", transactionType)
			.AddParam("sessionCount", ProfileManager.m_sessions);
		
		// Optional strings are added only when non-empty, so the event leaves the parameter out
		// instead of sending an empty value.
		if(!string.IsNullOrEmpty(packageName)) {
			gameEvent.AddParam("productID", packageName);
		}
		if(!string.IsNullOrEmpty(chestName)) {
			gameEvent.AddParam("chestName", chestName);
		}
		
		Product receivedCombined = new Product ();
		
		// Currency is added as virtual currency, while keys and units are added as items. Each is
		// added only when present, and currency and keys also need a positive amount.
		if (currencyReceived != null && currencyReceived.GetProcutAmount > 0) {
			receivedCombined.AddVirtualCurrency (currencyReceived.GetProductName, currencyReceived.GetProductType, currencyReceived.GetProcutAmount);
		}
		
		if (goldKeyReceived != null && goldKeyReceived.GetProcutAmount > 0) {
			receivedCombined.AddItem ( goldKeyReceived.GetProductName, goldKeyReceived.GetProductType, goldKeyReceived.GetProcutAmount );
		}
		
		if (silverKeyReceived != null && silverKeyReceived.GetProcutAmount > 0) {
			receivedCombined.AddItem ( silverKeyReceived.GetProductName, silverKeyReceived.GetProductType, silverKeyReceived.GetProcutAmount );
		}
		
		// Units skip the amount check. Instead, the product name must parse as a CharacterTypes
		// member other than NONE. Enum.Parse throws when the name matches no member, and that
		// stops the event from being recorded.
		if (unitReceived != null && (int)Enum.Parse(typeof(CharacterManager.CharacterTypes), unitReceived.GetProductName) != (int)CharacterManager.CharacterTypes.NONE) {
			receivedCombined.AddItem ( unitReceived.GetProductName, unitReceived.GetProductType, unitReceived.GetProcutAmount );
		}

		// Spent entries have no amount check, so a zero spend is still attached. Real currency is
		// set by type and amount, not added by name.
		Product spentCombined = new Product ();
		if (virtualCurrencySpent != null) {
			spentCombined.AddVirtualCurrency (virtualCurrencySpent.GetProductName, virtualCurrencySpent.GetProductType, virtualCurrencySpent.GetProcutAmount);
		}
		
		if (realCurrencySpent != null) {
			spentCombined.SetRealCurrency (realCurrencySpent.GetProductType, realCurrencySpent.GetProcutAmount);
		}

		// Both products are attached even when nothing was added to them.
		gameEvent.AddParam ("productsSpent", spentCombined);
		gameEvent.AddParam ("productsReceived", receivedCombined);

		DDNA.Instance.RecordEvent(gameEvent);
	}

	/// <summary>
	/// subStep defaults to 1, so single-part steps report substep 1.
	/// </summary>
	public static void SendTutorialStepEvent(string stepName, int step, int subStep = 1) {
		var gameEvent = new GameEvent("tutorialStep")
			.AddParam("tutorialStepName", stepName)
			.AddParam("tutorialStepNumber", step)
			.AddParam("tutorialSubstepNumber", subStep);
		DDNA.Instance.RecordEvent(gameEvent);
	}
}

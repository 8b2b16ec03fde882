using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using CharacterModule;

#if UNITY_2018
using UnityEngine.Networking;
#else
using UnityEngine.Experimental.Networking;
#endif 

namespace PlayerUnitsModule
{
	public static class PlayerUnitsModuleRequests
	{
		public static void GetPlayerUnits(this NetworkRequestManager manager, Action<string> callback)
		{
			manager.StartCoroutine(LoadPlayerUnits(callback));
		}
		
		public static void UpdatePlayerBattleDeck(this NetworkRequestManager manager, PlayerUnit unitToAdd, PlayerUnit unitToRemove, int position, Action<string> callback)
		{
			manager.StartCoroutine(AddUnitToDeck(unitToAdd, unitToRemove, position, callback));
		}

		public static void UpgradePlayerUnit(this NetworkRequestManager manager, string upgradeUID, List<string> removableUIDs, Action<string> callback)
		{
			manager.StartCoroutine(UpgradeUnit(upgradeUID, removableUIDs, callback));
		}

		public static void RankUpPlayerUnit(this NetworkRequestManager manager, string upgradeUID, Action<string> callback)
		{
			manager.StartCoroutine(RankUpUnit(upgradeUID, callback));
		}

        public static IEnumerator LoadPlayerUnits(Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded) {
                yield return null;
            }

            UnityWebRequest req = UnityWebRequest.Get(NetworkRequestManager.SERVER_URL + "/player_unit/" + ProfileManager.m_PlayerId);
			yield return req.Send();

			if (req.isError) {
                Debug.LogError(req.error);
			} else if (callback != null) {
                callback(req.downloadHandler.text);
			}
			req.Dispose();
        }

		public static IEnumerator AddUnitToDeck(PlayerUnit unitToAdd, PlayerUnit unitToRemove, int position, Action<string> callback)
		{
			while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
			{
				yield return null;
			}

			Dictionary<string, string> data = new Dictionary<string, string>();
			data.Add("player_id", ProfileManager.m_PlayerId);
			data.Add("position", position.ToString());
			if (unitToAdd != null) {
				data.Add("unit_to_add_id", unitToAdd.Id);
				unitToAdd._battleDeckPosition = position;
			} else {
				data.Add("unit_to_add_id", string.Empty);
			}
			if (unitToRemove != null) {
				data.Add("unit_to_remove_id", unitToRemove.Id);
				unitToRemove._battleDeckPosition = -1;
			} else {
				data.Add("unit_to_remove_id", string.Empty);
			}

			UnityWebRequest req = UnityWebRequest.Post(NetworkRequestManager.SERVER_URL + "/update_units_to_deck/" + ProfileManager.m_PlayerId, data);
			yield return req.Send();

			if (req.isError)
			{
				Debug.LogError(req.error);
			}
			else if (callback != null)
			{
				callback(req.downloadHandler.text);
			}
			req.Dispose();
		}

		public static IEnumerator UpgradeUnit(string upgradeUID, List<string> removableUIDs, Action<string> callback)
		{
			while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
			{
				yield return null;
			}

			JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
			json.AddField("enhance", upgradeUID);
			
			JSONObject removableUnits = new JSONObject(JSONObject.Type.ARRAY);
			foreach (string unitID in removableUIDs) {
				removableUnits.Add(unitID);
			}
			json.AddField("destroy", removableUnits);

			string LogID = "Upgrade Unit";
			WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/player_unit/levelup/" + ProfileManager.m_PlayerId,
									ConvertJSONtoByteData(json),
									GetWWWHeader(json));
			yield return www;

			if (!string.IsNullOrEmpty(www.error)) {
				Debug.LogError(LogID + " data returned error on saving: " + www.error);
			} else if (callback != null) {
				callback(www.text);
			}
		}

		public static IEnumerator RankUpUnit(string upgradeUID, Action<string> callback)
		{
			while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
			{
				yield return null;
			}

			JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
			json.AddField("unit", upgradeUID);
			
			string LogID = "Rank UP Unit";
			WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/player_unit/rankup/" + ProfileManager.m_PlayerId,
									ConvertJSONtoByteData(json),
									GetWWWHeader(json));
			yield return www;

			if (!string.IsNullOrEmpty(www.error)) {
				Debug.LogError(LogID + " data returned error on saving: " + www.error);
			} else if (callback != null) {
				callback(www.text);
			}
		}

		internal static byte[] ConvertJSONtoByteData(JSONObject bundle)
		{
			UTF8Encoding encoding = new UTF8Encoding();
			return encoding.GetBytes(bundle.ToString());
		}

		internal static Dictionary<string, string> GetWWWHeader(JSONObject bundle)
	    {
			Dictionary<string, string> header = ProfileManager.GetWWWHeader();
	        header.Add("Content-Type", "application/json");
	        header.Add("Content-Length", bundle.ToString().Length + string.Empty);
	        return header;
	    }
	}
}

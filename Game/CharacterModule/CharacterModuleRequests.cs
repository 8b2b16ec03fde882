using UnityEngine;
using System;
using System.Collections;

#if UNITY_2018
using UnityEngine.Networking;
#else
using UnityEngine.Experimental.Networking;
#endif 

namespace CharacterModule
{
    public static class CharacterModuleRequests
    {
        public static void GetCharacterStats(this NetworkRequestManager manager, Action<string> callback)
        {
            manager.StartCoroutine(LoadCharacterStats(callback));
        }

        public static IEnumerator LoadCharacterStats(Action<string> callback)
        {
            UnityWebRequest req = UnityWebRequest.Get(NetworkRequestManager.SERVER_URL + "/unitstats");
            yield return req.Send();

            if (req.isError) {
                Debug.LogError(req.error);
                callback(string.Empty);
            } else {
                callback(req.downloadHandler.text);
            }
            req.Dispose();
        }
    }
}

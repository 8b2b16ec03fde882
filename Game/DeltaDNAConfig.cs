/*
 * Keeps a single DeltaDNA setup object and starts the analytics SDK with the API key set in the
 * inspector. Any later copy destroys its own GameObject in Awake, so the SDK is not started twice.
 */
using UnityEngine;
using DeltaDNA;

public class DeltaDNAConfig : NGBehaviour {
	private static DeltaDNAConfig instance;
	
	public string ApiKey;
	
	void Awake () {
		if(instance != null) {
			Destroy(gameObject);
			return;
		}

		instance = this;
		StartSDK();
	}
	
	void OnDestroy() {
		if(instance == this) {}
	}

	void StartSDK() {
		// Without a key, the SDK is never started and only an error is logged.
		if(string.IsNullOrEmpty(ApiKey)) {
			Debug.LogError( "No DeltaDNA APIKey set", this );
			return;
		}
		
		DDNA.Instance.ClientVersion = Application.version;
		DDNA.Instance.Settings.DebugMode = true;
		DDNA.Instance.StartSDK(ApiKey, "http://collect-placeholder.deltadna.net/collect/api", "http://engage-placeholder.deltadna.net");
	}
}

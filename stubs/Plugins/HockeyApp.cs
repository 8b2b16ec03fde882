// Stand-in for the HockeyApp crash-reporting components: they only keep their settings (see README).
using UnityEngine;

public class HockeyAppAndroid : MonoBehaviour
{
	public string appID;
	public string packageID;
	public string secret;
}

public class HockeyAppIOS : MonoBehaviour
{
	public string secret;
}

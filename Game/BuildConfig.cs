/*
 * At Awake, logs a fixed version label and writes identifiers and keys into whichever of the three
 * service components are assigned, skipping any that are null.
 */
using UnityEngine;

public class BuildConfig : MonoBehaviour 
{
    public HockeyAppAndroid hockeyAndroidScript;
    public HockeyAppIOS hockeyiOSScript;
    public DeltaDNAConfig deltaDnaScript;
    
    void Awake()
    {
        Debug.Log("Version: " + "RELEASE");

        /** HOCKEY APP SETTINGS **/
        if (hockeyAndroidScript != null)
        {
            // The package ID is read at runtime from the application's bundle identifier.
            hockeyAndroidScript.packageID = Application.bundleIdentifier;
            hockeyAndroidScript.secret = string.Empty;
            hockeyAndroidScript.appID = "YOUR_HOCKEYAPP_APP_ID";
        }
        if (hockeyiOSScript != null)
        {
            hockeyiOSScript.secret = string.Empty;
        }

        /* DELTA DNA SETTINGS */
        if (deltaDnaScript != null)
        {
            deltaDnaScript.ApiKey = "YOUR_DELTADNA_API_KEY";
        }
    }
}

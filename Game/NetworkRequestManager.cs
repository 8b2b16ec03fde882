/*
 * Keeps a static reference to itself, loads unit stats and player unit data on Awake, and turns on
 * full network logging. The server address comes from an environment variable, with a built-in
 * default.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NetworkRequestManager : MonoBehaviour {

    private static NetworkRequestManager _instance;

    internal static string SERVER_URL = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://203.0.113.10:3055";

    public static NetworkRequestManager Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        _instance = this;

        // Character JSON
        CharacterModule.CharacterManager.LoadUnitStats();

        // PlayerUnits JSON
        PlayerUnitsModule.PlayerUnitsManager.LoadPlayerUnits();

        Network.logLevel = NetworkLogLevel.Full;
    }
}

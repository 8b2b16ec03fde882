// Stand-in for UnityEngine.Debug, Application, SystemInfo, Screen, PlayerPrefs, LayerMask and CrashReporting (see README).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		static void Write(LogType type, string text)
		{
			string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
			Console.WriteLine(prefix + text);
			Application.RaiseLog(text, type);
		}
		public static void Log(object message) { Write(LogType.Log, Convert.ToString(message)); }
		public static void LogWarning(object message) { Write(LogType.Warning, Convert.ToString(message)); }
		public static void LogError(object message) { Write(LogType.Error, Convert.ToString(message)); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.ToString()); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
	}

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		/// <summary>
		/// The stack trace argument is always empty here, whereas Unity passes the captured trace.
		/// </summary>
		internal static void RaiseLog(string text, LogType type) { if (logMessageReceived != null) logMessageReceived(text, "", type); }

		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// These values are fixed here, while Unity reports the project's player settings.
		/// </summary>
		public static string version { get { return "1.0"; } }
		public static string productName { get { return "Game"; } }
		public static string bundleIdentifier { get { return "com.example.game"; } }
		public static string cloudProjectId { get { return ""; } }
		public static int targetFrameRate { get; set; } = -1;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		// The last URL opened (nothing is opened here): for the start and the tests to see.
		public static string lastOpenedURL { get; private set; }
		public static void OpenURL(string url) { lastOpenedURL = url; Debug.Log("OpenURL: " + url); }
	}

	public static class SystemInfo
	{
		static string s_Id;
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_Id == null)
				{
					// The ID is a hash of the machine and user names, not the hardware identifier
					// that Unity reads.
					byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					s_Id = Convert.ToHexString(h).ToLowerInvariant();
				}
				return s_Id;
			}
		}
	}

	public static class Screen
	{
		/// <summary>
		/// The size is fixed here, while Unity reports the real screen or window.
		/// </summary>
		public static int width { get { return 750; } }
		public static int height { get { return 1334; } }
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live only in memory for this process, whereas Unity persists them between runs.
		/// </summary>
		static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
		static T Get<T>(string key, T defaultValue) { object v; return s_Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue; }
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { s_Values[key] = value; }
		public static bool HasKey(string key) { return s_Values.ContainsKey(key); }
		public static void DeleteKey(string key) { s_Values.Remove(key); }
	}

	public struct LayerMask
	{
		static readonly string[] s_Names = new string[32];
		static LayerMask()
		{
			s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI";
			s_Names[8] = "NGUI"; s_Names[9] = "Character"; s_Names[10] = "Obstacle"; s_Names[11] = "Ground"; s_Names[12] = "GroundDocks"; s_Names[13] = "Navigation";
		}
		public static int NameToLayer(string layerName) { return Array.IndexOf(s_Names, layerName); }
	}
}

namespace UnityEngine.CrashLog
{
	public static class CrashReporting
	{
		public static void Init(string cloudProjectId, string appVersion, string appName) { }
	}
}

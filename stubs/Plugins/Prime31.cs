// Stand-in for the Prime31 Facebook plug-in: it initialises, and sign-in never happens (see README).
using UnityEngine;

namespace Prime31
{
	public static class FacebookCombo
	{
		public static bool isInitialized;

		static FacebookCombo() { EngineLoop.onReset += () => isInitialized = false; }

		public static void init()
		{
			if (isInitialized) return;
			isInitialized = true;
			Debug.Log("Facebook: initialised (sign-in is not available here)");
		}
	}

	// Listens for the plug-in's Facebook events; none are raised here.
	public class FacebookEventListener : MonoBehaviour {}
}

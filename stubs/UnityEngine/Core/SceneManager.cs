// Stand-in for UnityEngine.SceneManagement (see README): scenes are not written, loading renames the active scene.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal string m_Name;
		internal int m_Index;
		public string name { get { return m_Name; } }
	}

	public static class SceneManager
	{
		internal const string FirstScene = "Loader";
		static readonly List<string> s_Names = new List<string> { FirstScene };
		static Scene s_Active = Make(FirstScene);
		static string s_Pending;
		static AsyncOperation s_PendingOp;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		static Scene Make(string name)
		{
			int i = s_Names.IndexOf(name);
			if (i < 0) { s_Names.Add(name); i = s_Names.Count - 1; }
			return new Scene { m_Name = name, m_Index = i };
		}

		public static Scene GetActiveScene() { return s_Active; }
		/// <summary>
		/// The index is ignored and the active scene is always returned.
		/// </summary>
		public static Scene GetSceneAt(int index) { return s_Active; }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		/// <summary>
		/// The mode is ignored and no objects are loaded or unloaded. Unity replaces the scene for
		/// Single and adds to it for Additive.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode) { s_Pending = sceneName; s_PendingOp = null; }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			LoadScene(sceneName, mode);
			s_PendingOp = new AsyncOperation();
			return s_PendingOp;
		}

		// At the end of the frame: the scene's name changes and the load messages go out.
		internal static void ProcessPendingLoad()
		{
			if (s_Pending == null) return;
			s_Active = Make(s_Pending);
			s_Pending = null;
			if (s_PendingOp != null) { s_PendingOp.m_Done = true; s_PendingOp = null; }
			foreach (Component c in new List<Component>(Object.AllSceneComponents()))
				if (c.m_Awoken && c.m_GameObject.activeInHierarchy) Messages.Send(c, "OnLevelWasLoaded", s_Active.m_Index);
			if (sceneLoaded != null) sceneLoaded(s_Active, LoadSceneMode.Single);
		}

		internal static void Reset()
		{
			s_Active = Make(FirstScene);
			s_Pending = null;
			s_PendingOp = null;
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

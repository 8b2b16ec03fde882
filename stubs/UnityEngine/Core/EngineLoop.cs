// The engine stand-in's own frame driver, used by the start and the tests (see README).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Time
	{
		internal static double s_Time, s_Unscaled;
		internal static bool s_InFixed;
		/// <summary>
		/// Inside FixedUpdate this returns the same running time as elsewhere, while Unity returns
		/// fixedTime there.
		/// </summary>
		public static float time { get { return (float)s_Time; } }
		/// <summary>
		/// This advances by exactly FrameTime per Step rather than by wall-clock time, unlike
		/// Unity's real time since startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }
		/// <summary>
		/// Each frame here lasts exactly FrameTime, so deltaTime is a fixed 1/60 s times timeScale
		/// (fixedDeltaTime inside fixed steps), while Unity measures the real frame time.
		/// </summary>
		public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : EngineLoop.FrameTime * timeScale; } }
		public static float unscaledDeltaTime { get { return EngineLoop.FrameTime; } }
		public static float smoothDeltaTime { get { return EngineLoop.FrameTime * timeScale; } }
		/// <summary>
		/// This defaults to one frame (1/60 s), so there is exactly one fixed step per frame at
		/// timeScale 1; Unity's default is 0.02 s.
		/// </summary>
		public static float fixedDeltaTime { get; set; } = EngineLoop.FrameTime;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
		public static int renderedFrameCount { get { return frameCount; } }
		internal static void Reset()
		{
			s_Time = s_Unscaled = 0; s_InFixed = false;
			fixedDeltaTime = EngineLoop.FrameTime; timeScale = 1f; frameCount = 0;
		}
	}

	public static class EngineLoop
	{
		public const float FrameTime = 1f / 60f;
		public static event Action onReset;

		static readonly List<Task> s_Requests = new List<Task>();
		static readonly List<KeyValuePair<Object, double>> s_PendingDestroy = new List<KeyValuePair<Object, double>>();
		static double s_FixedAccum;

		internal static void TrackRequest(Task t) { lock (s_Requests) s_Requests.Add(t); }

		internal static void ScheduleDestroy(Object obj, float t) { s_PendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + Math.Max(0f, t))); }

		static void Tick(string message, bool needStarted)
		{
			List<Component> all = Lifecycle.s_Ticking;
			int n = all.Count;
			for (int i = 0; i < n; i++)
			{
				Component c = all[i];
				if (c.m_Destroyed || (needStarted && !c.m_Started) || !c.IsEnabledForMessages || !c.m_GameObject.activeInHierarchy) continue;
				Messages.Send(c, message);
			}
		}

		internal static bool s_InStep;

		public static void Step()
		{
			s_InStep = true;
			try { StepFrame(); } finally { s_InStep = false; }
		}

		static void StepFrame()
		{
			Task[] pending;
			lock (s_Requests) { pending = s_Requests.ToArray(); s_Requests.Clear(); }
			if (pending.Length > 0) { try { Task.WaitAll(pending, TimeSpan.FromSeconds(30)); } catch (Exception) { } }

			// Start for new components (components started by others' Start join in)
			List<Component> all = Lifecycle.s_Ticking;
			for (int i = 0; i < all.Count; i++)
			{
				Component c = all[i];
				if (c.m_Started || c.m_Destroyed || !c.m_Awoken || !c.IsEnabledForMessages || !c.m_GameObject.activeInHierarchy) continue;
				c.m_Started = true;
				Messages.Send(c, "Start");
			}

			// Fixed steps
			s_FixedAccum += FrameTime * Time.timeScale;
			while (s_FixedAccum >= Time.fixedDeltaTime - 1e-7 && Time.fixedDeltaTime > 0f)
			{
				s_FixedAccum -= Time.fixedDeltaTime;
				Time.s_InFixed = true;
				Tick("FixedUpdate", true);
				try { Physics.SimulateStep(Time.fixedDeltaTime); } catch (Exception e) { Debug.LogException(e); }
				Time.s_InFixed = false;
				Coroutines.Run(Coroutine.Wait.Fixed);
			}

			Tick("Update", true);
			Coroutines.Run(Coroutine.Wait.Frame);
			Invokes.Run();
			Tick("LateUpdate", true);
			Tick("OnGUI", true);
			Coroutines.Run(Coroutine.Wait.EndOfFrame);
			SceneManagement.SceneManager.ProcessPendingLoad();

			// Pending destroys
			if (s_PendingDestroy.Count > 0)
			{
				var due = s_PendingDestroy.FindAll(p => p.Value <= Time.s_Time + 1e-6);
				s_PendingDestroy.RemoveAll(p => p.Value <= Time.s_Time + 1e-6);
				foreach (var p in due) Object.DestroyNow(p.Key);
			}
			Compact();

			Time.s_Time += FrameTime * Time.timeScale;
			Time.s_Unscaled += FrameTime;
			Time.frameCount++;
		}

		static void Compact()
		{
			Lifecycle.s_Ticking.RemoveAll(c => c.m_Destroyed);
			GameObject.s_Scene.RemoveAll(g => g.m_Destroyed);
			Coroutines.Compact();
		}

		public static void Run(float seconds)
		{
			int frames = (int)Math.Round(seconds / FrameTime);
			for (int i = 0; i < frames; i++) Step();
		}

		public static bool RunUntil(Func<bool> cond, float maxSeconds)
		{
			int frames = (int)Math.Round(maxSeconds / FrameTime);
			for (int i = 0; i < frames; i++)
			{
				if (cond()) return true;
				Step();
			}
			return cond();
		}

		public static void SendApplicationPause(bool paused)
		{
			foreach (Component c in new List<Component>(Object.AllSceneComponents()))
				if (c.m_Awoken) Messages.Send(c, "OnApplicationPause", paused);
		}

		public static void Reset()
		{
			// OnDestroy handlers may make new objects: repeat a few rounds
			for (int round = 0; round < 5 && GameObject.s_Scene.Exists(g => !g.m_Destroyed); round++)
			{
				foreach (GameObject go in GameObject.s_Scene.ToArray())
					if (!go.m_Destroyed && go.transform.m_Parent == null) Object.DestroyNow(go);
				foreach (GameObject go in GameObject.s_Scene.ToArray()) if (!go.m_Destroyed) Object.DestroyNow(go);
				Compact();
			}
			Compact();
			Coroutines.s_All.Clear();
			Invokes.Clear();
			lock (s_Requests) s_Requests.Clear();
			s_PendingDestroy.Clear();
			s_FixedAccum = 0;
			Time.Reset();
			SceneManagement.SceneManager.Reset();
			if (onReset != null) onReset();
		}
	}
}

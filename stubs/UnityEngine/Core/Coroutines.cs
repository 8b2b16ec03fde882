// Stand-in for UnityEngine coroutines, yield instructions and Invoke timers (see README).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	/// <summary>
	/// This class has only isDone; Unity's AsyncOperation also has progress, priority,
	/// allowSceneActivation and a completed event.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		internal volatile bool m_Done;
		internal void MarkDone() { m_Done = true; }
		public bool isDone { get { return IsDone(); } }
		internal virtual bool IsDone() { return m_Done; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, Fixed, EndOfFrame, Custom, Async, Child }
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal bool m_Done;
		internal Wait m_Wait;
		internal object m_On;
		internal double m_Until;
		internal int m_Frame;
		internal Coroutine m_Waiter;
		internal Coroutine() { }
	}

	internal static class Coroutines
	{
		internal static readonly List<Coroutine> s_All = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (owner.m_Destroyed || owner.m_GameObject == null || owner.m_GameObject.isAsset || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			s_All.Add(co);
			Advance(co);
			return co;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_All) if (!co.m_Done && co.m_Owner == (object)owner && match(co)) co.m_Done = true;
		}

		static void Finish(Coroutine co)
		{
			co.m_Done = true;
			Coroutine w = co.m_Waiter;
			if (w != null && !w.m_Done && w.m_Wait == Coroutine.Wait.Child && w.m_On == co) Advance(w);
		}

		static void Advance(Coroutine co)
		{
			while (true)
			{
				if (co.m_Done) return;
				bool more;
				try { more = co.m_Routine.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, co.m_Owner); Finish(co); return; }
				if (co.m_Done) return;
				if (!more) { Finish(co); return; }
				object y = co.m_Routine.Current;
				co.m_Frame = EngineLoop.s_InStep ? Time.frameCount : Time.frameCount - 1;
				co.m_On = y;
				if (y == null) co.m_Wait = Coroutine.Wait.Frame;
				else if (y is WaitForSeconds) { co.m_Wait = Coroutine.Wait.Seconds; co.m_Until = Time.s_Time + ((WaitForSeconds)y).m_Seconds; }
				else if (y is WaitForFixedUpdate) co.m_Wait = Coroutine.Wait.Fixed;
				else if (y is WaitForEndOfFrame) co.m_Wait = Coroutine.Wait.EndOfFrame;
				else if (y is CustomYieldInstruction) co.m_Wait = Coroutine.Wait.Custom;
				else if (y is AsyncOperation) co.m_Wait = Coroutine.Wait.Async;
				else if (y is Coroutine)
				{
					Coroutine child = (Coroutine)y;
					co.m_Wait = child.m_Done ? Coroutine.Wait.Frame : Coroutine.Wait.Child;
					child.m_Waiter = co;
				}
				else if (y is IEnumerator)
				{
					Coroutine child = new Coroutine { m_Owner = co.m_Owner, m_Routine = (IEnumerator)y };
					s_All.Add(child);
					Advance(child);
					if (child.m_Done) continue;
					co.m_Wait = Coroutine.Wait.Child;
					co.m_On = child;
					child.m_Waiter = co;
				}
				else co.m_Wait = Coroutine.Wait.Frame;
				return;
			}
		}

		static bool Ready(Coroutine co, Coroutine.Wait phase)
		{
			switch (co.m_Wait)
			{
				case Coroutine.Wait.Fixed: return phase == Coroutine.Wait.Fixed;
				case Coroutine.Wait.EndOfFrame: return phase == Coroutine.Wait.EndOfFrame;
			}
			if (phase != Coroutine.Wait.Frame || co.m_Frame >= Time.frameCount) return false;
			switch (co.m_Wait)
			{
				case Coroutine.Wait.Seconds: return Time.s_Time + 1e-6 >= co.m_Until;
				case Coroutine.Wait.Custom:
					try { return !((CustomYieldInstruction)co.m_On).keepWaiting; }
					catch (Exception e) { Debug.LogException(e, co.m_Owner); co.m_Done = true; return false; }
				case Coroutine.Wait.Async: return ((AsyncOperation)co.m_On).isDone;
				case Coroutine.Wait.Child: return ((Coroutine)co.m_On).m_Done;
				default: return true;
			}
		}

		// Resumes the coroutines waiting for this phase (Frame = after Update).
		internal static void Run(Coroutine.Wait phase)
		{
			int n = s_All.Count;
			for (int i = 0; i < n; i++)
			{
				Coroutine co = s_All[i];
				if (co.m_Done) continue;
				if (co.m_Owner.m_Destroyed) { co.m_Done = true; continue; }
				if (Ready(co, phase)) Advance(co);
			}
		}

		internal static void Compact() { s_All.RemoveAll(c => c.m_Done); }
	}

	internal static class Invokes
	{
		sealed class Entry { internal MonoBehaviour target; internal string name; internal double at; internal float repeat; internal bool dead; }
		static readonly List<Entry> s_All = new List<Entry>();

		internal static void Add(MonoBehaviour target, string name, float time, float repeat)
		{
			if (repeat == 0f) repeat = -1f;
			s_All.Add(new Entry { target = target, name = name, at = Time.s_Time + Math.Max(0f, time), repeat = repeat });
		}
		internal static void Cancel(MonoBehaviour target, string name)
		{
			foreach (Entry e in s_All) if (e.target == (object)target && (name == null || e.name == name)) e.dead = true;
		}
		internal static void Run()
		{
			int n = s_All.Count;
			for (int i = 0; i < n; i++)
			{
				Entry e = s_All[i];
				if (e.dead) continue;
				if (e.target.m_Destroyed) { e.dead = true; continue; }
				if (Time.s_Time + 1e-6 < e.at) continue;
				if (e.repeat > 0f) e.at += e.repeat; else e.dead = true;
				if (e.target.m_GameObject.activeInHierarchy || e.repeat <= 0f) Messages.InvokeByName(e.target, e.name, null, false);
			}
			s_All.RemoveAll(x => x.dead);
		}
		internal static void Clear() { s_All.Clear(); }
	}
}

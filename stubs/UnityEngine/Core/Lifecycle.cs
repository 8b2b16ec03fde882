// Stand-in for the engine's message dispatch and object life cycle (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Messages
	{
		internal sealed class Msg { internal MethodInfo m; internal Type p; }
		static readonly Dictionary<(Type, string), Msg[]> s_Cache = new Dictionary<(Type, string), Msg[]>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// The overloads (0 or 1 parameter) of the most derived class declaring the name.
		internal static Msg[] Find(Type type, string name)
		{
			Msg[] r;
			if (s_Cache.TryGetValue((type, name), out r)) return r;
			List<Msg> found = new List<Msg>();
			for (Type t = type; t != null && t != typeof(object) && found.Count == 0; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length <= 1) found.Add(new Msg { m = m, p = ps.Length == 1 ? ps[0].ParameterType : null });
				}
			r = found.ToArray();
			s_Cache[(type, name)] = r;
			return r;
		}

		static Msg Pick(Msg[] ms, object arg, bool hasArg)
		{
			Msg none = null, one = null;
			foreach (Msg m in ms)
			{
				if (m.p == null) { if (none == null) none = m; }
				else if (one == null && (arg == null ? !m.p.IsValueType : m.p.IsInstanceOfType(arg))) one = m;
			}
			if (!hasArg) return none ?? one;
			return one ?? none;
		}

		// Calls the method; exceptions are logged. Returns the method's result (or null).
		internal static object Call(Component c, Msg m, object arg)
		{
			try
			{
				return m.m.Invoke(c, m.p == null ? null : new[] { arg });
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, c); }
			catch (Exception e) { Debug.LogException(e, c); }
			return null;
		}

		internal static object InvokeByName(Component c, string name, object arg, bool hasArg)
		{
			Msg m = Pick(Find(c.GetType(), name), arg, hasArg);
			if (m == null) { Debug.LogError("Method " + name + " not found on " + c.GetType().Name); return null; }
			return Call(c, m, arg);
		}

		// Engine message: runs it if declared; a Start or other message returning IEnumerator becomes a coroutine.
		internal static bool Send(Component c, string name, object arg = null)
		{
			if (c.m_Destroyed) return false;
			Msg m = Pick(Find(c.GetType(), name), arg, arg != null);
			if (m == null) return false;
			object r = Call(c, m, arg);
			// Any message that returns an IEnumerator is started as a coroutine here, Update
			// included. Unity starts coroutines only from certain messages such as Start, and it
			// rejects Update as one.
			IEnumerator e = r as IEnumerator;
			MonoBehaviour mb = c as MonoBehaviour;
			if (e != null && mb != null) Coroutines.Start(mb, e, null);
			return true;
		}

		internal static bool SendToObject(GameObject go, string name, object arg)
		{
			bool got = false;
			foreach (Component c in go.m_Components.ToArray()) got |= Send(c, name, arg);
			return got;
		}
	}

	internal static class Lifecycle
	{
		static readonly string[] s_FrameMessages = { "Start", "Update", "LateUpdate", "FixedUpdate", "OnGUI" };
		static readonly Dictionary<Type, bool> s_Ticks = new Dictionary<Type, bool>();
		internal static readonly List<Component> s_Ticking = new List<Component>();

		internal static Component Create(Type type)
		{
			try { return (Component)Activator.CreateInstance(type, true); }
			catch (MissingMethodException) { return (Component)RuntimeHelpers.GetUninitializedObject(type); }
			catch (TargetInvocationException e) { throw e.InnerException ?? e; }
		}

		static void Register(Component c)
		{
			Type t = c.GetType();
			bool ticks;
			if (!s_Ticks.TryGetValue(t, out ticks))
			{
				ticks = false;
				foreach (string m in s_FrameMessages) ticks |= Messages.Find(t, m).Length > 0;
				s_Ticks[t] = ticks;
			}
			if (ticks) s_Ticking.Add(c);
		}

		// A component was just added to a (possibly asset) object.
		internal static void Added(Component c)
		{
			GameObject go = c.m_GameObject;
			if (go.isAsset) return;
			Register(c);
			if (go.activeInHierarchy) Wake(c);
		}

		static void Wake(Component c)
		{
			if (c.m_Destroyed) return;
			if (!c.m_Awoken)
			{
				c.m_Awoken = true;
				Messages.Send(c, "Awake");
			}
			if (!c.m_Destroyed && !c.m_EnableCalled && c.IsEnabledForMessages && c.m_GameObject.activeInHierarchy)
			{
				c.m_EnableCalled = true;
				Messages.Send(c, "OnEnable");
			}
		}

		// A scene object was put in the scene (Instantiate): register its components.
		internal static void RegisterTree(GameObject go)
		{
			go.isAsset = false;
			GameObject.s_Scene.Add(go);
			foreach (Component c in go.m_Components) Register(c);
			foreach (Transform t in go.transform.m_Children) RegisterTree(t.m_GameObject);
		}

		internal static void Activate(GameObject go)
		{
			if (go.m_Destroyed || !go.activeInHierarchy) return;
			foreach (Component c in go.m_Components.ToArray()) { if (go.m_Destroyed || !go.activeInHierarchy) return; Wake(c); }
			foreach (Transform t in go.transform.m_Children.ToArray()) if (t.m_GameObject.m_ActiveSelf) Activate(t.m_GameObject);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray()) Disable(c);
			foreach (Transform t in go.transform.m_Children.ToArray()) Deactivate(t.m_GameObject);
		}

		static void Disable(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) Coroutines.Stop(mb, co => true);
			if (!c.m_EnableCalled) return;
			c.m_EnableCalled = false;
			Messages.Send(c, "OnDisable");
		}

		internal static void EnabledChanged(Behaviour b)
		{
			GameObject go = b.m_GameObject;
			if (go == null || go.isAsset || b.m_Destroyed || !b.m_Awoken || !go.activeInHierarchy) return;
			if (b.m_Enabled && !b.m_EnableCalled) { b.m_EnableCalled = true; Messages.Send(b, "OnEnable"); }
			else if (!b.m_Enabled && b.m_EnableCalled) { b.m_EnableCalled = false; Messages.Send(b, "OnDisable"); }
		}

		internal static void DestroyComponent(Component c)
		{
			if (c.m_Destroyed) return;
			if (c.m_EnableCalled) { c.m_EnableCalled = false; Messages.Send(c, "OnDisable"); }
			if (c.m_Awoken) Messages.Send(c, "OnDestroy");
			Kill(c);
			if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
		}

		static void Kill(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) { Coroutines.Stop(mb, co => true); Invokes.Cancel(mb, null); }
			c.m_Destroyed = true;
		}

		internal static void DestroyGameObject(GameObject go)
		{
			if (go.m_Destroyed) return;
			if (!go.isAsset && go.activeInHierarchy) Deactivate(go);
			SendDestroy(go);
			Transform t = go.transform;
			if (t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
			MarkDestroyed(go);
		}

		static void SendDestroy(GameObject go)
		{
			if (go.m_Destroyed) return;
			foreach (Component c in go.m_Components.ToArray()) if (c.m_Awoken && !c.m_Destroyed) Messages.Send(c, "OnDestroy");
			foreach (Transform t in go.transform.m_Children.ToArray()) SendDestroy(t.m_GameObject);
		}

		static void MarkDestroyed(GameObject go)
		{
			go.m_Destroyed = true;
			foreach (Component c in go.m_Components) Kill(c);
			foreach (Transform t in go.transform.m_Children) MarkDestroyed(t.m_GameObject);
		}
	}
}

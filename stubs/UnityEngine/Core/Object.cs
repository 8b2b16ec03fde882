// Stand-in for UnityEngine.Object (see README).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId;
		internal int m_InstanceID = NewId();
		internal static int NewId() { return ++s_NextId; }
		internal bool m_Destroyed;
		string m_Name = "";

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value ?? ""; }

		public int GetInstanceID() { return m_InstanceID; }
		public override int GetHashCode() { return m_InstanceID; }
		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (other != null && o == null) return false;
			return Same(this, o);
		}
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.m_Destroyed; }
		static bool Same(Object a, Object b)
		{
			bool aa = Alive(a), ba = Alive(b);
			if (!aa && !ba) return true;
			if (!aa || !ba) return false;
			return ReferenceEquals(a, b);
		}
		public static bool operator ==(Object x, Object y) { return Same(x, y); }
		public static bool operator !=(Object x, Object y) { return !Same(x, y); }
		public static implicit operator bool(Object exists) { return Alive(exists); }

		// Destruction
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (!Alive(obj)) return;
			EngineLoop.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { DestroyNow(obj); }
		/// <summary>
		/// The body is empty. Unity marks the object so that it survives scene loads. Here a load
		/// only renames the active scene and unloads nothing anyway.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		internal static void DestroyNow(Object obj)
		{
			if (!Alive(obj)) return;
			GameObject go = obj as GameObject;
			if (go != null) { Lifecycle.DestroyGameObject(go); return; }
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
				Lifecycle.DestroyComponent(c);
				return;
			}
			obj.m_Destroyed = true;
		}

		// Instantiation
		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, false, default(Vector3), default(Quaternion)); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, false, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

		// Finding
		internal static IEnumerable<Component> AllSceneComponents()
		{
			List<GameObject> all = GameObject.s_Scene;
			for (int i = 0; i < all.Count; i++)
			{
				GameObject go = all[i];
				if (go.m_Destroyed) continue;
				List<Component> cs = go.m_Components;
				for (int j = 0; j < cs.Count; j++) if (!cs[j].m_Destroyed) yield return cs[j];
			}
		}
		static List<T> FindAll<T>(Type type) where T : Object
		{
			List<T> found = new List<T>();
			List<GameObject> all = GameObject.s_Scene;
			bool wantObject = typeof(GameObject).IsAssignableFrom(type);
			for (int i = 0; i < all.Count; i++)
			{
				GameObject go = all[i];
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				if (wantObject) { found.Add((T)(Object)go); continue; }
				List<Component> cs = go.m_Components;
				for (int j = 0; j < cs.Count; j++) if (!cs[j].m_Destroyed && type.IsInstanceOfType(cs[j])) found.Add((T)(Object)cs[j]);
			}
			return found;
		}
		public static Object[] FindObjectsOfType(Type type) { return FindAll<Object>(type).ToArray(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindAll<T>(typeof(T)).ToArray(); }
		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
	}
}

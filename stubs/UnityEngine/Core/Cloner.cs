// Stand-in for UnityEngine's Instantiate: a deep copy of a GameObject tree (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly s_Engine = typeof(Object).Assembly;

		internal static Object Instantiate(Object original, Transform parent, bool worldStays, bool hasPose, Vector3 position, Quaternion rotation)
		{
			if (ReferenceEquals(original, null) || !original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject;
			if (src == null && original is Component) src = ((Component)original).gameObject;
			if (src == null)
			{
				// For anything other than a GameObject or component, every instance field is
				// copied shallowly, private and non-serialized ones too, so referenced arrays,
				// lists and class instances end up shared with the original; Unity's clone follows
				// its serialization rules instead.
				Object copy = (Object)CloneRaw(original);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = Build(src, map);
			foreach (KeyValuePair<object, object> p in new List<KeyValuePair<object, object>>(map))
				if (p.Key is Component) CopyFields(p.Key, p.Value, map, 0);
			root.name = src.name + "(Clone)";

			Transform st = src.transform, rt = root.transform;
			rt.localPosition = st.localPosition; rt.localRotation = st.localRotation; rt.localScale = st.localScale;
			if (parent != null)
			{
				rt.AttachRaw(parent);
				if (worldStays && !hasPose) { rt.position = st.position; rt.rotation = st.rotation; }
			}
			else { rt.localPosition = st.position; rt.localRotation = st.rotation; }
			if (hasPose) { rt.position = position; rt.rotation = rotation; }

			Lifecycle.RegisterTree(root);
			if (parent != null && parent.gameObject.isAsset) MarkAsset(root);
			else if (root.activeInHierarchy) Lifecycle.Activate(root);
			return original is GameObject ? (Object)root : (Object)map[original];
		}

		static void MarkAsset(GameObject go)
		{
			GameObject.s_Scene.Remove(go);
			Lifecycle.s_Ticking.RemoveAll(c => c.m_GameObject == go);
			go.isAsset = true;
			foreach (Transform t in go.transform.m_Children) MarkAsset(t.m_GameObject);
		}

		// New objects and components (outside the scene until the copy is complete), children attached.
		static GameObject Build(GameObject src, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name, true);
			go.layer = src.layer; go.tag = src.tag; go.m_ActiveSelf = src.m_ActiveSelf;
			map[src] = go;
			foreach (Component c in src.m_Components)
			{
				if (c.m_Destroyed) continue;
				Component n;
				if (c is Transform)
				{
					n = go.transform;
					n.transform.localPosition = c.transform.localPosition;
					n.transform.localRotation = c.transform.localRotation;
					n.transform.localScale = c.transform.localScale;
				}
				else
				{
					n = Lifecycle.Create(c.GetType());
					n.m_GameObject = go;
					go.m_Components.Add(n);
					if (c is Behaviour) ((Behaviour)n).m_Enabled = ((Behaviour)c).m_Enabled;
				}
				map[c] = n;
			}
			foreach (Transform child in src.transform.m_Children)
				Build(child.gameObject, map).transform.AttachRaw(go.transform);
			return go;
		}

		static object CloneRaw(object o)
		{
			object copy = RuntimeHelpers.GetUninitializedObject(o.GetType());
			for (Type t = o.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Flags)) f.SetValue(copy, f.GetValue(o));
			Object uo = copy as Object;
			if (uo != null) { uo.m_InstanceID = Object.NewId(); uo.m_Destroyed = false; }
			return copy;
		}

		// The fields a copy carries: Unity's serialization rules for scripts; every field for the engine's own types.
		static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] r;
			if (s_Fields.TryGetValue(type, out r)) return r;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
				&& t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				bool engine = t.Assembly == s_Engine;
				foreach (FieldInfo f in t.GetFields(Flags))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
					if (!Copyable(f.FieldType, engine)) continue;
					list.Add(f);
				}
			}
			r = list.ToArray();
			s_Fields[type] = r;
			return r;
		}

		static bool Copyable(Type t, bool engine)
		{
			// Any struct counts as copyable here, [Serializable] or not, and nested lists or
			// arrays of copyable types also pass; Unity skips custom structs without
			// [Serializable] and does not serialize nested collections.
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsValueType) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Copyable(t.GetElementType(), engine);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0], engine);
			if (t.IsAbstract || t.IsInterface || IsSystem(t)) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == s_Engine;
		}

		static bool IsSystem(Type t) { return t.Namespace != null && t.Namespace.StartsWith("System"); }

		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in Fields(src.GetType()))
				f.SetValue(dst, Copy(f.GetValue(src), map, depth));
		}

		static object Copy(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			Object uo = v as Object;
			if (!ReferenceEquals(uo, null)) { object m; return map.TryGetValue(uo, out m) ? m : v; }
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (depth > 10) return null;
			Array a = v as Array;
			if (a != null)
			{
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v, dst = (IList)Activator.CreateInstance(t, src.Count);
				foreach (object e in src) dst.Add(Copy(e, map, depth + 1));
				return dst;
			}
			if (t.IsValueType)
			{
				if (t.Assembly == s_Engine || !t.IsDefined(typeof(SerializableAttribute), false) || IsSystem(t)) return v;
				object box = v;
				CopyFields(v, box, map, depth + 1);
				return box;
			}
			if (!Copyable(t, false)) return v;
			object n;
			try { n = Activator.CreateInstance(t, true); } catch (MissingMethodException) { n = RuntimeHelpers.GetUninitializedObject(t); }
			CopyFields(v, n, map, depth + 1);
			return n;
		}
	}
}

// Stand-in for NGUI's EventDelegate (see README).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Either a callback or a target's method named by string, called through reflection with its parameters.
[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[Serializable]
	public class Parameter
	{
		public UnityEngine.Object obj;
		public string field;
		object mValue;
		bool mValueSet;

		public object value
		{
			get
			{
				if (mValueSet) return mValue;
				if (obj != null && !string.IsNullOrEmpty(this.field))
				{
					const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
					FieldInfo fi = obj.GetType().GetField(this.field, f);
					if (fi != null) return fi.GetValue(obj);
					PropertyInfo pi = obj.GetType().GetProperty(this.field, f);
					if (pi != null) return pi.GetValue(obj);
				}
				return obj;
			}
			set { mValue = value; mValueSet = true; }
		}
	}

	public MonoBehaviour target;
	public string methodName;
	Callback mCallback;
	Parameter[] mParameters;
	MethodInfo mMethod;

	public EventDelegate() { }
	public EventDelegate(Callback call) { mCallback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

	// One entry per parameter of the target's method, to be filled in by the caller.
	public Parameter[] parameters
	{
		get
		{
			if (mParameters == null)
			{
				MethodInfo m = Method;
				ParameterInfo[] ps = m != null ? m.GetParameters() : new ParameterInfo[0];
				mParameters = new Parameter[ps.Length];
				for (int i = 0; i < ps.Length; ++i) mParameters[i] = new Parameter();
			}
			return mParameters;
		}
		set { mParameters = value; }
	}

	MethodInfo Method
	{
		get
		{
			if (mMethod == null && target != null && !string.IsNullOrEmpty(methodName))
			{
				int count = mParameters != null ? mParameters.Length : -1;
				for (Type t = target.GetType(); t != null && mMethod == null; t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == methodName && (count < 0 || m.GetParameters().Length == count)) { mMethod = m; break; }
			}
			return mMethod;
		}
	}

	public bool Execute()
	{
		if (mCallback != null) { mCallback(); return true; }
		if (target == null) return false;
		MethodInfo m = Method;
		if (m == null) { Debug.LogError("Could not find method '" + methodName + "' on " + target.GetType()); return false; }
		ParameterInfo[] ps = m.GetParameters();
		Parameter[] given = parameters;
		object[] args = new object[ps.Length];
		for (int i = 0; i < ps.Length; ++i)
		{
			object v = i < given.Length ? given[i].value : null;
			Type pt = ps[i].ParameterType;
			if (v == null) args[i] = pt.IsValueType ? Activator.CreateInstance(pt) : null;
			else if (!pt.IsInstanceOfType(v) && v is IConvertible) args[i] = Convert.ChangeType(v, pt);
			else args[i] = v;
		}
		m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
		return true;
	}

	public override bool Equals(object obj)
	{
		EventDelegate d = obj as EventDelegate;
		if (d == null) return false;
		if (mCallback != null || d.mCallback != null) return Equals(mCallback, d.mCallback);
		return target == d.target && methodName == d.methodName;
	}

	// Runs every delegate in the list; an exception in one is logged and the rest still run.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		// The loop runs over a copy, so delegates added to or removed from the list during the run
		// do not change it. This stub has no one-shot delegates, unlike NGUI, whose list execution
		// walks the live list and removes one-shot delegates after they run.
		foreach (EventDelegate d in list.ToArray())
		{
			if (d == null) continue;
			try { d.Execute(); }
			catch (Exception e) { Debug.LogException(e); }
		}
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		EventDelegate d = new EventDelegate(callback);
		list.Clear();
		list.Add(d);
		return d;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		if (list != null && ev != null && !list.Contains(ev)) list.Add(ev);
	}
}

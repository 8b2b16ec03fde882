// Stand-in for NGUI's NGUITools helpers (see README).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class NGUITools
{
	public static bool GetActive(GameObject go) { return go && go.activeInHierarchy; }
	public static bool GetActive(Behaviour mb) { return mb && mb.enabled && mb.gameObject.activeInHierarchy; }

	public static void SetActive(GameObject go) { SetActive(go, true); }
	public static void SetActive(Component c, bool state) { if (c) SetActive(c.gameObject, state); }

	// Activating an object whose children are all inactive activates those children too.
	public static void SetActive(GameObject go, bool state)
	{
		if (!go) return;
		if (state) Activate(go.transform);
		else go.SetActive(false);
	}

	static void Activate(Transform t)
	{
		t.gameObject.SetActive(true);
		for (int i = 0; i < t.childCount; ++i)
			if (t.GetChild(i).gameObject.activeSelf) return;
		for (int i = 0; i < t.childCount; ++i) Activate(t.GetChild(i));
	}

	public static T FindInParents<T>(GameObject go) where T : Component { return go ? FindInParents<T>(go.transform) : null; }

	public static T FindInParents<T>(Transform t) where T : Component
	{
		for (; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		go.name = prefab.name;
		if (parent != null)
		{
			Transform t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// Widgets are not drawn, so there is no panel to tell about a new parent.
	public static void MarkParentAsChanged(GameObject go) { }

	// Renumbers the depths under go from 0 upwards in their order, keeping equal depths equal.
	public static void NormalizeWidgetDepths(GameObject go)
	{
		if (!go) return;
		List<UIWidget> list = go.GetComponentsInChildren<UIWidget>(true).OrderBy(w => w.depth).ToList();
		int start = 0, last = list.Count > 0 ? list[0].depth : 0;
		foreach (UIWidget w in list)
		{
			if (w.depth != last) { last = w.depth; ++start; }
			w.depth = start;
		}
	}

	// Unparents a GameObject at once so lists of children no longer hold it, then destroys it.
	public static void Destroy(Object obj)
	{
		if (!obj) return;
		GameObject go = obj as GameObject;
		if (go) go.transform.parent = null;
		Object.Destroy(obj);
	}

	internal static Vector2 PivotOffset(UIWidget.Pivot pivot)
	{
		int i = (int)pivot;
		return new Vector2((i % 3) * 0.5f, 1f - (i / 3) * 0.5f);
	}
}

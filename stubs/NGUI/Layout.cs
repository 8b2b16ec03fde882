// Stand-in for NGUI's UIGrid and UITable (see README).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public delegate void OnReposition();
	public enum Arrangement { Horizontal, Vertical }
	public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool animateSmoothly;
	public bool hideInactive = true;
	public bool repositionNow;
	public OnReposition onReposition;
	public Comparison<Transform> onCustomSort;

	void Start()
	{
		bool smooth = animateSmoothly;
		animateSmoothly = false;
		Reposition();
		animateSmoothly = smooth;
	}

	void Update() { if (repositionNow) Reposition(); }

	// The children in layout order; inactive ones are left out when hideInactive is set.
	public List<Transform> GetChildList() { return Children(transform, hideInactive, sorting, onCustomSort); }

	internal static List<Transform> Children(Transform t, bool hideInactive, Sorting sorting, Comparison<Transform> custom)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform c = t.GetChild(i);
			if (!hideInactive || c.gameObject.activeSelf) list.Add(c);
		}
		// Names are compared ordinally here; NGUI's alphabetic sort uses string.Compare, which is
		// culture-aware.
		if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		else if (sorting == Sorting.Horizontal) list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		else if (sorting == Sorting.Vertical) list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
		else if (sorting == Sorting.Custom && custom != null) list.Sort(custom);
		return list;
	}

	// Places the children in cells left to right and top to bottom (Horizontal), wrapping after maxPerLine.
	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int line = maxPerLine > 0 ? maxPerLine : int.MaxValue;
		Vector3[] pos = new Vector3[list.Count];
		float maxX = 0f, maxY = 0f;
		for (int i = 0; i < list.Count; ++i)
		{
			int a = i % line, b = i / line;
			int col = arrangement == Arrangement.Horizontal ? a : b;
			int row = arrangement == Arrangement.Horizontal ? b : a;
			pos[i] = new Vector3(col * cellWidth, -row * cellHeight, list[i].localPosition.z);
			maxX = Mathf.Max(maxX, col * cellWidth);
			maxY = Mathf.Max(maxY, row * cellHeight);
		}
		Vector2 po = NGUITools.PivotOffset(pivot);
		Vector3 shift = new Vector3(-Mathf.Lerp(0f, maxX, po.x), Mathf.Lerp(maxY, 0f, po.y), 0f);
		for (int i = 0; i < list.Count; ++i)
		{
			if (animateSmoothly) SpringPosition.Begin(list[i].gameObject, pos[i] + shift, 15f);
			else list[i].localPosition = pos[i] + shift;
		}
		if (onReposition != null) onReposition();
	}
}

// Rows of columns sized by each child's widget, with padding around every cell.
public class UITable : MonoBehaviour
{
	public int columns;
	public UIGrid.Sorting sorting = UIGrid.Sorting.None;
	public Vector2 padding = Vector2.zero;
	public bool hideInactive = true;
	public bool repositionNow;
	public UIGrid.OnReposition onReposition;
	public Comparison<Transform> onCustomSort;

	void Start() { Reposition(); }
	void Update() { if (repositionNow) Reposition(); }

	public List<Transform> GetChildList() { return UIGrid.Children(transform, hideInactive, sorting, onCustomSort); }

	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int cols = columns > 0 ? columns : Math.Max(1, list.Count);
		int rows = (list.Count + cols - 1) / cols;
		float[] colW = new float[cols], rowH = new float[rows];
		for (int i = 0; i < list.Count; ++i)
		{
			// Each cell is sized only by a UIWidget on the child itself, and a child without one
			// adds nothing to its column's width or its row's height; NGUI measures the bounds of
			// all widgets under each child.
			UIWidget w = list[i].GetComponent<UIWidget>();
			if (w == null) continue;
			colW[i % cols] = Mathf.Max(colW[i % cols], w.width);
			rowH[i / cols] = Mathf.Max(rowH[i / cols], w.height);
		}
		float y = 0f;
		for (int r = 0, i = 0; r < rows; ++r)
		{
			float x = 0f;
			for (int c = 0; c < cols && i < list.Count; ++c, ++i)
			{
				list[i].localPosition = new Vector3(x + padding.x, y - padding.y, list[i].localPosition.z);
				x += colW[c] + padding.x * 2f;
			}
			y -= rowH[r] + padding.y * 2f;
		}
		if (onReposition != null) onReposition();
	}
}

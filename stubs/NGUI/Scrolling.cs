// Stand-in for NGUI's UIScrollView, UIDragScrollView, UICenterOnChild and SpringPosition (see README).
using UnityEngine;

// The view scrolls by moving its own transform; its place at start is the centre of what is shown.
public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();
	public enum Movement { Horizontal, Vertical, Unrestricted }

	public Movement movement = Movement.Horizontal;
	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	UICenterOnChild mCenter;
	Vector3 mStart;
	bool mStartSet, mPressed, mDragStarted;

	public UICenterOnChild centerOnChild
	{
		get { return mCenter ? mCenter : GetComponentInChildren<UICenterOnChild>(); }
		set { mCenter = value; }
	}

	void Awake() { StartPosition(); }

	Vector3 StartPosition()
	{
		if (!mStartSet) { mStart = transform.localPosition; mStartSet = true; }
		return mStart;
	}

	// World point shown at the centre of the view.
	internal Vector3 worldCenter
	{
		get { Transform p = transform.parent; return p ? p.TransformPoint(StartPosition()) : StartPosition(); }
	}

	public void ResetPosition() { transform.localPosition = StartPosition(); }

	// Moves the content by a world offset along the allowed axes.
	internal void MoveBy(Vector3 worldOffset)
	{
		Transform t = transform;
		Vector3 local = t.parent ? t.parent.InverseTransformPoint(t.position + worldOffset) : t.position + worldOffset;
		MoveLocal(local - t.localPosition);
	}

	void MoveLocal(Vector3 d)
	{
		if (movement == Movement.Horizontal) d.y = 0f;
		else if (movement == Movement.Vertical) d.x = 0f;
		d.z = 0f;
		transform.localPosition += d;
	}

	public void Press(bool pressed)
	{
		mPressed = pressed;
		if (pressed || !mDragStarted) return;
		mDragStarted = false;
		if (onDragFinished != null) onDragFinished();
		UICenterOnChild center = centerOnChild;
		if (center && center.enabled) center.Recenter();
	}

	public void Drag(Vector2 delta)
	{
		if (!mPressed) return;
		if (!mDragStarted)
		{
			mDragStarted = true;
			if (onDragStarted != null) onDragStarted();
		}
		MoveLocal(delta);
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	UIScrollView View { get { return scrollView ? scrollView : scrollView = NGUITools.FindInParents<UIScrollView>(transform); } }

	void OnPress(bool pressed) { if (View && enabled) scrollView.Press(pressed); }
	void OnDrag(Vector2 delta) { if (View && enabled) scrollView.Drag(delta); }
}

// Centres the scroll view on one child; with maxPerPage set only the first child of each page is a stop.
public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public OnCenterCallback onCenter;
	public int maxPerPage;
	public int rowCount = 1;
	GameObject mCentered;
	bool mStarted;

	public GameObject centeredObject { get { return mCentered; } }

	void Start() { mStarted = true; Recenter(); }
	void OnEnable() { if (mStarted) Recenter(); }

	// Centres on the stop nearest the view's centre.
	public void Recenter()
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(transform);
		Vector3 center = sv ? sv.worldCenter : transform.position;
		Transform best = null;
		float min = float.MaxValue;
		int index = 0;
		foreach (Transform c in UIGrid.Children(transform, true, UIGrid.Sorting.None, null))
		{
			if (maxPerPage > 0 && index++ % maxPerPage != 0) continue;
			float d = (c.position - center).sqrMagnitude;
			if (d < min) { min = d; best = c; }
		}
		if (best != null) CenterOn(best);
	}

	public void CenterOn(Transform target)
	{
		if (target == null) return;
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(transform);
		if (sv) sv.MoveBy(sv.worldCenter - target.position);
		mCentered = target.gameObject;
		if (onCenter != null) onCenter(mCentered);
	}
}

// Moves its object toward target a little more every frame, then raises onFinished.
public class SpringPosition : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public bool worldSpace;
	public OnFinished onFinished;

	void Update()
	{
		Vector3 pos = worldSpace ? transform.position : transform.localPosition;
		pos = Vector3.Lerp(pos, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
		bool done = (pos - target).sqrMagnitude < 0.0001f;
		if (done) pos = target;
		if (worldSpace) transform.position = pos; else transform.localPosition = pos;
		if (!done) return;
		enabled = false;
		if (onFinished != null) onFinished();
	}

	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}

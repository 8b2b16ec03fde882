// Stand-in for NGUI's UICamera event system (see README).
using UnityEngine;

// Events reach objects only through Notify; Click and Drag are the stand-in's own way for the start
// and the tests to act as a player would, raising NGUI's messages in NGUI's order.
public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos, delta, totalDelta;
		public GameObject current, pressed, dragged;
		public bool dragStarted;
	}

	public static MouseOrTouch currentTouch;
	public static GameObject hoveredObject;
	public static Vector3 lastWorldPosition;

	static UICamera() { EngineLoop.onReset += () => { currentTouch = null; hoveredObject = null; lastWorldPosition = Vector3.zero; }; }

	public Camera cachedCamera { get { return GetComponent<Camera>(); } }

	// The camera of the first enabled UICamera.
	public static Camera currentCamera
	{
		get
		{
			UICamera ui = FindObjectOfType<UICamera>();
			return ui && ui.enabled ? ui.cachedCamera : null;
		}
	}

	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (NGUITools.GetActive(go)) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	static MouseOrTouch Touch(GameObject go)
	{
		Camera cam = currentCamera;
		lastWorldPosition = go.transform.position;
		hoveredObject = go;
		currentTouch = new MouseOrTouch { current = go, pressed = go };
		if (cam) currentTouch.pos = cam.WorldToScreenPoint(lastWorldPosition);
		return currentTouch;
	}

	// An object with a collider gets events only while the collider is enabled, as a raycast would.
	static bool CanReceive(GameObject go)
	{
		if (!NGUITools.GetActive(go)) return false;
		Collider c = go.GetComponent<Collider>();
		return c == null || c.enabled;
	}

	// Press, release and click on go; false when go cannot be hit.
	public static bool Click(GameObject go)
	{
		if (!CanReceive(go)) return false;
		Touch(go);
		Notify(go, "OnPress", true);
		Notify(go, "OnPress", false);
		Notify(go, "OnClick", null);
		return true;
	}

	// Presses item, drags it onto surface (null: nowhere) in steps over the given frames and releases it there.
	public static bool Drag(GameObject item, GameObject surface, int frames = 1)
	{
		if (!CanReceive(item)) return false;
		MouseOrTouch t = Touch(item);
		Vector3 from = item.transform.position;
		Vector3 to = surface ? surface.transform.position : from;
		Notify(item, "OnPress", true);
		t.dragged = item;
		t.dragStarted = true;
		t.delta = t.totalDelta = LocalDelta(item.transform, to);
		Notify(item, "OnDragStart", null);
		GameObject dragged = t.dragged;
		for (int i = 1; i <= frames; i++)
		{
			if (i > 1) EngineLoop.Step();
			Vector3 at = Vector3.Lerp(from, to, (float)i / frames);
			t.delta = LocalDelta(dragged.transform, at);
			t.totalDelta += t.delta;
			lastWorldPosition = at;
			Notify(dragged, "OnDrag", t.delta);
		}
		hoveredObject = t.current = surface;
		Notify(dragged, "OnDragEnd", null);
		Notify(item, "OnPress", false);
		if (surface) Notify(surface, "OnDrop", dragged);
		return true;
	}

	// Movement that brings t to world point to, in t's parent space.
	static Vector2 LocalDelta(Transform t, Vector3 to)
	{
		Transform p = t.parent;
		return p ? (Vector2)(p.InverseTransformPoint(to) - t.localPosition) : (Vector2)(to - t.position);
	}
}

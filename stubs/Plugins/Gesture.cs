// Stand-in for the touch plug-in's Gesture release events; the start and tests raise them (see README).
using System;
using UnityEngine;

public static class Gesture
{
	public static event Action<Vector2> onTouchUpE;
	public static event Action<Vector2> onMouse1UpE;

	// A finger lifted at a screen position.
	public static void RaiseTouchUp(Vector2 pos) { if (onTouchUpE != null) onTouchUpE(pos); }
}

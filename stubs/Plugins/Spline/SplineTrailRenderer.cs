// Stand-in for the spline trail plug-in's SplineTrailRenderer (compiled into the game assembly; see README).
using System.Collections.Generic;
using UnityEngine;

// Draws the last maxLength of its spline; here the drawn part is kept as points, nothing is rendered.
public class SplineTrailRenderer : MonoBehaviour
{
	public CatmullRomSpline spline = new CatmullRomSpline();
	public float maxLength = 500f;

	// The trail as last drawn, from its far end to the spline's end.
	internal List<Vector3> drawnPoints = new List<Vector3>();

	public void Clear() { drawnPoints.Clear(); }

	void LateUpdate()
	{
		drawnPoints.Clear();
		float length = spline.Length();
		if (length <= 0f || maxLength <= 0f) return;
		for (float d = Mathf.Max(0f, length - maxLength); d < length; d += 0.5f)
			drawnPoints.Add(spline.FindPositionFromDistance(d));
		drawnPoints.Add(spline.FindPositionFromDistance(length));
	}
}

// Stand-in for the spline trail plug-in's CatmullRomSpline (compiled into the game assembly, beside Knot; see README).
using System;
using System.Collections.Generic;
using UnityEngine;

// A uniform Catmull-Rom curve through knots[1] .. knots[Count-2]; the first and last knots only
// shape its ends, so at least four knots are needed for any length.
[Serializable]
public class CatmullRomSpline
{
	// A sample on the segment that starts at its knot (index j at t = j / 10).
	[Serializable]
	public struct SubKnot
	{
		public float distanceFromStart;
		public Vector3 position;
		public Vector3 tangent;
	}

	const int Samples = 11;
	const int Steps = 8;

	public List<Knot> knots = new List<Knot>();

	public void Clear() { knots.Clear(); }

	int SegmentCount { get { return Mathf.Max(0, knots.Count - 3); } }

	public void Parametrize()
	{
		foreach (Knot k in knots) k.Invalidate();
		if (SegmentCount == 0) return;
		float dist = 0f;
		for (int s = 1; s <= SegmentCount; s++)
		{
			Knot k = knots[s];
			if (k.subKnots == null || k.subKnots.Length != Samples) k.subKnots = new SubKnot[Samples];
			k.distanceFromStart = dist;
			Vector3 prev = Position(s, 0f);
			for (int j = 0; j < Samples; j++)
			{
				float t = j / (float)(Samples - 1);
				if (j > 0)
				{
					// Arc length by short chords between the samples.
					for (int st = 1; st <= Steps; st++)
					{
						Vector3 p = Position(s, (j - 1 + st / (float)Steps) / (Samples - 1));
						dist += Vector3.Distance(prev, p);
						prev = p;
					}
				}
				k.subKnots[j] = new SubKnot { distanceFromStart = dist, position = Position(s, t), tangent = Tangent(s, t) };
			}
		}
		knots[SegmentCount + 1].distanceFromStart = dist;
	}

	public float Length()
	{
		if (SegmentCount == 0) return 0f;
		float d = knots[SegmentCount + 1].distanceFromStart;
		return d < 0f ? 0f : d;
	}

	public Vector3 FindPositionFromDistance(float distance)
	{
		int s; float t;
		return Locate(distance, out s, out t) ? Position(s, t) : Vector3.zero;
	}

	public Vector3 FindTangentFromDistance(float distance)
	{
		int s; float t;
		return Locate(distance, out s, out t) ? Tangent(s, t) : Vector3.zero;
	}

	// Finds the segment (by its first knot) and curve parameter at a distance along the curve.
	bool Locate(float distance, out int seg, out float t)
	{
		seg = 0; t = 0f;
		if (SegmentCount == 0 || knots[1].distanceFromStart < 0f) return false;
		distance = Mathf.Clamp(distance, 0f, Length());
		seg = SegmentCount;
		for (int s = 1; s <= SegmentCount; s++)
		{
			if (distance <= knots[s + 1].distanceFromStart && knots[s + 1].distanceFromStart > knots[s].distanceFromStart) { seg = s; break; }
		}
		SubKnot[] sub = knots[seg].subKnots;
		for (int j = 1; j < Samples; j++)
		{
			if (distance <= sub[j].distanceFromStart || j == Samples - 1)
			{
				float a = sub[j - 1].distanceFromStart, b = sub[j].distanceFromStart;
				float f = b > a ? Mathf.Clamp01((distance - a) / (b - a)) : 0f;
				t = (j - 1 + f) / (Samples - 1);
				return true;
			}
		}
		return true;
	}

	Vector3 Position(int s, float t)
	{
		Vector3 p0 = knots[s - 1].position, p1 = knots[s].position, p2 = knots[s + 1].position, p3 = knots[s + 2].position;
		float t2 = t * t, t3 = t2 * t;
		return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}

	Vector3 Tangent(int s, float t)
	{
		Vector3 p0 = knots[s - 1].position, p1 = knots[s].position, p2 = knots[s + 1].position, p3 = knots[s + 2].position;
		Vector3 d = 0.5f * ((p2 - p0) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (2f * t) + (3f * p1 - p0 - 3f * p2 + p3) * (3f * t * t));
		return d.normalized;
	}
}

/*
 * Spline control point; a distanceFromStart of -1 marks a distance not yet computed, which
 * Invalidate restores.
 */
using UnityEngine;
using System;

[Serializable]
public class Knot {
  public Vector3 		position;
	public float			distanceFromStart = -1;
		
  public CatmullRomSpline.SubKnot[] subKnots = new CatmullRomSpline.SubKnot[11];
  
  public Knot (Vector3 position) {
    this.position = position;
  }
	
	public void Invalidate()
	{
		distanceFromStart = -1;
	}
}

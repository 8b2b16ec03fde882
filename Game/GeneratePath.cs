using System.Collections.Generic;
using UnityEngine;

public class GeneratePath : MonoBehaviour {

	public List<Transform> pointList;
	
	void Update () {
		// Runs once per press; holding the key does not repeat it.
		if (Input.GetKeyDown(KeyCode.A))
			PathPoints();
	}
	
	private void PathPoints () {
		SplineTrailRenderer spline = GetComponent<SplineTrailRenderer>();
		
		if (pointList.Count > 0) {
			// Knots are appended to any already present.
			foreach (Transform tempTransform in pointList) {
				spline.spline.knots.Add(new Knot(tempTransform.position));
			}
		}
		spline.spline.Parametrize();
	}
}

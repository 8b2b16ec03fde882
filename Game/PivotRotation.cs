/*
 * Spins the object about rotationAxis at rotationSpeed degrees per second.
 */
using UnityEngine;

public class PivotRotation : MonoBehaviour {
	
	public Vector3 rotationAxis = Vector3.up;
	public float rotationSpeed = 1;
	
	void Update () {
		transform.Rotate( rotationAxis * rotationSpeed * Time.deltaTime );
	}
}

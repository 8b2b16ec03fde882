/*
 * Moves the character along a trail spline at constant speed, shortening the trail behind it and
 * turning it to face along the spline's tangent.
 */
using UnityEngine;

public class Player : MonoBehaviour {

  public float speed;
  public SplineTrailRenderer trailReference;
  public Animation anim;

  private float distance;
  private Vector3 lastPosition;

  void Start () {
    lastPosition = transform.position;
  }
	
  void Update () {
    float trailLength = trailReference.spline.Length();

    // Distance stops 0.1 short of the trail's end, so a trail of length 5 caps the distance at
    // 4.9.
    distance = Mathf.Clamp(distance+speed*Time.deltaTime, 0, trailLength - 0.1f);

    // Fade trail as the player runs
    trailReference.maxLength = Mathf.Max(trailLength-distance, 0);

    // Update character, rotation and position
    Vector3 tangent = trailReference.spline.FindTangentFromDistance (distance);
    Vector3 position = trailReference.spline.FindPositionFromDistance (distance);

    if(tangent != Vector3.zero) {
      if(anim != null) {
        // A position unchanged since the last frame means the player is stopped, so Idle plays.
        if(lastPosition == position) {
          anim.CrossFade("Idle");
        }
        else {
          anim.CrossFade("Walk");
        }
      }

      transform.forward = tangent;
      transform.position = lastPosition = position;
    }
  }
}

using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Moves its parent from startHeight down to the ground over fallTime seconds, then destroys
/// itself.
/// </summary>
public class Parachute : NGNetworkBehaviour
{
	public float 	startHeight = 260.0f;		// how high do we spawn it
	public float 	fallTime 	= 2.0f;			// how long does it take to arrive
	
	public float 	yawSpeed 	= 5.0f;			// parachute spin, yaw axis
	public float 	pitchSpeed	= 0.5f;			// parachute spin, pitch axis
	public float 	rollSpeed 	= 0.5f;			// parachute spin, roll axis
	
	public float 	pitchAmount = 5.0f;			// pitch amount, used to rock it backwards and forwards
	public float 	rollAmount 	= 5.0f;			// roll amount, used to rock it backwards and forwards
	
	internal Character parent;
	
	float 			_currentYaw 		= 0;	// for internal use, keeps track of rotation
	float 			_currentPitch 		= 0;	// for internal use, keeps track of rotation
	float 			_currentRoll 		= 0;	// for internal use, keeps track of rotation

	Vector3 		endPos;						// spawn position
	Vector3 		startPos;					// drop position
	
	float 			step; 						// the step

	/// <summary>
	/// Progress per second, for example fallTime 2 makes step grow by 0.5 each second, landing
	/// after 2 s.
	/// </summary>
	private float 	fallSpeed 	{ get { return 1.0f / fallTime; } } // local prop for fall speed
	
	void Start()
	{
		// on creation calculate our start and end values from the parent object.
		if (parent) {
			endPos 	  			= parent.cachedTransform.position;
			// The landing point keeps the parent's x and z at ground height. The start is raised
			// to startHeight and shifted horizontally at random.
			endPos.y  			= 0.0f;

			startPos   			= parent.cachedTransform.position;
			startPos.y 			= startHeight;
			startPos.x 		   += ToolKit.GaussianRandom (0, 100);
			startPos.z 		   += ToolKit.GaussianRandom (0, 100);

			step 	   			= 0.0f;
			UpdateParent (startPos);
		}
	}
	
	void Update()
	{
		// rotate the parachute about the axis's using it
		_currentYaw 	+= Time.deltaTime * yawSpeed;
		if (_currentYaw > 360.0f) _currentYaw -= 360;

		_currentPitch 	= Mathf.Sin (Time.time * pitchSpeed) * pitchAmount;
		_currentRoll 	= Mathf.Cos (Time.time * rollSpeed) * rollAmount;
		cachedTransform.rotation = Quaternion.Euler (_currentPitch, _currentYaw, _currentRoll);

		// move the parachute down
		step 	   	+= Time.deltaTime * fallSpeed;
		// SmoothStep eases the descent at both ends and clamps step, so an overshoot never passes
		// endPos.
		Vector3 pos = Vector3.Lerp(startPos, endPos, Mathf.SmoothStep(0.0f, 1.0f, step));		

		// Past the end the position is pinned to the ground. UpdateParent below still runs this
		// frame, so the parent lands before the parachute is gone.
		if (step > 1) {
			pos.y = 0;
			Destroy(gameObject);
		}

		UpdateParent (pos);
	}

	void UpdateParent(Vector3 pos)
	{
		// Only the owner moves the parent, and Warp keeps the nav agent's position matched to the
		// teleport.
		if (parent && parent.hasAuthority) {
			parent.cachedTransform.position = pos;

			if (parent.navAgent)
				parent.navAgent.Warp (pos);
		}
	}
	
}

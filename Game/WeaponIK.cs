/*
 * Drives the animator's inverse kinematics from the assigned weapon. The head looks at the target,
 * the left hand follows its grip point, and the right hand matches its rotation. Turning ikActive
 * off zeroes the hand and look-at weights.
 */
using UnityEngine;

public class WeaponIK : MonoBehaviour
{
	protected Animator animator;

	public Weapon weapon;

	public bool ikActive = false;

	// Use this for initialization
	void Start()
	{
		animator = GetComponent<Animator>();
	}

	//a callback for calculating IK
	void OnAnimatorIK()
	{
		// With no weapon there is nothing to follow, so the weights are left as they are.
		if (!weapon)
			return;

		if (animator)
		{
			// While active...
			if (ikActive)
			{
				// Look towards the target
				if (weapon.target)
				{
					animator.SetLookAtWeight(1.0f);
					// The look point is raised 1.5 units above the target's origin.
					animator.SetLookAtPosition(weapon.target.position + Vector3.up * 1.5f);
				}

				if (weapon.leftHandPoint != null)
				{
					animator.SetIKPositionWeight(AvatarIKGoal.LeftHand,1);
					animator.SetIKRotationWeight(AvatarIKGoal.LeftHand,1);
					animator.SetIKPosition(AvatarIKGoal.LeftHand, weapon.leftHandPoint.position);
					animator.SetIKRotation(AvatarIKGoal.LeftHand, weapon.leftHandPoint.rotation);
				}

				if (weapon.rightHandPoint != null)
				{
					// Only rotation is set for the right hand; its position weight is left
					// unchanged.
					animator.SetIKRotationWeight(AvatarIKGoal.RightHand,1);
					animator.SetIKRotation(AvatarIKGoal.RightHand, weapon.rightHandPoint.rotation);
				}
			}

			// While inactive...
			else
			{
				// Lose positional and rotational weight
				animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0f);
				animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0f);
				animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0f);
				animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0f);

				// Lose Look At weight
				animator.SetLookAtWeight(0f);
			}
		}
	}
}

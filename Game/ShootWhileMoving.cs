/*
 * Each frame, lets the squad's shoot AI rotate toward its target only while this character's nav
 * agent is stopped. On the client with authority, it also decides whether the target stays locked
 * while moving.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ShootWhileMoving : NGNetworkBehaviour
{
	public Character 	character;
	public SquadShootAI shootAI;

	void Start()
	{
		if (character && character.squad)
			shootAI = character.squad.shootAI;
	}

	void Update()
	{
		if (!character || !character.isAlive) return;
		if (!shootAI) return;

		if (character.navAgent && character.navAgent.velocity.magnitude > 0)
			shootAI.rotateTowardsTarget = false;
		else
			shootAI.rotateTowardsTarget = true;
		
		if (hasAuthority)
			UpdateTargetLock ();
	}

	private void UpdateTargetLock()
	{
		if (shootAI.hasVisibleTarget && character._weapon && character.navAgent && character.navAgent.velocity.magnitude > 0)
		{
			Vector3 dir = character._weapon.cachedTransform.InverseTransformPoint(shootAI.closestVisibleTarget.transform.position);
			dir.y = 0;

			// The angle is measured on the horizontal plane in the weapon's local space, so a
			// target at 45 degrees from its forward axis stays locked and one at 90 does not.
			float angle = Vector3.Angle(Vector3.forward, dir);
			if (angle < 70)
				character.squad.shootAI.targetLocked = true;
			else
				character.squad.shootAI.targetLocked = false;
		}
		else
			character.squad.shootAI.targetLocked = true;
	}
}

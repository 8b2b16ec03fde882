/*
 * Keeps a weapon on a bone and turns it toward the squad's closest visible target while that
 * target is in front of the character. Shoot plays the muzzle flash and sound. target goes through
 * character.squad.shootAI and yields null when any link is missing.
 */
using UnityEngine;

public class Weapon : NGBehaviour {

	public string weaponName;
	public string targetBoneName;
	public Transform targetBone;

	public Vector3 positionOffset;
	public Vector3 rotationOffset;

	public Transform muzzleFlashPoint;
	public int muzzleFlashSize;
	public bool rotateWeapon = true;

	public Transform rightHandPoint;
	public Transform leftHandPoint;

	public GameObject ammoPrefab;

	[System.NonSerialized]
	public Character character;

	public Transform target {
		get {
			if (character == null || character.squad == null || character.squad.shootAI == null)
				return null;

			GameObject closestVisibleTarget = character.squad.shootAI.closestVisibleTarget;
			return closestVisibleTarget? closestVisibleTarget.transform : null;
		}
	}

	void Start()
	{
		if (targetBone == null)
		{
			Transform t = cachedTransform.parent ? cachedTransform.parent : cachedTransform;
			targetBone = t.FindChildByName(targetBoneName);
		}
	}

	void Update()
	{
		if (targetBone)
		{
			cachedTransform.position = targetBone.position;
		}

		if (rotateWeapon)
		{
			var target = this.target;
			if (target)
			{
				var targetDir = character.cachedTransform.InverseTransformPoint(target.position);
				// The direction is taken in the character's local frame with height dropped, so
				// the angle is horizontal from the character's facing. Targets 70° or more to the
				// side are not aimed at.
				targetDir.y = 0;
				var angle = Vector3.Angle(Vector3.forward, targetDir);

				if (angle < 70)
				{
					var targetPosition = target.position - cachedTransform.position;
					targetPosition.y = 0;
					var targetRotation = Quaternion.LookRotation(targetPosition, Vector3.up);
					cachedTransform.rotation = targetRotation;
					// Returning here skips the easing back to rest below.
					return;
				}
			}

			if (!VectorExtensions.Compare(cachedTransform.localRotation, Quaternion.identity))
			{
				// Otherwise it eases back toward the parent's rotation, closing about 5*deltaTime
				// of the gap each frame.
				cachedTransform.localRotation = Quaternion.Lerp(cachedTransform.localRotation, Quaternion.identity, Time.deltaTime * 5.0f);
			}
		}
	}

	public void Shoot()
	{
		if (muzzleFlashPoint)
		{
			WeaponModule.WeaponManager.instance.ShowMuzzleFlash(muzzleFlashPoint.position, muzzleFlashPoint.rotation, muzzleFlashPoint.forward, muzzleFlashSize);
		}

		AudioClip clip = character? character.weaponStats.GetSoundClip() : null;
		if (clip)
			AudioManager.instance.PlayOneShot(clip, cachedTransform.position);
	}
}

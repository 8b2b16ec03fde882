/*
 * Turns a tank's turret bone about its local Z axis. The instance with authority picks a wanted
 * angle, either toward the squad's visible target or a random idle sweep, and sends it through
 * CmdSync only when it changes. It also sets the shoot AI's targetLocked from how close the bone
 * is. wantedTurretRotation is a SyncVar, so other instances receive it. Every instance eases the
 * bone toward that angle with a velocity that grows by an acceleration and is capped every frame.
 */
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(Character))]
public class TankTurretAI : NGNetworkBehaviour
{
    public Transform turretBone;
    public Character character;

    /// <summary>
    /// Idle speed in degrees per second; rotationAccelerationSpeed is in degrees per second
    /// squared.
    /// </summary>
    [System.NonSerialized]
    public float rotationSpeed = 10f;

    [System.NonSerialized]
    public float rotationAccelerationSpeed = 1f;

    [SyncVar]
    public float wantedTurretRotation;

    [SyncVar]
    public float wantedTurretRotationSpeed;
    float _currentRotationVelocity;

    void Start()
    {
        if (character && character.squad && character.squad.shootAI)
        {
            character.squad.shootAI.rotateTowardsTarget = false;
        }
    }

    [Command(channel = 2)]
    void CmdSync(float rotation)
    {
        wantedTurretRotation = rotation;
    }

    void Update()
    {
        // A missing or dead character leaves the bone where it is.
        if (!character || !character.isAlive)
        {
            return;
        }

        if (hasAuthority)
        {
            if (UpdateTurretRotation())
            {
                CmdSync(wantedTurretRotation);
            }
        }

        if (turretBone)
        {
            // rotate the turret bone
            float currentRotation = turretBone.localRotation.eulerAngles.z;
            {
                // DeltaAngle handles the 0 to 360 wrap of Euler angles: a bone at 350 with a
                // wanted angle of -20 gives -10, so the angle is 10.
                float angle = Mathf.Abs(Mathf.DeltaAngle(currentRotation, wantedTurretRotation));
                float targetSpeed = rotationSpeed;
                float targetAccelerationSpeed = rotationAccelerationSpeed;
                if (character && character.squad && character.squad.shootAI && character.squad.shootAI.hasVisibleTarget)
                {
                    WeaponModule.WeaponStat stat = character.weaponStats;
                    if (stat)
                    {
                        if (stat.aiming_time > 0f)
                        {
                            // Picks the speed that would cover the remaining angle in aiming_time
                            // seconds, and the large acceleration reaches it almost at once.
                            // Example: 60 degrees with aiming_time 2 gives 30 degrees per second.
                            targetSpeed = angle / stat.aiming_time;
                        }
                        else
                        {
                            targetSpeed = angle;
                        }
                        targetAccelerationSpeed = 1000f;
                    }
                    else
                    {
                        targetSpeed *= 10f;
                        targetAccelerationSpeed *= 10f;
                    }
                }

                _currentRotationVelocity += targetAccelerationSpeed * Time.deltaTime;
                // Because the cap also uses the angle, velocity in degrees per second never
                // exceeds the degrees left, so the turret slows as it closes in. With 4 degrees
                // left, the limit is 4 degrees per second.
                float maxRotationVelocity = Mathf.Min(targetSpeed, angle);
                // in case our angle is behind the max rotation, clamp it
                if (_currentRotationVelocity > maxRotationVelocity)
                {
                    _currentRotationVelocity = maxRotationVelocity;
                }
                // The step is velocity times deltaTime in degrees, and never passes the remaining
                // angle.
                float maxStep = Time.deltaTime * _currentRotationVelocity;
                float newRotation = currentRotation + Mathf.Clamp(Mathf.DeltaAngle(currentRotation, wantedTurretRotation), -maxStep, maxStep);
                turretBone.localRotation = Quaternion.Euler(0f, 0f, newRotation);
            }
        }
    }

    /// <summary>
    /// Returns true only when the wanted angle changed, which is when Update calls CmdSync.
    /// </summary>
    bool UpdateTurretRotation()
    {
        if (!character || !character.squad || !character.squad.shootAI)
        {
            return false;
        }
        float previousRotation = wantedTurretRotation;
        if (character.squad.shootAI.hasVisibleTarget)
        {
            Vector3 direction = cachedTransform.InverseTransformPoint(character.squad.shootAI.closestVisibleTarget.transform.position);
            float sign = Mathf.Sign(direction.x);
            // Angle from the tank's forward in local space, signed by side: local (1, 0, 1) gives
            // +45 and (-1, 0, 1) gives -45.
            wantedTurretRotation = Vector3.Angle(Vector3.forward, direction) * sign;

            Quaternion boneRot = turretBone.localRotation;
            Vector3 boneEuler = boneRot.eulerAngles;
            
            float diff = Mathf.Abs(Mathf.DeltaAngle(boneEuler.z, wantedTurretRotation));
            // Within 5 degrees the target counts as locked, which canShootTarget needs.
            if (diff < 5f)
            {
                character.squad.shootAI.targetLocked = true;
            }
            else
            {
                character.squad.shootAI.targetLocked = false;
            }
        }
        else
        {
            float diff = Mathf.Abs(Mathf.DeltaAngle(turretBone.localRotation.eulerAngles.z, wantedTurretRotation));
            // if we arrived on destination, retarget another random location
            if (diff < 1f)
            {
                // find a new random target
                float maxRotation = 70f;
                // Once the bone is within 1 degree, a new idle angle is drawn from
                // ToolKit.GaussianRandom(0, 70) and redrawn until it is within 70 degrees either
                // side.
                do
                {
                    wantedTurretRotation = ToolKit.GaussianRandom(0f, maxRotation);
                }
                while (Mathf.Abs(wantedTurretRotation) > maxRotation);
                // Each idle sweep starts from rest.
                _currentRotationVelocity = 0f;
            }
            character.squad.shootAI.targetLocked = false;
        }

        return previousRotation != wantedTurretRotation;
    }
}

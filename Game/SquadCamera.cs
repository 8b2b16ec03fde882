/*
 * Keeps the main camera orbiting a target transform, easing its yaw, tilt, distance and focus
 * point toward wanted values every frame. Start publishes the static instance, caches the main
 * camera and the sibling SquadMovement and SquadShootAI, uses this object's own transform if no
 * target was assigned, then calls Reset so the smoothed state starts at the wanted values. Update
 * picks one Dampening set from those components, lerps each quantity from its stored value by
 * deltaTime times that set's factor, places the camera, and stores the results for the next frame.
 */
using UnityEngine;

public class SquadCamera : NGBehaviour {

    public static SquadCamera instance;

    [System.NonSerialized]
    public Transform target;
    private Transform cameraTransform;
    private SquadMovement movement;
    private SquadShootAI shootAI;

    [Tooltip("Camera rotation")]
    public float rotation = 0f;
    private float _currentRotation;
    [Tooltip("Target height offset")]
    public float targetOffsetY = 1f;
    [Tooltip("Camera tilt")]
    public float tilt = 15f;
    [Tooltip("Camera distance")]
    public float distance = 4f;
    [Tooltip("Camera movement smoothing")]
    public bool smoothing = true;
    [Tooltip("Dampening applied to camera movement while idling")]
    public Dampening idleDampening = new Dampening(5, 5, 5, 10);
    [Tooltip("Dampening applied to camera movement while moving")]
    public Dampening moveDampening = new Dampening(4, 2, 2, 10);
    [Tooltip("Dampening applied to camera movement while shooting")]
    public Dampening shootDampening = new Dampening(1.5f, 2, 2, 5);

    [Tooltip("How much does drag length increase camera speed")]
    public float dragRotationMultiplier = 4f;
    [Tooltip("Drag length is by maximum (from edge to edge) 1.0f. This multiplier multiplies that value.")]
    public float dragLengthMultiplier = 2f;

    /// <summary>
    /// _currentRotation, _currentTilt, _currentDistance and _currentPosition are the smoothed state
    /// Update lerps from; these initial values are overwritten by Reset in Start.
    /// </summary>
    private Vector3 _currentPosition = new Vector3(0, 0, 0);
    private float _currentTilt = 45f;
    private float _currentDistance = 5f;

    void Start() {
        instance = this;
        cameraTransform = Camera.main.transform;
        movement = GetComponent<SquadMovement>();
        shootAI = GetComponent<SquadShootAI>();

        if (target == null) {
            target = cachedTransform;
        }
        Reset();
    }

    void OnDestroy() {
        instance = null;
    }

    /// <summary>
    /// Reset camera to target transform
    /// </summary>
    internal void Reset() {
        // Yaw follows the target's heading; the rotation field is only used while target is null.
        _currentRotation = target ? target.rotation.eulerAngles.y : rotation;
        _currentTilt = tilt;
        _currentDistance = distance;

        _currentPosition = Vector3.zero;

        if (target) {
            _currentPosition += target.position;
        } else {
            _currentPosition += cachedTransform.position;
        }
        // The height offset is added the same way Update builds its wanted position, so the first
        // frame after Reset does not jump.
        _currentPosition.y += targetOffsetY;
    }

    void Update() {

        //Process camera
        float wantedRotation = target ? target.rotation.eulerAngles.y : rotation;
        Vector3 wantedPosition = target ? target.position : cachedTransform.position;
        wantedPosition.y += targetOffsetY;
        float wantedTilt = tilt;
        float wantedDistance = distance;

        float deltaTime = Time.deltaTime;
        Dampening dampening;
        // Shooting wins over moving: a squad that walks while it can shoot its target gets
        // shootDampening.
        if (shootAI && shootAI.canShootTarget) {
            dampening = shootDampening;
        } else if (movement && movement.wantedVelocity > 0f) {
            dampening = moveDampening;
        } else {
            dampening = idleDampening;
        }
        if (smoothing) {
            // The lerp factor is deltaTime times the rate, e.g. 60 fps with rotationDampening 5
            // covers about 8% of the remaining angle per frame; Lerp clamps the factor at 1, so a
            // long frame snaps to the target.
            wantedRotation = Mathf.LerpAngle(_currentRotation, wantedRotation, deltaTime * dampening.rotationDampening);
            wantedTilt = Mathf.LerpAngle(_currentTilt, wantedTilt, deltaTime * dampening.tiltDampening);
            wantedDistance = Mathf.Lerp(_currentDistance, wantedDistance, deltaTime * dampening.distanceDampening);
            wantedPosition = Vector3.Lerp(_currentPosition, wantedPosition, deltaTime * dampening.moveDampening);
        }

        Quaternion rot = Quaternion.Euler(wantedTilt, wantedRotation, 0);
        // The offset is distance units straight back along -Z, pitched by tilt and turned by yaw:
        // tilt 15, distance 4, yaw 0 gives (0, about 1.04, about -3.86), above and behind looking
        // down.
        Vector3 position = rot * new Vector3(0, 0, -wantedDistance);
        position += wantedPosition;

        // With smoothing off these equal the wanted values, so turning smoothing back on resumes
        // from the current view.
        _currentRotation = wantedRotation;
        _currentTilt = wantedTilt;
        _currentDistance = wantedDistance;
        _currentPosition = wantedPosition;

        cameraTransform.position = position;
        cameraTransform.rotation = rot;

    }

    /// <summary>
    /// Four per-second convergence rates; larger values make that quantity catch up faster.
    /// </summary>
    [System.Serializable]
    public struct Dampening {
        public float rotationDampening;
        public float tiltDampening;
        public float distanceDampening;
        public float moveDampening;

        public Dampening(float rotation, float tilt, float distance, float move) {
            rotationDampening = rotation;
            tiltDampening = tilt;
            distanceDampening = distance;
            moveDampening = move;
        }
    }

}

/*
 * Moves a networked squad's lead character toward a world point or along a queue of path points,
 * treating Vector3.zero as no target. A touch or right mouse release is raycast onto the y=0
 * plane: a tap near the squad selects it, otherwise a selected squad keeps the point as a pending
 * waypoint. Update, on the instance with authority, calls MoveToWantedPosition to take the next
 * path point, set wantedDirection and ramp wantedVelocity, then turns the transform toward that
 * direction and moves the CharacterController along its facing. CmdWantPosition lets a client set
 * wantedPosition on the server through the registration and send code at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Text;

public class SquadMovement : NGNetworkBehaviour {

    [SerializeField]
    internal Squad squad;
    [SerializeField]
    internal CharacterController controller;

    [SerializeField]
    internal SplineTrailRenderer trail;

    /// <summary>
    /// Pending point from OnTouchUp; it reaches wantedPosition only through ApplyWaypoint while the
    /// squad is selected.
    /// </summary>
    private Vector3 _wantedPositionTmp;

    internal float wantedAngle;
    //Movement inertia
    [SyncVar]
    internal float wantedVelocity;
    /// <summary>
    /// Angular rate used as a lerp speed; it grows by RotationAccelerationSpeed per second and is
    /// reset whenever the squad has no target.
    /// </summary>
    private float _currentRotationVelocity;
    private float _currentVelocity;
    private float rotSpeed;

    [SyncVar]
    public Vector3 wantedPosition = Vector3.zero;

    internal Vector3 wantedDirection = Vector3.zero;

    public enum DragDirection {
        NONE,
        UP,
        UPRIGHT,
        RIGHT,
        DOWNRIGHT,
        DOWN,
        DOWNLEFT,
        LEFT,
        UPLEFT
    }

    internal DragDirection currentDragDirection = DragDirection.NONE;

    private Vector3 lastDragPos = Vector3.zero;
    private float dragPointDensity = 0.03f;
    [SerializeField]
    private float dragLenght;
    [SerializeField]
    private List<Vector3> dragCoordinates = new List<Vector3>();
    public SplineTrailRenderer trailReference;
    public Vector3 trailOffset = new Vector3(0, 0.02f, 0);
    internal CoverPoint coverPoint;

    //Obstacles in this squads area
    internal List<Obstacle> obstacles = new List<Obstacle>();
    internal static StringBuilder sb = new StringBuilder(128, 512);

    void Awake() {
        if (squad == null) squad = GetComponent<Squad>();
        if (controller == null) controller = GetComponent<CharacterController>();
    }

    public override void OnStartLocalPlayer() {
        base.OnStartLocalPlayer();
        Subscribe();
    }

	public override void OnStartAuthority() {
        Subscribe();
    }

    void OnDisable() {
        UnSubscribe();
    }

    void OnDestroy() {
        UnSubscribe();
    }

    void Subscribe() {
        // Removing first keeps the handlers from being attached twice when both OnStartLocalPlayer
        // and OnStartAuthority run; removing an absent delegate does nothing.
        UnSubscribe();
        Gesture.onTouchUpE += OnTouchUp;
        Gesture.onMouse1UpE += OnTouchUp;
    }

    void UnSubscribe() {
        Gesture.onTouchUpE -= OnTouchUp;
        Gesture.onMouse1UpE -= OnTouchUp;
    }

    internal void OnPathAvailable(List<Vector3> _path) {
        if (!squad ) return;
        // The caller's list is stored by reference, so GetNextWaypoint's RemoveAt also shrinks
        // that list; clearing wantedPosition makes the next move step start from the new path's
        // first point.
        dragCoordinates = _path;
        if (dragCoordinates.Count > 0) {
            wantedPosition = Vector3.zero;
        }
    }

    internal void OnTouchUp(Vector2 pos) {

        //Return if touching hand selection ui
        if (pos.y < 100 || !Camera.main) return;

        Vector3 dragEnd = Vector3.zero;
        Plane dragPlane = new Plane(Vector3.up, Vector3.zero);
        Ray dragRay = Camera.main.ScreenPointToRay(pos);

        float rayDistance;
        // A ray parallel to or pointing away from the ground plane fails here and the tap is
        // dropped.
        if (dragPlane.Raycast(dragRay, out rayDistance)) {
            dragEnd = dragRay.GetPoint(rayDistance);
            // Within 4 units horizontally of a living squad on the player's team the tap only
            // selects; farther away a selected squad stores the point.
            if (ToolKit.Distance2D(transform.position, dragEnd) < 4 && squad.team == Squad.playerInstance.team && squad.isAlive) {
                squad.SetSelected(true);
                return;
            } else {
                if (squad.IsSelected()) {
                    _wantedPositionTmp = dragEnd;
                }
            }
        }
    }

    private void ApplyWaypoint() {
        if (squad.IsSelected()) {
            wantedPosition = _wantedPositionTmp;
        }
    }

	void Update () {

        if (!base.hasAuthority) return;
        if (!squad || !squad.isAlive) return;

        if (squad.isAuthorSquad) return;

        if (!squad.isCharacterValid) return; Character actualCharacter = squad.characters[0];

        // No steering or movement while the lead character is above 0.5 units.
        if (actualCharacter.cachedTransform.position.y > 0.5f) return;

        currentDragDirection = DragDirection.NONE;
        MoveToWantedPosition();
        

        //Process character rotation
        bool hasDirection = !VectorExtensions.Compare(wantedDirection, Vector3.zero);
        float rotationSpeed = actualCharacter.CharacterStat.RotationSpeed;
        float rotationAcceleration = actualCharacter.CharacterStat.RotationAccelerationSpeed;
        if (wantedDirection.sqrMagnitude > 0) {
            Quaternion targetRotation = Quaternion.LookRotation(wantedDirection, Vector3.up);
            Quaternion objectRotation = cachedTransform.rotation;
            float wantedRot = targetRotation.eulerAngles.y;
            float currentRot = objectRotation.eulerAngles.y;
            float dt = Time.deltaTime;
            // The rate is capped at the smaller of RotationSpeed and the remaining angle in
            // degrees, so the turn slows near alignment: 3 degrees left with RotationSpeed 10 caps
            // it at 3, and LerpAngle then moves dt*3 of the gap.
            _currentRotationVelocity += rotationAcceleration * dt;
            var deltaAngle = Mathf.Abs(Mathf.DeltaAngle(currentRot, wantedRot));
            var desiredSpeed = Mathf.Min(rotationSpeed, deltaAngle );
            if (_currentRotationVelocity > desiredSpeed) _currentRotationVelocity = desiredSpeed;
            float calculatedRot = Mathf.LerpAngle(currentRot, wantedRot, dt * _currentRotationVelocity);
            cachedTransform.rotation = Quaternion.Euler(0f, calculatedRot, 0f);
        }

        if (wantedPosition == Vector3.zero) {
            wantedPosition = GetNextWaypoint();
        }

        //Process character movement
        if (hasDirection) {
            float distanceToLastTarget = GetDistanceToEnd();

            float currentRotPosition = Mathf.Abs(_currentRotationVelocity) / rotationSpeed;
            //Remap to [-1 ... 1]
            currentRotPosition = currentRotPosition * 2 - 1;
            currentRotPosition = 1 - Mathf.Clamp01(currentRotPosition);
            currentRotPosition = Mathf.SmoothStep(0f, 1f, currentRotPosition);

            // Forward speed scales with how well facing matches the wanted direction: facing it
            // gives 1, perpendicular or behind gives 0, a dot of 0.8 gives about 0.9 after
            // SmoothStep.
            float rotationMod = Vector3.Dot(cachedTransform.forward, wantedDirection.normalized);
            rotationMod = Mathf.SmoothStep(0, 1, rotationMod);
            currentRotPosition = rotationMod;

            float definedMovementSpeed = Mathf.Lerp(0, wantedVelocity, currentRotPosition);
            // Motion is along the current facing, not wantedDirection, and speed is capped by
            // distance to the path end: 1.5 units left with wantedVelocity 4 moves at 1.5 units
            // per second.
            Vector3 move = cachedTransform.forward.SetLength(Mathf.Min(distanceToLastTarget, definedMovementSpeed));
            controller.Move(move * Time.deltaTime);
        }
    }

    private void RebuildTrail() {
        if (trail) {

            trail.spline.knots.Clear();

            if (dragCoordinates.Count > 1) {
                //Revert knots order
                for (int i = dragCoordinates.Count - 1; i >= 0; i--) {
                    Vector3 dc = dragCoordinates[i];
                    dc.y = 1;
                    trail.spline.knots.Add(new Knot(dc));
                }
                Vector3 pos = cachedTransform.position;
                pos.y = 1;

                // The character knot is added twice; with at least two path points the indices
                // below are valid, and a third copy is added when both nearest path knots are over
                // 1.5 units away.
                trail.spline.knots.Add(new Knot(pos));
                trail.spline.knots.Add(new Knot(pos));

                if (Vector3.Distance(trail.spline.knots[trail.spline.knots.Count - 3].position, pos) > 1.5f && Vector3.Distance(trail.spline.knots[trail.spline.knots.Count - 4].position, pos) > 1.5f) {
                    trail.spline.knots.Add(new Knot(pos));
                }

                trail.spline.Parametrize();
            }           
        }
    }

    /// <summary>
    /// Clears target, speeds, path and trail, so the next Update idles until a new target or path
    /// arrives.
    /// </summary>
    internal void Stop() {
        wantedPosition = Vector3.zero;
        wantedVelocity = 0;
        _currentVelocity = 0;
        _currentRotationVelocity = 0;
        dragCoordinates.Clear();
        if (trail) {
            trail.Clear();
            trail.spline.Clear();
        }
    }

    float GetDistanceToEnd() {
        // Without a path the remaining distance is the flattened offset to wantedPosition.
        if (dragCoordinates.Count == 0) return wantedDirection.magnitude;
        Vector3 lastPos = dragCoordinates[dragCoordinates.Count - 1];
        return ToolKit.Distance2D(cachedTransform.position, lastPos);
    }

    Vector3 GetNextWaypoint() {
        var charStat = squad.characters[0].CharacterStat;
        float agentRadius = charStat.AgentRadius;
        bool movedToNextDrag = false;
        // Drops front points already within AgentRadius of the character and returns the first
        // farther one, or zero when the path runs out; the trail is rebuilt only if a point was
        // dropped.
        while (dragCoordinates.Count > 0) {
            Vector3 waypoint = dragCoordinates[0];
            if (GetCharacterDistanceToPoint(waypoint) > agentRadius ) {
                if (movedToNextDrag) {
                    RebuildTrail();
                }
                return waypoint;
            }
            dragCoordinates.RemoveAt(0);
            movedToNextDrag = true;
        }

        if (movedToNextDrag) {
            RebuildTrail();
        }
        return Vector3.zero;
    }

    float GetCharacterDistanceToPoint(Vector3 point) {
        var character = squad.characters[0];
        Collider col = character.coll;
        Vector3 closest = character.cachedTransform.position;
        if (col) {
            Bounds b = col.bounds;
            // The point is moved to the collider's center height, so both the inside test and the
            // distance are horizontal; a point inside the bounds counts as distance 0.
            point.y = b.center.y;
            if (col.bounds.Contains(point)) {
                return 0;
            } else {
                closest = col.ClosestPointOnBounds(point);
            }
        }
        return ToolKit.Distance2D(closest, point);
    }

    internal void MoveToWantedPosition() {
        if (VectorExtensions.Compare(wantedPosition , Vector3.zero)) {
            if (dragCoordinates.Count > 0) {
                wantedPosition = GetNextWaypoint();
            }
            if (VectorExtensions.Compare(wantedPosition , Vector3.zero)) {
                wantedPosition = Vector3.zero;
                wantedDirection = Vector3.zero;
                wantedVelocity = 0;
                _currentVelocity = 0;
                _currentRotationVelocity = 0;
                return;
            }
        }

        wantedDirection = wantedPosition - cachedTransform.position;
        wantedDirection.y = 0;

        var charStat = squad.characters[0].CharacterStat;
        float agentRadius = charStat.AgentRadius;
        // Reaching the target clears it and retries once in the same frame; GetNextWaypoint only
        // returns points farther than AgentRadius, so the nested call does not recurse again.
        if (GetCharacterDistanceToPoint(wantedPosition) < agentRadius) {
            wantedPosition = Vector3.zero;
            MoveToWantedPosition();
            return;
        }

        if (squad.characters != null && squad.characters[0] != null) {
            float accelerationSpeed = squad.characters[0].CharacterStat.AccelerationSpeed;
            float accelerationTime = (1f / accelerationSpeed);

            float decelerationSpeed = squad.characters[0].CharacterStat.DecelerationSpeed;
            float decelerationTime = (1f / decelerationSpeed);

            float maxSpeed = squad.characters[0].CharacterStat.MovementSpeed;
            float speedCap = maxSpeed;

            // While the squad can shoot, the target speed becomes MovementSpeedWhileShooting;
            // speedCap keeps the larger of the two speeds.
            if (squad.shootAI != null && squad.shootAI.canShootTarget) {
                maxSpeed = squad.characters[0].CharacterStat.MovementSpeedWhileShooting;
                speedCap = Mathf.Max(speedCap , maxSpeed);
            }

            //Acceleration and deceleration
            float smoothTime = accelerationTime;
            // Slowing down uses the deceleration time with no cap; smooth times are reciprocals,
            // e.g. AccelerationSpeed 2 gives 0.5 seconds.
            if (maxSpeed < wantedVelocity) {
                smoothTime = decelerationTime;
                speedCap = float.MaxValue;
            }
            wantedVelocity = Mathf.SmoothDamp(wantedVelocity, maxSpeed, ref _currentVelocity, smoothTime, speedCap, Time.deltaTime);
        } else {
            wantedVelocity = Loader.instance.maxSpeed;
        }
    }

    /// <summary>
    /// Runs on the server and sets the synced wantedPosition directly.
    /// </summary>
    [Command(channel = 0)]
    public void CmdWantPosition(Vector3 pos) {
        wantedPosition = pos;
    }

    /// <summary>
    /// Collects Obstacle components from triggers on the Obstacle layer, without duplicates;
    /// OnTriggerExit removes them again.
    /// </summary>
    void OnTriggerEnter(Collider other) {
        if(other.gameObject.layer != LayerMask.NameToLayer("Obstacle")) {
            return;
        }
        Obstacle o = other.GetComponent<Obstacle>();
        if (!o) { return; }
        
        if(!obstacles.Contains(o)) {
            obstacles.Add(o);
        }
    }
    void OnTriggerExit(Collider other) {
        if (other.gameObject.layer != LayerMask.NameToLayer("Obstacle")) {
            return;
        }
        Obstacle o = other.GetComponent<Obstacle>();
        obstacles.Remove(o);
    }

    void OnGUI() {
        if (!base.hasAuthority || !squad.isAlive || !cachedTransform || !MatchManager.instance.matchStarted || !Camera.main) return;
        Vector3 vsPos = Camera.main.WorldToViewportPoint(cachedTransform.position);
        // Returns when the squad is behind the camera (z below 0) or outside the 0 to 1 viewport.
        if (vsPos.z < 0 || vsPos.x < 0 || vsPos.x > 1 || vsPos.y < 0 || vsPos.y > 1) return;
        float referenceWidth = 562.5f;
        float referenceHeigt = 1000.5f;
        float rx = Screen.width / referenceWidth;
        float ry = Screen.height / referenceHeigt;
        Vector3 scale = new Vector3(rx, ry, 1f);
        GUI.matrix = Matrix4x4.identity;
    }

    /// <summary>
    /// Maps the command id to InvokeCmdCmdWantPosition so incoming CmdWantPosition messages reach
    /// this type.
    /// </summary>
    static SquadMovement() {
        NetworkBehaviour.RegisterCommandDelegate(typeof(SquadMovement), kCmdCmdWantPosition, InvokeCmdCmdWantPosition);
        NetworkCRC.RegisterBehaviour("SquadMovement", 0);
    }

    /// <summary>
    /// Reads the single Vector3 argument from the message and applies it on the server.
    /// </summary>
    protected static void InvokeCmdCmdWantPosition(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdWantPosition called on client.");
            return;
        }
        ((SquadMovement)obj).CmdWantPosition(reader.ReadVector3());
    }

    public void CallCmdWantPosition(Vector3 pos) {
        if (!NetworkClient.active) {
            Debug.LogError("Command function CmdWantPosition called on server.");
            return;
        }

        // A host runs the command locally; a remote client writes the header shorts, packed
        // command id, netId and position and sends them on channel 0.
        if (isServer) {
            CmdWantPosition(pos);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdWantPosition);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(pos);
        SendCommandInternal(networkWriter, 0, "CmdWantPosition");
    }

    static int kCmdCmdWantPosition = -1843611869;
}

/*
 * Records a movement path for a squad as a list of world points and mirrors it as knots on a
 * spline trail renderer. A drag clears both and seeds the trail at the squad's first character.
 * While dragging, LateUpdate samples the drag position, raycasts it into the scene and appends
 * points, filling long gaps with evenly spaced ones. Ending the drag hands the list to
 * SquadMovement.OnPathAvailable. At start the trail is loaded from resources, and shortly after,
 * SetupPath builds a straight path from the squad's position to its wanted position in the same
 * way.
 */
using System.Collections.Generic;
using UnityEngine;

public class LinePath : MonoBehaviour {
    [SerializeField]
    internal SplineTrailRenderer trail = null;

    private Vector3 currentDragPos = new Vector3();
    private Vector3 lastDragPos = Vector3.zero;

    /// <summary>
    /// Spacing between generated path points, and the summed drag movement needed before a new
    /// sample is taken; gaps longer than 1.5 times this value (4.5 by default) are filled.
    /// </summary>
    private float dragPointDensity = 3;

    [SerializeField]
    internal List<Vector3> dragCoordinates = new List<Vector3>();

    internal SquadMovement squadMovement = null;

    [SerializeField]
    private float dragLenght = 0;

    public Vector3 trailOffset = new Vector3(0f, 0.02f, 0f);
    public SplineTrailRenderer trailReference = null;

    internal float currentDragLength = 0f;

    private bool m_Dragging = false;

    void OnDestroy() {
        UnSubscribe();
    }

    void Start() {
        Subscribe();
        CreateLineComponent();
    }

    internal void Subscribe() {
        // Removing the handlers first keeps repeated calls from registering OnTouchUp twice.
        UnSubscribe();
        Gesture.onTouchUpE += OnTouchUp;
        Gesture.onMouse1UpE += OnTouchUp;
    }

    internal void UnSubscribe() {
        Gesture.onTouchUpE -= OnTouchUp;
        Gesture.onMouse1UpE -= OnTouchUp;
    }

    void LateUpdate() {
        if (m_Dragging) {
            UpdateDragging();
        }
    }

    #region UI stuff

    public void OnDragStart() {
        m_Dragging = true;
        dragCoordinates.Clear();

        if (trail != null) {
            trail.Clear();
            trail.spline.Clear();

            Vector3 currentPos = squadMovement.squad.characters[0].transform.position;
            currentPos.y = 1f;

            trail.spline.knots.Add(new Knot(currentPos));
            trail.spline.Parametrize();
        }

        if (squadMovement) {
            squadMovement.squad.SetSelected(true);
            squadMovement.Stop();
        }
    }

    public void OnDrag(Vector2 pos) {
        m_Dragging = true;
        // The stored drag position is the screen projection of this object's transform through the
        // UI camera, not the pos argument; UpdateDragging reads it each frame.
        currentDragPos = UICamera.currentCamera.WorldToScreenPoint(transform.position);
    }

    public void OnDragEnd() {
        m_Dragging = false;

        // A drag that produced no points leaves the squad's movement untouched.
        if (dragCoordinates.Count > 0) {
            // If no squad is bound yet, it is looked up on the trail's parent and given this
            // trail.
            if (!squadMovement && trail) {
                squadMovement = trail.transform.parent ? trail.transform.parent.GetComponent<SquadMovement>() : null;
                if (squadMovement) {
                    squadMovement.trail = trail;
                }
            }

            if (squadMovement) {
                squadMovement.OnPathAvailable(dragCoordinates);
            }
        }
    }

    #endregion

    private void OnTouchUp(Vector2 pos) {
    }

    internal void OnClone(GameObject original) {
        LinePath lp = original.GetComponent<LinePath>();

        // The clone shares the original's trail and squad, then resets the path to start at the
        // squad's first character.
        trail = lp.trail;
        squadMovement = lp.squadMovement;

        dragCoordinates.Clear();

        if (trail != null) {
            trail.Clear();
            trail.spline.Clear();

            Vector3 currentPos = squadMovement.squad.characters[0].transform.position;
            currentPos.y = 1f;

            trail.spline.knots.Add(new Knot(currentPos));
            trail.spline.Parametrize();
        }
    }

    internal void CreateLineComponent() {
        if (!trail) {
            trail = Instantiate(Resources.Load("TrailPath", typeof(SplineTrailRenderer))) as SplineTrailRenderer;
            Invoke("SetupPath", 0.01f);
        }
    }

    private void SetupPath() {
        // Requires a HealthBar on this object whose targetSquad carries a SquadMovement.
        squadMovement = GetComponent<HealthBar>().targetSquad.GetComponent<SquadMovement>();
        if (squadMovement) {
            squadMovement.trail = trail;
        }


        // Squads on a different team from the player's squad get the trail but no initial path.
        if (Squad.playerInstance && squadMovement && squadMovement.squad && squadMovement.squad.team != Squad.playerInstance.team) {
            return;
        }
        Vector3 sourcePos = squadMovement.transform.position;
        Vector3 sourceWantedPos = squadMovement.wantedPosition;
        
        sourcePos.y = 1f;
        sourceWantedPos.y = 1f;

        trail.spline.Clear();

        trail.spline.knots.Add(new Knot(sourcePos));
        trail.spline.Parametrize();
        dragCoordinates.Add(sourcePos);

        Vector3 pos = sourcePos;
        Vector3 oldDest = sourceWantedPos;
                
        // Steps from the source toward the wanted position by dragPointDensity until at most 4.5
        // remain. For example, with 10 units to go, points are added at 3 and 6, leaving 4. The
        // destination itself is added after the loop.
        while(ToolKit.Distance2D(pos, sourceWantedPos) > dragPointDensity * 1.5f) {
            Vector3 dir = sourceWantedPos - pos;
            dir = dir.SetLength(dragPointDensity);
            pos.x += dir.x;
            pos.y += dir.y;
            pos.z += dir.z;

            dragCoordinates.Add(pos);
            dir = new Vector3(pos.x, 1f, pos.z);
            trail.spline.knots.Add(new Knot(dir));
        }

        sourceWantedPos = oldDest;
        trail.spline.knots.Add(new Knot(sourceWantedPos));
        trail.spline.Parametrize();

        dragCoordinates.Add(sourceWantedPos);
        squadMovement.OnPathAvailable(dragCoordinates);
    }

    internal void UpdateDragging() {
        if (!trail) {
            return;
        }

        if (!MatchManager.instance) {
            return;
        }

        currentDragLength = 0;
        if (!m_Dragging) {
            return;
        }

        // Movement is measured in screen units between frames and summed in dragLenght. A sample
        // is taken only once the sum exceeds dragPointDensity, after which it resets to zero.
        Vector3 dragVector = currentDragPos - lastDragPos;

        dragLenght += dragVector.magnitude;
        if(dragLenght > dragPointDensity) {
            Ray r;
            RaycastHit hitInfo;
            Camera cam;

            cam = Camera.main;
            if (!cam) {
                return;
            }

            // The ray is cast from 50 pixels below the drag position on screen.
            r = cam.ScreenPointToRay(currentDragPos + new Vector3(0f, -50f, 0f));

            if(Physics.Raycast(r, out hitInfo, float.MaxValue)) {
                Vector3 pos = hitInfo.point;
                
                // A hit exactly at the world origin is discarded.
                if(hitInfo.point != Vector3.zero) {
                    
                    if(dragCoordinates.Count > 0) {
                        Vector3 lastPos = dragCoordinates[dragCoordinates.Count - 1];

                        Vector3 oldDest = pos;
                        
                        // Fills the gap from the last recorded point toward the hit point the same
                        // way as SetupPath, so consecutive points stay about dragPointDensity
                        // apart.
                        while(ToolKit.Distance2D(lastPos, pos) > dragPointDensity * 1.5f) {
                            Vector3 dir = pos - lastPos;
                            dir = dir.SetLength(dragPointDensity);
                            lastPos.x += dir.x;
                            lastPos.y += dir.y;
                            lastPos.z += dir.z;

                            dragCoordinates.Add(lastPos);
                            // Knots use height 1, while dragCoordinates keep the height stepped
                            // toward the hit point.
                            dir = new Vector3(lastPos.x, 1f, lastPos.z);
                            trail.spline.knots.Add(new Knot(dir));
                        }

                        pos = oldDest;
                    }

                    dragCoordinates.Add(pos);

                    pos = new Vector3(pos.x, 1, pos.z);
                    trail.spline.knots.Add(new Knot(pos));
                    trail.spline.Parametrize();
                }
            }

            
            dragLenght = 0;
        }

        // Runs even when no sample was taken, so each frame's delta is measured from the previous
        // frame.
        lastDragPos = currentDragPos;
    }
}

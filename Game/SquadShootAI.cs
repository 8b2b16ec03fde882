/*
 * For one squad, finds the nearest living enemy within weapon range and the nearest such enemy
 * inside a forward view cone, then shares both over the network. A coroutine started on gaining
 * authority rescans about every 0.2 seconds for as long as authority lasts. Each scan uses the
 * first character's position and weapon ranges. When either result changes, the local fields are
 * set at once. On the server the results then go to clients by RPC; on a client they go to the
 * server, whose command sets its own fields and sends the same RPC. canShootTarget also needs
 * targetLocked, which TankTurretAI sets.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class SquadShootAI : NGNetworkBehaviour
{
    [SerializeField]
    private Squad squad;

    [SerializeField, SyncVar, HideInInspector]
    internal GameObject closestTarget;

    [SyncVar, HideInInspector, SerializeField]
    internal GameObject closestVisibleTarget;

    /// <summary>
    /// Full cone angle in degrees around this object's forward; half is allowed on each side, and
    /// 360 or more disables the cone check.
    /// </summary>
    [SyncVar]
    public float fov = 90f;

    /// <summary>
    /// TankTurretAI clears this until its turret is within 5 degrees of the target.
    /// </summary>
    [System.NonSerialized]
    public bool targetLocked = true;

    internal bool rotateTowardsTarget = true;

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();
        StartTinking();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        if (squad == null)
        {
            squad = GetComponent<Squad>();
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        if (squad == null)
        {
            squad = GetComponent<Squad>();
        }
    }

    /// <summary>
    /// Called on gaining authority; the Think loop exits once hasAuthority is false.
    /// </summary>
    internal void StartTinking()
    {
        StopCoroutine(Think());
        StartCoroutine(Think());
    }

    [Command(channel = 0)]
    internal void CmdSetTargets(NetworkInstanceId closest, NetworkInstanceId closestVisible)
    {
        // Resolves the ids to server objects, then relays the ids so each client resolves its own
        // copies.
        closestTarget = NetworkServer.FindLocalObject(closest);
        closestVisibleTarget = NetworkServer.FindLocalObject(closestVisible);

        RpcSetTargets(closest, closestVisible);
    }

    [ClientRpc(channel = 0)]
    private void RpcSetTargets(NetworkInstanceId closest, NetworkInstanceId closestVisible)
    {
        closestTarget = ClientScene.FindLocalObject(closest);
        closestVisibleTarget = ClientScene.FindLocalObject(closestVisible);
    }

    internal bool hasTarget
    {
        get
        {
            return closestTarget != null;
        }
    }

    internal bool canShootTarget
    {
        get
        {
            return targetLocked && hasVisibleTarget;
        }
    }

    internal bool hasVisibleTarget
    {
        get
        {
            return closestVisibleTarget != null;
        }
    }

    IEnumerator Think()
    {
        while (hasAuthority)
        {
            yield return new WaitForSeconds(0.1f);
            // setup
            Character closest = null;
            Character closestVisible = null;
            float range = 10f;
            float verticalRange = 10f;
            Vector3 worldPosition = cachedTransform.position;
            // Without a live first character no scan runs, both results stay null, and any held
            // targets are cleared below.
            if (squad != null && squad.characters != null && squad.characters[0] != null && squad.characters[0].isAlive)
            {
                worldPosition = squad.characters[0].cachedTransform.position;
                if (squad.characters[0].weaponStats != null)
                {
                    range = squad.characters[0].weaponStats.range;
                    verticalRange = squad.characters[0].weaponStats.vertical_range;
                }
                else
                {
                    Debug.LogError("Invalid weapon stats for " + squad.characters[0].characterType.ToString());
                }
                // The best distances start at range, so the strict < tests reject anyone at or
                // beyond it; with range 10, an enemy exactly 10 units away is never picked.
                float closestDistance = range;
                float closestVisibleDistance = range;
                int team = squad.team;
                for (int i = 0, imax = Character.allInstances.Count; i < imax; ++i)
                {
                    Character character = Character.allInstances[i];
                    // validation
                    if (character == null)
                    {
                        continue;
                    }
                    if (character.isAlive == false)
                    {
                        continue;
                    }
                    // Characters on this squad's team or on team -1 are skipped.
                    if ((character.team == team) || character.team == -1)
                    {
                        continue;
                    }

                    Vector3 dir = character.cachedTransform.position - worldPosition;
                    // Height is checked on its own: with vertical range 10, an enemy 12 units
                    // above is skipped however close it is horizontally.
                    if (Mathf.Abs(dir.y) > verticalRange)
                    {
                        continue;
                    }
                    float distance = dir.magnitude;
                    if (distance < closestDistance)
                    {
                        closest = character;
                        closestDistance = distance;
                    }
                    // The cone is measured from this object's forward, while distance is measured
                    // from the first character. An enemy outside the cone can still be closest but
                    // not closestVisible. With fov 90, an enemy 50 degrees off forward fails
                    // because 50 > 45.
                    float angle = Vector3.Angle(dir.normalized, cachedTransform.forward);
                    if (fov < 360f && angle > fov * 0.5f)
                    {
                        continue;
                    }
                    if (distance < closestVisibleDistance)
                    {
                        closestVisible = character;
                        closestVisibleDistance = distance;
                    }
                }
            }

            // apply
            GameObject closestObj = !closest ? null : closest.cachedGameObject;
            GameObject closestVisibleObj = !closestVisible ? null : closestVisible.cachedGameObject;
            // The Unity object test treats destroyed characters as absent, which gives null
            // objects and NetworkInstanceId.Invalid. Sending only on a change limits messages to
            // target switches.
            if ((closestTarget != closestObj) || (closestVisibleTarget != closestVisibleObj))
            {
                closestTarget = closestObj;
                closestVisibleTarget = closestVisibleObj;
                if (isServer)
                {
                    RpcSetTargets(!closest ? NetworkInstanceId.Invalid : closest.netId, !closestVisible ? NetworkInstanceId.Invalid : closestVisible.netId);
                }
                else
                {
                    CmdSetTargets(!closest ? NetworkInstanceId.Invalid : closest.netId, !closestVisible ? NetworkInstanceId.Invalid : closestVisible.netId);
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
    }
}

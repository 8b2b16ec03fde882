/*
 * Builds the deployment bar from the children of a grid and turns a released drag into a squad
 * spawn. On enable, each slot button is bound either to a fixed tutorial roster or to the player
 * unit whose battle deck position matches the slot index. When a dragged button is released, its
 * position goes from UI-camera screen space onto the y = 0 ground plane through the main camera.
 * The player's squad then spawns the unit there or at its team's edge.
 */
using PlayerUnitsModule;
using CharacterModule;

using System.Collections.Generic;
using UnityEngine;

public class CharacterSelection : MonoBehaviour
{
    private List<Transform> characterSlots;
    public UIGrid characterGrid;

    public void OnEnable()
    {
        if (characterGrid)
            characterSlots = characterGrid.GetChildList();

        if (characterSlots.Count > 0)
        {
            // The tutorial branch indexes the first four slots directly, so the grid needs at
            // least four children, each with a CharacterSelectionButton. The NONE entry makes the
            // fourth button hide itself.
            if (TutorialManager.Instance.IsInTutorial())
            {
                CharacterManager.CharacterTypes[] _types = new CharacterManager.CharacterTypes[]
                {
                CharacterManager.CharacterTypes.LIGHT_INFANTRY,
                CharacterManager.CharacterTypes.MORTAR,
                CharacterManager.CharacterTypes.HEAVY_INFANTRY,
                CharacterManager.CharacterTypes.NONE
                };
                // Show Only what tutorial want to player see.
                for (int i = 0; i < _types.Length; i++)
                {
                    CharacterSelectionButton csb = characterSlots[i].GetComponent<CharacterSelectionButton>();
                    PlayerUnit _unit = new PlayerUnit(_types[i]);
                    csb.Initialize(_unit);
                }
            }
            else
            {
                for (int i = 0; i < characterSlots.Count; i++)
                {
                    CharacterSelectionButton csb = characterSlots[i].GetComponent<CharacterSelectionButton>();
                    if (csb != null)
                    {
                        // A slot with no matching deck position gets null, which makes the button
                        // deactivate itself.
                        PlayerUnit _unit = GetPlayerUnitInSlot(i);
                        csb.Initialize(_unit);
                    }
                }
            }
        }
    }

    private PlayerUnit GetPlayerUnitInSlot(int slot)
    {
        List<PlayerUnit> _units = PlayerUnitsManager._playerunits;
        for (int i = 0; i < _units.Count; i++)
        {
            // Only the first unit with a matching position is used; any later duplicate is
            // ignored.
            if (_units[i].BattleDeckPosition == slot)
               return _units[i];
        }
        return null;
    }

    public void OnDragEnd(Transform obj)
    {
        // Drops are ignored until a match manager exists and reports the match as started.
        if (!MatchManager.instance || !MatchManager.instance.matchStarted)
            return;

        Vector3 dropScreenPos = UICamera.currentCamera.WorldToScreenPoint(obj.position);
        CharacterSelectionButton csb = obj.GetComponent<CharacterSelectionButton>();
        if (csb)
        {
            Spawn(csb._unit, (Vector2)dropScreenPos);
        }
    }

    void Spawn(PlayerUnit unit, Vector2 pos)
    {
        Vector3 dropWorldPos = ScreenToWorldPlane(pos);

        Vector3 spawnPos = dropWorldPos;
        // Paratroopers land exactly where they were dropped; every other type is moved to its
        // side's spawn edge. The drop point is still passed on as a second target.
        if (unit.Type != CharacterManager.CharacterTypes.PARATROOPER)
            spawnPos = FindNearestSpawnPos(dropWorldPos);

        Squad.playerInstance.SpawnSquadAt(unit, spawnPos, dropWorldPos);
    }

    internal Vector3 ScreenToWorldPlane(Vector3 pos)
    {
        Vector3 dropWorldPos = Vector3.zero;
        // The ground is the plane y = 0 with an upward normal. If the ray is parallel to it or
        // points away from it, the raycast fails and the drop resolves to the world origin.
        Plane plane = new Plane(Vector3.up, Vector3.zero);
        Ray ray = UnityEngine.Camera.main.ScreenPointToRay(pos);
        float hit;
        if (plane.Raycast(ray, out hit))
        {
            dropWorldPos = ray.GetPoint(hit);
        }
        return dropWorldPos;
    }

    internal Vector3 FindNearestSpawnPos(Vector3 pos)
    {
        bool _isPlayerTeam = !Squad.playerInstance ? false : Squad.playerInstance.team == 0;
        // Only the x coordinate changes. A drop at (12, 0, 30) becomes (-50, 0, 30) for team 0 and
        // (50, 0, 30) for any other team, including when there is no player squad.
        return new Vector3(_isPlayerTeam ? -50f : 50f, pos.y, pos.z);
    }
}

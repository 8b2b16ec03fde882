/*
 * When a CharacterSelectionButton object is cloned, adds a range indicator to the clone's widget.
 * It sizes and shows the indicator from the template unit's weapon range, looked up through its
 * character stats. The indicator is destroyed together with this object.
 */
using UnityEngine;

public class RangeIndicatorDragObject : MonoBehaviour
{

    RangeIndicator rangeObj;

    internal void OnClone(GameObject source)
    {
        CharacterSelectionButton template = source.GetComponent<CharacterSelectionButton>();
        // Returns without an indicator unless both source and clone carry the button.
        if (!template) return;

        CharacterSelectionButton clone = GetComponent<CharacterSelectionButton>();
        if (!clone) return;

        // Created before the stats lookup, so a unit or stat that is missing leaves a hidden
        // indicator that OnDestroy still removes.
        rangeObj = GUIManager.instance.AddRangeIndicator(clone._widget, Vector3.zero);

        if (clone && template._unit && rangeObj)
        {
            CharacterModule.CharacterStat charStat = CharacterModule.CharacterManager.GetCharacterStats(
                template._unit.Type, template._unit.Rank, template._unit.Level);
            if (charStat)
            {
                // The weapon is looked up by the weapon, rank and level from the character stats,
                // not by the unit's own values.
                WeaponModule.WeaponStat wStat = WeaponModule.WeaponManager.instance.GetWeaponStats(charStat.Weapon, charStat.Rank, charStat.Level);
                if (wStat)
                {
                    rangeObj.SetRange(wStat.range);
                    rangeObj.ShowBar();
                }
            }
        }
    }

    void OnDestroy()
    {
        if (rangeObj)
        {
            Destroy(rangeObj.gameObject);
        }
    }
}

/*
 * Toggles a unit's selected state on click, shows that state through an icon and a label color,
 * and broadcasts it with the unit id through a static callback.
 */
using System;
using UnityEngine;

public class UnitSelectItem : UnitDragItem
{
    protected override void OnClick()
    {
		if (mDragging)
			return;
		
        if(!selected)
        {
            // Only new selections are blocked while a rank-up or max level is pending; deselecting
            // stays allowed.
            if(UnitUpgradePanel.rankLvlUP || UnitUpgradePanel.maxLevel)
                return;
        }

        selected = !selected;

        RefreshSelectUI();
    
        if (onUnitSelected != null && _playerUnit != null)
        {
            onUnitSelected(selected, _playerUnit.Id);
        }
    }

    private bool selected = false;
    public GameObject selectIcon;

    /// <summary>
    /// Static, so every item shares one handler list.
    /// </summary>
    public static Action<bool, string> onUnitSelected;

    private Color m_SelectedFuseColor = new Color(0f, 1f, 0f);
    private Color m_UnselectedFuseColor = new Color(1f, 1f, 1f);

    private void RefreshSelectUI()
    {
		if (selectIcon == null)
			return;

        if (fuseXPLabel)
        {
            fuseXPLabel.color = selected ? m_SelectedFuseColor : m_UnselectedFuseColor;
        }

        NGUITools.SetActive(selectIcon, selected);
    }
}

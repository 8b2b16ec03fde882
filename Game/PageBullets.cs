/*
 * Keeps a row of page bullets and moves the selected marker onto the current page's bullet.
 * InitBullets grows the bullet pool to the requested count, wires each new button to call
 * SelectPage with its page number, shows only the first count bullets, repositions the grid and
 * calls SetPage, which clamps the index and snaps the marker.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PageBullets : MonoBehaviour
{
	public Transform selected;
	
	public GameObject bulletPrefab;
		
	public UIGrid grid;
	
	// Event target that receives click for changing page
	public GameObject selectPageEventTarget;
	
	/// <summary>
	/// Each entry holds a bullet's transform, object and button; entries are only hidden, never
	/// removed, so later calls reuse them.
	/// </summary>
	List<Tuple<Transform, GameObject, UIButton>> bullets = new List<Tuple<Transform, GameObject, UIButton>>();
	
	public int currentIndex = -1;
	
	public void InitBullets(int count, int pageIndex = 0)
	{
		if(bulletPrefab == null)
		{
			return;
		}
		
		// Starts at the pool size, so only missing bullets are created and asking for fewer
		// creates none.
		for (int i = bullets.Count; i < count; i++)
		{
			var go = Instantiate(bulletPrefab);
			go.name = i.ToString();
			var trans = go.transform;
			if (grid)
			{
				trans.parent = grid.transform;
				trans.ResetLocal();
			}
			var button = go.GetComponent<UIButton>();
			bullets.Add(new Tuple<Transform, GameObject, UIButton>(trans, go, button));
			
			// Determine event target
			// First look explicitly specified event target
			MonoBehaviour eventTargetComponent = null;
			if(selectPageEventTarget != null)
			{
				eventTargetComponent = selectPageEventTarget.GetComponent<UnitScroller>();
				if(eventTargetComponent == null)
				{
					eventTargetComponent = selectPageEventTarget.GetComponent<SquadSelectionScreen>();
				}
			}
			
			// If no event target explicitly specified,
			// fall back to the squad selection screen
			if(eventTargetComponent == null)
			{
				if(SquadSelectionScreen.instance != null)
				{
					eventTargetComponent = SquadSelectionScreen.instance;
				}
			}
			
			if(eventTargetComponent != null && button != null)
			{
				EventDelegate ev = new EventDelegate(eventTargetComponent, "SelectPage");
				// The loop index is the page number passed, so bullet 2 selects page 2.
				ev.parameters[0].value = i;
				EventDelegate.Add(button.onClick, ev);
			}
		}
		
		for (int i = 0; i < bullets.Count; i++)
		{
			NGUITools.SetActive(bullets[i].Item2, i < count);
		}
		
		if (grid)
		{
			grid.Reposition();
		}
		
		SetPage(pageIndex);
	}
	
	public void SetPage(int index)
	{
		if (bullets.Count == 0)
		{
			return;
		}
		
		// Example: with 3 bullets, index -1 becomes 0 and index 7 becomes 2.
		index = Mathf.Clamp(index, 0, bullets.Count - 1);
		currentIndex = index;
		
		if (selected)
		{
			var trans = bullets[currentIndex].Item1;
			Vector3 a = trans.position;
			
			// at the moment we force the new position immediately, instead of smoothly transition
			if(selected.position.x != a.x)
			{
				selected.position = a;
			}
		}
	}
}

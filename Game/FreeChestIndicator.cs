/*
 * Shows the free-chest count from FreeChestManager, refreshing once in Start and again on each
 * onChestUpdated until OnDestroy; the label and background hide when the count is zero or less.
 */
using UnityEngine;

public class FreeChestIndicator : MonoBehaviour 
{
	public UILabel	freeChestLabel;
	public UISprite freeChestBackground;
	
	void Start() 
	{
		FreeChestManager.onChestUpdated += RefreshChestIndicator;
		RefreshChestIndicator();
	}
	
	void OnDestroy() 
	{
		FreeChestManager.onChestUpdated -= RefreshChestIndicator;
	}
	
	void RefreshChestIndicator()
	{
		// Skips until both the manager's interval and chest status are initialised.
		if(this == null || FreeChestManager.intervalInited == false || FreeChestManager.chestStatusInited == false)
		{
			return;
		}
		
		if(freeChestLabel != null)
		{
			freeChestLabel.enabled = FreeChestManager.currentChestAmount > 0;
			freeChestLabel.text = FreeChestManager.currentChestAmount.ToString();
		}
		
		if(freeChestBackground != null)
		{
			freeChestBackground.enabled = FreeChestManager.currentChestAmount > 0;
		}
	}
}

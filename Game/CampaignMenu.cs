/*
 * Fills a UIGrid with one CampaignItem per configured campaign battle. On every enable it
 * recomputes which battles are locked and selected from the player's campaign progress. The battle
 * button starts a campaign match for the selected unlocked item after waiting for player units,
 * weapon stats, character stats and configs to load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CampaignMenu : MonoBehaviour {
	
	public UIGrid m_CampaignGrid;
	public UIButton m_BattleButton;
	
	private bool populated = false;
	
	void OnEnable () {
		Refresh();
	}
	
	/**
	 * 	POPULATE GRID
	 **/
	void PopulateGrid () {
		// populated is set only after a complete pass, so an early return when the prefab fails to
		// load lets the next Refresh try again.
		if(populated || !m_CampaignGrid) {
			return;
		}
		
		CampaignBattleData nextBattle = ConfigData.GetCampaignConfig().GetNextBattle(ProfileManager.m_CampaignProgress);
		
		foreach(KeyValuePair<int, CampaignBattleData> kvp in ConfigData.GetCampaignConfig().GetData()) {
			
			GameObject prefab = Resources.Load<GameObject>("GUI/CampaignItem");
			if(!prefab) {
				return;
			}
			
			GameObject instantiated = Instantiate<GameObject>(prefab);
			if(!instantiated) {
				break;
			}
			
			CampaignItem item = instantiated.GetComponent<CampaignItem>();
			if(!item) {
				continue;
			}
			
			item.SetData(kvp.Value);
			// Battles with a higher index than the next battle are locked, so with next battle 3,
			// battles 1 to 3 are unlocked and 3 is selected. With no next battle nothing is locked
			// and every item is selected in turn, which leaves the last one selected. SetLocked
			// runs first so that SetSelected enables the button from the new lock state.
			item.SetLocked((nextBattle != null && nextBattle.BattleIndex < kvp.Key));
			item.SetSelected(nextBattle == null || nextBattle.BattleIndex == kvp.Key);
			
			item.m_BattleButton = m_BattleButton;
			
			Transform t = instantiated.transform;
			t.parent = m_CampaignGrid.transform;
			t.localScale = Vector3.one;
		}
		
		m_CampaignGrid.Reposition();
		populated = true;
	}
	
	/**
	 * 	REFRESH
	 **/
	void Refresh () {
		if(!m_CampaignGrid) {
			return;
		}
		
		if(!populated) {
			PopulateGrid();
		}
		
		CampaignBattleData nextBattle = ConfigData.GetCampaignConfig().GetNextBattle(ProfileManager.m_CampaignProgress);
		
		var children = m_CampaignGrid.GetChildList();
		for(int x=0; x<children.Count; x++) {
			Transform t = children[x];
			if(!t.gameObject.activeInHierarchy) {
				continue;
			}
			CampaignItem item = t.GetComponent<CampaignItem>();
			if(!item) {
				continue;
			}
			item.SetLocked((nextBattle != null && nextBattle.BattleIndex < item.m_BattleId));
			item.SetSelected(nextBattle == null || nextBattle.BattleIndex == item.m_BattleId);
		}
	}
	
	/**
	 * 	BATTLE CLICKED
	 **/
	public void OnBattleClicked () {
		
		if(!CampaignItem.m_SelectedItem || CampaignItem.m_SelectedItem.IsLocked()) {
			return;
		}
		
		NGNetworkManager.instance._matchType = MatchType.CampaignMatch;
		GUIManager.instance.ShowConnectingScreen(MatchType.CampaignMatch);
		StartCoroutine(WaitForRequests());
	}
	
	/**
	 * 	WAIT FOR REQUESTS
	 **/
	private IEnumerator WaitForRequests () {
		while (PlayerUnitsModule.PlayerUnitsManager.playerUnitsLoaded == false) {
			yield return null;
		}
		while (WeaponModule.WeaponManager.weaponStatsLoaded == false)
			yield return null;
		while (CharacterModule.CharacterManager.characterStatsLoaded == false)
			yield return null;
		while (ConfigData.ConfigsLoaded() == false)
			yield return null;
		NGNetworkManager.instance.SetupCampaignMatch();
	}
	
}

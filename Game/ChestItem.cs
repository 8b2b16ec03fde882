/*
 * Lists chest offers in a centered NGUI grid and shows the selected chest's name, content, cost
 * and unlock button. ChestItem holds one chest's data and picks its sprite and affordability from
 * its currency. ChestMenu creates one item per configured chest, tracks the selection through the
 * static ChestItem.m_SelectedItem updated by UICenterOnChild's onCenter, and redraws the detail
 * panel in Refresh. For free chests the unlock button and timer follow
 * FreeChestManager.currentChestAmount, which is updated through onChestUpdated while the menu is
 * enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChestItem : MonoBehaviour {

    public GameObject freeChestAmountIndicator;
	public string m_Id = string.Empty;
	public string m_ChestName = string.Empty;
	public string m_ContentDescription = string.Empty;
	public InGameCurrency m_Currency = InGameCurrency.NONE;
	public int m_Cost = 0;
	public UISprite m_Sprite;
	
	internal static ChestItem m_SelectedItem;
	
	internal void PopulateFromData (ChestData data) {
		m_Id = data.Id;
		m_ChestName = data.Name;
		m_ContentDescription = data.ContentDescription;
		m_Currency = data.Currency;
		m_Cost = data.Cost;
		
		switch(m_Currency) {
		case InGameCurrency.GOLDEN_KEYS: m_Sprite.spriteName = "Premium_Supply_Box_1"; break;
		case InGameCurrency.FREE: m_Sprite.spriteName = "Free_Supply_Box_1"; break;
		default: m_Sprite.spriteName = "Normal_Supply_Box_1"; break;
		}

	    if (freeChestAmountIndicator != null)
	    {
	        NGUITools.SetActive(freeChestAmountIndicator, m_Currency == InGameCurrency.FREE);
	    }
	    
		
	}
	
	/// <summary>
	/// FREE and NONE always pass, while key and gold currencies need a balance of at least m_Cost:
	/// with a cost of 50, a balance of 50 passes and 49 fails. Any other value fails.
	/// </summary>
	internal bool CanAfford () {
		bool canAfford = false;
		switch(m_Currency) {
		case InGameCurrency.FREE: canAfford = true; break;
		case InGameCurrency.GOLD: canAfford = ProfileManager.m_PlayerGold >= m_Cost; break;
		case InGameCurrency.GOLDEN_KEYS: canAfford = ProfileManager.m_PlayerGoldenKeys >= m_Cost; break;
		case InGameCurrency.SILVER_KEYS: canAfford = ProfileManager.m_PlayerSilverKeys >= m_Cost; break;
		case InGameCurrency.NONE: canAfford = true; break;
		default: canAfford = false; break;
		}
		return canAfford;
	}
	
}

public class ChestMenu : MonoBehaviour {
	
	public UIGrid m_ChestGrid;
	public UICenterOnChild m_CenterScript;
	
	public UILabel m_ItemNameLabel;
	public UILabel m_ItemDescriptionLabel;
	public UILabel m_ItemContentDescriptionLabel;
	public UILabel m_ItemCostLabel;
	public UILabel m_ItemFreeLabel;
	public UISprite m_ItemCurrencySprite;
	
	public UIButton m_UnlockButton;

    public GameObject freeChestIndicator;
    public UILabel freeChestTimer;

	public Color m_ItemNameGoldColor = new Color(249f/255f, 189f/255f, 59f/255f);
	public Color m_ItemNameFreeColor = new Color(101f/255f, 201f/255f, 53f/255f);
	public Color m_ItemNameColor = new Color(1f, 1f, 1f);
	
	void Start () {
		Subscribe();
		PopulateGrid();
	}
	
	void OnDestroy () {
		UnSubscribe();
	}
	
	void OnEnable ()
	{
		Refresh();
	    FreeChestManager.onChestUpdated += UpdateIndicatorVisibility;
	}

    void OnDisable()
    {
        FreeChestManager.onChestUpdated -= UpdateIndicatorVisibility;
    }
	
	void Subscribe () {
		// Removing first keeps OnItemChanged from being added twice if this runs again.
		UnSubscribe();
		if(m_CenterScript) {
			m_CenterScript.onCenter += OnItemChanged;
		}
	}
	
	void UnSubscribe () {
		if(m_CenterScript) {
			m_CenterScript.onCenter -= OnItemChanged;
		}
	}
	
	void PopulateGrid () {
		
		if(!m_ChestGrid) {
			return;
		}
		
		foreach(KeyValuePair<string, ChestData> kvp in ConfigData.GetChestConfig().GetData()) {
			
			// Each item is instantiated from the GUI/ChestItem resource; a failed instantiate
			// stops the loop, but the grid is still repositioned and refreshed.
			GameObject instantiated = Instantiate(Resources.Load("GUI/ChestItem")) as GameObject;
			if(!instantiated) {
				break;
			}
			
			ChestItem item = instantiated.GetComponent<ChestItem>();
			if(!item) {
				continue;
			}
			
			item.PopulateFromData(kvp.Value);
			
			// The static selection outlives this menu, so the first created chest is chosen only
			// when no chest was selected before.
			if(ChestItem.m_SelectedItem == null) {
				ChestItem.m_SelectedItem = item;
			}
			
			Transform t = instantiated.transform;
			t.parent = m_ChestGrid.transform;
			t.localScale = Vector3.one;
		}
		
		m_ChestGrid.Reposition();
		Refresh();
		
	}
	
	void OnItemChanged (GameObject obj) {
		// obj is the centered grid child; if it has no ChestItem the selection becomes null and
		// Refresh leaves the panel unchanged.
		ChestItem.m_SelectedItem = obj.GetComponent<ChestItem>();
		Refresh();
	}
	
	internal void Refresh () {
		if(!m_ChestGrid) {
			return;
		}
		if(!ChestItem.m_SelectedItem) {
			return;
		}
		
		ChestItem si = ChestItem.m_SelectedItem;
		
		// Name label.
		if(m_ItemNameLabel) {
			m_ItemNameLabel.text = si.m_ChestName;
			switch(si.m_Currency) {
			case InGameCurrency.GOLDEN_KEYS:
				m_ItemNameLabel.color = m_ItemNameGoldColor; break;
			case InGameCurrency.FREE:
				m_ItemNameLabel.color = m_ItemNameFreeColor; break;
			default:
				m_ItemNameLabel.color = m_ItemNameColor; break;
			}
		}
		// Content label.
		if(m_ItemContentDescriptionLabel) {
			m_ItemContentDescriptionLabel.text = si.m_ContentDescription;
		}
		// Cost label.
		if(m_ItemCostLabel) {
			m_ItemCostLabel.text = si.m_Cost.ToString();
		}
		if(m_ItemCostLabel) {
			// A free chest hides the cost and currency icon and shows the free label instead.
			NGUITools.SetActive(m_ItemCostLabel.gameObject, si.m_Currency != InGameCurrency.FREE);
		}
		// Cost sprite.
		if(m_ItemCurrencySprite) {
			switch(si.m_Currency) {
			case InGameCurrency.GOLDEN_KEYS:
				m_ItemCurrencySprite.spriteName = "Premium_Key"; break;
			default:
				m_ItemCurrencySprite.spriteName = "Normal_Key"; break;
			}
			
			NGUITools.SetActive(m_ItemCurrencySprite.gameObject, si.m_Currency != InGameCurrency.FREE);
		}
		if(m_ItemFreeLabel) {
			NGUITools.SetActive(m_ItemFreeLabel.gameObject, si.m_Currency == InGameCurrency.FREE);
		}
		if(m_UnlockButton) {
			m_UnlockButton.isEnabled = si.CanAfford();
		    // For a free chest the button is shown only while FreeChestManager reports chests
		    // left, and the timer is shown otherwise; paid chests always show the button and hide
		    // the timer.
		    if (si.m_Currency == InGameCurrency.FREE)
		    {
		        UpdateIndicatorVisibility();
		    }
		    else
		    {
                NGUITools.SetActive(m_UnlockButton.gameObject, true);
		        if (freeChestTimer != null)
		        {
		            freeChestTimer.enabled = false;
		        }
		    }
		    

		}
		if (freeChestIndicator != null)
		{
		    NGUITools.SetActive(freeChestIndicator, si.m_Currency == InGameCurrency.FREE);
		}
	}

    void UpdateIndicatorVisibility()
    {
        // Updates are ignored unless a free chest is selected, so chest count changes never hide
        // the button of a paid chest.
        if (!ChestItem.m_SelectedItem || ChestItem.m_SelectedItem.m_Currency != InGameCurrency.FREE)
        {
            return;
        }
        NGUITools.SetActive(m_UnlockButton.gameObject, FreeChestManager.currentChestAmount > 0);
        if (freeChestTimer != null)
        {
            freeChestTimer.enabled = FreeChestManager.currentChestAmount <= 0;
        }
    }
}

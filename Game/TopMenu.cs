/*
 * Shows the player's gold, silver keys and golden keys from ProfileManager, refreshing on each
 * OnEnable and on every OnCurrencyUpdate from Start until OnDestroy.
 */
using UnityEngine;

public class TopMenu : MonoBehaviour
{
	public UILabel	m_GoldLabel;
	public UILabel	m_SilverKeysLabel;
	public UILabel	m_GoldenKeysLabel;
			
	void Start()
	{
		ProfileManager.OnCurrencyUpdate += Refresh;
	}
	
	void OnDestroy()
	{
		ProfileManager.OnCurrencyUpdate -= Refresh;
	}
	
	void OnEnable()
	{
		Refresh();
	}

	void Refresh()
	{
		// Updates while inactive are skipped; OnEnable refreshes again when the object returns.
		if(this == null || gameObject == null || !gameObject.activeSelf)
		{
			return;
		}

		if(m_GoldLabel)
		{
			m_GoldLabel.text = ProfileManager.m_PlayerGold.ToString();
		}
		
		if(m_SilverKeysLabel)
		{
			m_SilverKeysLabel.text = ProfileManager.m_PlayerSilverKeys.ToString();
		}
		
		if(m_GoldenKeysLabel)
		{
			m_GoldenKeysLabel.text = ProfileManager.m_PlayerGoldenKeys.ToString();
		}
	}
}

/*
 * Shows a bottom-menu button as selected when GUIManager's current panel equals its m_MenuPanel,
 * and asks GUIManager to change panel on click. Items hear OnPanelChanged from Start to OnDestroy
 * and recheck on OnEnable; the static m_SelectedItem lets a newly selected item deselect the
 * previous one.
 */
using UnityEngine;

public class BottomMenuItem : MonoBehaviour
{
	public static BottomMenuItem m_SelectedItem;
	public UILabel m_Label;
	public UILabel m_SelectedLabel;
	public UISprite	m_Sprite;
	public UISprite m_LineSprite;
	public GUIManager.Panel m_MenuPanel;
		
	bool m_Selected;
	
	void Start()
	{
		Subscribe();
	}
	
	void OnDestroy()
	{
		UnSubscribe();
	}
	
	void Subscribe()
	{
		// Removing the handler first means a repeated call cannot register it twice.
		UnSubscribe();
		GUIManager.OnPanelChanged += OnPanelChanged;
	}
	
	void UnSubscribe()
	{
		GUIManager.OnPanelChanged -= OnPanelChanged;
	}
	
	void OnEnable()
	{
		OnPanelChanged();
	}
	
	void SetSelected(bool selected)
	{
		if(selected && m_SelectedItem != null && m_SelectedItem != this)
		{
			m_SelectedItem.SetSelected(false);
		}
		
		m_Selected = selected;
			
		if(selected)
		{
			m_SelectedItem = this;
		}
		
		Refresh();
	}
	
	void Refresh()
	{
		NGUITools.SetActive(m_Label, !m_Selected);
		NGUITools.SetActive(m_SelectedLabel, m_Selected);
		NGUITools.SetActive(m_LineSprite, m_Selected);
		
		if(m_Sprite)
		{
			m_Sprite.alpha = m_Selected? 1.0f : 0.9f;
		}
	}
	
	public void OnClick()
	{
		GUIManager.instance.ChangeTo(m_MenuPanel);
	}
		
	void OnPanelChanged()
	{
		SetSelected(GUIManager.CurrentPanel == m_MenuPanel);
	}
}

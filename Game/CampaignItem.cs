/*
 * Drives one entry of a campaign battle list. Battle data copied in by SetData is shown through
 * NGUI sprites and labels, which are tinted by lock state. When the entry is selected, a line fill
 * and a letter-by-letter text animation reveal it. Selection is exclusive through the static
 * m_SelectedItem: selecting an item deselects the previous one, enables the shared battle button
 * only for an unlocked battle, and centers the item in a parent UICenterOnChild. Refresh reapplies
 * the stored state on Start and on every enable, so the setters can be called before the object is
 * active.
 */
using UnityEngine;
using System.Collections;

public class CampaignItem : MonoBehaviour {
	
	public string m_BattleTitle = string.Empty;
	public string m_BattleName = string.Empty;
	public string m_BattleDescription = string.Empty;
	public string m_TitleText = string.Empty;
	public Color m_UnlockedColor = new Color(232f, 0f, 0f);
	public Color m_LockedColor = new Color(255, 255, 255);
	public int m_BattleId;
	
		
	/// <summary>
	/// Items start locked and only SetLocked changes this; SetSelected reads it through IsLocked to
	/// enable the battle button.
	/// </summary>
	private bool m_Locked = true;
	
	internal bool IsLocked() {
		return m_Locked;
	}
	
	internal CampaignBattleData m_Data = null;

	public UISprite m_ItemLine;
	public UISprite m_ItemDot;
	public UIButton m_ItemButton;
	public UISprite m_TitleLine; 
	public UILabel m_TitleLabel;
	public UISprite m_SelectedLine;
	public UILabel m_BattleTitleLabel;
	public UILabel m_BattleNameLabel;
	public UISprite m_BonusDot;
	public UILabel m_BonusLabel;
	public Transform m_CenterTarget;
	public UIButton m_BattleButton;
	
	public float letterAnimSpeed = 15f;
	public float lineAnimSpeed = 4f;
	
	private bool m_Selected = false;
	internal static CampaignItem m_SelectedItem;
	private bool m_BonusLevel = false;
	
	void Start () {
		Refresh();
	}
	
	void OnEnable() {
		Refresh();
	}

	void OnDisable() {
		// Dropping the handle lets AnimateLetters start a fresh text animation on the next enable,
		// and blanking the labels keeps stale text from showing then.
		textAnimatorCoroutine = null;
		if(m_BattleTitleLabel) {
			m_BattleTitleLabel.text = string.Empty;
		}
		if(m_BattleNameLabel) {
			m_BattleNameLabel.text = string.Empty;
		}
	}
	
	void Refresh() {
		AnimateLetters();
		SetSelected(m_Selected);
		SetLocked(m_Locked);
		SetTitle(m_TitleText);
		SetBonusLevel(m_BonusLevel);
	}
	
	Coroutine textAnimatorCoroutine;
	void AnimateLetters() {

		// The stored handle keeps a second text animation from starting while one runs; the line
		// animation is started alongside it without such a guard.
		if(m_Selected && textAnimatorCoroutine == null) {
			if(!string.IsNullOrEmpty(m_BattleTitle) || !string.IsNullOrEmpty(m_BattleName)) {
				textAnimatorCoroutine = StartCoroutine(TextAnimation());
				StartCoroutine(LineAnimation());
			}
		}
	}
	
	IEnumerator LineAnimation ()
	{
		float progression = 0;
		// The fill grows by deltaTime times lineAnimSpeed each frame, so with the default of 4 the
		// line is full after about a quarter second, and the last step can overshoot 1.
		while(Application.isPlaying && m_SelectedLine != null && progression <= 1f){
			progression += Time.deltaTime * lineAnimSpeed;
			m_SelectedLine.fillAmount = progression;
			yield return null;
		}
		
		yield return null;
	}
	
	IEnumerator TextAnimation ()
	{
	
		if(m_BattleTitleLabel) {
			m_BattleTitleLabel.text = string.Empty;
		}
		if(m_BattleNameLabel) {
			m_BattleNameLabel.text = string.Empty;
		}
		
		yield return new WaitForSeconds(0.1f);
		
		int currentLetter = 0;
		float progression = 0;
		
		// progression grows by deltaTime times letterAnimSpeed, so each string takes about 1/15
		// second whatever its length: at 60 fps it adds 0.25 per frame, and an 8-letter title
		// shows 0, 2, 4, 6, then 8 letters, which ends the loop.
		while(Application.isPlaying && m_BattleTitleLabel != null && currentLetter < m_BattleTitle.Length){
			currentLetter = Mathf.Min((int)(progression * m_BattleTitle.Length), m_BattleTitle.Length );
			m_BattleTitleLabel.text = m_BattleTitle.Substring(0, currentLetter);
			progression += Time.deltaTime * letterAnimSpeed;
			yield return null;
		}
		
		currentLetter = 0;
		progression = 0;
		
		while(Application.isPlaying && m_BattleNameLabel != null && currentLetter < m_BattleName.Length){
			currentLetter = Mathf.Min((int)(progression * m_BattleName.Length), m_BattleName.Length );
			m_BattleNameLabel.text = m_BattleName.Substring(0, currentLetter);
			progression += Time.deltaTime * letterAnimSpeed;
			yield return null;
		}
		
		// Cleared when both loops finish (and on disable, which stops them), so a new animation
		// can start after this one ends.
		textAnimatorCoroutine = null;
	}
	
	internal void SetData (CampaignBattleData data) {
		m_Data = data;
		// A null argument clears m_Data but keeps the fields copied earlier, and GetSceneName then
		// falls back to its default.
		if(data == null){
			 return;
		}
		
		m_BattleId = data.BattleIndex;
		m_BattleTitle = data.BattleTitle;
		m_BattleName = data.BattleName;
		m_BattleDescription = data.BattleDescription;
		m_TitleText = data.TitleText;
		m_BonusLevel = data.BonusMap;
		
	}
	
	public void OnSelectClicked () {
		SetSelected(true);
	}
	
	internal void SetSelected (bool b) {
		// Only selecting deselects the previous item; calling this with false leaves
		// m_SelectedItem pointing at this item, and the menu's battle button still acts on it.
		if(m_SelectedItem != null && m_SelectedItem != this) {
			if(b) {
				m_SelectedItem.SetSelected(false);
			}
		}
		m_Selected = b;
		
		if(b) {
			m_SelectedItem = this;
			
			if(m_BattleButton) {
				// This reads the current lock state, so SetLocked must run first for the button to
				// match a new lock.
				m_BattleButton.isEnabled = !IsLocked();
			}
			
			if(m_CenterTarget) {
				UICenterOnChild centerOnChild = NGUITools.FindInParents<UICenterOnChild>(gameObject);
				if(centerOnChild != null && centerOnChild.enabled) {
					centerOnChild.CenterOn(m_CenterTarget);
				}
			}
		} 
		
		if(m_SelectedLine) {
			NGUITools.SetActive(m_SelectedLine.gameObject, b);
		}
		
		if(m_BattleTitleLabel) {
			NGUITools.SetActive(m_BattleTitleLabel.gameObject, b);
		}
		
		if(m_BattleNameLabel) {
			NGUITools.SetActive(m_BattleNameLabel.gameObject, b);
		}
		
		if(b) {
			AnimateLetters();
		} else {
			if(m_SelectedLine) {
				m_SelectedLine.fillAmount = 0;
			}
		}

	}
	
	internal void SetLocked (bool b) {
		m_Locked = b;
		if(m_ItemLine) {
			m_ItemLine.color = b ? m_LockedColor : m_UnlockedColor;
		}
		if(m_ItemDot) {
			m_ItemDot.color = b ? m_LockedColor : m_UnlockedColor;
		}
		if(m_BonusDot) {
			m_BonusDot.color = b ? m_LockedColor : m_UnlockedColor;
		}
		if(m_SelectedLine) {
			m_SelectedLine.color = b ? m_LockedColor : m_UnlockedColor;
		}
		
	}
	
	internal void SetTitle(string txt) {
		bool b = !string.IsNullOrEmpty(txt);
		
		if(m_TitleLine) {
			NGUITools.SetActive(m_TitleLine.gameObject, b);
		}
		if(m_TitleLabel) {
			if(b) {
				m_TitleLabel.text = m_TitleText;
			}
			NGUITools.SetActive(m_TitleLabel.gameObject, b);
		}
		
	}
	
	internal void SetBonusLevel (bool b) {
		
		m_BonusLevel = b;
		
		if(m_BonusDot) {
			NGUITools.SetActive(m_BonusDot.gameObject, b);
		}
		if(m_BonusLabel) {
			NGUITools.SetActive(m_BonusLabel.gameObject, b);
		}
		if(m_ItemDot) {
			NGUITools.SetActive(m_ItemDot.gameObject, !b);
		}
	}
	
	internal string GetSceneName () {
		
		string sceneName = "Scene4";
		if (m_Data != null) {
			switch(m_Data.Scene) {
			case "BASTOGNE": sceneName = "Scene5"; break;
			case "NORMANDY": sceneName = "Scene4"; break;
			default: sceneName = "Scene4"; break;
			}
		}
		
		return sceneName;
	}

}

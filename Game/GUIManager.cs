using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the panels and dialogs of the GUI and shows one panel at a time. Victory and defeat share
/// the results panel; CurrentPanel tells which of the two it shows.
/// </summary>
public class GUIManager : MonoBehaviour
{
	public enum Panel
	{
		MainMenu,
		Lobby,
		InGame,
		UnitInfo,
		UnitUpgrade,
		UnitInfoUpgrade,
		SquadSelection,
		RateGamePanel,
		WinMatch,
		LoseMatch,
		VictoryScreen,
		DefeatScreen
	}

	public enum Dialog
	{
		CollectDialog,
		ChestUnlockDialog,
		UnitUpgradeLoadingDialog
	}

	public static GUIManager instance;
	public static Panel CurrentPanel;
	public static Action OnPanelChanged;

	public GameObject mainMenuPanel;
	public GameObject lobbyPanel;
	public GameObject inGamePanel;
	public GameObject unitInfoPanel;
	public GameObject unitUpgradePanel;
	public GameObject unitInfoUpgradePanel;
	public GameObject squadSelectionPanel;
	public GameObject rateGamePanel;
	public GameObject resultsPanel;

	/// <summary>
	/// The tabs that switch between the main menu and the army panel, shown on both.
	/// </summary>
	public GameObject bottomMenu;

	/// <summary>
	/// The in-game map, where each unit has its dot.
	/// </summary>
	public Transform minimap;

	public GameObject collectDialog;
	public GameObject chestUnlockDialog;
	public GameObject unitUpgradeLoadingDialog;

	public GameObject loadingScreen;
	public GameObject connectingScreen;
	public GameObject campaignConnectingScreen;

	/// <summary>
	/// One bar per player index, filled by Squad.RefreshData.
	/// </summary>
	public HealthBar[] playerHealth;

	[NonSerialized]
	public GameObject currentPanel;

	Dictionary<int, TutorialHLArrow> m_Highlights = new Dictionary<int, TutorialHLArrow>();

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	void Start()
	{
		ChangeTo(Panel.MainMenu);
	}

	GameObject GetPanel(Panel panel)
	{
		switch (panel)
		{
			case Panel.MainMenu: return mainMenuPanel;
			case Panel.Lobby: return lobbyPanel;
			case Panel.InGame: return inGamePanel;
			case Panel.UnitInfo: return unitInfoPanel;
			case Panel.UnitUpgrade: return unitUpgradePanel;
			case Panel.UnitInfoUpgrade: return unitInfoUpgradePanel;
			case Panel.SquadSelection: return squadSelectionPanel;
			case Panel.RateGamePanel: return rateGamePanel;
		}
		return resultsPanel;
	}

	GameObject GetDialog(Dialog dialog)
	{
		switch (dialog)
		{
			case Dialog.CollectDialog: return collectDialog;
			case Dialog.ChestUnlockDialog: return chestUnlockDialog;
		}
		return unitUpgradeLoadingDialog;
	}

	static void SetActive(GameObject go, bool state)
	{
		if (go)
			NGUITools.SetActive(go, state);
	}

	public void ChangeTo(Panel panel)
	{
		// The match asks for Win/Lose; the results screen reads them as Victory/Defeat.
		if (panel == Panel.WinMatch)
			panel = Panel.VictoryScreen;
		else if (panel == Panel.LoseMatch)
			panel = Panel.DefeatScreen;

		GameObject target = GetPanel(panel);
		CurrentPanel = panel;
		currentPanel = target;

		GameObject[] panels = { mainMenuPanel, lobbyPanel, inGamePanel, unitInfoPanel, unitUpgradePanel, unitInfoUpgradePanel, squadSelectionPanel, rateGamePanel, resultsPanel };
		for (int i = 0; i < panels.Length; i++)
		{
			if (panels[i] != target)
				SetActive(panels[i], false);
		}
		SetActive(target, true);
		SetActive(bottomMenu, panel == Panel.MainMenu || panel == Panel.SquadSelection);

		if (OnPanelChanged != null)
			OnPanelChanged();
	}

	public void ShowDialog(Dialog dialog, bool show)
	{
		SetActive(GetDialog(dialog), show);
	}

	public void HideDialog(Dialog dialog)
	{
		ShowDialog(dialog, false);
	}

	public void ShowLoadingScreen()
	{
		SetActive(loadingScreen, true);
	}

	public void HideLoadingScreen()
	{
		SetActive(loadingScreen, false);
	}

	public void ShowConnectingScreen(MatchType matchType)
	{
		SetActive(matchType == MatchType.RankedMatch ? connectingScreen : campaignConnectingScreen, true);
	}

	public void HideConnectingScreen()
	{
		SetActive(connectingScreen, false);
		SetActive(campaignConnectingScreen, false);
	}

	public void AddTutorialHighlight(GameObject target, bool destroyOnDisable, eHighlightType type, int clicks)
	{
		AddTutorialHighlight(target, null, destroyOnDisable, type, clicks, string.Empty);
	}

	/// <summary>
	/// One arrow per target, keyed by the target's instance id. An arrow on a GUI target lives under
	/// the target, since it works in the target's local space; any other lives under the current panel.
	/// </summary>
	public void AddTutorialHighlight(GameObject target, GameObject source, bool destroyOnDisable, eHighlightType type, int clicks, string extraSprite)
	{
		if (!target)
			return;

		RemoveTutorialHighlight(target.GetInstanceID());

		GameObject go = Instantiate(Resources.Load<GameObject>("GUI/TutorialHLArrow"));
		TutorialHLArrow arrow = go.GetComponent<TutorialHLArrow>();
		arrow.DestroyOnDisable = destroyOnDisable;
		arrow.hlType = type;
		arrow.SetHighlight(target, source);
		arrow.SetClickAmount(clicks);
		arrow.SetExtraSprite(extraSprite);

		go.transform.parent = arrow.isTargetGUIElement ? target.transform : (currentPanel ? currentPanel.transform : transform);
		go.transform.ResetLocal();

		m_Highlights[target.GetInstanceID()] = arrow;
	}

	public void RemoveTutorialHighlight(int instanceId)
	{
		TutorialHLArrow arrow;
		if (!m_Highlights.TryGetValue(instanceId, out arrow))
			return;

		m_Highlights.Remove(instanceId);
		if (arrow)
			Destroy(arrow.gameObject);
	}

	/// <summary>
	/// The caller sets the range and shows it; the indicator follows the widget, or the target the
	/// caller sets, offset by offset.
	/// </summary>
	public RangeIndicator AddRangeIndicator(UIWidget target, Vector3 offset)
	{
		GameObject go = Instantiate(Resources.Load<GameObject>("GUI/RangeIndicator"));
		go.transform.parent = transform;
		go.transform.ResetLocal();

		RangeIndicator indicator = go.GetComponent<RangeIndicator>();
		indicator.targetWidget = target;
		indicator.targetOffset = offset;
		return indicator;
	}

	/// <summary>
	/// A dot on the map that follows the unit.
	/// </summary>
	public MinimapDot AddMinimapDot(Character target)
	{
		GameObject go = Instantiate(Resources.Load<GameObject>("GUI/MinimapDot"));
		go.transform.parent = minimap;
		go.transform.ResetLocal();

		MinimapDot dot = go.GetComponent<MinimapDot>();
		dot.target = target;
		return dot;
	}
}

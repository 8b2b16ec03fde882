using UnityEngine;

/// <summary>
/// The main menu's name input and battle button. The battle button starts the ranked search: the
/// listed matches go to NGNetworkManager.TryToJoin, which joins one or hosts a new one.
/// </summary>
public class LobbyMainMenu : MonoBehaviour
{
	public static LobbyMainMenu instance;

	public UIInput playerNameInput;

	void Awake()
	{
		instance = this;
	}

	public void OnBattleClicked()
	{
		NGNetworkManager manager = NGNetworkManager.instance;
		if (manager.matchMaker == null)
			manager.StartMatchMaker();

		manager.matchMaker.ListMatches(0, 20, string.Empty, manager.TryToJoin);
	}
}

/*
 * When the server loads the game scene for a player, copies that lobby player's index, name and XP
 * onto its squad and into MatchManager's static per-player fields.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NetworkLobbyHook : LobbyHook 
{ 
	public override void OnLobbyServerSceneLoadedForPlayer(NetworkManager manager, GameObject lobbyPlayer, GameObject gamePlayer)
	{
		LobbyPlayer lobby = lobbyPlayer.GetComponent<LobbyPlayer>();
		Squad squad = gamePlayer.GetComponent<Squad>();

		squad.NetworkplayerIndex = lobby.playerIndex;
		squad.Networkteam = lobby.playerIndex;
		squad.name = "Squad_" + lobby.playerName;
		squad.NetworkplayerName = lobby.playerName;
		squad.NetworkplayerXP = lobby.playerXP;
		squad.NetworkisAuthorSquad = true;

		// Index 0 fills the first slot, and any other index writes the second slot.
		if (lobby.playerIndex == 0) {
			MatchManager.initname0 = lobby.playerName;
			MatchManager.initxp0 = lobby.playerXP;
		} else {
			MatchManager.initname1 = lobby.playerName;
			MatchManager.initxp1 = lobby.playerXP;
		}
	}
}

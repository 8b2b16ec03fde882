using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A player's seat in the lobby. The local one sends the profile's name and XP to the server and
/// reports ready once the lobby is full for the match, so the lobby's countdown can start.
/// </summary>
public class LobbyPlayer : NetworkLobbyPlayer
{
    [SyncVar]
    public string playerName = string.Empty;
    [SyncVar]
    public int playerXP;

    public int playerIndex
    {
        get { return slot; }
    }

    static LobbyPlayer()
    {
        NetworkBehaviour.RegisterCommandDelegate(typeof(LobbyPlayer), kCmdCmdSetProfile, InvokeCmdCmdSetProfile);
        NetworkBehaviour.RegisterRpcDelegate(typeof(LobbyPlayer), kRpcRpcUpdateCountdown, InvokeRpcRpcUpdateCountdown);
        NetworkCRC.RegisterBehaviour("LobbyPlayer", 0);
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();

        CallCmdSetProfile(ProfileManager.m_PlayerName, ProfileManager.m_PlayerXP);
        ReadyWhenLobbyFull();
    }

    // A seat was taken: the local player may now have the opponent it waits for.
    public override void OnClientEnterLobby()
    {
        base.OnClientEnterLobby();
        foreach (NetworkLobbyPlayer slot in NGNetworkManager.instance.lobbySlots)
        {
            LobbyPlayer player = slot as LobbyPlayer;
            if (player != null && player.isLocalPlayer)
                player.ReadyWhenLobbyFull();
        }
    }

    // Ready once the lobby holds the players the match is for, so a ranked host waits for its opponent.
    void ReadyWhenLobbyFull()
    {
        int seated = 0;
        foreach (NetworkLobbyPlayer slot in NGNetworkManager.instance.lobbySlots)
        {
            if (slot != null)
                seated++;
        }
        if (!readyToBegin && seated >= NGNetworkManager.instance.PlayersForMatch)
            SendReadyToBeginMessage();
    }

    public void RemovePlayer()
    {
        if (isLocalPlayer)
        {
            ClientScene.RemovePlayer(playerControllerId);
        }
        else if (isServer)
        {
            NGNetworkManager.instance.KickPlayer(connectionToClient);
        }
    }

    [Command]
    public void CmdSetProfile(string name, int xp)
    {
        playerName = name;
        playerXP = xp;
        NGNetworkManager.instance.SetPlayerName(connectionToClient.connectionId, name);
    }

    [ClientRpc]
    public void RpcUpdateCountdown(int countdown)
    {
        // The lobby panel has no countdown view; the connecting screen stays up until the play scene.
    }

    protected static void InvokeCmdCmdSetProfile(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetProfile called on client.");
            return;
        }
        ((LobbyPlayer)obj).CmdSetProfile(reader.ReadString(), (int)reader.ReadPackedUInt32());
    }

    public void CallCmdSetProfile(string name, int xp)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetProfile called on server.");
            return;
        }

        if (isServer)
        {
            CmdSetProfile(name, xp);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSetProfile);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(name);
        networkWriter.WritePackedUInt32((uint)xp);
        SendCommandInternal(networkWriter, 0, "CmdSetProfile");
    }

    protected static void InvokeRpcRpcUpdateCountdown(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcUpdateCountdown called on server.");
            return;
        }
        ((LobbyPlayer)obj).RpcUpdateCountdown((int)reader.ReadPackedUInt32());
    }

    public void CallRpcUpdateCountdown(int countdown)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcUpdateCountdown called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcUpdateCountdown);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)countdown);
        SendRPCInternal(networkWriter, 0, "RpcUpdateCountdown");
    }

    static int kCmdCmdSetProfile = 1427193742;
    static int kRpcRpcUpdateCountdown = -1153617314;
}

using System;
using Mirror;
using UnityEngine;

/// <summary>
/// The local player's way to reach the server and every client; instance is the local player's.
/// </summary>
public class NetworkCommands : NetworkBehaviour
{
    public static NetworkCommands instance;
    public Action LevelCompleted;

    public override void OnStartLocalPlayer()
    {
        instance = this;
        base.OnStartLocalPlayer();
    }

    [Server]
    public void InvokeLevelCompleted()
    {
        RpcLevelCompleted();
    }

    [ClientRpc]
    void RpcLevelCompleted()
    {
        // Raised on each client's own local player, where its GameManager subscribed.
        instance.LevelCompleted?.Invoke();
    }

    public void ShowNetworkPopup(string text, float duration)
    {
        CmdShowNetworkPopup(text, duration);
    }

    [Command]
    void CmdShowNetworkPopup(string text, float duration)
    {
        RpcShowNetworkPopup(text, duration);
    }

    [ClientRpc]
    void RpcShowNetworkPopup(string text, float duration)
    {
        WarningText.instance.ShowText(text, duration);
    }

    [TargetRpc]
    public void ShowWarningText(NetworkConnection target, string text, float duration)
    {
        // Host mode runs this as a plain call, so it shows only for this client's connection.
        if (target == NetworkClient.connection)
        {
            WarningText.instance.ShowText(text, duration);
        }
    }

    public void NetworkDestroy(GameObject go)
    {
        CmdNetworkDestroy(go);
    }

    [Command]
    void CmdNetworkDestroy(GameObject go)
    {
        NetworkServer.Destroy(go);
    }

    public void GainAuthorityForLocalPlayer(NetworkIdentity identity)
    {
        CmdGainAuthority(identity);
    }

    [Command]
    void CmdGainAuthority(NetworkIdentity identity)
    {
        // Removed first even when this player owns it, so OnStartAuthority fires again and the
        // object's queued authority actions run.
        if (identity.connectionToClient != null)
        {
            identity.RemoveClientAuthority();
        }
        identity.AssignClientAuthority(connectionToClient);
    }

    public void RemoveAuthorityForLocalPlayer(NetworkIdentity identity)
    {
        CmdRemoveAuthority(identity);
    }

    [Command]
    void CmdRemoveAuthority(NetworkIdentity identity)
    {
        identity.RemoveClientAuthority();
    }
}

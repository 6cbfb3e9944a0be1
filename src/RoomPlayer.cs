/*
 * Tracks a connected player between lobby and level. The server adds each player to
 * GameNetworkManager.RoomPlayers and numbers it. The local player sends its saved name, and
 * reports LoadedIn after loading any scene but Lobby. Returning to the lobby resets every LoadedIn
 * flag, then each client releases its player's authority.
 */
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A player's place in the room: its index, name and whether it has loaded into the level.
/// </summary>
public class RoomPlayer : NetworkBehaviour
{
    [SyncVar]
    public int playerIndex;
    [SyncVar]
    public string DisplayName;
    [SyncVar]
    public bool LoadedIn;
    public bool InGame;

    void Awake()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    public override void OnStartServer()
    {
        GameNetworkManager.instance.RoomPlayers.Add(this);
        // The index is the list position at spawn, so the first player gets 0; it is not
        // renumbered when another player leaves.
        playerIndex = GameNetworkManager.instance.RoomPlayers.Count - 1;
        base.OnStartServer();
    }

    public override void OnStartLocalPlayer()
    {
        CmdSetDisplayName(SaveData.instance.playerPrefs.Name);
        base.OnStartLocalPlayer();
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        if (GameNetworkManager.instance != null)
        {
            GameNetworkManager.instance.RoomPlayers.Remove(this);
        }
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // InGame is not synced; every copy of this player sets it from its own scene load.
        InGame = scene.name != "Lobby";
        if (InGame && isLocalPlayer)
        {
            CmdSetLoadedIn(true);
        }
    }

    [Command]
    void CmdSetDisplayName(string displayName)
    {
        DisplayName = displayName;
    }

    [Command]
    void CmdSetLoadedIn(bool loadedIn)
    {
        LoadedIn = loadedIn;
    }

    [Command]
    public void CmdPrepareToReturnToLobby()
    {
        foreach (RoomPlayer player in GameNetworkManager.instance.RoomPlayers)
        {
            player.LoadedIn = false;
        }
        RpcPrepareToReturnToLobby();
    }

    [ClientRpc]
    void RpcPrepareToReturnToLobby()
    {
        NetworkCommands.instance.GetComponent<PlayerControl>().RemoveAllAuthority();
    }
}

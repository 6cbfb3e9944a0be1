// Stands in for Mirror networking (NetworkServer, NetworkClient), host mode: the server and the
// local client share one process and one connection object (connection 0).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror;

public static class NetworkServer
{
    internal static uint nextNetId;

    public static bool active { get; private set; }
    public static NetworkConnectionToClient localConnection { get; private set; }
    public static readonly Dictionary<int, NetworkConnectionToClient> connections = new();

    // Starts afresh with the local connection; scene objects spawn on every scene load.
    internal static void StartHost()
    {
        SceneManager.sceneLoaded -= SpawnObjects;
        SceneManager.sceneLoaded += SpawnObjects;
        connections.Clear();
        nextNetId = 0;
        active = NetworkClient.active = true;
        NetworkClient.connection = localConnection = AddConnection();
    }

    internal static NetworkConnectionToClient AddConnection() =>
        connections[connections.Count] = new NetworkConnectionToClient(connections.Count);

    // Spawns the live objects with a NetworkIdentity that are not spawned yet.
    internal static void SpawnObjects(Scene scene = default, LoadSceneMode mode = default) =>
        System.Array.ForEach(Object.FindObjectsOfType<NetworkIdentity>(), SpawnIdentity);

    public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
    {
        NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
        if (ownerConnection != null)
            identity.connectionToClient = (NetworkConnectionToClient)ownerConnection;
        SpawnIdentity(identity);
    }

    // Mirror's host order: OnStartServer, OnStartAuthority, OnStartClient, OnStartLocalPlayer.
    internal static void SpawnIdentity(NetworkIdentity identity)
    {
        if (identity.spawned)
            return;
        identity.spawned = true;
        _ = identity.netId;
        identity.ForEachBehaviour(b => b.OnStartServer());
        identity.NotifyAuthority();
        identity.ForEachBehaviour(b => b.OnStartClient());
        if (identity.isLocalPlayer)
            identity.ForEachBehaviour(b => b.OnStartLocalPlayer());
    }

    public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
    {
        conn.identity = player.GetComponent<NetworkIdentity>();
        conn.identity.connectionToClient = conn;
        SpawnIdentity(conn.identity);
        return true;
    }

    public static void Destroy(GameObject obj)
    {
        NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
        if (identity.spawned)
            identity.ForEachBehaviour(b => b.OnStopClient());
        Object.Destroy(obj);
    }
}

public static class NetworkClient
{
    public static bool active { get; internal set; }
    // In host mode the same object as NetworkServer.localConnection.
    public static NetworkConnection connection { get; internal set; }
    public static NetworkIdentity localPlayer => connection?.identity;
}

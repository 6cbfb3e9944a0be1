// Stands in for Mirror networking (NetworkServer, NetworkClient), host mode: the server and the
// local client share one process and one connection object (connection 0).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public static class NetworkServer
    {
        static uint nextNetId = 1;
        static int nextConnectionId;

        public static bool active { get; private set; }
        public static NetworkConnectionToClient localConnection { get; private set; }
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();

        // Starts afresh with the local connection; scene objects spawn on every scene load.
        internal static void StartHost()
        {
            Shutdown();
            active = NetworkClient.active = true;
            NetworkClient.connection = localConnection = AddConnection();
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        // Forgets all connections and stops server and client.
        internal static void Shutdown()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            active = NetworkClient.active = false;
            NetworkClient.connection = localConnection = null;
            connections.Clear();
            nextNetId = 1;
            nextConnectionId = 0;
        }

        internal static NetworkConnectionToClient AddConnection()
        {
            NetworkConnectionToClient conn = new NetworkConnectionToClient(nextConnectionId++);
            connections.Add(conn.connectionId, conn);
            return conn;
        }

        internal static uint NextNetId() => nextNetId++;

        static void OnSceneLoaded(Scene scene, LoadSceneMode mode) => SpawnObjects();

        // Spawns the live objects with a NetworkIdentity that are not spawned yet.
        internal static void SpawnObjects()
        {
            foreach (NetworkIdentity identity in UnityEngine.Object.FindObjectsOfType<NetworkIdentity>())
                SpawnIdentity(identity);
        }

        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("Spawn: " + obj.name + " has no NetworkIdentity");
                return;
            }
            if (ownerConnection != null)
                identity.connectionToClient = ownerConnection as NetworkConnectionToClient;
            SpawnIdentity(identity);
            identity.NotifyAuthority();
        }

        // Mirror's host order: OnStartServer, OnStartAuthority, OnStartClient, OnStartLocalPlayer.
        internal static void SpawnIdentity(NetworkIdentity identity)
        {
            if (identity.spawned)
                return;
            identity.spawned = true;
            uint unused = identity.netId;
            identity.ForEachBehaviour(b => b.OnStartServer());
            identity.NotifyAuthority();
            identity.ForEachBehaviour(b => b.OnStartClient());
            if (identity.isLocalPlayer)
                identity.ForEachBehaviour(b => b.OnStartLocalPlayer());
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (identity == null || conn.identity != null)
            {
                Debug.LogError("AddPlayer: " + player.name + " has no NetworkIdentity or the player already exists");
                return false;
            }
            conn.identity = identity;
            identity.connectionToClient = conn;
            SpawnIdentity(identity);
            return true;
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null)
                return;
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null && identity.spawned)
                identity.ForEachBehaviour(b => b.OnStopClient());
            UnityEngine.Object.Destroy(obj);
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
        // In host mode the same object as NetworkServer.localConnection.
        public static NetworkConnection connection { get; internal set; }
        public static NetworkIdentity localPlayer => connection != null ? connection.identity : null;
    }
}

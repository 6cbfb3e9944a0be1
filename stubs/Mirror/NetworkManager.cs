// Stands in for Mirror networking (NetworkManager), host mode: StartHost makes the local
// connection and its player; AddRemoteClient adds a connection standing for a remote player.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror;

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager singleton { get; internal set; }

    public GameObject playerPrefab;
    public List<GameObject> spawnPrefabs = new();

    public virtual void Awake()
    {
        DontDestroyOnLoad(gameObject);
        singleton = this;
    }

    public virtual void Start() { }

    public void StartHost()
    {
        NetworkServer.StartHost();
        NetworkServer.SpawnObjects();
        OnServerAddPlayer(NetworkServer.localConnection);
    }

    // Host hook: a further, non-local connection with its own player.
    public NetworkConnectionToClient AddRemoteClient()
    {
        NetworkConnectionToClient conn = NetworkServer.AddConnection();
        OnServerAddPlayer(conn);
        return conn;
    }

    // Loads the scene (its scene objects spawn), then re-adds players lost with the old scene.
    public void ServerChangeScene(string newSceneName)
    {
        SceneManager.LoadScene(newSceneName);
        OnServerSceneChanged(newSceneName);
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
            if (conn.identity == null)
                OnServerAddPlayer(conn);
    }

    public virtual void OnServerAddPlayer(NetworkConnectionToClient conn) =>
        NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab));

    public virtual void OnServerSceneChanged(string sceneName) { }
}

using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The room's network manager: its players, the current level and the prefabs spawned by name.
/// </summary>
public class GameNetworkManager : NetworkManager
{
    public static GameNetworkManager instance;
    public int LevelNumber;
    public LevelDifficulties levelDifficulties;
    public List<RoomPlayer> RoomPlayers = new List<RoomPlayer>();
    public Dictionary<string, GameObject> spawnablePrefabs = new Dictionary<string, GameObject>();

    /// <summary>
    /// 1 player plays the Solo level data, 2 to 3 the Band one, 4 or more the Party one.
    /// </summary>
    public LevelData levelData
    {
        get
        {
            if (RoomPlayers.Count > 3)
            {
                return levelDifficulties.PartyLevelData;
            }
            if (RoomPlayers.Count > 1)
            {
                return levelDifficulties.BandLevelData;
            }
            return levelDifficulties.SoloLevelData;
        }
    }

    public override void Awake()
    {
        base.Awake();
        // A second manager has destroyed itself in base.Awake.
        if (singleton != this)
        {
            return;
        }
        instance = this;
        foreach (GameObject prefab in spawnPrefabs)
        {
            spawnablePrefabs[prefab.name] = prefab;
        }
    }

    public void ReturnToLobby()
    {
        ServerChangeScene("Lobby");
    }
}

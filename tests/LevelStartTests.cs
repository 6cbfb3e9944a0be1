/*
 * Checks the trip from the lobby into the Forge level and back through the room players of
 * GameNetworkManager, GameManager, the cursor lock and the local body's shadow mode, plus the
 * preference and star-progress saves. Waits are set on both sides of the moment the scene
 * switches. Forge.Start may run twice in one test, and both runs keep the same save folder.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelStartTests : LevelTest
{
    static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>
    /// RoomPlayers keeps joining order, so index 0 is the local player.
    /// </summary>
    static RoomPlayer Room(int index) => GameNetworkManager.instance.RoomPlayers[index];

    [Fact]
    public void LevelStartsWhenForcedWithARemotePlayerNotLoadedIn()
    {
        Forge.Start(2);
        Run("wait 1");
        Assert.True(Room(0).LoadedIn);
        Assert.False(Room(1).LoadedIn);
        Assert.False(GameManager.instance.GameStarted);

        // The chord forces the start although Room(1) never loaded in.
        Run("key LeftShift RightShift", "wait 0.1");

        Assert.True(GameManager.instance.GameStarted);
        Assert.Equal(GameManager.instance.SpawnLocations[0].position, Player.transform.position);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        // ShadowsOnly keeps the local body out of view while it still casts a shadow.
        Assert.Equal(ShadowCastingMode.ShadowsOnly, Player.GetComponentInChildren<SkinnedMeshRenderer>().shadowCastingMode);
    }

    [Fact]
    public void CompletedLevelReturnsToTheLobbyAfterTheReturnButton()
    {
        Forge.Start();
        Run("wait 1", "look 3500 0", "press Interact", "wait 0.2");
        NetworkIdentity ore = Player.GetComponent<PlayerControl>().HoldObject.GetComponent<NetworkIdentity>();
        // Holding the ore gave this client authority, which must drop once the level ends.
        Assert.True(ore.hasAuthority);

        // LeftShift L ends the level; 1.9 s after Return the scene is still Forge, with authority
        // and LoadedIn already cleared, and at 2.1 s it is Lobby.
        Run("key LeftShift L", "wait 2", "click Return Button", "wait 1.9");

        Assert.Contains("[Return Text] Returning...", Output);
        Assert.Equal("Forge", Scene);
        Assert.False(ore.hasAuthority);
        Assert.False(Room(0).LoadedIn);

        Run("wait 0.2");

        Assert.Equal("Lobby", Scene);
        Assert.False(Room(0).InGame);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Equal(ShadowCastingMode.On, Player.GetComponentInChildren<SkinnedMeshRenderer>().shadowCastingMode);
    }

    [Fact]
    public void LevelStartsAgainAfterReturningToTheLobby()
    {
        Forge.Start();
        Run("wait 1", "key LeftShift L", "wait 2", "click Return Button", "wait 2.1");
        Assert.Equal("Lobby", Scene);

        Forge.Manager.ServerChangeScene("Forge");
        Run("wait 0.5");

        Assert.True(Room(0).InGame);
        Assert.True(Room(0).LoadedIn);
        Assert.True(GameManager.instance.GameStarted);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Single(GameNetworkManager.instance.RoomPlayers);
    }

    [Fact]
    public void PartySizePicksTheLevelDataAndRoomPlayersKeepJoiningOrder()
    {
        Forge.Start(2);
        Assert.Same(Forge.Difficulties.BandLevelData, GameManager.instance.levelData);

        Forge.Start(4);
        Assert.Same(Forge.Difficulties.PartyLevelData, GameManager.instance.levelData);
        Assert.Equal(new[] { 0, 1, 2, 3 }, GameNetworkManager.instance.RoomPlayers.ConvertAll(p => p.playerIndex));
        Assert.Same(Player.GetComponent<RoomPlayer>(), Room(0));

        Object.Destroy(Room(3).gameObject);
        Forge.Frame();
        Assert.Equal(3, GameNetworkManager.instance.RoomPlayers.Count);
        // Two players pick the band data and four pick the party data; one frame after Room(3)
        // goes, three players pick the band data again.
        Assert.Same(Forge.Difficulties.BandLevelData, GameNetworkManager.instance.levelData);
    }

    [Fact]
    public void PreferencesSaveAndLoadEveryField()
    {
        PlayerPrefs prefs = new PlayerPrefs();
        prefs.LoadData();
        Assert.Contains("Cannot find PlayerPreferences save file", Output);
        // With no file the load only warns, and the JSON match shows every field kept its default.
        Assert.Equal(JsonUtility.ToJson(new PlayerPrefs()), JsonUtility.ToJson(prefs));

        prefs.Name = "Smith";
        prefs.LastIPv4Used = "10.0.0.2";
        prefs.PreferredLobbyName = "Forge Room";
        prefs.MasterVolume = 10;
        prefs.MusicVolume = 20;
        prefs.SFXVolume = 30;
        prefs.MouseSensitivity = -40;
        prefs.ScreenMode = FullScreenMode.Windowed;
        prefs.SetResolutionData(1280, 720);
        prefs.SaveData();

        PlayerPrefs loaded = new PlayerPrefs();
        loaded.LoadData();
        // Every field, including a negative sensitivity and the resolution set through
        // SetResolutionData, survives the save and load.
        Assert.Equal(JsonUtility.ToJson(prefs), JsonUtility.ToJson(loaded));
        Assert.Equal(720, loaded.ResolutionY);

        Forge.Start();
        Assert.Equal("Smith", Room(0).DisplayName);
    }

    [Fact]
    public void LevelEndStoresTheBestStarsPerLevelAndPartySize()
    {
        Forge.Start();
        Run("wait 1");
        GameManager.instance.points = 250;
        Run("key LeftShift L");
        Assert.Equal(2, SaveData.instance.progressionData.levels.Find(p => p.level == 1 && p.partySize == "Solo").stars);

        Forge.Start();
        Run("wait 1");
        // A 50-point run must not lower the stored best of 2 stars, nor add a second entry.
        GameManager.instance.points = 50;
        Run("key LeftShift L");

        ProgressionData saved = new ProgressionData();
        saved.LoadData();
        ProgressionData.LevelProgress solo = saved.levels.Find(p => p.level == 1 && p.partySize == "Solo");
        Assert.Equal(2, solo.stars);
        Assert.Single(saved.levels);

        // Arguments are level, stars and party size: (1, 3, 1) lifts the same solo entry to 3, (2,
        // 1, 3) adds level 2, and (1, 1, 3) adds level 1 for three players under Band.
        saved.UpdateLevelProgression(1, 3, 1);
        saved.UpdateLevelProgression(2, 1, 3);
        saved.UpdateLevelProgression(1, 1, 3);
        Assert.Equal(3, saved.levels.Count);
        Assert.Equal(3, solo.stars);
        Assert.Equal(1, saved.levels.Find(p => p.level == 1 && p.partySize == "Band").stars);
    }
}

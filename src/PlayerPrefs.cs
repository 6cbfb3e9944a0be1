/*
 * Holds the player's settings with their defaults and stores them through SaveSystem under the
 * "PlayerPreferences" name. LoadData copies each field from the saved copy into this instance, and
 * SaveData writes the whole object back.
 */
using UnityEngine;

[System.Serializable]
public class PlayerPrefs : IFileData
{
    public string Name = "DefaultPlayerName";
    public string LastIPv4Used = "localhost";
    public string PreferredLobbyName = "Lobby";
    [Range(0, 100)]
    public int MasterVolume = 50;
    [Range(0, 100)]
    public int MusicVolume = 50;
    [Range(0, 100)]
    public int SFXVolume = 50;
    [Range(-50, 50)]
    public int MouseSensitivity = 0;
    public int ResolutionX = 1920;
    public int ResolutionY = 1080;
    public FullScreenMode ScreenMode;
    public void LoadData()
    {
        // With no saved file, the current values, which are the defaults unless changed, are kept
        // and only a log message is written.
        if (SaveSystem.FileExists("PlayerPreferences"))
        {
            PlayerPrefs saveData = SaveSystem.Load<PlayerPrefs>("PlayerPreferences");
            Name = saveData.Name;
            MasterVolume = saveData.MasterVolume;
            LastIPv4Used = saveData.LastIPv4Used;
            PreferredLobbyName = saveData.PreferredLobbyName;
            MusicVolume = saveData.MusicVolume;
            SFXVolume = saveData.SFXVolume;
            MouseSensitivity = saveData.MouseSensitivity;
            ResolutionX = saveData.ResolutionX;
            ResolutionY = saveData.ResolutionY;
            ScreenMode = saveData.ScreenMode;
        }
        else
        {
            Debug.Log("Cannot find PlayerPreferences save file");
        }
    }

    public void SaveData()
    {
        SaveSystem.Save(this, "PlayerPreferences");
    }

    /// <summary>
    /// Changes only the values in memory; SaveData must be called for them to persist.
    /// </summary>
    public void SetResolutionData(int xResolution, int yResolution)
    {
        ResolutionX = xResolution;
        ResolutionY = yResolution;
    }
}

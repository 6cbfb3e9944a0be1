using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The best stars reached per level and party size (Solo 1 player, Band 2 to 3, Party 4 or more).
/// </summary>
[Serializable]
public class ProgressionData : IFileData
{
    [Serializable]
    public class LevelProgress
    {
        public int level;
        public string partySize;
        public int stars;
    }

    public List<LevelProgress> levels = new List<LevelProgress>();

    public void UpdateLevelProgression(int level, int playerCount, int stars)
    {
        string partySize = playerCount > 3 ? "Party" : playerCount > 1 ? "Band" : "Solo";
        LevelProgress progress = levels.Find(p => p.level == level && p.partySize == partySize);
        if (progress == null)
        {
            levels.Add(new LevelProgress { level = level, partySize = partySize, stars = stars });
        }
        else
        {
            // A worse result never lowers the stars already earned.
            progress.stars = Mathf.Max(progress.stars, stars);
        }
    }

    public void LoadData()
    {
        if (SaveSystem.FileExists("ProgressionData"))
        {
            levels = SaveSystem.Load<ProgressionData>("ProgressionData").levels;
        }
        else
        {
            Debug.Log("Cannot find ProgressionData save file");
        }
    }

    public void SaveData()
    {
        SaveSystem.Save(this, "ProgressionData");
    }
}

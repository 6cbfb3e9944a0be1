using UnityEngine;

/// <summary>
/// Keeps the player's preferences and progression loaded across scenes.
/// </summary>
public class SaveData : MonoBehaviour
{
    public static SaveData instance;
    public PlayerPrefs playerPrefs = new PlayerPrefs();
    public ProgressionData progressionData = new ProgressionData();

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        playerPrefs.LoadData();
        progressionData.LoadData();
    }
}

/*
 * Turns objects into JSON with Unity's JsonUtility and back, one file per name. Save creates the
 * folder and overwrites any earlier file. Load throws when the file is missing, so callers check
 * FileExists first.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Saves objects as JSON files named "name.json" under Application.persistentDataPath.
/// </summary>
public static class SaveSystem
{
    public static void Save(object data, string name)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(GetPath(name), JsonUtility.ToJson(data));
    }

    public static T Load<T>(string name)
    {
        return JsonUtility.FromJson<T>(File.ReadAllText(GetPath(name)));
    }

    public static bool FileExists(string name)
    {
        return File.Exists(GetPath(name));
    }

    static string GetPath(string name)
    {
        return Path.Combine(Application.persistentDataPath, name + ".json");
    }
}

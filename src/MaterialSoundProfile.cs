/*
 * Holds a material's impact and grab sound events and serves them by the keys "impact" and "grab".
 * ConstructDictionary must run before TryGetEvent can find anything.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Audio/MaterialSoundProfile")]
public class MaterialSoundProfile : ScriptableObject
{
    public RefinedMaterialType materialType;

    public AK.Wwise.Event ImpactEvent;
    public AK.Wwise.Event GrabEvent;

    Dictionary<string, AK.Wwise.Event> EventDict = new Dictionary<string, AK.Wwise.Event>();
    /// <summary>
    /// Dictionary.Add throws on a repeated key, so a second call on the same instance fails.
    /// </summary>
    public void ConstructDictionary()
    {
        EventDict.Add("impact", ImpactEvent);
        EventDict.Add("grab", GrabEvent);
    }

    /// <summary>
    /// Returns false when the key is absent or is mapped to an unassigned event.
    /// </summary>
    public bool TryGetEvent(string key, out AK.Wwise.Event soundEvent) {
        if(EventDict.ContainsKey(key) && EventDict[key] != null) {
            soundEvent = EventDict[key];
            return true;
        }
        soundEvent = null;
        return false;
    }
}

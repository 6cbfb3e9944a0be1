/*
 * Maps each material type to its sound profile and posts sound events on items. Awake builds every
 * profile's event dictionary, including the default profile's. A lookup falls back to the default
 * profile when the item's material has no profile or its profile lacks the key.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class SoundProfileManager : MonoBehaviour
{
    public static SoundProfileManager instance;
    public MaterialSoundProfile DefaultMaterialSoundProfile;
    public List<MaterialSoundProfile> MaterialSoundProfiles = new List<MaterialSoundProfile>();

    Dictionary<RefinedMaterialType, MaterialSoundProfile> MaterialSoundProfileDictionary = new Dictionary<RefinedMaterialType, MaterialSoundProfile>();
    /// <summary>
    /// Dictionary.Add throws if two listed profiles share a materialType.
    /// </summary>
    void Awake()
    {
        instance = this;
        DefaultMaterialSoundProfile.ConstructDictionary();
        foreach(MaterialSoundProfile profile in MaterialSoundProfiles) {
            profile.ConstructDictionary();
            MaterialSoundProfileDictionary.Add(profile.materialType, profile);
        }
    }

    /// <summary>
    /// For a known material with no event under the key, the default profile is tried. The result
    /// is null when neither profile has an event.
    /// </summary>
    AK.Wwise.Event GetSoundEvent(ItemComponent item, string key)
    {
        AK.Wwise.Event eventReturn = null;
        if (MaterialSoundProfileDictionary.ContainsKey(item.materialType))
        {
            if (!MaterialSoundProfileDictionary[item.materialType].TryGetEvent(key, out eventReturn))
            {
                DefaultMaterialSoundProfile.TryGetEvent(key, out eventReturn);

            }
        }
        else
        {
            DefaultMaterialSoundProfile.TryGetEvent(key, out eventReturn);
        }
        return eventReturn;
    }
    /// <summary>
    /// Posts the event on the item's GameObject and does nothing when no event was found.
    /// </summary>
    public void PlaySoundEvent(ItemComponent item, string key) {
        AK.Wwise.Event soundEvent = GetSoundEvent(item, key);
        if(soundEvent != null) {
            soundEvent.Post(item.gameObject);
        }
    }
}

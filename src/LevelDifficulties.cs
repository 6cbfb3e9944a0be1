/*
 * Asset holding three LevelData references, one each for solo, band and party play.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Levels/LevelDifficulties")]
public class LevelDifficulties: ScriptableObject
{
    public LevelData SoloLevelData;
    public LevelData BandLevelData;
    public LevelData PartyLevelData;
}

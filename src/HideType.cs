/// <summary>
/// Names must also exist in RawMaterialType; ResourceBox parses them into it.
/// </summary>
public enum HideType
{
    RawDeerLeather
}

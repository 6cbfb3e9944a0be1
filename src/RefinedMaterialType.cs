/// <summary>
/// Kinds of refined material; member names appear inside ItemComponent.CompleteCode strings.
/// </summary>
public enum RefinedMaterialType
{
    None,
    Scrap,
    Iron,
    DeerLeather
}

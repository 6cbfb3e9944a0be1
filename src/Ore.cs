/// <summary>
/// A raw material that the smelter accepts.
/// </summary>
public class Ore : RawMaterial
{
}

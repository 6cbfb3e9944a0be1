/// <summary>
/// An unrefined material, as taken from a resource box.
/// </summary>
public class RawMaterial : CraftingItem
{
    public RawMaterialType materialType;
}

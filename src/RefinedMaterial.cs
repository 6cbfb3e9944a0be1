/// <summary>
/// A smelted or tanned material that crafting stations turn into item components.
/// </summary>
public class RefinedMaterial : CraftingItem
{
    public RefinedMaterialType materialType;
}

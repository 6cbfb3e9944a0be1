/*
 * Offers one method per anvil product. Each passes its component type to the inherited
 * CraftItemComponent and then logs the name of the held material in Argument.
 */
using Mirror;
using UnityEngine;

public class AnvilCraftingStation : CraftingStation
{
    public void CraftHammer()
    {
        CraftItemComponent(ComponentType.Hammer);
        Debug.Log("Crafted Hammer: " + Argument.name);
    }

    public void CraftMace()
    {
        CraftItemComponent(ComponentType.MaceHead);
        Debug.Log("Crafted Mace: " + Argument.name);
    }

    public void CraftHandGuard()
    {
        CraftItemComponent(ComponentType.HandGuard);
        Debug.Log("Crafted HandGuard: " + Argument.name);
    }
}

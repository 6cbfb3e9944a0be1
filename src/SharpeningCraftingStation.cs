/*
 * Adds three crafting actions, each passing its ComponentType to the base CraftItemComponent and
 * then logging the name of the base class's Argument object.
 */
using Mirror;
using UnityEngine;

public class SharpeningCraftingStation : CraftingStation
{
    public void CraftBlade()
    {
        CraftItemComponent(ComponentType.Sword);
        Debug.Log("Crafted Blade: " + Argument.name);
    }

    public void CraftDagger()
    {
        CraftItemComponent(ComponentType.Dagger);
        Debug.Log("Crafted Dagger: " + Argument.name);

    }

    public void CraftAxe()
    {
        CraftItemComponent(ComponentType.Axe);
        Debug.Log("Crafted Axe: " + Argument.name);

    }
}

/*
 * Offers the fire and ice enchantments. Each passes its type to the inherited EnchantItemComponent
 * and then logs the held object's name.
 */
using UnityEngine;
using UnityEngine.Events;
using Mirror;
using UnityEngine.EventSystems;

public class EnchantingStation : CraftingStation
{
    public void EnchantFire()
    {
        EnchantItemComponent(EnchantmentType.Fire);
        Debug.Log("Enchanted Fire: " + Argument.name);
    }

    public void EnchantIce()
    {
        EnchantItemComponent(EnchantmentType.Ice);
        Debug.Log("Enchanted Ice: " + Argument.name);
    }
}

/*
 * Adds two station actions that craft a Handle or an Extension through CraftItemComponent and log
 * the name of Argument.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using Mirror;
using Mirror.Examples.Chat;
using Mirror.Examples.MultipleScenes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class WorkCraftingStation : CraftingStation
{
    public void CraftHandle()
    {
        CraftItemComponent(ComponentType.Handle);
        Debug.Log("Crafted Handle: " + Argument.name);
    }

    public void CraftExtension()
    {
        CraftItemComponent(ComponentType.Extension);
        Debug.Log("Crafted Extension: " + Argument.name);
    }
}

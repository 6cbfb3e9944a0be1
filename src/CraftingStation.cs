/*
 * Base for stations where a player places a held object, picks an option on a wheel and gets a
 * crafted or enchanted component. Interact claims the station for the caller, records the held
 * object in Argument and opens the wheel; subclass methods such as the anvil's then call
 * CraftItemComponent or EnchantItemComponent. Crafting ends when the user's ItemGeneration reports
 * the spawned component, while enchanting goes through a server command and a client broadcast.
 * The exits shown, including a throw, pass through CompleteCrafting, which drops the event
 * subscriptions and releases the user.
 */
using UnityEngine;
using UnityEngine.Events;
using Mirror;
using UnityEngine.EventSystems;

public class CraftingStation : Workstation
{
    /// <summary>
    /// The held object given to Interact; the craft and enchant checks read it, and OptionWheel
    /// sets it and clears it after the chosen option has run.
    /// </summary>
    public GameObject Argument;
    /// <summary>
    /// Prefab found by CraftItemComponent; GenerateResult spawns it by name.
    /// </summary>
    private GameObject itemComponentPrefab;
    /// <summary>
    /// The open wheel, kept so a later Interact or StopCrafting can destroy it.
    /// </summary>
    private GameObject OptionsWheel;

    /// <summary>
    /// Entries the wheel turns into buttons, in order, clockwise from the top.
    /// </summary>
    public TriggeredAction[] Options;

    /// <summary>
    /// parameters[0] is the held object and is read without a length check. With no user yet, or
    /// the same caller, a held object opens the wheel (in place of one already open), and a throw
    /// then cancels crafting.
    /// </summary>
    public override GameObject Interact(GameObject caller, GameObject[] parameters)
    {
        // Only a null result or the caller itself lets the held object open the wheel.
        GameObject user = base.Interact(caller, parameters);
        if (user == null || user == caller)
        {
            if(parameters[0] != null)
            {
                Argument = parameters[0];
                
                if (OptionsWheel != null) Destroy(OptionsWheel);
                OptionsWheel = UISpawner.instance.SpawnOptionsWheel(this, Argument, caller);
                
                // Subscribed once per user. CompleteCrafting removes it, so every path out must go
                // through there.
                caller.GetComponent<PlayerControl>().OnThrowStart -= StopCrafting;
                caller.GetComponent<PlayerControl>().OnThrowStart += StopCrafting;
                
                return gameObject;
            }
        }
        // Reached for a second player while another holds the station.
        if(user != null && user != caller)
        {
            WarningText.instance.ShowText("Someone is already using this workstation!");
            return null;
        }
        
        // Reached when the station is free for the caller but the caller holds nothing.
        WarningText.instance.ShowText("Material is required to craft a component!");
        return null;
    }

    /// <summary>
    /// Each failure shows a warning and calls StopCrafting, which closes the wheel and releases the
    /// user. On success the station stays held until the spawned component is reported to
    /// CompleteCrafting.
    /// </summary>
    public void CraftItemComponent(ComponentType componentType)
    {
        if(Argument == null || Argument.GetComponent<RefinedMaterial>() == null)
        {
            Debug.Log("Not valid refined material to make item");
            WarningText.instance.ShowText("Requires refined material to make item component");
            StopCrafting(null);
            return;

        }
        // The prefab is picked from the component type and the held material's type through the
        // current user's ItemGeneration, so a user must be set.
        ItemGeneration itemGeneration = CurrentUser.GetComponent<ItemGeneration>();
        // DO ITEM COMPONENT BASED ON MATERIAL
        itemComponentPrefab = itemGeneration.GetItemComponentPrefab(componentType, Argument.GetComponent<RefinedMaterial>().materialType);
        if (itemComponentPrefab != null)
        {
            Debug.Log(itemComponentPrefab);
            GenerateResult();
        }
        else
        {
            WarningText.instance.ShowText("No existing item component with that material!");
            StopCrafting(null);
        }

        
    }

    /// <summary>
    /// These checks mirror those in CmdEnchantItem: the held object must be an Item with at most
    /// one component, and its first ItemComponent must not be enchanted yet. The station is
    /// released right after the command is sent, without waiting for the server.
    /// </summary>
    public void EnchantItemComponent(EnchantmentType enchantmentType)
    {
        if(Argument == null || Argument.GetComponent<Item>() == null)
        {
            WarningText.instance.ShowText("Only item components can be enchanted");
            StopCrafting(null);
            return;
        }
        if(Argument.GetComponent<Item>().Components.Count > 1)
        {
            WarningText.instance.ShowText("Requires only one component to enchant");
            StopCrafting(null);
            return;
        }
        if(Argument.GetComponentInChildren<ItemComponent>().enchantmentType != EnchantmentType.None)
        {
            WarningText.instance.ShowText("Item Component already enchanted");
            StopCrafting(null);
            return;
        }

        CmdEnchantItem(Argument.GetComponent<NetworkIdentity>(), enchantmentType);
        CompleteCrafting(null);
    }


    // Generating resulting item
    public void GenerateResult()
    {
        // Removes the held material from the user before spawning the result.
        ItemGeneration itemGeneration = CurrentUser.GetComponent<ItemGeneration>();
        CurrentUser.GetComponent<PlayerControl>().DestroyHoldObject();
        //Generate Result
        itemGeneration.OnItemComponentCrafted += CompleteCrafting;
        // The completion handler is attached before this call, so the result is caught even if the
        // event is raised during the spawn.
        itemGeneration.SpawnItemComponent(itemComponentPrefab.name, transform.position);
    }

    /// <summary>
    /// Detaches both handlers added for this use, hands a crafted object to the user when one is
    /// given, and frees the station. A null argument is the cancel or enchant path.
    /// </summary>
    void CompleteCrafting(GameObject g)
    {
        if (CurrentUser) CurrentUser.GetComponent<PlayerControl>().OnThrowStart -= StopCrafting;
        if (CurrentUser) CurrentUser.GetComponent<ItemGeneration>().OnItemComponentCrafted -= CompleteCrafting;
        if (g != null) CurrentUser.GetComponent<PlayerControl>().HoldGameObject(g);
        SetUser(null);
    }

    /// <summary>
    /// Closes the wheel first, then releases the user like a completion with no result.
    /// </summary>
    public void StopCrafting(GameObject g)
    {
        if (OptionsWheel != null) Destroy(OptionsWheel);
        CompleteCrafting(null);
    }

    /// <summary>
    /// Runs on the server under Mirror and repeats the client checks against the server's own
    /// objects. Only a defined enchantment on an unenchanted single-component item is broadcast.
    /// </summary>
    [Command]
    void CmdEnchantItem(NetworkIdentity item, EnchantmentType enchantment)
    {
        if (item == null || !System.Enum.IsDefined(typeof(EnchantmentType), enchantment)) return;
        Item target = item.GetComponent<Item>();
        if (target == null || target.Components.Count > 1) return;
        ItemComponent component = item.GetComponentInChildren<ItemComponent>();
        if (component == null || component.enchantmentType != EnchantmentType.None) return;
        RpcEnchantItem(item, enchantment);
    }

    /// <summary>
    /// Mirror invokes this on every client, so each applies the same enchantment to its copy.
    /// </summary>
    [ClientRpc]
    void RpcEnchantItem(NetworkIdentity item, EnchantmentType enchantment)
    {
        item.GetComponentInChildren<ItemComponent>().SetEnchantment(enchantment);
    }
}

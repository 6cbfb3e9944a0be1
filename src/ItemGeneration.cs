using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Spawns materials and item components from GameNetworkManager's spawnable prefabs on the server;
/// then the event of the asking player's own ItemGeneration receives the new object.
/// </summary>
public class ItemGeneration : NetworkBehaviour
{
    public Action<GameObject> OnRawMaterialGenerated;
    public Action<GameObject> OnMaterialGenerated;
    public Action<GameObject> OnItemComponentCrafted;

    public void SpawnOre(string name)
    {
        CmdSpawnMaterial(name, HoldPosition(), true);
    }

    public void SpawnRawHide(string name)
    {
        CmdSpawnMaterial(name, HoldPosition(), true);
    }

    public void SpawnRefinedMaterial(string name)
    {
        CmdSpawnMaterial(name, HoldPosition(), false);
    }

    public void SpawnItemComponent(string prefabName, Vector3 position)
    {
        CmdSpawnItemComponent(prefabName, position, EnchantmentType.None);
    }

    /// <summary>
    /// Any item component prefab; enchanted gives it Fire or Ice.
    /// </summary>
    public void SpawnRandomItemComponent(bool enchanted)
    {
        List<string> names = new List<string>();
        foreach (KeyValuePair<string, GameObject> prefab in GameNetworkManager.instance.spawnablePrefabs)
        {
            if (GetSingleComponent(prefab.Value) != null) names.Add(prefab.Key);
        }
        EnchantmentType enchantment = enchanted ? (EnchantmentType)UnityEngine.Random.Range(1, 3) : EnchantmentType.None;
        CmdSpawnItemComponent(names[UnityEngine.Random.Range(0, names.Count)], HoldPosition(), enchantment);
    }

    /// <summary>
    /// The single-component Item prefab of that type and material, or null when there is none.
    /// </summary>
    public GameObject GetItemComponentPrefab(ComponentType componentType, RefinedMaterialType materialType)
    {
        foreach (GameObject prefab in GameNetworkManager.instance.spawnablePrefabs.Values)
        {
            ItemComponent component = GetSingleComponent(prefab);
            if (component != null && component.componentType == componentType && component.materialType == materialType)
            {
                return prefab;
            }
        }
        return null;
    }

    // Prefabs are inactive, so inactive children are searched; finished items of several parts
    // are left out.
    static ItemComponent GetSingleComponent(GameObject prefab)
    {
        Component[] components = prefab.GetComponentsInChildren(typeof(ItemComponent), true);
        return components.Length == 1 ? (ItemComponent)components[0] : null;
    }

    Vector3 HoldPosition()
    {
        return GetComponent<PlayerMovement>()._Camera.transform.Find("Target Hold Position").position;
    }

    [Command]
    void CmdSpawnMaterial(string name, Vector3 position, bool raw)
    {
        TargetMaterialGenerated(connectionToClient, Spawn(name, position), raw);
    }

    [Command]
    void CmdSpawnItemComponent(string prefabName, Vector3 position, EnchantmentType enchantment)
    {
        NetworkIdentity item = Spawn(prefabName, position);
        RpcInitializeItem(item, enchantment);
        TargetItemComponentCrafted(connectionToClient, item);
    }

    [Server]
    NetworkIdentity Spawn(string name, Vector3 position)
    {
        GameObject spawned = Instantiate(GameNetworkManager.instance.spawnablePrefabs[name], position, Quaternion.identity);
        NetworkServer.Spawn(spawned);
        return spawned.GetComponent<NetworkIdentity>();
    }

    /// <summary>
    /// Every client builds the new item's code and IDs (the connection codes build themselves when
    /// read), so it can be used at once.
    /// </summary>
    [ClientRpc]
    void RpcInitializeItem(NetworkIdentity item, EnchantmentType enchantment)
    {
        if (enchantment != EnchantmentType.None)
        {
            foreach (ItemComponent component in item.GetComponentsInChildren<ItemComponent>())
            {
                component.SetEnchantment(enchantment);
            }
        }
        item.GetComponent<Item>().IntializeItem();
    }

    [TargetRpc]
    void TargetMaterialGenerated(NetworkConnection target, NetworkIdentity material, bool raw)
    {
        if (raw)
        {
            OnRawMaterialGenerated?.Invoke(material.gameObject);
        }
        else
        {
            OnMaterialGenerated?.Invoke(material.gameObject);
        }
    }

    [TargetRpc]
    void TargetItemComponentCrafted(NetworkConnection target, NetworkIdentity item)
    {
        OnItemComponentCrafted?.Invoke(item.gameObject);
    }
}

using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Animations;

/// <summary>
/// Item assembly for the player: previews the held item at the sensed item's slot, connects and
/// frees components on every client and scores how alike two items are.
/// </summary>
public class ItemCrafting : NetworkBehaviour
{
    // The sensed item's slot that the preview hangs on.
    [HideInInspector]
    public ConnectionSlot previewConnectionSlot;
    GameObject preview;
    GameObject previewHeld;

    /// <summary>
    /// Called every frame. While an Item is held and another is sensed, the held item is shown at
    /// the sensed item's open slot nearest the hit that one of its slots can connect to.
    /// </summary>
    public void ShowItemPreview(GameObject sensed, GameObject held, RaycastHit hit)
    {
        Item sensedItem = sensed != null ? sensed.GetComponentInParent<Item>() : null;
        ConnectionSlot best = null;
        if (sensedItem != null && held != null && held.GetComponent<Item>() != null && sensedItem.gameObject != held)
        {
            // The previewed slot counts as open while choosing, so a kept preview is found again.
            if (previewConnectionSlot != null) previewConnectionSlot.Open = true;
            foreach (ConnectionSlot slot in sensedItem.GetOpenSlots())
            {
                if (GetValidConnectionSlots(slot, held).Count > 0 && (best == null
                    || Vector3.Distance(slot.transform.position, hit.point) < Vector3.Distance(best.transform.position, hit.point)))
                {
                    best = slot;
                }
            }
            if (previewConnectionSlot != null) previewConnectionSlot.Open = false;
        }

        if (best != null && best == previewConnectionSlot && held == previewHeld) return;
        DestroyPreview();
        if (best == null) return;

        // A local copy of the held item, not networked, without colliders, hold constraint or highlight.
        ConnectionSlot heldSlot = GetValidConnectionSlots(best, held)[0];
        preview = Instantiate(held);
        previewHeld = held;
        preview.GetComponent<Item>().PreviewItem = true;
        preview.GetComponent<Item>().GenerationItem = true;
        preview.GetComponent<Rigidbody>().isKinematic = true;
        foreach (Collider collider in preview.GetComponentsInChildren<Collider>()) collider.enabled = false;
        Destroy(preview.GetComponent<ParentConstraint>());
        previewConnectionSlot = best;
        best.Connect(FindSlot(preview, heldSlot.itemComponent.ComponentID, heldSlot.SlotID), true);
    }

    /// <summary>
    /// Removes the preview and opens the sensed slot that it hung on again.
    /// </summary>
    public void DestroyPreview()
    {
        if (previewConnectionSlot != null)
        {
            previewConnectionSlot.connection = null;
            previewConnectionSlot.Open = true;
            previewConnectionSlot = null;
        }
        if (preview != null) Destroy(preview);
        preview = null;
        previewHeld = null;
    }

    /// <summary>
    /// The held item's open slots that can connect with slot, checked from either side.
    /// </summary>
    public List<ConnectionSlot> GetValidConnectionSlots(ConnectionSlot slot, GameObject held)
    {
        return held.GetComponent<Item>().GetOpenSlots().FindAll(s => slot.IsValidConnection(s) || s.IsValidConnection(slot));
    }

    /// <summary>
    /// Connects target's item onto source's slot on every client; a real connect then removes
    /// the emptied root of target's item.
    /// </summary>
    public void ConnectComponent(ConnectionSlot source, ConnectionSlot target, bool preview, bool generation)
    {
        CmdConnectComponent(source.GetComponentInParent<NetworkIdentity>(), source.itemComponent.ComponentID, source.SlotID,
            target.GetComponentInParent<NetworkIdentity>(), target.itemComponent.ComponentID, target.SlotID, preview, generation);
    }

    [Command]
    void CmdConnectComponent(NetworkIdentity sourceItem, int sourceComponent, int sourceSlot,
        NetworkIdentity targetItem, int targetComponent, int targetSlot, bool preview, bool generation)
    {
        RpcConnectComponent(sourceItem, sourceComponent, sourceSlot, targetItem, targetComponent, targetSlot, preview, generation);
        if (!preview || generation) NetworkServer.Destroy(targetItem.gameObject);
    }

    [ClientRpc]
    void RpcConnectComponent(NetworkIdentity sourceItem, int sourceComponent, int sourceSlot,
        NetworkIdentity targetItem, int targetComponent, int targetSlot, bool preview, bool generation)
    {
        FindSlot(sourceItem.gameObject, sourceComponent, sourceSlot)
            .Connect(FindSlot(targetItem.gameObject, targetComponent, targetSlot), preview, generation);
    }

    /// <summary>
    /// Frees a connected component into an Item of its own, which the player then holds.
    /// </summary>
    public void DisconnectComponent(ItemComponent component)
    {
        if (component.ConnectionSlots.Exists(s => s.connection != null))
        {
            CmdDisconnectComponent(component.GetComponentInParent<NetworkIdentity>(), component.ComponentID);
        }
    }

    [Command]
    void CmdDisconnectComponent(NetworkIdentity item, int componentID)
    {
        Transform component = item.GetComponent<Item>().GetItemComponent(componentID).transform;
        GameObject newItem = Instantiate(GameNetworkManager.instance.spawnablePrefabs["Item"], component.position, component.rotation);
        NetworkServer.Spawn(newItem);
        RpcDisconnectComponent(item, componentID, newItem.GetComponent<NetworkIdentity>());
    }

    [ClientRpc]
    void RpcDisconnectComponent(NetworkIdentity item, int componentID, NetworkIdentity newItem)
    {
        ItemComponent component = item.GetComponent<Item>().GetItemComponent(componentID);
        // Every link is cut. Disconnect finds the item from the parents, so the component goes
        // back under its old root between cuts.
        foreach (ConnectionSlot slot in component.ConnectionSlots)
        {
            if (slot.connection == null) continue;
            slot.Disconnect();
            component.transform.parent = item.transform;
        }
        component.transform.parent = newItem.transform;
        newItem.GetComponent<Item>().IntializeItem();
        if (isLocalPlayer) GetComponent<PlayerControl>().HoldGameObject(newItem.gameObject);
    }

    /// <summary>
    /// How alike two items are, 0 to 1: the share of component codes that both have.
    /// </summary>
    public float CompareItems(Item a, Item b)
    {
        List<string> codesA = GetCodes(a);
        List<string> codesB = GetCodes(b);
        int total = codesA.Count + codesB.Count;
        int matches = 0;
        foreach (string code in codesB)
        {
            if (codesA.Remove(code)) matches++;
        }
        float likeness = total > 0 ? matches * 2f / total : 0f;
        Debug.Log("Items are " + likeness * 100 + "% alike");
        return likeness;
    }

    // Inactive children count, so a finished item prefab can be compared too.
    static List<string> GetCodes(Item item)
    {
        List<string> codes = new List<string>();
        foreach (ItemComponent component in item.GetComponentsInChildren(typeof(ItemComponent), true))
        {
            codes.Add(component.CompleteCode);
        }
        return codes;
    }

    static ConnectionSlot FindSlot(GameObject item, int componentID, int slotID)
    {
        return item.GetComponent<Item>().GetItemComponent(componentID).ConnectionSlots.Find(s => s.SlotID == slotID);
    }
}

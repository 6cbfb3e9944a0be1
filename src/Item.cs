/*
 * Models an assembled item built from ItemComponent children. IntializeItem numbers the
 * components, builds a combined item code, measures bounds and extents from connection slots and
 * extent points, and records the bottom component. Interact either attaches the caller's held item
 * through ItemCrafting or picks this item up. Trigger callbacks track another item overlapping
 * this one in CurrentCollision. ItemData carries item codes and network identities as a Mirror
 * message.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using Mirror;
using Mirror.Examples.Chat;
using Mirror.Examples.MultipleScenes;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = System.Object;

[System.Serializable]
public class ItemData : NetworkMessage
{
    public string[] itemCodes;
    public NetworkIdentity[] itemIdentities;

    public ItemData() { }

    /// <summary>
    /// The codes are copied into a new array, so later changes to the caller's array don't reach
    /// the message. The identities array is kept as the same reference.
    /// </summary>
    public ItemData(string[] codes, NetworkIdentity[] identities)
    {
        itemCodes = new string[codes.Length];
        codes.CopyTo(itemCodes, 0);
        itemIdentities = identities;
    }
}

public class Item : CraftingItem
{
    //Complete Item Code (All codes of all attached Components)
    [HideInInspector]
    public string ItemCode;

    public List<GameObject> Components;

    [HideInInspector]
    public GameObject CurrentCollision;
    [HideInInspector]
    public Bounds bounds;
    [HideInInspector]
    public Vector3 midpoint;
    [HideInInspector]
    public bool GenerationItem = false;


    //Used for Stability checking
    [HideInInspector]
    public ItemComponent BottomComponent;

    //Used for Item Color
    [HideInInspector]
    public bool PreviewItem = false;

    [HideInInspector]
    public bool Collided = false;

    void Awake()
    {
        
    }

    /// <summary>
    /// This must run before Components, ItemCode, bounds, midpoint or BottomComponent are read. It
    /// rebuilds all of them from the current children, inactive ones included.
    /// </summary>
    public void IntializeItem()
    {
        ItemCode = "";

        int idCount = 1;

        Components = new List<GameObject>();
        bounds = new Bounds(transform.position, Vector3.zero);
        Component[] components = GetComponentsInChildren(typeof(ItemComponent), true);
        Vector4 maxes = Vector4.zero;
        midpoint = Vector3.zero;

        foreach (Component c in components)
        {
            ItemComponent itemComponent = c.GetComponent<ItemComponent>();

            // IDs start at 1 and follow the order returned by GetComponentsInChildren.
            itemComponent.ComponentID = idCount++;

            Components.Add(c.gameObject);

            // Each component appends "ID-Code+". For example, two components with codes A and B
            // give "1-A+2-B+" before the trailing plus is trimmed.
            ItemCode += itemComponent.ComponentID + "-" + itemComponent.CompleteCode + "+";

            foreach (ConnectionSlot connectionSlot in itemComponent.GetComponentsInChildren<ConnectionSlot>())
            {
                bounds.Encapsulate(connectionSlot.transform.position);
                // Offsets are taken from transform.position without rotation. FindMaxExtents packs
                // them as min x, max x, min y, max y.
                maxes = FindMaxExtents(maxes, connectionSlot.transform.position - transform.position);
            }

            foreach (ExtentPoint extentPoint in itemComponent.GetComponentsInChildren<ExtentPoint>())
            {
                bounds.Encapsulate(extentPoint.transform.position);
                maxes = FindMaxExtents(maxes, extentPoint.transform.position - transform.position);
            }

            // If several components have an open down connection, the last one found becomes
            // BottomComponent.
            if (itemComponent.DownConnection.Open)
            {
                BottomComponent = itemComponent;
            }
        }

        if (!GenerationItem)
        {
            InteractableOutline.Interactable.InitializeHighlight(gameObject);
        }

        // The midpoint is the centre of the x and y ranges; for example, x from -1 to 3 and y from
        // 0 to 2 gives (1, 1, 0). Because maxes starts at zero, both ranges always include the
        // origin.
        midpoint = new Vector3((maxes.x + maxes.y) / 2, (maxes.z + maxes.w) / 2, 0);

        //Trim trailing '+'
        if (ItemCode.Length > 0)
        {
            ItemCode = ItemCode.Remove(ItemCode.Length - 1);
        }
    }

    /// <summary>
    /// Widens a packed range in which x is min x, y is max x, z is min y and w is max y; point.z is
    /// ignored. For example, maxes (0,0,0,0) and point (2,-1,5) give (0,2,-1,0).
    /// </summary>
    public Vector4 FindMaxExtents(Vector4 maxes, Vector3 point)
    {
        Vector4 extents = maxes;

        if (point.x < maxes.x)
        {
            extents.x = point.x;
        }

        if (point.x > maxes.y)
        {
            extents.y = point.x;
        }

        if (point.y < maxes.z)
        {
            extents.z = point.y;
        }

        if (point.y > maxes.w)
        {
            extents.w = point.y;
        }

        return extents;
    }

    private void OnCollisionEnter(Collision col)
    {
        Collided = true;
        // The impact sound plays only when the relative speed is above 1. Components must be
        // non-empty here, so IntializeItem has to have run.
        if (col.relativeVelocity.magnitude > 1)
        {
            SoundProfileManager.instance.PlaySoundEvent(Components[0].GetComponent<ItemComponent>(), "impact");
        }
    }

    private void Update()
    {
        // Collided is cleared only when the rigidbody is exactly at rest.
        if (GetComponent<Rigidbody>().velocity.magnitude == 0)
        {
            Collided = false;
        }
    }

    //Traverses components and fixes component IDs and item code
    private void ReorganizeComponents()
    {
        Components = new List<GameObject>();

        // Walks the connection graph from the bottom component, giving out IDs from 1.
        OrganizeComponents(Components, GetBottomComponent(), 1);
    }

    private void OrganizeComponents(List<GameObject> components, ItemComponent itemComponent, int index)
    {
        // Because index is a value parameter, every child visited from this component receives
        // this component's ID plus one.
        itemComponent.ComponentID = index++;

        ItemCode += itemComponent.ComponentID + "-" + itemComponent.CompleteCode + "+";

        components.Add(itemComponent.gameObject);

        foreach (ConnectionSlot slot in itemComponent.ConnectionSlots)
        {
            Debug.Log(slot);
            // Down slots are skipped, so the walk only follows the other connection types from
            // each component.
            if (slot.connectionType != ConnectionSlot.ConnectionType.Down)
            {
                Debug.Log("Continue");
                OrganizeComponents(components, slot.connection.itemComponent, index);
            }
        }
    }

    public override GameObject Interact(GameObject caller, GameObject[] parameters)
    {
        //User has Item Selected
        if (parameters[0] != null)
        {
            // When the caller is holding something, the caller's ItemCrafting preview slot decides
            // the join. Without a preview nothing connects, but this item is still returned.
            ItemCrafting crafter = caller.GetComponent<ItemCrafting>();
            if (crafter != null)
            {
                if (crafter.previewConnectionSlot != null)
                {
                    ConnectionSlot sourceSlot = crafter.previewConnectionSlot;
                    crafter.DestroyPreview();

                    GameObject holding = parameters[0];

                    // Only the first valid target slot is used.
                    List<ConnectionSlot> valid = crafter.GetValidConnectionSlots(sourceSlot, holding);

                    //Connect Valid IDs
                    if (valid.Count > 0)
                    {
                        // The held object is released through ThrowHoldObject before
                        // ConnectComponent joins the two slots.
                        caller.GetComponent<PlayerControl>().ThrowHoldObject(0);
                        ConnectionSlot targetSlot = valid[0];

                        crafter.ConnectComponent(sourceSlot, targetSlot, false, false);
                        // The collider is turned back on through OnAuthorityStart rather than
                        // directly.
                        OnAuthorityStart += EnableCollider;
                    }
                }
            }

            return gameObject;
        }
        //Pickup Item
        else if (caller.GetComponent<PlayerControl>())
        {
            // With an empty hand, the grab sound plays from the first component and the item is
            // held as CraftingItem does.
            SoundProfileManager.instance.PlaySoundEvent(Components[0].GetComponent<ItemComponent>(), "grab");
            return Hold(caller);
        }

        //Do Nothing
        return null;
    }

    /// <summary>
    /// Collects open slots from every component in Components order. The result is empty when no
    /// components were found.
    /// </summary>
    public List<ConnectionSlot> GetOpenSlots()
    {
        List<ConnectionSlot> output = new List<ConnectionSlot>();

        foreach (GameObject c in Components)
        {
            output.AddRange(c.GetComponent<ItemComponent>().GetOpenSlots());
        }

        return output;
    }

    /// <summary>
    /// A linear search by ComponentID that returns null when no component has that ID, for example
    /// 0, since IDs start at 1.
    /// </summary>
    public ItemComponent GetItemComponent(int ID)
    {
        foreach (GameObject c in Components)
        {
            if (c.GetComponent<ItemComponent>().ComponentID == ID)
            {
                return c.GetComponent<ItemComponent>();
            }
        }

        return null;
    }

    public ItemComponent GetBottomComponent()
    {
        return BottomComponent;
    }

    private void OnCollisionStay(Collision collision)
    {

    }

    private void OnTriggerEnter(Collider other)
    {

        // CurrentCollision is set to the other object's root only when the other component doesn't
        // connect to our bottom component and isn't the other item's own bottom component.
        if (other.GetComponentInParent<Item>())
        {
            Debug.Log(other.GetComponentInParent<ItemComponent>());
            Debug.Log(BottomComponent);

            //Determines if the item connects to us
            if (!other.GetComponentInParent<ItemComponent>().ConnectsTo(BottomComponent) && other.GetComponentInParent<Item>().BottomComponent != other.GetComponentInParent<ItemComponent>())
            {
                CurrentCollision = other.transform.root.gameObject;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // The field is cleared only when the leaving collider belongs to the tracked root; exits
        // from other objects leave it set.
        if (CurrentCollision == other.transform.root.gameObject)
        {
            CurrentCollision = null;
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        // The stored bounds are recentred on the current position plus midpoint before drawing, so
        // the gizmo follows the item.
        bounds.center = transform.position + midpoint;
        Gizmos.DrawWireCube(bounds.center, bounds.size);
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One part of an Item, a direct child of the Item root, with its ConnectionSlots as children.
/// CompleteCode reads e.g. "Handle.Iron.None[1,2]": type, material, enchantment and the SlotIDs
/// of its connected slots.
/// </summary>
public class ItemComponent : MonoBehaviour
{
    public ComponentType componentType;
    public RefinedMaterialType materialType;
    public EnchantmentType enchantmentType;

    [HideInInspector]
    public int ComponentID;

    public List<ConnectionSlot> ConnectionSlots { get; private set; }
    public ConnectionSlot DownConnection { get; private set; }

    string connectionCode;

    /// <summary>
    /// The connection part is rebuilt on every read: ConnectionSlot.Connect builds the ItemCode
    /// before it calls InitializeConnectionCode, and prefabs never wake.
    /// </summary>
    public string CompleteCode
    {
        get
        {
            InitializeConnectionCode();
            return componentType + "." + materialType + "." + enchantmentType + connectionCode;
        }
    }

    void Awake()
    {
        ConnectionSlots = new List<ConnectionSlot>(GetComponentsInChildren<ConnectionSlot>());
        DownConnection = ConnectionSlots.Find(s => s.connectionType == ConnectionSlot.ConnectionType.Down);
    }

    public void SetEnchantment(EnchantmentType enchantment)
    {
        enchantmentType = enchantment;
    }

    /// <summary>
    /// Rebuilds the connection part of CompleteCode from the slots' links.
    /// </summary>
    public void InitializeConnectionCode()
    {
        List<string> connected = new List<string>();
        foreach (ConnectionSlot slot in GetComponentsInChildren(typeof(ConnectionSlot), true))
        {
            if (slot.connection != null) connected.Add(slot.SlotID.ToString());
        }
        connectionCode = "[" + string.Join(",", connected) + "]";
    }

    public List<ConnectionSlot> GetOpenSlots()
    {
        return ConnectionSlots.FindAll(s => s.Open);
    }

    public bool ConnectsTo(ItemComponent component)
    {
        return ConnectionSlots.Exists(s => s.connection != null && s.connection.itemComponent == component);
    }
}

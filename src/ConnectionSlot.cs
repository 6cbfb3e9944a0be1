/*
 * Joins item components through paired slots. IsValidConnection decides whether two open slots may
 * mate. Connect links both sides and turns and moves the incoming object into place; when
 * committed, it also moves the incoming components under this slot's root, rebuilds the item and
 * recomputes both components' connection codes. Disconnect undoes the link and detaches this
 * slot's component. Each link is stored on both slots with connection and Open kept in step, and
 * Reparent relies on that symmetry to walk a tree of connected components.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConnectionSlot : MonoBehaviour
{

    
    /// <summary>
    /// The numeric values are only compared for equality and in switches here; no code shown
    /// combines them as flags.
    /// </summary>
    public enum ConnectionType {
        Up = 1, // (1)
        Down = 2, // (2)
        Left = 7, // (1 and 2 and 4 == 7)
        Right = 8, // (8)
    }


    public bool Open = true;
    public ConnectionSlot.ConnectionType connectionType;

    /// <summary>
    /// Component types this slot refuses; IsValidConnection checks the incoming slot's component
    /// against this array.
    /// </summary>
    public ComponentType[] invalidConnections;
    public int SlotID;
    public ConnectionSlot connection;
    HashSet<string> ComponentTypes;
    [HideInInspector]
    public ItemComponent itemComponent;

    /// <summary>
    /// Builds the name set from invalidConnections and caches the parent component. It marks the
    /// slot closed when a connection was assigned beforehand.
    /// </summary>
    private void Awake()
    {
        ComponentTypes = new HashSet<string>();
        foreach(ComponentType c in invalidConnections)
        {
            ComponentTypes.Add(System.Enum.GetName(typeof(ComponentType), c));
        }
        itemComponent = GetComponentInParent<ItemComponent>();
        Open = connection == null;
    }

    /// <summary>
    /// Both slots must be open, and the incoming component type must not be listed in
    /// invalidConnections. Only two pairings pass: an incoming Down slot onto any slot that is not
    /// Down, or an incoming Up slot onto a Down slot. For example, this Up with incoming Down is
    /// true, this Down with incoming Down is false, and any incoming Left or Right is false.
    /// </summary>
    public bool IsValidConnection(ConnectionSlot cslot)
    {
        
        if (!Open || !cslot.Open) { return false; }
        
        for (int i = 0; i < invalidConnections.Length; i++)
        {
            if (invalidConnections[i] == cslot.itemComponent.componentType)
            {
                return false;
            }
        }

        if (cslot.connectionType == ConnectionType.Down && connectionType != ConnectionType.Down)
        {
            return true;
        }
        if (cslot.connectionType == ConnectionType.Up && connectionType == ConnectionType.Down)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The link is set on both slots first, so Reparent can walk the closed slots. Without preview,
    /// or with generation set, the incoming object joins this root's item: an incoming Item has its
    /// connected components moved here one by one, and any other object is parented whole. Then the
    /// item is rebuilt and rebased, and both connection codes are refreshed.
    /// </summary>
    public void Connect(ConnectionSlot cslot, bool preview = false, bool generation = false)
    {
        connection = cslot;
        Open = false;

        cslot.connection = this;
        cslot.Open = false;

        OrientIncomingSlot(cslot);

        // Cancels the 0.001 outward push applied in OrientIncomingSlot, so committed slots meet
        // exactly; a preview keeps the small gap.
        if (!preview) cslot.transform.root.transform.position -= GetTrueConnectionRotationVector() * 0.001f;

        if (!preview || generation == true)
        {
            GameObject targetItemGameObject = cslot.transform.root.gameObject;
            if (targetItemGameObject.GetComponent<Item>())
            {
                // Passing cslot as the exclusion stops the walk from following the link straight
                // back into this component.
                Reparent(transform.root, cslot.itemComponent, cslot);
            }
            else
            {
                targetItemGameObject.transform.parent = transform.root;
            }

            Item item = GetComponentInParent<Item>();
            item.IntializeItem();
            RebaseItem(item);

            cslot.itemComponent.InitializeConnectionCode();
            itemComponent.InitializeConnectionCode();
        }
    }

    /// <summary>
    /// Moves the item's pivot onto its bottom component without moving anything visible. Children
    /// are detached to world space, the root is placed at the bottom component's pose, and then the
    /// children are reattached; assigning Transform.parent keeps their world poses. Does nothing
    /// when GetBottomComponent returns null.
    /// </summary>
    public void RebaseItem(Item item)
    {
        ItemComponent bottomComponenet = item.GetBottomComponent();
        if (bottomComponenet != null)
        {
            List<Transform> childrenTransforms = new List<Transform>();
            while (item.transform.childCount > 0)
            {
                childrenTransforms.Add(item.transform.GetChild(0));
                item.transform.GetChild(0).parent = null;
            }
            item.transform.position = bottomComponenet.transform.position;
            item.transform.rotation = bottomComponenet.transform.rotation;


            foreach(Transform childTransform in childrenTransforms)
            {
                childTransform.parent = item.transform;
            }
        }
    }

    /// <summary>
    /// Depth-first walk over connected components that parents each one to parent. Exclusion is the
    /// slot leading back to the caller, so each link is followed once, outward; closed slots with a
    /// null connection are skipped.
    /// </summary>
    public void Reparent(Transform parent, ItemComponent component, ConnectionSlot Exclusion)
    {
        component.transform.parent = parent;
        foreach(ConnectionSlot slot in component.ConnectionSlots)
        {
            if (!slot.Open)
            {
                if (slot.connection != null)
                {
                    if (slot != Exclusion)
                    {
                        Reparent(parent, slot.connection.itemComponent, slot.connection);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rotation must come before the move, because the slot-to-slot distance is measured after the
    /// incoming root has turned. For example, with this slot Right and this component at local z 0,
    /// a non-Up incoming root gets this root's rotation plus -90 on z; an Up incoming slot just
    /// copies this root's rotation.
    /// </summary>
    public void OrientIncomingSlot(ConnectionSlot incomingSlot)
    {
        incomingSlot.transform.root.rotation = transform.root.rotation;

        if (incomingSlot.connectionType != ConnectionType.Up)
        {
            float changeZ = itemComponent.transform.localEulerAngles.z + GetTrueConnectionZRotation();

            incomingSlot.transform.root.transform.eulerAngles = new Vector3(incomingSlot.transform.root.rotation.eulerAngles.x
                , incomingSlot.transform.root.rotation.eulerAngles.y
                , incomingSlot.transform.root.rotation.eulerAngles.z + changeZ
                );
        }

        // MOVE THE WEAPON TOWARDS HANDLE

        Vector3 distance = incomingSlot.transform.position - transform.position;

        // Shifts the whole incoming root so its slot lands on this slot's position.
        incomingSlot.transform.root.transform.position -= distance;

        incomingSlot.transform.root.transform.position += GetTrueConnectionRotationVector() * 0.001f;

    }

    /// <summary>
    /// Returns at once when nothing is linked. The item is looked up before this component is
    /// detached, since afterwards it is no longer among this component's parents. Both slots reopen
    /// and both components recompute their codes before the item is rebuilt without this component.
    /// </summary>
    public void Disconnect()
    {
        if (connection == null) { return; }
        Item item = GetComponentInParent<Item>();
        ItemComponent iComponent = connection.itemComponent;
        connection.Open = true;
        connection.connection = null;
        Open = true;
        connection = null;
        iComponent.InitializeConnectionCode();
        itemComponent.InitializeConnectionCode();
        itemComponent.transform.parent = null;
        item.IntializeItem();
        RebaseItem(item);
    }

    /// <summary>
    /// World z angle minus the fixed offset for this slot's direction; a Right slot at world z 120
    /// gives 30.
    /// </summary>
    public float GetConnectionZRotation()
    {
        switch (connectionType)
        {

            case ConnectionType.Up:
                return transform.eulerAngles.z;
            case ConnectionType.Down:
                return transform.eulerAngles.z - 180;
            case ConnectionType.Right:
                return transform.eulerAngles.z - 90;
            case ConnectionType.Left:
                return transform.eulerAngles.z - 270;
            default:
                return transform.eulerAngles.z;
        }
    }

    /// <summary>
    /// Only the fixed offset per direction; OrientIncomingSlot adds it to the component's local z.
    /// Unlisted values fall back to the Up case.
    /// </summary>
    public float GetTrueConnectionZRotation()
    {
        switch (connectionType)
        {
            case ConnectionType.Up:
                return 0;
            case ConnectionType.Down:
                return -180;
            case ConnectionType.Right:
                return -90;
            case ConnectionType.Left:
                return -270;
            default:
                return 0;
        }
    }

    /// <summary>
    /// This slot's outward direction in world space, used for the 0.001 push in OrientIncomingSlot
    /// and the matching pull in Connect.
    /// </summary>
    public Vector3 GetTrueConnectionRotationVector()
    {
        switch (connectionType)
        {
            case ConnectionType.Up:
                return transform.up;
            case ConnectionType.Down:
                return -transform.up;
            case ConnectionType.Right:
                return transform.right;
            case ConnectionType.Left:
                return -transform.right;
            default:
                return transform.up;
        }
    }

}

using Mirror;
using UnityEngine;

/// <summary>
/// The hand-in counter: runs on the server and takes the held Item into the active orders.
/// </summary>
public class OrderStation : RefiningStation
{
    public override GameObject Interact(GameObject caller, GameObject[] parameters)
    {
        Item item = parameters != null && parameters[0] != null ? parameters[0].GetComponent<Item>() : null;
        if (item != null && GameManager.instance.orderManager.HandInItem(item))
        {
            DestroyHoldObject(caller.GetComponent<NetworkIdentity>().connectionToClient);
        }
        return null;
    }
}

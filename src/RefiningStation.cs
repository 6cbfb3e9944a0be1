/*
 * Gives refining stations target RPCs that run on the calling player's own client and make that
 * player's PlayerControl either hold a given networked object or drop what it holds.
 */
using Mirror;
using UnityEngine;

public class RefiningStation : Workstation
{
    [TargetRpc]
    public void HoldGameObject(NetworkConnection caller, NetworkIdentity gameObjectIdentity)
    {
        caller.identity.GetComponent<PlayerControl>().HoldGameObject(gameObjectIdentity.gameObject);
    }
    
    [TargetRpc]
    public void DestroyHoldObject(NetworkConnection caller)
    {
        caller.identity.GetComponent<PlayerControl>().DestroyHoldObject();
    }

    /// <summary>
    /// Same effect as DestroyHoldObject: it also calls DestroyHoldObject on the caller's
    /// PlayerControl.
    /// </summary>
    [TargetRpc]
    public void DestroyObject(NetworkConnection caller)
    {
        caller.identity.GetComponent<PlayerControl>().DestroyHoldObject();
    }
}

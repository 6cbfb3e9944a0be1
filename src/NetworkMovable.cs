using System;
using Mirror;
using UnityEngine;

/// <summary>
/// A networked physics object; the owning client moves it and tells the others.
/// </summary>
public class NetworkMovable : NetworkBehaviour
{
    /// <summary>
    /// Runs once when this client next gains authority, then is cleared.
    /// </summary>
    public Action OnAuthorityStart;

    public virtual void Start()
    {
    }

    public override void OnStartAuthority()
    {
        Action actions = OnAuthorityStart;
        OnAuthorityStart = null;
        actions?.Invoke();
        base.OnStartAuthority();
    }

    public void EnableCollider()
    {
        CmdSetColliders(true);
    }

    public void DisableCollider()
    {
        CmdSetColliders(false);
    }

    [Command]
    void CmdSetColliders(bool enabled)
    {
        RpcSetColliders(enabled);
    }

    [ClientRpc]
    void RpcSetColliders(bool enabled)
    {
        foreach (Collider c in GetComponentsInChildren<Collider>())
        {
            c.enabled = enabled;
        }
    }

    /// <summary>
    /// Set here at once, so a force added right after acts, and on every other client.
    /// </summary>
    public void SetKinematic(bool kinematic)
    {
        GetComponent<Rigidbody>().isKinematic = kinematic;
        CmdSetKinematic(kinematic);
    }

    [Command]
    void CmdSetKinematic(bool kinematic)
    {
        RpcSetKinematic(kinematic);
    }

    [ClientRpc]
    void RpcSetKinematic(bool kinematic)
    {
        GetComponent<Rigidbody>().isKinematic = kinematic;
    }

    public void AddForce(Vector3 force, ForceMode mode)
    {
        GetComponent<Rigidbody>().AddForce(force, mode);
    }
}

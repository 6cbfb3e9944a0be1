/*
 * A base networked station that tracks a single CurrentUser: the first Interact claims the station
 * and later calls return the current user. SetUser sends the user through a Command to a ClientRpc
 * that sets it on every client. Clearing the user also removes client authority on the server.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using Mirror;
using Mirror.Examples.Chat;
using Mirror.Examples.MultipleScenes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class Workstation : NetworkBehaviour, IInteractable
{
    public GameObject CurrentUser;

    public virtual void Start()
    {
        InteractableOutline.Interactable.InitializeHighlight(gameObject);
    }

    // Update is called once per frame
    public virtual void Update()
    {

    }

    public virtual GameObject Interact(GameObject caller, GameObject[] parameters)
    {
        if (CurrentUser == null)
        {
            // The first caller is recorded only locally here. OnStartAuthority sends it through
            // SetUser if it is still set.
            CurrentUser = caller;
            return null;
        }

        return CurrentUser;
    }

    public override void OnStartAuthority()
    {
        if (CurrentUser != null)
        {
            SetUser(CurrentUser);
        }
        base.OnStartAuthority();
    }

    public void SetUser(GameObject user)
    {
        CmdSetUser(user != null ? user.GetComponent<NetworkIdentity>() : null);
    }

    [Command]
    public void CmdSetUser(NetworkIdentity identity)
    {
        RpcSetUser(identity);
        if (identity == null)
        {
            GetComponent<NetworkIdentity>().RemoveClientAuthority();
        }
    }

    [ClientRpc]
    public void RpcSetUser(NetworkIdentity identity)
    {
        CurrentUser = identity != null ? identity.gameObject : null;
    }
}

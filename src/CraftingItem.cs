/*
 * Adds pickup behaviour to a networked movable object. Interact holds the object only when the
 * caller's hand is empty (parameters[0] is null) and the caller has a PlayerControl. Hold and Drop
 * switch the collider off and on, and OnHold and OnDropped let listeners react to each change.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using Mirror;
using Mirror.Examples.Chat;
using Mirror.Examples.MultipleScenes;
using UnityEngine;
using UnityEngine.EventSystems;

public class CraftingItem : NetworkMovable, IInteractable, IHoldable
{
    public System.Action<PlayerControl> OnHold;
    public System.Action<PlayerControl> OnDropped;

    public virtual GameObject Interact(GameObject caller, GameObject[] parameters)
    {
        //If free hand, hold
        if (parameters[0] == null && caller.GetComponent<PlayerControl>())
        {
            return Hold(caller);
        }

        return null;
    }

    public virtual GameObject Hold(GameObject caller)
    {
        caller.GetComponent<PlayerControl>().SetHoldObject(gameObject);
        // The collider is not disabled here; DisableCollider is attached to the OnAuthorityStart
        // event instead.
        OnAuthorityStart += DisableCollider;
        OnHold?.Invoke(caller.GetComponent<PlayerControl>());
        return gameObject;
    }

    public virtual GameObject Drop(GameObject caller)
    {
        EnableCollider();
        OnDropped?.Invoke(caller.GetComponent<PlayerControl>());
        return gameObject;
    }
}

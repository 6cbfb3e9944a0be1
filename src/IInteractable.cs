using UnityEngine;

/// <summary>
/// Something a player can use; parameters[0] is the object in the caller's hand. Returns the
/// object whose authority the caller should take, or null.
/// </summary>
public interface IInteractable
{
    GameObject Interact(GameObject caller, GameObject[] parameters);
}

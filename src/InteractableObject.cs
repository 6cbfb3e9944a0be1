/*
 * A base interactable whose Interact does nothing and always returns null.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InteractableObject : MonoBehaviour, IInteractable
{
    public virtual GameObject Interact(GameObject caller, GameObject[] parameters)
    {
        return null;
    }
}

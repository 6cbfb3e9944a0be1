/*
 * Turns the local player's input callbacks into gameplay. Movement, look and zoom values are
 * written into PlayerMovement, and each look update casts a short sphere from the mouse to outline
 * the object being aimed at. Interact and throw inputs act on that target or on the held object.
 * Every input handler returns early on non-local copies of the player. Holdables and workstations
 * are interacted with on the client, which then requests authority over any returned object, while
 * other interactables go to the server as a command; throw press and release are handled
 * separately so that hold time scales the throw.
 */
using Mirror;
using System;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.InputSystem;

public class PlayerControlCopy : NetworkBehaviour
{
    [Header("Mouse CUrsor Settings")]
    public bool cursorLocked = true;
    public bool cursorInputForLook = true;

    private PlayerMovement playerMovement;
    private ItemCrafting itemCrafting;

    private Transform targetHoldTransform;

    private Vector3 originHoldPosition;
    public GameObject HoldObject;

    public Order testOrder;

    #region Holding
    /// <summary>
    /// Set by a throw press while something is held and cleared by ThrowHoldObject, so a release
    /// without a matching press does not throw.
    /// </summary>
    private bool isThrowing = false;
    private float throwTime;

    public Action<GameObject> OnThrowStart;
    public Action<GameObject> OnThrowHoldObject;

    public Action OnRightCycle;
    public Action OnLeftCycle;

    /// <summary>
    /// Function that is called when the player gives movement input
    /// </summary>
    /// <param name="value"></param>
    void OnMove(InputValue value)
    {
        if (!isLocalPlayer) return;
        playerMovement.move = value.Get<Vector2>();

    }

    #region Head Look

    void OnLook(InputValue value)
    {
        if (!isLocalPlayer) return;
        if (cursorInputForLook)
        {
            playerMovement.look = value.Get<Vector2>();
        }
        // Highlighting is refreshed only when look input arrives, so the outline follows the
        // cursor as the mouse moves.
        SenseObjects();
    }

    #endregion

    /// <summary>
    /// Collider object found by the last sensing cast, or null after a miss; OnThrow uses it to
    /// detach item parts.
    /// </summary>
    [HideInInspector]
    public GameObject sensedGameObject;
    [HideInInspector]
    public RaycastHit hit;

    private void SenseObjects()
    {
        RaycastHit hit;

        // Casts a 0.05-radius sphere up to 3 units along the mouse ray, against the Interactable
        // layer only and ignoring triggers.
        if (Physics.SphereCast(Camera.main.ScreenPointToRay(Input.mousePosition), 0.05f, out hit, 3, LayerMask.GetMask("Interactable"), QueryTriggerInteraction.Ignore))
        {
            // The old outline is cleared when the new hit is under a different root, or under the
            // same root on another collider while the old one belongs to an Item, so only the
            // current target stays outlined.
            if (sensedGameObject != null && hit.collider.gameObject.transform.root != sensedGameObject.transform.root)
            {
                InteractableOutline.Interactable.ClearHighlight(sensedGameObject.transform.root.gameObject);
            }
            else if (sensedGameObject != null && sensedGameObject != hit.collider.gameObject && sensedGameObject.GetComponentInParent<Item>())
            {
                InteractableOutline.Interactable.ClearHighlight(sensedGameObject.transform.root.gameObject);
            }

            sensedGameObject = hit.collider.gameObject;
            // While an Item is held, parts of other Items are not outlined.
            if (HoldObject == null || HoldObject.GetComponent<Item>() == null || sensedGameObject.GetComponentInParent<Item>() == null)
                InteractableOutline.Interactable.ShowHighlight(sensedGameObject.transform.root.gameObject);
            this.hit = hit;
        }
        else
        {
            if (sensedGameObject != null) InteractableOutline.Interactable.ClearHighlight(sensedGameObject.transform.root.gameObject);
            sensedGameObject = null;
        }
    }

    void OnInteract(InputValue value)
    {
        if (!isLocalPlayer) return;

        RaycastHit hit;

        // Casting again here means the target is whatever is under the cursor at the moment of the
        // press; releases are ignored.
        if (value.isPressed && Physics.SphereCast(Camera.main.ScreenPointToRay(Input.mousePosition), 0.05f, out hit, 3, LayerMask.GetMask("Interactable"), QueryTriggerInteraction.Ignore)
            && hit.collider.GetComponentInParent<IInteractable>() != null)
        {
            if (hit.collider.GetComponentInParent<IHoldable>() != null || hit.collider.GetComponentInParent<Workstation>() != null)
            {

                // The held object is passed even when it is null, as a one-element array, and any
                // object returned gets authority requested for the local player.
                GameObject obj = hit.collider.GetComponentInParent<IInteractable>().Interact(this.gameObject, new GameObject[] { HoldObject });
                if (obj != null)
                {
                    NetworkCommands.instance.GainAuthorityForLocalPlayer(obj.GetComponent<NetworkIdentity>());
                }
            }
            else
                CmdInteract(GetComponent<NetworkIdentity>(), hit.collider.GetComponentInParent<NetworkIdentity>(), HoldObject != null ? HoldObject.GetComponent<NetworkIdentity>() : null);
        }
    }

    private void OnCycleRight(InputValue value)
    {
        if (!isLocalPlayer) return;
        OnRightCycle?.Invoke();
    }

    private void OnCycleLeft(InputValue value)
    {
        if (!isLocalPlayer) return;
        OnLeftCycle?.Invoke();
    }

    [Command]
    private void CmdInteract(NetworkIdentity caller, NetworkIdentity targetObject, NetworkIdentity parameter)
    {
        // Runs on the server; the interactable is looked up among the target's children, and the
        // held object is wrapped in an array only when one was sent.
        targetObject.GetComponentInChildren<IInteractable>().Interact(this.gameObject, parameter != null ? new GameObject[] { parameter.gameObject } : null);
    }

    void OnThrow(InputValue value)
    {
        if (!isLocalPlayer) return;
        if (HoldObject)
        {
            if (value.isPressed)
            {
                OnThrowStart?.Invoke(HoldObject);
                isThrowing = true;
                throwTime = Time.time;
            }
            else
            {
                if (isThrowing)
                {
                    ThrowHoldObject();
                }
            }
        }
        else
        {
            if (value.isPressed && !HoldObject && sensedGameObject != null && sensedGameObject.GetComponentInParent<ItemComponent>())
            {
                InteractableOutline.Interactable.ClearHighlight(sensedGameObject.transform.root.gameObject);
                itemCrafting.DisconnectComponent(sensedGameObject.GetComponentInParent<ItemComponent>());
            }
        }
    }

    void OnZoom(InputValue value)
    {
        if (!isLocalPlayer) return;

        float inputZoom = value.Get<float>();
        // Zero input leaves the zoom state unchanged.
        if (inputZoom > 0)
            playerMovement.zoom = true;
        else if (inputZoom < 0)
            playerMovement.zoom = false;
    }

    public void ThrowHoldObject(float modifier = 1.0f)
    {
        if (HoldObject == null) return;
        // The constraint is removed and the body made non-kinematic with zero velocity, so the
        // impulse alone sets its motion.
        Destroy(HoldObject.GetComponent<ParentConstraint>());
        HoldObject.GetComponent<NetworkMovable>().SetKinematic(false);
        HoldObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
        #region Trigonometria del CAMALEON blanco
        // Hold time is clamped to 0–0.5 s and doubled into a 0–1 factor: a 0.25 s hold throws with
        // half of (forward × 10 + up), and a hold of 0.5 s or more uses all of it; half the
        // player's current velocity is added on top.
        Vector3 calculatedForceVector = (((playerMovement._Camera.transform.forward * 10) + playerMovement._Camera.transform.up) * Mathf.Clamp((Time.time - throwTime), 0, 0.5f) * 2) + (playerMovement.controller.velocity / 2);

        #endregion
        HoldObject.GetComponent<NetworkMovable>().AddForce(calculatedForceVector * modifier, ForceMode.Impulse);
        HoldObject.GetComponent<IHoldable>().Drop(this.gameObject);
        OnThrowHoldObject?.Invoke(HoldObject);
        HoldObject = null;
        isThrowing = false;
    }

    #endregion

    #region Commands
    #endregion
}

/*
 * Drives the local networked player by turning Input System callbacks into movement, object
 * sensing, interaction, holding, throwing and cursor control, and it also runs death and revival.
 * Each look input casts a sphere that updates sensedGameObject and hit. Update hands these to the
 * item preview, and OnThrow uses them to detach item components. Holdables and crafting stations
 * are handled on the client, which then requests authority; every other interactable goes to the
 * server through CmdInteract. Changes to the held object and to death state travel from Command to
 * ClientRpc so every client mirrors them, and LateUpdate counts down deathTime before calling
 * Revive.
 */
using System;
using UnityEngine;
using Mirror;
using TMPro;
using UnityEngine.InputSystem;
using InteractableOutline;
using UnityEngine.UI;
using UnityEngine.Animations;
using Cinemachine;
using UnityEngine.SceneManagement;

public class PlayerControl : NetworkBehaviour
{
    [Header("Mouse Cursor Settings")]
    public bool cursorLocked = true;
    public bool cursorInputForLook = true;

    /// <summary>
    /// Set only on the client with authority, in OnStartAuthority; remote instances leave these
    /// null.
    /// </summary>
    PlayerMovement playerMovement;
    ItemCrafting itemCrafting;
    Transform targetHoldTransform;
    /// <summary>
    /// Resting local position of the hold point, which UpdateHoldObject offsets while a throw
    /// charges.
    /// </summary>
    Vector3 originHoldPosition;

    /// <summary>
    /// On the local player this is written by SetHoldObject and ThrowHoldObject; on remote
    /// instances it is mirrored through RpcUpdateHoldObject.
    /// </summary>
    public GameObject HoldObject;
    private bool isThrowing;
    /// <summary>
    /// Time.time when the throw button was pressed; the elapsed time is fed into throwCurve.
    /// </summary>
    private float throwTime;
    public Action<GameObject> OnThrowStart;
    public Action<GameObject> OnThrowHoldObject;
    public Action OnRightCycle;
    public Action OnLeftCycle;

    /// <summary>
    /// Seconds left in the death sequence; any value above zero means the player is dead and blocks
    /// OnInteract.
    /// </summary>
    [HideInInspector] public float deathTime = 0f;

    [HideInInspector] public GameObject sensedGameObject;
    /// <summary>
    /// Last sphere-cast hit from SenseObjects; it is only overwritten on a hit, so it can be stale
    /// while sensedGameObject is null.
    /// </summary>
    [HideInInspector] public RaycastHit hit;
    public AnimationCurve throwCurve;
    public Order testOrder;

    /// <summary>
    /// Assigned on the server in CmdDie and on every client in RpcDie, so CmdRevive can destroy it.
    /// </summary>
    GameObject ragDoll;
    Vector3 targetDeathCameraPos;

    bool lockCursor;

    private void Start()
    {
        // The player object survives scene loads, which is why OnSceneChanged switches level setup
        // on and off.
        DontDestroyOnLoad(this.gameObject);

    }

    public void InitializeLevel()
    {
        LockCursor(true);
        // The local player's own body stops rendering but still casts shadows.
        GetComponentInChildren<SkinnedMeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
    }

    public void DeinitializeLevel()
    {
        // Passing authoritive bypasses the RoomPlayer.InGame check, so the cursor is freed in the
        // lobby.
        LockCursor(false, true);
        GetComponentInChildren<SkinnedMeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
    }

    //@authority
    public override void OnStartAuthority()
    {
        GetComponent<PlayerInput>();
        playerMovement = GetComponent<PlayerMovement>();
        itemCrafting = GetComponent<ItemCrafting>();

        LockCursor(true);
        // Caps the frame rate at the monitor's refresh rate.
        Application.targetFrameRate = Screen.currentResolution.refreshRate;

        // A child named this must exist under the movement camera, or the next line throws.
        targetHoldTransform = playerMovement._Camera.transform.Find("Target Hold Position");
        originHoldPosition = targetHoldTransform.localPosition;

        // Removed again in OnStopClient.
        SceneManager.sceneLoaded += OnSceneChanged;

        base.OnStartAuthority();
    }
    //@authority
    private void Update()
    {
        // Runs only for the local player; with no GameManager present it continues, otherwise it
        // waits for GameStarted.
        if (!isLocalPlayer || ((GameManager.instance != null) && !GameManager.instance.GameStarted))
            return;

        //DEBUG-------------------------------------------------------------
        if (Input.GetKey(KeyCode.LeftShift))
        {
            if (Input.GetKeyDown(KeyCode.E))
                GetComponent<ItemGeneration>().SpawnRandomItemComponent(Input.GetKey(KeyCode.LeftControl));

            if (Input.GetKeyDown(KeyCode.R))
            {
                GetComponent<ItemGeneration>().SpawnRefinedMaterial("DeerLeather");
                GetComponent<ItemGeneration>().SpawnRefinedMaterial("Iron");
            }

            if (Input.GetKeyDown(KeyCode.T))
            {
                GetComponent<ItemGeneration>().SpawnOre("IronOre");
                GetComponent<ItemGeneration>().SpawnOre("CopperOre");
                GetComponent<ItemGeneration>().SpawnRawHide("RawDeerLeather");
            }

            if (Input.GetKeyDown(KeyCode.V))
            {
                if ((sensedGameObject && sensedGameObject.GetComponentInParent<Item>() != null) && (HoldObject && HoldObject.GetComponentInParent<Item>() != null))
                    GetComponent<ItemCrafting>().CompareItems(sensedGameObject.GetComponentInParent<Item>(), HoldObject.GetComponentInParent<Item>());
            }

            if (Input.GetKeyDown(KeyCode.G))
                if (testOrder is CustomOrder)
                    GetComponent<OrderManager>().SpawnOrder(testOrder);

            if (Input.GetKeyDown(KeyCode.H))
                FindObjectOfType<HUD>()?.SetHudVisible(!FindObjectOfType<HUD>().Visible);

            if (Input.GetKeyDown(KeyCode.O))
            {
                // Server only: spawns a random entry from the level's normal orders, skipping an
                // empty list.
                if (isServer && GameManager.instance.levelData.GetNormalOrders().Count > 0)
                {
                    var order = GameManager.instance.levelData.GetNormalOrders()[UnityEngine.Random.Range(0, GameManager.instance.levelData.GetNormalOrders().Count)].order;
                    GetComponent<OrderManager>().SpawnOrder(order);
                }
            }

            if (Input.GetKeyDown(KeyCode.L) && isServer)
                NetworkCommands.instance.InvokeLevelCompleted();

            if (Input.GetKeyDown(KeyCode.K))
                Die("Oh No...");
        }

        // Clicking re-locks the cursor and restores mouse look, for example after Shift+options
        // freed it.
        if (Input.GetMouseButtonDown(0) && ValidateControl() && GameManager.instance && !GameManager.instance.ReturningToLobby)
        {
            LockCursor(true);
            cursorInputForLook = true;
        }

        // Refreshes the crafting preview every frame from the latest sensing results.
        GetComponent<ItemCrafting>().ShowItemPreview(sensedGameObject, HoldObject, hit);
    }

    private void LateUpdate()
    {
        if (deathTime > 0f)
        {
            // Moves the player toward the death camera point by 0.9·deltaTime of the remaining
            // gap, roughly 1.5% per frame at 60 fps.
            transform.position = Vector3.Lerp(transform.position, targetDeathCameraPos, 0.9f * Time.deltaTime);
            deathTime -= Time.deltaTime;
            // Revives once about two frames are left; at a deltaTime of 0.016 this fires when
            // deathTime ≤ 0.032.
            if (deathTime <= Time.deltaTime * 2)
                Revive();
        }
    }

    public void OnSceneChanged(Scene newScene, LoadSceneMode loadSceneMode)
    {
        if (!isLocalPlayer)
            return;
        // Only the scene named Lobby counts as non-gameplay; any other loaded scene sets up the
        // level.
        if (newScene.name == "Lobby")
            DeinitializeLevel();
        else
            InitializeLevel();
    }

    private void OnMove(InputValue value)
    {
        if (ValidateControl() == false)
            return;

        playerMovement.move = value.Get<Vector2>();
    }

    //@Input
    private void OnLook(InputValue value)
    {
        if (!ValidateControl())
            return;

        // When look input is disabled, the previous look value stays in playerMovement, but
        // sensing still runs.
        if (cursorInputForLook)
            playerMovement.look = value.Get<Vector2>();

        SenseObjects();
    }

    //@Input
    void SenseObjects()
    {
        if (!ValidateControl())
            return;

        RaycastHit hit_;
        // Casts a 0.05-radius sphere up to 3 units along the mouse ray, against the Interactable
        // layer only.
        if (Physics.SphereCast(Camera.main.ScreenPointToRay(Input.mousePosition), .05f, out hit_, 3.0f, LayerMask.GetMask("Interactable")))
        {
            // The old highlight is cleared when the new hit belongs to another root object, or
            // when the old target is part of an Item and is a different collider, so item parts
            // highlight one by one.
            if (sensedGameObject != null)
                if (hit_.collider.gameObject.transform.root != sensedGameObject.transform.root
                    || (sensedGameObject != hit_.collider.gameObject && sensedGameObject.GetComponentInParent<Item>()))
                    Interactable.ClearHighlight(sensedGameObject);

            sensedGameObject = hit_.collider.gameObject;
            // No highlight is shown when an Item is held and the target is part of an Item.
            if (HoldObject == null || !HoldObject.GetComponent<Item>() || sensedGameObject.GetComponentInParent<Item>() == null)
                Interactable.ShowHighlight(sensedGameObject);

            hit = hit_;
        }
        else
        {
            if (sensedGameObject != null)
                Interactable.ClearHighlight(sensedGameObject);
            sensedGameObject = null;
        }

    }

    //@Input
    private void OnInteract(InputValue value)
    {
        // Dead players cannot interact.
        if (ValidateControl() == false || deathTime > 0f)
            return;

        //Raycast with sphere
        RaycastHit hit;
        // Acts on press only and performs its own cast, using the same shape as SenseObjects.
        if (value.isPressed && Physics.SphereCast(Camera.main.ScreenPointToRay(Input.mousePosition), 0.05f, out hit, maxDistance: 3.0f, LayerMask.GetMask("Interactable")))
        {
            if (hit.collider.GetComponentInParent<IInteractable>() != null)
            {
                //CLIENT INTERACTS ONLY WITH HOLDABLES AND CRAFTING STATIONS
                //if check fails, server handles the other interactions
                if (hit.collider.GetComponentInParent<IHoldable>() != null || hit.collider.GetComponentInParent<CraftingStation>() != null)
                {
                    // Interact returns an object the local player should take authority over, or
                    // null.
                    var newAuthority = hit.collider.GetComponentInParent<IInteractable>().Interact(gameObject, new GameObject[] { HoldObject });
                    if (newAuthority != null)
                        NetworkCommands.instance.GainAuthorityForLocalPlayer(newAuthority.GetComponent<NetworkIdentity>());
                }
                else //SENDS INTERACTABLE TO SERVER
                {
                    // The held object's identity may be null; the server receives the caller, the
                    // target and the held item.
                    CmdInteract(GetComponent<NetworkIdentity>(), hit.collider.GetComponentInParent<NetworkIdentity>(), HoldObject != null ? HoldObject.GetComponent<NetworkIdentity>() : null);
                }
            }

        }
    }

    private void OnCycleRight(InputValue value)
    {
        if (isLocalPlayer == false)
            return;

        // Only isLocalPlayer is checked here, so cycling still fires while the options menu is
        // open.
        OnRightCycle?.Invoke();
    }

    private void OnCycleLeft(InputValue value)
    {
        if (isLocalPlayer == false)
            return;

        OnLeftCycle?.Invoke();
    }

    [Command]
    void CmdInteract(NetworkIdentity caller, NetworkIdentity targetObject, NetworkIdentity parameter)
    {
        // Runs on the server; a null parameter becomes a null array rather than an array holding
        // null.
        targetObject.GetComponentInChildren<IInteractable>().Interact(gameObject, parameter != null ? new GameObject[] { parameter.gameObject } : null);
    }

    //@Input
    private void OnThrow(InputValue value)
    {
        if (ValidateControl() == false)
            return;

        // A press starts charging and a release throws; isThrowing keeps a release without a
        // matching press from throwing.
        if (HoldObject != null)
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
                    ThrowHoldObject();
            }

        }
        else if (HoldObject == null && sensedGameObject != null && sensedGameObject.GetComponentInParent<ItemComponent>() && value.isPressed)
        {
            Interactable.ClearHighlight(sensedGameObject.transform.root.gameObject);
            itemCrafting.DisconnectComponent(sensedGameObject.GetComponentInParent<ItemComponent>());
        }

    }

    //@Input
    private void OnZoom(InputValue value)
    {
        if (ValidateControl() == false)
            return;

        var v = value.Get<float>();

        // Positive scroll zooms in, negative zooms out, and zero leaves zoom unchanged.
        if (v > 0)
            playerMovement.zoom = true;
        else if (v < 0)
            playerMovement.zoom = false;
    }

    public bool ValidateControl()
    {
        // False for remote players and while the options menu is open; true when no GameManager
        // exists.
        if (!isLocalPlayer || ((GameManager.instance != null) && GameManager.instance.InOptions))
            return false;
        return true;
    }

    public void ThrowHoldObject(float modifier = 1f)
    {
        // GameManager.instance is dereferenced here, so it must exist whenever an object is held.
        if (HoldObject == null || GameManager.instance.InOptions)
            return;

        // Removing the constraint, turning kinematic off and zeroing velocity hand the object to
        // physics with no leftover motion.
        Destroy(HoldObject.GetComponent<ParentConstraint>());
        HoldObject.GetComponent<NetworkMovable>().SetKinematic(false);
        HoldObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
        var norm = CalculateThrowDirection();

        // Charge time is clamped to the curve's last key; with a curve ending at 1 s, holding for
        // 2.5 s evaluates at 1.
        float throwForceMultiplier = throwCurve.Evaluate(Mathf.Clamp(Time.time - throwTime, 0f, throwCurve.keys[throwCurve.keys.Length - 1].time));
        // Aim direction ×10 plus camera up gives an arc, scaled by the charge, with half the
        // controller velocity added.
        var throwDir = (norm * 10f + playerMovement._Camera.transform.up) * throwForceMultiplier + playerMovement.controller.velocity / 2f; //divide by 2 since we don't want CC velocity to affect throwing that much

        // A modifier of 0, as Die passes, releases the object with no impulse.
        HoldObject.GetComponent<NetworkMovable>().AddForce(throwDir * modifier, ForceMode.Impulse);
        HoldObject.GetComponent<IHoldable>().Drop(gameObject);
        OnThrowHoldObject?.Invoke(HoldObject);
        HoldObject = null;
        // Tells the other clients the hand is empty.
        CmdUpdateHoldObject(null);
        isThrowing = false;
    }

    public Vector3 CalculateThrowDirection()
    {
        RaycastHit throwHit;
        // Ray up to 30 units against all layers, ignoring triggers.
        bool dirHit = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out throwHit, 30f, layerMask: ~0, queryTriggerInteraction: QueryTriggerInteraction.Ignore);
        Vector3 norm = Camera.main.transform.forward;
        if (dirHit)
        {
            norm = (throwHit.point - HoldObject.transform.position).normalized;
            // Blend weight is clamp(distance·4, 4, 30)/30: a hit at 2 units gives 8/30 ≈ 0.27
            // toward the point, and 7.5 units or more aims straight at it.
            norm = Vector3.Lerp(playerMovement._Camera.transform.forward, norm, Mathf.Clamp(throwHit.distance * 4, 4, 30) / 30);
        }
        else
            norm = ((Camera.main.transform.position + Camera.main.transform.forward * 15f) - HoldObject.transform.position).normalized;
        return norm;
    }

    //@Input
    private void OnJump(InputValue value)
    {
        if (isLocalPlayer == false)
            return;

        playerMovement.jump = value.isPressed;
    }
    //@Input
    private void OnSprint(InputValue value)
    {
        if (isLocalPlayer == false)
            return;

        playerMovement.sprint = value.isPressed;
    }
    //@Input
    private void OnOptions(InputValue value)
    {
        if (!isLocalPlayer || !GameManager.instance.GameStarted || GameManager.instance.ReturningToLobby)
            return;

        // Shift plus options only frees mouse look and leaves the menu closed.
        if (Input.GetKey(KeyCode.LeftShift))
            cursorInputForLook = false;
        else
        {
            GameManager.instance.SetOptions(!GameManager.instance.InOptions);
            if (GameManager.instance.InOptions)
            {
                LockCursor(false, true);
                cursorInputForLook = false;
            }
            else
            {
                LockCursor(true, true);
                cursorInputForLook = true;
            }
        }
    }

    void LockCursor(bool locked, bool authoritive = false)
    {
        // The cursor only changes in game or when forced, and holding LeftShift blocks any change.
        if (GetComponent<RoomPlayer>().InGame | authoritive)
        {
            if (!Input.GetKey(KeyCode.LeftShift))
                Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
        }
    }

    public void UpdateHoldObject()
    {
        // Only the owner with authority over the held object positions it.
        if (HoldObject != null && HoldObject.GetComponent<NetworkIdentity>().hasAuthority == true)
        {
            float throwForceMultiplier = throwCurve.Evaluate(Mathf.Clamp(Time.time - throwTime, 0f, throwCurve.keys[throwCurve.keys.Length - 1].time));
            float hf = isThrowing ? throwForceMultiplier : 0;
            // Charging pulls the hold point down hf/40 and back hf/10; with hf = 2 that is 0.05
            // down and 0.2 back.
            targetHoldTransform.localPosition = originHoldPosition + new Vector3(0, -hf / 40, -hf / 10);
            HoldObject.transform.position = targetHoldTransform.position;

            // The constraint is added once per hold; ThrowHoldObject destroys it.
            if (!HoldObject.GetComponent<ParentConstraint>())
            {
                HoldObject.transform.position = targetHoldTransform.position;
                var constraint = HoldObject.AddComponent<ParentConstraint>();
                constraint.AddSource(new ConstraintSource() { sourceTransform = targetHoldTransform, weight = 1 });
                constraint.constraintActive = true;
            }

            // Rotation eases 20% toward the camera on each call.
            HoldObject.transform.rotation = Quaternion.Lerp(HoldObject.transform.rotation, Camera.main.transform.rotation, 0.2f);

            // The object stays kinematic while it is held.
            if (HoldObject.GetComponentInChildren<Rigidbody>().isKinematic == false)
                HoldObject.GetComponent<NetworkMovable>().SetKinematic(true);
        }

    }

    public void DestroyHoldObject()
    {
        if (HoldObject == null)
            return;
        // Kept because ThrowHoldObject clears HoldObject.
        GameObject go = HoldObject;
        // Throwing first removes the constraint, calls Drop and broadcasts an empty hand before
        // the object is destroyed.
        ThrowHoldObject(1f);
        NetworkCommands.instance.NetworkDestroy(go);
    }

    public void HoldGameObject(GameObject g)
    {
        if (g.GetComponent<IHoldable>() != null)
        {
            // Order: the holdable is told first, then the hold is broadcast, then authority is
            // requested.
            g.GetComponent<IHoldable>().Hold(gameObject);
            SetHoldObject(g);
            NetworkCommands.instance.GainAuthorityForLocalPlayer(g.GetComponent<NetworkIdentity>());
        }
        else
            Debug.LogError("GameObject must contain IHoldable and NetworkIdentity to be able to be held");
    }

    public void SetHoldObject(GameObject g)
    {
        HoldObject = g;
        // The server relays this to all clients through RpcUpdateHoldObject.
        CmdUpdateHoldObject(HoldObject != null ? HoldObject.GetComponent<NetworkIdentity>() : null);
    }

    [Command]
    public void CmdUpdateHoldObject(NetworkIdentity identity)
    {
        RpcUpdateHoldObject(identity);
    }
    [ClientRpc]
    public void RpcUpdateHoldObject(NetworkIdentity identity)
    {
        // The local player skips this because it already set HoldObject itself.
        if (identity != null && !isLocalPlayer)
            HoldObject = identity.gameObject;
        else if (identity == null && !isLocalPlayer)
            HoldObject = null;
    }

    public void Die(string deathText)
    {
        HUD.instance.deathHUD.SetDeathHUD(deathText, this);
        // Drops the held item with zero force.
        ThrowHoldObject(0);
        // One unit behind the camera and a quarter unit below it.
        targetDeathCameraPos = transform.position + (-Camera.main.transform.forward) - Camera.main.transform.up / 4;
        deathTime = 5f;
        // The velocity is sent so the ragdoll inherits the player's momentum.
        CmdDie(deathText, playerMovement.controller.velocity);
        NetworkCommands.instance.ShowNetworkPopup(GetComponent<RoomPlayer>().DisplayName + " Fainted!", 1f);
    }
    [Command]
    public void CmdDie(string deathText, Vector3 velocity)
    {
        // Needs a "Ragdoll" entry in spawnablePrefabs.
        GameObject rDoll = Instantiate(GameNetworkManager.instance.spawnablePrefabs["Ragdoll"], transform.position, transform.rotation);
        NetworkServer.Spawn(rDoll);
        ragDoll = rDoll;
        GetComponent<CharacterController>().enabled = false;
        RpcDie(deathText, rDoll.GetComponent<NetworkIdentity>(), velocity);
    }
    [ClientRpc]
    public void RpcDie(string deathText, NetworkIdentity ragDollIdentity, Vector3 velocity)
    {
        GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
        GetComponent<CharacterController>().enabled = false;

        foreach (var body in ragDollIdentity.GetComponentsInChildren<Rigidbody>())
            body.velocity = velocity * 0.75f;
        ragDoll = ragDollIdentity.gameObject;
        // A child named "Name Tag" must exist; it is hidden while dead.
        transform.Find("Name Tag").gameObject.SetActive(false);
    }

    public void Revive()
    {
        // playerIndex must be a valid index into SpawnLocations.
        transform.position = GameManager.instance.SpawnLocations[GetComponent<RoomPlayer>().playerIndex].position;
        deathTime = 0f;
        // The server destroys the ragdoll and re-enables the player on every client.
        CmdRevive();
    }

    [Command]
    void CmdRevive()
    {
        if (ragDoll)
            NetworkServer.Destroy(ragDoll);
        RpcRevive();
    }

    [ClientRpc]
    void RpcRevive()
    {
        GetComponent<CharacterController>().enabled = true;
        GetComponentInChildren<SkinnedMeshRenderer>().enabled = true;
        ragDoll = null;
        transform.Find("Name Tag").gameObject.SetActive(true);
    }

    //@authority
    public void RemoveAllAuthority()
    {
        // Scans the whole scene and releases authority over every object except the player itself.
        foreach (var networkIdentity in FindObjectsOfType<NetworkIdentity>())
            if (networkIdentity.hasAuthority && networkIdentity != GetComponent<NetworkIdentity>())
                NetworkCommands.instance.RemoveAuthorityForLocalPlayer(networkIdentity);
    }

    public override void OnStopClient()
    {
        SceneManager.sceneLoaded -= OnSceneChanged;
        base.OnStopClient();
    }
}

/*
 * Acts as a supply box that hands a player one raw material. Start hides the label canvas and
 * defers setup by one frame's deltaTime. Setup turns the chosen ore or hide type into a
 * RawMaterialType by name, writes it on the label and, on the server, gives authority to the first
 * room player. Interact sends the calling client a target RPC that spawns the material; when
 * ItemGeneration raises its event, the player is made to hold the result. Trigger enter and exit
 * show or hide the label, which turns toward the player's head while visible.
 */
using System;
using Mirror;
using TMPro;
using UnityEngine;

public class ResourceBox : Workstation
{
    // Default is Ore
    public bool oreResource = true;

    public Transform canvasTransform;

    [ConditionalVariable("oreResource")] 
    public OreType oreType;

    [ConditionalVariable("oreResource", false)]
    public HideType hideType;
    
    RawMaterialType Material;

    private Transform lookAtTarget;

    public override void Start()
    {
        base.Start();
        canvasTransform.gameObject.SetActive(false);
        
        Invoke(nameof(InitializeResourceBox), Time.deltaTime);
    }
    
    void InitializeResourceBox() {
        // Enum.Parse maps by name, so every OreType or HideType name used here must also exist in
        // RawMaterialType, or it throws ArgumentException.
        Material = oreResource? (RawMaterialType)Enum.Parse(
            typeof(RawMaterialType), oreType.ToString()) : (RawMaterialType)Enum.Parse(typeof(RawMaterialType), hideType.ToString());
        
        canvasTransform.GetComponentInChildren<TextMeshProUGUI>(true).text = Material.ToString();
        
        // Only the server may assign authority; the first entry of RoomPlayers always receives it.
        if (isServer) {
            GetComponent<NetworkIdentity>().AssignClientAuthority(
                GameNetworkManager.instance.RoomPlayers[0].GetComponent<
                    NetworkIdentity>().connectionToClient);
        }
    }
    
    // OVERRIDE INTERACT FUNCTION TO GENERATE AND HOLD GAMEOBJECT
    public override GameObject Interact(GameObject caller, GameObject[] parameters)
    {
        // An empty hand is a null parameters array or a null first slot; only then is material
        // generated, and a held item gets a one-unit warning instead.
        if (caller != null && (parameters == null || parameters[0] == null))
        {
            GenerateResult(caller.GetComponent<NetworkIdentity>().connectionToClient);
        }
        else if (parameters[0] != null)
        {
            // Displaying Error Text
            NetworkCommands.instance.ShowWarningText(caller.
                GetComponent<NetworkIdentity>().connectionToClient,
                "Must have empty hand to pick up material", 1);
        }

        return null;
    }

    public override void Update()
    {
        base.Update();
        
        if (lookAtTarget != null)
        {
            // Looking at the point mirrored through the canvas turns its forward axis away from
            // the head, so the text faces the viewer; with the canvas at (0,0,0) and the head at
            // (1,0,0) it looks at (-1,0,0).
            canvasTransform.LookAt(2 * canvasTransform.position - lookAtTarget.GetComponent<PlayerMovement>().Head.transform.position);
        }
    }

    [TargetRpc]
    public void GenerateResult(NetworkConnection caller)
    {
        ItemGeneration itemGeneration = caller.identity.GetComponent<ItemGeneration>();
        // Subscribes before spawning so HandleMaterial receives the generated object;
        // HandleMaterial unsubscribes itself from the ItemGeneration on NetworkCommands.instance.
        itemGeneration.OnRawMaterialGenerated += HandleMaterial;

        if (oreResource)
        {
            itemGeneration.SpawnOre(Material.ToString());
        }
        else
        {
            itemGeneration.SpawnRawHide(Material.ToString());
        }
    }
    
    public void HandleMaterial(GameObject material) 
    {
        NetworkCommands.instance.GetComponent<ItemGeneration>().
                OnRawMaterialGenerated -= HandleMaterial;
        
        // A null material leaves the player's hand empty.
        if (material != null) {
            NetworkCommands.instance.GetComponent<PlayerControl>().HoldGameObject(material);
        }
    }
    
    void OnTriggerEnter(Collider other)
    {
        // Colliders without a PlayerControl in their parents do not show the label.
        if (!other.GetComponentInParent<PlayerControl>()) return;
        
        canvasTransform.gameObject.SetActive(true);
        lookAtTarget = other.transform;
    }

    void OnTriggerExit(Collider other)
    {
        // Any collider leaving hides the label and stops the facing update.
        canvasTransform.gameObject.SetActive(false);
        lookAtTarget = null;
    }
}

/*
 * Smelts two ores into one refined material. An ore arrives either by touching the inner collider,
 * handled on the server, or through Interact from a player holding it; the first fills OreOne, and
 * the second is matched against the recipes in either order, falling back to Scrap. Display
 * changes and the crafting start go from client to server through Commands, then to every client
 * through ClientRpcs, so the object needs the client authority that InitializeSmelter grants to
 * the first room player. After one second, SmeltingTimer spawns the result at spawnPoint and
 * resets the station to Ready.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Smelter : RefiningStation
{
    /// <summary>
    /// Holds the object last passed to Interact.
    /// </summary>
    public GameObject Argument;
    /// <summary>
    /// None means the smelter is empty; any other value means the first ore is loaded.
    /// </summary>
    public RawMaterialType OreOne;
    public RefinedMaterialType result;
    
    [System.Serializable]
    public class SmeltingRecipe {
        public RawMaterialType ingredientOne;
        public RawMaterialType ingredientTwo;
        public RefinedMaterialType result;
    }

    /// <summary>
    /// All recipes are scanned and each match overwrites the result, so the last matching entry
    /// wins.
    /// </summary>
    public SmeltingRecipe[] recipes;
   
    public SmelterState smelterState;

    public Transform spawnPoint;
    
    public Collider innerCollider;

    public GameObject OreOneMesh;
    public GameObject OreTwoMesh;
    public Material OreOneMeshMaterial;
    public Material OreTwoMeshMaterial;

    public bool initiateCrafting;

    public bool setOreOne;

    public override void Start()
    {
        base.Start();

        // Authority is assigned one frame's deltaTime later; both ore meshes stay hidden until
        // ores are loaded.
        Invoke(nameof(InitializeSmelter), Time.deltaTime);
        OreOneMesh.SetActive(false);
        OreTwoMesh.SetActive(false);
    }

    void InitializeSmelter() {
        
        if (isServer) {
            GetComponent<NetworkIdentity>().AssignClientAuthority(
                GameNetworkManager.instance.RoomPlayers[0].GetComponent<
                    NetworkIdentity>().connectionToClient);
        }
    }

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();
    }

    /// <summary>
    /// Uses the same loading steps as Interact, but it destroys the touching ore over the network
    /// instead of clearing a player's hand.
    /// </summary>
    public void InnerColliderCollision(GameObject item) {
        // Only the server handles the contact, so each ore is loaded and destroyed once.
        if (!isServer) {
            return;
        }
        // Ores arriving while smelting are ignored.
        if (smelterState != SmelterState.Ready) {
            return;
        }

        Ore ore = item.GetComponent<Ore>();
        
        if (ore == null) { 
            return;
        }
        
        Material mat = ore.GetComponentInChildren<Renderer>().material;
        RawMaterialType mType = ore.materialType;
        
        
        
        Debug.Log(mType);
        
        // FIRST RESOURCE
        if (OreOne == RawMaterialType.None) {
            Debug.Log("Setting OreOne - Client");
            OreOne = mType;
            OreOneMeshMaterial = mat;
            SetOreOne(true, ore);
            NetworkCommands.instance.NetworkDestroy(item);
        }
        // SECOND RESOURCE AND CRAFT
        else {
            Debug.Log("Setting OreTwo and Initiate Crafting - Client");
            // Scrap is the default, so a pair listed in no recipe still smelts, into Scrap.
            result = RefinedMaterialType.Scrap;
            
            foreach (var recipe in recipes) {
                // Matching ignores order: a recipe (A, B) matches OreOne A with a second ore B,
                // and also OreOne B with a second ore A.
                if ((OreOne == recipe.ingredientOne && mType == recipe.ingredientTwo)
                    || (OreOne == recipe.ingredientTwo && mType == recipe.ingredientOne)) {
                    result = recipe.result;
                }
            }

            OreTwoMeshMaterial = mat;
            SetOreTwo(true, ore);
            InitiateCrafting(result);
            NetworkCommands.instance.NetworkDestroy(item);
        }
    }

    public override GameObject Interact(GameObject caller, GameObject[] parameters) {
        if (smelterState != SmelterState.Ready) {
            return null;
        }
        
        // A held object in parameters[0] is required; every path returns null.
        if (caller != null && parameters != null && parameters[0] != null) {

            Argument = parameters[0];
            var ore = Argument.GetComponent<Ore>();

            if (ore == null) return null;
            var mat = ore.GetComponentInChildren<Renderer>().material;
            var mType = ore.materialType;

            Debug.Log(mType);
            
            // FIRST RESOURCE
            if (OreOne == RawMaterialType.None) {
                Debug.Log("Setting OreOne - Client");
                OreOne = mType;
                OreOneMeshMaterial = mat;
                SetOreOne(true, ore);
                // The target RPC makes the player's own client drop the held ore now that the
                // smelter has taken it.
                DestroyHoldObject(caller.GetComponent<NetworkIdentity>().connectionToClient);
            }
            // SECOND RESOURCE AND CRAFT
            else {
                Debug.Log("Setting OreTwo and Initiate Crafting - Client");
                result = RefinedMaterialType.Scrap;
            
                foreach (var recipe in recipes) {
                    if ((OreOne == recipe.ingredientOne && mType == recipe.ingredientTwo)
                        || (OreOne == recipe.ingredientTwo && mType == recipe.ingredientOne)) {
                        result = recipe.result;
                    }
                }

                OreTwoMeshMaterial = mat;
                SetOreTwo(true, ore);
                InitiateCrafting(result);
                DestroyHoldObject(caller.GetComponent<NetworkIdentity>().connectionToClient);
            }
            
            return null;
        }

        return null;
    }
    
    public void SetOreOne(bool active, Ore ore) 
    {
        // A Command reaches the server only from a client with authority over this object.
        CmdSetOreOne(active, ore);
    }
    
    [Command]
    void CmdSetOreOne(bool active, Ore ore) {
        RpcSetOreOne(active, ore);
    }

    /// <summary>
    /// includeOwner makes the owning client run this as well.
    /// </summary>
    [ClientRpc(includeOwner = true)]
    void RpcSetOreOne(bool active, Ore ore) {
        Debug.Log("setting ore one");
        OreOneMesh.SetActive(active);
        if (ore != null) {
            // Copies the ore's rendered material onto the display mesh; a null ore, used on reset,
            // only toggles visibility.
            OreOneMesh.GetComponent<Renderer>().material = ore.GetComponentInChildren<Renderer>().material;
        }
    }

    public void SetOreTwo(bool active, Ore ore) 
    {
        CmdSetOreTwo(active, ore);
    }
    
    [Command]
    void CmdSetOreTwo(bool active, Ore ore) {
        RpcSetOreTwo(active, ore);
    }

    [ClientRpc(includeOwner = true)]
    void RpcSetOreTwo(bool active, Ore ore) {
        Debug.Log("setting ore one");
        OreTwoMesh.SetActive(active);
        if (ore != null) {
            OreTwoMesh.GetComponent<Renderer>().material = ore.GetComponentInChildren<Renderer>().material;
        }
    }

    public void InitiateCrafting(RefinedMaterialType r) {
        CmdInitiateCrafting(r);
    }
    
    [Command]
    void CmdInitiateCrafting(RefinedMaterialType r) {
        RpcInitiateCrafting(r);
    }

    [ClientRpc(includeOwner = true)]
    void RpcInitiateCrafting(RefinedMaterialType r) {
        // Each client receiving the RPC enters Smelting and starts its own timer; inside the
        // timer, GenerateResult spawns only where isServer is true.
        smelterState = SmelterState.Smelting;
        StartCoroutine(SmeltingTimer());
    }

    public void GenerateResult() {
        if (!isServer) {
            return;
        }
        
        ItemGeneration itemGeneration = NetworkCommands.instance.GetComponent<ItemGeneration>();
        // Subscribing before spawning lets CompleteRefining move the new object; CompleteRefining
        // then unsubscribes, so each spawn is handled once.
        itemGeneration.OnMaterialGenerated += CompleteRefining;
        
        itemGeneration.SpawnRefinedMaterial(result.ToString());
    }

    public void CompleteRefining(GameObject material) {
        NetworkCommands.instance.GetComponent<ItemGeneration>()
            .OnMaterialGenerated -= CompleteRefining;
        
        // The refined material appears at spawnPoint, whatever position the spawn gave it.
        material.transform.position = spawnPoint.position;
    }

    IEnumerator SmeltingTimer() {
        // Smelting takes one second.
        yield return new WaitForSeconds(1);
        // Execute Spawning of item here
        GenerateResult();
        
        // Client Side Resetting
        OreOne = RawMaterialType.None;
        // GenerateResult must run before this line because it reads result; the null-ore calls
        // below hide both meshes on every client.
        result = RefinedMaterialType.None;
        smelterState = SmelterState.Ready;
        
        SetOreOne(false, null);
        SetOreTwo(false, null);
    }
}

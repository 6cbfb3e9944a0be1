/*
 * Runs a timed tanning station. Handing it a raw material that matches a recipe destroys the held
 * object and starts, through a Command and then a ClientRpc, a 10 second timer on every client
 * that shows the raw skin mesh. When the timer ends, the state becomes Finished and the tanned
 * material and VFX are shown. An empty-handed interact then resets the station on all clients and
 * asks the caller's client to spawn the refined result, which CompleteRefining hands to the
 * player.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using Mirror;
using Mirror.Examples.Chat;
using Mirror.Examples.MultipleScenes;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class TanningRack : RefiningStation
{
    public GameObject Argument;
    public TanningRecipe[] recipes;
    public RefinedMaterialType result;
    public GameObject LeatherMesh;
    public Material rawDeerSkin;
    public Material deerSkin;
    public GameObject VFX;

    public CraftingState craftingState;

    [System.Serializable]
    public class TanningRecipe
    {
        public RawMaterialType ingredient;
        public RefinedMaterialType result;
    }

    public override void Start()
    {
        base.Start();

        LeatherMesh.SetActive(false);
        VFX.SetActive(false);

        // The authority grant runs after a delay of Time.deltaTime seconds.
        Invoke("InitializeTanningRack", Time.deltaTime);
    }

    private void InitializeTanningRack()
    {
        if (isServer)
        {
            // Authority goes to the connection of RoomPlayers[0], so that client is the one
            // issuing the Commands below.
            GetComponent<NetworkIdentity>().AssignClientAuthority(GameNetworkManager.instance.RoomPlayers[0].GetComponent<NetworkIdentity>().connectionToClient);
        }
    }

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();
    }

    public override GameObject Interact(GameObject caller, GameObject[] parameters)
    {
        // A non-null first parameter means an attempt to start tanning.
        if (caller != null && parameters != null && parameters[0] != null)
        {
            Argument = parameters[0];
            //If Materials Being Refined, Return
            if (craftingState != CraftingState.Ready)
            {
                NetworkCommands.instance.ShowWarningText(caller.GetComponent<NetworkIdentity>().connectionToClient, "Must have an empty hand to pick it up", 1f);
                return null;
            }
            if (Argument.GetComponent<RawMaterial>() != null)
            {
                // The first recipe whose ingredient matches sets result. If none matches, the
                // warning below is shown and nothing is consumed.
                foreach (TanningRecipe recipe in recipes)
                {
                    if (Argument.GetComponent<RawMaterial>().materialType == recipe.ingredient)
                    {
                        result = recipe.result;

                        DestroyHoldObject(caller.GetComponent<NetworkIdentity>().connectionToClient);
                        InitiateCrafting(result);
                        return null;
                    }
                }

                NetworkCommands.instance.ShowWarningText(caller.GetComponent<NetworkIdentity>().connectionToClient, "You're not supposed to use that here", 1f);
            }
            else
            {
                NetworkCommands.instance.ShowWarningText(caller.GetComponent<NetworkIdentity>().connectionToClient, "Not a valid material type", 1f);
            }
        }
        //Otherwise, Finish Recipe
        else if(craftingState == CraftingState.Finished)
        {
            // The reset is requested before the spawn. In the Ready or Crafting state, an
            // empty-handed interact does nothing.
            FinishCrafting();
            GenerateResult(caller.GetComponent<NetworkIdentity>().connectionToClient);
            return null;
        }

        return null;
    }

    /// <summary>
    /// Runs on the caller's client. CompleteRefining is subscribed before spawning so that the
    /// OnMaterialGenerated callback can hand the new material over.
    /// </summary>
    [TargetRpc]
    public void GenerateResult(NetworkConnection caller)
    {
        caller.identity.GetComponent<ItemGeneration>().OnMaterialGenerated += CompleteRefining;

        caller.identity.GetComponent<ItemGeneration>().SpawnRefinedMaterial(result.ToString());
    }

    public void InitiateCrafting(RefinedMaterialType r)
    {
        CmdInitiateCrafting(r);
    }

    [Command]
    private void CmdInitiateCrafting(RefinedMaterialType r)
    {
        RpcInitiateCrafting(r);
    }

    [ClientRpc]
    private void RpcInitiateCrafting(RefinedMaterialType r)
    {
        // result is set on every client, so GenerateResult spawns the chosen type whichever client
        // it runs on.
        result = r;

        LeatherMesh.SetActive(true);
        LeatherMesh.GetComponent<Renderer>().material = rawDeerSkin;
        StartCoroutine(CraftTimer());
    }

    public void FinishCrafting()
    {
        CmdFinishCrafting();
    }

    [Command]
    private void CmdFinishCrafting()
    {
        RpcFinishCrafting();
    }

    [ClientRpc]
    private void RpcFinishCrafting()
    {
        LeatherMesh.SetActive(false);
        VFX.SetActive(false);
        // Returning to Ready lets the station accept new ingredients.
        craftingState = CraftingState.Ready;
    }

    public void CompleteRefining(GameObject material)
    {
        //Unsub from event
        NetworkCommands.instance.GetComponent<ItemGeneration>().OnMaterialGenerated -= CompleteRefining;

        // A null material is ignored; otherwise the PlayerControl on NetworkCommands.instance
        // holds it.
        if (material != null)
        {
            NetworkCommands.instance.GetComponent<PlayerControl>().HoldGameObject(material);
        }
    }

    /// <summary>
    /// Started from RpcInitiateCrafting, so each client runs its own 10 second countdown and state
    /// change.
    /// </summary>
    private IEnumerator CraftTimer()
    {
        craftingState = CraftingState.Crafting;
        yield return new WaitForSeconds(10);
        craftingState = CraftingState.Finished;
        LeatherMesh.GetComponent<Renderer>().material = deerSkin;
        VFX.SetActive(true);
    }
}

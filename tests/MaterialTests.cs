/*
 * Plays the level through Forge.Run and checks scene objects and the captured output, where
 * warnings appear as "[Warning Text] ..." and sounds appear as "[Wwise] event on object". Look
 * offsets add up from the start aim: 2500 faces the smelter, 3000 the tanning rack, 3500 the Iron
 * Ore Box and 4500 the Deer Hide Box, and each trip is undone with the opposite offset. Waits fall
 * on both sides of a duration, such as a smelt or the ten-second tan.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Resource boxes, smelter, tanning rack, holding and throwing, and material sounds in the level.
/// </summary>
public class MaterialTests : LevelTest
{
    GameObject Held => Player.GetComponent<PlayerControl>().HoldObject;

    static T Named<T>(string name) where T : Component
    {
        return Object.FindObjectsOfType<T>().First(c => c.name == name);
    }

    static RefinedMaterial Refined(RefinedMaterialType type)
    {
        // Gives null while no material of that type exists, which lets the smelter test see the
        // Iron appear only later.
        return Object.FindObjectsOfType<RefinedMaterial>().FirstOrDefault(m => m.materialType == type);
    }

    // Distance on the floor plane: the result falls from the spawn point.
    static float Across(Vector3 a, Vector3 b)
    {
        return new Vector2(a.x - b.x, a.z - b.z).magnitude;
    }

    [Fact]
    public void ResourceBoxGivesOreToEmptyHandAndShowsLabelToNearPlayer()
    {
        Forge.Start();
        ResourceBox box = Named<ResourceBox>("Iron Ore Box");
        Run("wait 1", "look 3500 0", "press Interact", "wait 0.1");
        GameObject ore = Held;
        Assert.Equal(RawMaterialType.IronOre, ore.GetComponent<Ore>().materialType);
        Run("press Interact", "wait 0.1");
        Assert.Contains("[Warning Text] Must have empty hand to pick up material", Output);
        Assert.Same(ore, Held);
        Assert.Single(Object.FindObjectsOfType<Ore>());

        Assert.False(box.canvasTransform.gameObject.activeSelf);
        // The label turns on only near the box: 0.4 s forward shows it, and 0.5 s back hides it
        // again.
        Run("move 0 1", "wait 0.4", "move 0 0", "wait 0.1");
        Assert.True(box.canvasTransform.gameObject.activeSelf);
        Assert.Equal("IronOre", box.canvasTransform.GetComponentInChildren<TextMeshProUGUI>().text);
        Vector3 away = box.canvasTransform.position - Player.GetComponent<PlayerMovement>().Head.transform.position;
        // A dot above 0.99, which is within about 8 degrees, means the label faces along the line
        // from the head, as world-space UI does to be read from the front.
        Assert.True(Vector3.Dot(box.canvasTransform.forward, away.normalized) > 0.99f);
        Run("move 0 -1", "wait 0.5", "move 0 0", "wait 0.1");
        Assert.False(box.canvasTransform.gameObject.activeSelf);
    }

    [Fact]
    public void HideBoxGivesRawHideThatIsNoOre()
    {
        Forge.Start();
        Run("wait 1", "look 4500 0", "press Interact", "wait 0.1");
        Assert.Equal(RawMaterialType.RawDeerLeather, Held.GetComponent<RawMaterial>().materialType);
        Assert.Null(Held.GetComponent<Ore>());
        // includeInactive is needed because the player never went near this box, so its label is
        // still off.
        Assert.Equal("RawDeerLeather", Named<ResourceBox>("Deer Hide Box").canvasTransform.GetComponentInChildren<TextMeshProUGUI>(true).text);
    }

    [Fact]
    public void SmelterSmeltsTwoOresByHandIntoTheirRecipe()
    {
        Forge.Start();
        Smelter smelter = Object.FindObjectOfType<Smelter>();
        Run("wait 1", "look 3500 0", "press Interact", "look -1000 0", "press Interact", "wait 0.1");
        Assert.True(smelter.OreOneMesh.activeSelf);
        Assert.Null(Held);
        Run("look 1000 0", "press Interact", "look -1000 0", "press Interact");
        Assert.True(smelter.OreTwoMesh.activeSelf);
        Assert.Equal(SmelterState.Smelting, smelter.smelterState);

        // A third ore is refused while smelting; the Iron is still missing at 0.7 s and present by
        // 1.0 s, measured across the floor while it falls.
        Run("look 1000 0", "press Interact", "look -1000 0", "press Interact", "wait 0.7");
        Assert.NotNull(Held);
        Assert.Null(Refined(RefinedMaterialType.Iron));
        Run("wait 0.3");
        Assert.True(Across(Refined(RefinedMaterialType.Iron).transform.position, smelter.spawnPoint.position) < 0.05f);
        Assert.Equal(SmelterState.Ready, smelter.smelterState);
        Assert.False(smelter.OreOneMesh.activeSelf || smelter.OreTwoMesh.activeSelf);
        Run("press Interact");
        // Once the smelter is Ready, the held third ore is taken as the next OreOne.
        Assert.Equal(RawMaterialType.IronOre, smelter.OreOne);
    }

    [Fact]
    public void SmelterTakesOreThrownIntoInnerTriggerAndMakesScrapWithoutRecipe()
    {
        Forge.Start();
        Smelter smelter = Object.FindObjectOfType<Smelter>();
        Run("wait 1", "look 2500 0", "press Interact", "look 2000 0", "press Interact", "look -2000 0", "press Interact");
        // Raw hide thrown upward at the smelter is not an Ore, so it lies above 2 units and fills
        // no slot.
        Run("look 0 -2500", "press Throw", "release Throw", "wait 1");
        Assert.True(Object.FindObjectOfType<RawMaterial>().transform.position.y > 2f);
        Assert.Equal(RawMaterialType.None, smelter.OreOne);

        Run("look 0 2500", "look 1000 0", "press Interact", "look -1000 0", "press Interact", "wait 0.1");
        // An ore picked at 4000 and thrown the same way reaches the inner trigger, fills the
        // second slot within 0.3 s and is consumed; the pair smelts to Scrap.
        Run("look 1500 0", "press Interact", "look -1500 0", "look 0 -2500", "press Throw", "release Throw", "wait 0.3");
        Assert.True(smelter.OreTwoMesh.activeSelf);
        Assert.Empty(Object.FindObjectsOfType<Ore>());
        Run("wait 1");
        Assert.True(Across(Refined(RefinedMaterialType.Scrap).transform.position, smelter.spawnPoint.position) < 0.05f);
    }

    [Fact]
    public void TanningRackTansRawHideForTenSecondsThenGivesLeather()
    {
        Forge.Start();
        TanningRack rack = Object.FindObjectOfType<TanningRack>();
        Run("wait 1", "look 4500 0", "press Interact", "look -1500 0", "press Interact", "wait 0.1");
        Assert.Null(Held);
        Assert.True(rack.LeatherMesh.activeSelf);
        // Counting from the load, Interact at 9.6 s leaves the rack Crafting, and at 10.2 s it
        // gives DeerLeather.
        Run("wait 9.5", "press Interact", "wait 0.1");
        Assert.Equal(CraftingState.Crafting, rack.craftingState);
        Run("wait 0.5", "press Interact", "wait 0.1");
        Assert.Equal(RefinedMaterialType.DeerLeather, Held.GetComponent<RefinedMaterial>().materialType);
        Assert.Equal(CraftingState.Ready, rack.craftingState);
        Run("press Interact", "wait 0.1");
        Assert.Contains("[Warning Text] Not a valid material type", Output);
        Assert.NotNull(Held);
    }

    [Fact]
    public void TanningRackRefusesRawMaterialWithoutRecipeAndHideWhileBusy()
    {
        Forge.Start();
        // Iron Ore offered at the rack has no tanning recipe and stays held.
        Run("wait 1", "look 3500 0", "press Interact", "look -500 0", "press Interact", "wait 0.1");
        Assert.Contains("[Warning Text] You're not supposed to use that here", Output);
        Assert.NotNull(Held);

        Run("look 0 1000", "press Throw", "release Throw", "look 0 -1000", "look 1500 0", "press Interact", "look -1500 0", "press Interact", "wait 0.1");
        // After one hide is loaded, a second hide offered to the busy rack gets the pick-up
        // warning and stays in hand.
        Run("look 1500 0", "press Interact", "look -1500 0", "press Interact", "wait 0.1");
        Assert.Contains("[Warning Text] Must have an empty hand to pick it up", Output);
        Assert.Equal(RawMaterialType.RawDeerLeather, Held.GetComponent<RawMaterial>().materialType);
    }

    [Fact]
    public void InteractHoldsItemAndThrowFlingsItWithCurveForce()
    {
        Forge.Start();
        // LeftShift T spawns a raw material, which stepping back 0.45 s and aiming 1800 down
        // brings under the aim.
        Run("wait 1", "key LeftShift T", "wait 1", "move 0 -1", "wait 0.45", "move 0 0", "wait 0.1", "look 130 1800", "press Interact", "wait 0.1");
        GameObject item = Held;
        Assert.NotNull(item.GetComponent<RawMaterial>());
        Assert.False(item.GetComponent<Collider>().enabled);
        // Throw force follows a curve over hold time: held 0.5 s the speed is near 10, and
        // released at once it is near 3, as the next test checks.
        Run("look 0 -1800", "press Throw", "wait 0.5", "release Throw");
        Assert.Null(Held);
        Assert.True(item.GetComponent<Collider>().enabled);
        Assert.InRange(item.GetComponent<Rigidbody>().velocity.magnitude, 9.5f, 10.5f);
    }

    [Fact]
    public void QuickThrowGetsTheCurvesStartingForce()
    {
        Forge.Start();
        Run("wait 1", "look 3500 0", "press Interact", "wait 0.1");
        GameObject ore = Held;
        Run("press Throw", "release Throw");
        Assert.InRange(ore.GetComponent<Rigidbody>().velocity.magnitude, 2.8f, 3.2f);
    }

    [Fact]
    public void IronItemPlaysIronImpactOnceAndIronGrab()
    {
        Forge.Start();
        Player.GetComponent<ItemGeneration>().SpawnItemComponent("IronHandle", new Vector3(0.3f, 1.3f, 0.9f));
        Run("wait 1", "move 0 -1", "wait 0.45", "move 0 0", "wait 0.1", "look 130 1800");
        // Assert.Single over the output lines shows the fall posts the impact event once; the line
        // shape comes from the Wwise stub's Post.
        Assert.Single(Output.Split('\n'), l => l == "[Wwise] Play_Impact_Iron on Handle");
        Run("press Interact", "wait 0.1");
        Assert.Contains("[Wwise] Play_Grab_Iron on Handle", Output);
        Assert.Equal(RefinedMaterialType.Iron, Held.GetComponentInChildren<ItemComponent>().materialType);
    }

    [Fact]
    public void MaterialWithoutSoundProfileFallsBackToDefault()
    {
        Forge.Start();
        Player.GetComponent<ItemGeneration>().SpawnItemComponent("DeerLeatherHandle", Vector3.up);
        Run("wait 1");
        // DeerLeather has no sound profile, so the impact falls back to the Default event.
        Assert.Contains("[Wwise] Play_Impact_Default on Handle", Output);
        Assert.DoesNotContain("Play_Impact_Iron", Output);
    }
}

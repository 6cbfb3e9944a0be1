/*
 * Plays the forge level through Forge.Run command lines and checks the anvil's option wheel, the
 * enchanting station, joining and freeing item components, and the warnings written to the
 * captured output. Look offsets add up rather than set a heading, so a wheel pick such as look 0
 * -300 leaves the aim moved, and later steps undo it with the opposite offset. At the anvil an
 * offset of (150, 0) picks Mace and (0, -300) picks Hammer; at the enchanting station (0, -300)
 * picks Fire.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class CraftingTests : LevelTest
{
    PlayerControl Control => Player.GetComponent<PlayerControl>();

    static T Find<T>(string name) where T : Component
    {
        return Object.FindObjectsOfType<T>().First(c => c.name == name);
    }

    // The Iron falls at the player's feet: step back, aim down at it, pick it up and face the Anvil.
    static void HoldIron()
    {
        Run("wait 1", "key LeftShift R", "wait 1", "move 0 -1", "wait 0.4", "move 0 0", "wait 0.3",
            "look 147 1900", "press Interact", "release Interact", "look -147 -1900");
    }

    // The wheel opens where the player aims, so its centre is the locked mouse: nothing selected.
    static OptionWheel OpenWheel()
    {
        // The mouse stays down after Interact, so the wheel stays open until mouse up, which
        // commits whatever slice the aim is over at that moment.
        Run("mouse down", "press Interact", "release Interact", "wait 0.1");
        return Object.FindObjectOfType<OptionWheel>();
    }

    [Fact]
    public void CraftingComponentPicksSliceByAngleAndHoldsIt()
    {
        Forge.Start();
        HoldIron();
        OptionWheel wheel = OpenWheel();
        Assert.Null(wheel.SelectedOption);
        Run("look 150 0", "wait 0.1");
        Assert.Equal("Mace", wheel.SelectedOption.text.text);
        // Offsets build on each other: after look 150 0 the aim sits at (150, 0), and after look
        // -150 -300 it sits at (0, -300).
        Run("look -150 -300", "wait 0.1");
        Assert.Equal("Hammer", wheel.SelectedOption.text.text);
        Run("mouse up", "wait 0.5");
        Assert.Equal("IronHammer(Clone)", Control.HoldObject.name);
        Assert.Null(Find<AnvilCraftingStation>("Anvil").CurrentUser);
        Assert.DoesNotContain(Object.FindObjectsOfType<RefinedMaterial>(), m => m.name == "Iron(Clone)");
    }

    [Fact]
    public void OptionWheelEndsOnReleaseInDeadZoneLostFocusOrThrow()
    {
        Forge.Start();
        HoldIron();
        OpenWheel();
        // Releasing at the centre falls in the dead zone, so nothing is made, yet the Anvil is
        // still freed.
        Run("mouse up", "wait 0.1");
        Assert.Null(Object.FindObjectOfType<OptionWheel>());
        Assert.Equal("Iron(Clone)", Control.HoldObject.name);
        Assert.Null(Find<AnvilCraftingStation>("Anvil").CurrentUser);

        OpenWheel();
        Run("look 150 0", "wait 0.1");
        // Losing focus with Mace selected commits it, unlike the dead zone, and yields the
        // IronMaceHead.
        Engine.SendFocus(false);
        Run("wait 0.5");
        Assert.Null(Object.FindObjectOfType<OptionWheel>());
        Assert.Equal("IronMaceHead(Clone)", Control.HoldObject.name);

        OpenWheel();
        Run("press Throw", "wait 0.1");
        Assert.Null(Object.FindObjectOfType<OptionWheel>());
        Assert.Null(Find<AnvilCraftingStation>("Anvil").CurrentUser);
        Run("release Throw", "mouse up", "wait 0.2");
        Assert.Null(Control.HoldObject);
    }

    [Fact]
    public void CraftingWarnsOnNoOrRawMaterialUnknownComponentOrBusyStation()
    {
        Forge.Start(2);
        // With two players the level waits for the remote one, so the chord forces the start as in
        // LevelStartTests; Interact with an empty hand then warns.
        Run("wait 1", "key LeftShift RightShift", "press Interact", "release Interact");
        Assert.Contains("Material is required to craft a component!", Output);

        Run("look 3500 0", "press Interact", "release Interact", "look -3500 0");
        OpenWheel();
        Run("look 0 -300", "mouse up", "wait 1.1");
        Assert.Contains("Requires refined material to make item component", Output);
        Assert.Equal("IronOre(Clone)", Control.HoldObject.name);

        // LeftShift R leaves both Iron(Clone) and DeerLeather(Clone), which are found by name
        // below; look 0 300 undoes the previous pick before the next wheel.
        Run("press Throw", "release Throw", "key LeftShift R", "wait 1");
        Control.HoldGameObject(Find<RefinedMaterial>("DeerLeather(Clone)").gameObject);
        Run("look 0 300", "wait 0.2");
        OpenWheel();
        Run("look 0 -300", "mouse up", "wait 1.1");
        Assert.Contains("No existing item component with that material!", Output);
        Assert.Equal("DeerLeather(Clone)", Control.HoldObject.name);

        AnvilCraftingStation anvil = Find<AnvilCraftingStation>("Anvil");
        GameObject remote = Object.FindObjectsOfType<PlayerControl>().First(p => !p.isLocalPlayer).gameObject;
        // Interact for the remote player returns the Anvil, so that player now holds the station
        // and the local Interact gets the busy warning.
        Assert.Equal(anvil.gameObject, anvil.Interact(remote, new[] { Find<RefinedMaterial>("Iron(Clone)").gameObject }));
        Run("look 0 300", "press Interact", "release Interact");
        Assert.Contains("Someone is already using this workstation!", Output);
    }

    [Fact]
    public void EnchantingGivesFireOnceToSingleComponent()
    {
        Forge.Start();
        HoldIron();
        OpenWheel();
        // look 1000 300 turns to the Enchanting Station and cancels the -300 left by the Hammer
        // pick.
        Run("look 0 -300", "mouse up", "wait 0.5", "look 1000 300");
        OpenWheel();
        Run("look 0 -300", "mouse up", "wait 0.5");
        ItemComponent component = Control.HoldObject.GetComponentInChildren<ItemComponent>();
        Assert.Equal(EnchantmentType.Fire, component.enchantmentType);
        Assert.Null(Find<EnchantingStation>("Enchanting Station").CurrentUser);

        Run("look 0 300");
        OpenWheel();
        Run("look 0 300", "mouse up", "wait 0.5");
        Assert.Contains("Item Component already enchanted", Output);
        Assert.Equal("Hammer.Iron.Fire[]", component.CompleteCode);
    }

    [Fact]
    public void EnchantingRefusesItemOfSeveralPartsAndMaterial()
    {
        Item[] items = FloorAndHeld("IronHandle", "IronHammer");
        EnchantingStation station = Find<EnchantingStation>("Enchanting Station");
        // Joining slot 1 of the floor Handle to slot 0 of the held Hammer by hand makes one
        // two-component item without any preview.
        items[0].GetOpenSlots()[1].Connect(items[1].GetOpenSlots()[0]);
        station.Argument = items[0].gameObject;
        station.EnchantIce();
        Assert.Contains("Requires only one component to enchant", Output);
        Assert.All(items[0].GetComponentsInChildren<ItemComponent>(), c => Assert.Equal(EnchantmentType.None, c.enchantmentType));

        Run("key LeftShift R", "wait 1");
        station.Argument = Find<RefinedMaterial>("Iron(Clone)").gameObject;
        station.EnchantFire();
        Assert.Contains("Only item components can be enchanted", Output);
    }

    [Fact]
    public void AssemblyPreviewsConnectsAndFreesComponent()
    {
        // The held Handle joins under the Sword, inside the floor, and is pushed out onto it.
        Item[] items = FloorAndHeld("IronSword", "DeerLeatherHandle");
        Run("look -500 1650", "wait 0.1");
        Item preview = Object.FindObjectsOfType<Item>().Single(i => i.PreviewItem);
        Assert.Equal(-0.3f, preview.transform.position.y, 2);

        // The Sword's Item survives the join and the Handle's is destroyed, which Unity's
        // overloaded == reports as null.
        Run("press Interact", "release Interact", "wait 1");
        Item item = Assert.Single(Object.FindObjectsOfType<Item>());
        Assert.True(item == items[0] && items[1] == null);
        ItemComponent[] parts = item.GetComponentsInChildren<ItemComponent>();
        // IDs count from 1 in child order, and ItemCode lists each component as
        // ID-Type.Material.Enchantment, joined by +.
        Assert.Equal(new[] { 1, 2 }, parts.Select(c => c.ComponentID));
        Assert.Equal("1-Sword.Iron.None[1]+2-Handle.DeerLeather.None[2]", item.ItemCode);
        Assert.Equal(parts[1], item.BottomComponent);
        Assert.Equal(0.9f, item.bounds.size.y, 2);
        Assert.Equal(0.3f, item.transform.position.y, 2);

        // Throw on the joined item frees the Sword into a new parent that the player holds; both
        // items renumber from 1 and their brackets are empty.
        Run("press Throw", "release Throw", "wait 0.2");
        Assert.Equal(parts[0].transform.parent.gameObject, Control.HoldObject);
        Assert.Equal("1-Sword.Iron.None[]", Control.HoldObject.GetComponent<Item>().ItemCode);
        Assert.Equal("1-Handle.DeerLeather.None[]", item.ItemCode);
    }

    [Fact]
    public void PreviewTakesNearestValidSlotAndGoesWhenAimingAway()
    {
        Item[] items = FloorAndHeld("IronHandle", "IronHandle");
        ItemCrafting crafting = Player.GetComponent<ItemCrafting>();
        ConnectionSlot[] slots = items[0].GetComponentsInChildren<ConnectionSlot>();
        Run("look -500 1600", "wait 0.1");
        Assert.Equal("Up Slot", crafting.previewConnectionSlot.name);
        Run("look 0 400", "wait 0.1");
        Assert.Equal("Down Slot", crafting.previewConnectionSlot.name);
        Assert.True(slots[1].Open);
        // -2000 cancels the 1600 + 400 of pitch and aims away from the Handle, so the preview and
        // its Item are removed.
        Run("look 0 -2000", "wait 0.1");
        Assert.Null(crafting.previewConnectionSlot);
        Assert.True(slots[0].Open);
        Assert.DoesNotContain(Object.FindObjectsOfType<Item>(), i => i.PreviewItem);
    }
}

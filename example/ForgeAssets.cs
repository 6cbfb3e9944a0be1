/*
 * Creates the level's orders, difficulties, sound profiles, item and material prefabs and the ring
 * of stations as blank placeholders. The item prefabs come first because MakeOrder finds order
 * items by name in spawnables, and BuildLevelAssets must run before Level reads the order fields
 * it fills. Every station stands at Slot(angle) through Station: crafting stations at 0 to 90
 * degrees, hand-in at 120, smelter 150, tanning rack 180, resource boxes 210 to 270, and the
 * tutorial book at 300, leaving 330 empty. Stations are scene objects built afresh each time
 * BuildLevel runs.
 */
using System;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The level's assets and prefabs and its stations. Art is blank: materials, sprites and meshes
/// are empty objects.
/// </summary>
public static partial class Forge
{
    /// <summary>
    /// Set by BuildLevelAssets; BuildPlayer gives it to PlayerControl.testOrder.
    /// </summary>
    public static CustomOrder TestOrder;
    public static Order SwordOrder;
    public static Order HammerOrder;
    public static Order AxeOrder;
    public static Order DaggerKeyOrder;

    /// <summary>
    /// Looked up by name on each use.
    /// </summary>
    static int Interactable => LayerMask.NameToLayer("Interactable");

    // ---- prefabs ----

    /// <summary>
    /// Item prefabs are built active so their parts wake and connect, then parked with the others.
    /// </summary>
    static void BuildItemPrefabs()
    {
        // One Iron prefab for each of the eight ComponentType values, named by material then type,
        // such as "IronHammer" or "IronSword".
        foreach (ComponentType type in Enum.GetValues(typeof(ComponentType)))
        {
            spawnables.Add(ComponentPrefab(type, RefinedMaterialType.Iron));
        }
        // The one non-Iron part, named "DeerLeatherHandle".
        spawnables.Add(ComponentPrefab(ComponentType.Handle, RefinedMaterialType.DeerLeather));
        // A bare Item root with no part, collider or mesh.
        spawnables.Add(Movable("Item", typeof(Item), false));
    }

    /// <summary>
    /// The sword order's item: a DeerLeather Handle joined under an Iron Sword as the game joins
    /// them. The parts wake first, so that their slots are known.
    /// </summary>
    static GameObject SwordPrefab()
    {
        GameObject sword = null, handle = null;
        Engine.Build(() =>
        {
            sword = ComponentPrefab(ComponentType.Sword, RefinedMaterialType.Iron);
            handle = ComponentPrefab(ComponentType.Handle, RefinedMaterialType.DeerLeather);
        });
        // The sword root holds no slot itself and a head has only a Down slot, so the first slot
        // found is the sword's Down slot, joined to the handle's Up slot.
        sword.GetComponentInChildren<ConnectionSlot>().Connect(handle.GetComponentsInChildren<ConnectionSlot>()
            .First(s => s.connectionType == ConnectionSlot.ConnectionType.Up));
        Object.Destroy(handle);
        // The rename keeps it apart from the plain "IronSword" of BuildItemPrefabs and gives the
        // name the sword order looks up.
        sword.name = "Sword";
        return sword;
    }

    static GameObject Movable(string name, Type script, bool mesh = true, Transform parent = null)
    {
        GameObject root = Obj(name, Vector3.zero, parent);
        root.layer = Interactable;
        root.AddComponent<NetworkIdentity>();
        // Every movable is a physics body on the Interactable layer with a network identity.
        root.AddComponent<Rigidbody>();
        if (mesh)
        {
            Box(root, Vector3.zero, new Vector3(0.2f, 0.2f, 0.2f));
            Obj("Mesh", Vector3.zero, root.transform).AddComponent<MeshRenderer>().material = Blank(name);
        }
        // The script is added last, after the body and collider, so they already exist if its
        // Awake runs on adding.
        root.AddComponent(script);
        return root;
    }

    /// <summary>
    /// An Item root with one ItemComponent child: heads have a Down slot only, the other parts a
    /// Down and an Up slot. The collider sits on the part, so a part of an item can be aimed at.
    /// </summary>
    static GameObject ComponentPrefab(ComponentType type, RefinedMaterialType material)
    {
        // Material then type: DeerLeather with Handle gives "DeerLeatherHandle".
        string name = material.ToString() + type;
        GameObject root = Movable(name, typeof(Item), false);
        GameObject part = Obj(type.ToString(), Vector3.zero, root.transform);
        part.layer = Interactable;
        // The part spans y = -0.3 to 0.3, so the slots placed next sit at its two ends.
        Box(part, Vector3.zero, new Vector3(0.2f, 0.6f, 0.2f));
        part.AddComponent<MeshRenderer>().material = Blank(name);
        ItemComponent component = part.AddComponent<ItemComponent>();
        component.componentType = type;
        component.materialType = material;
        // Hammer, MaceHead, Sword, Dagger and Axe count as heads; Handle, Extension and HandGuard
        // do not.
        bool head = type != ComponentType.Handle && type != ComponentType.Extension && type != ComponentType.HandGuard;
        // Every part has a Down slot with ID 1; only non-heads add the Up slot with ID 2.
        ConnectionSlotAt(part, "Down Slot", new Vector3(0, -0.3f, 0), ConnectionSlot.ConnectionType.Down, 1);
        if (!head)
        {
            ConnectionSlotAt(part, "Up Slot", new Vector3(0, 0.3f, 0), ConnectionSlot.ConnectionType.Up, 2);
        }
        // The two extents lie on the collider's side faces, 0.1 m either way.
        Obj("Extent Left", new Vector3(-0.1f, 0, 0), part.transform).AddComponent<ExtentPoint>();
        Obj("Extent Right", new Vector3(0.1f, 0, 0), part.transform).AddComponent<ExtentPoint>();
        return root;
    }

    static void ConnectionSlotAt(GameObject part, string name, Vector3 position, ConnectionSlot.ConnectionType type, int id)
    {
        ConnectionSlot slot = Obj(name, position, part.transform).AddComponent<ConnectionSlot>();
        slot.connectionType = type;
        slot.SlotID = id;
    }

    static void BuildPrefabs()
    {
        foreach (string ore in new[] { "IronOre", "CopperOre" })
        {
            Ore o = Movable(ore, typeof(Ore), true, Prefabs).GetComponent<Ore>();
            // The prefab names must be RawMaterialType names, since Enum.Parse throws on any other
            // text.
            o.materialType = Enum.Parse<RawMaterialType>(ore);
            spawnables.Add(o.gameObject);
        }
        RawMaterial hide = Movable("RawDeerLeather", typeof(RawMaterial), true, Prefabs).GetComponent<RawMaterial>();
        hide.materialType = RawMaterialType.RawDeerLeather;
        spawnables.Add(hide.gameObject);
        // Only these three refined materials get prefabs, each named after its enum value, such as
        // "Iron".
        foreach (RefinedMaterialType type in new[] { RefinedMaterialType.Scrap, RefinedMaterialType.Iron, RefinedMaterialType.DeerLeather })
        {
            RefinedMaterial refined = Movable(type.ToString(), typeof(RefinedMaterial), true, Prefabs).GetComponent<RefinedMaterial>();
            refined.materialType = type;
            spawnables.Add(refined.gameObject);
        }

        // Spawnable by default, unlike the UI prefabs below.
        GameObject ragdoll = Prefab("Ragdoll");
        ragdoll.AddComponent<NetworkIdentity>();
        GameObject pelvis = Obj("Pelvis", new Vector3(0, 0.9f, 0), ragdoll.transform);
        pelvis.AddComponent<Rigidbody>();
        Box(pelvis, Vector3.zero, new Vector3(0.4f, 0.4f, 0.4f));
    }

    static GameObject WheelPrefab()
    {
        GameObject wheel = Prefab("Option Wheel", false);
        wheel.AddComponent<RectTransform>();
        OptionWheel optionWheel = wheel.AddComponent<OptionWheel>();
        // The option and circle-part templates are parked under Prefabs as well but kept out of
        // spawnables.
        GameObject option = Prefab("Option", false);
        OptionChoice choice = option.AddComponent<OptionChoice>();
        choice.Icon = Obj("Icon", Vector3.zero, option.transform).AddComponent<Image>();
        choice.BG = Obj("BG", Vector3.zero, option.transform).AddComponent<Image>();
        choice.text = Text("Text", option.transform);
        optionWheel.OptionPrefab = choice;
        optionWheel.CirclePart = Prefab("Circle Part", false);
        Obj("BG", Vector3.zero, optionWheel.CirclePart.transform).AddComponent<Image>();
        return wheel;
    }

    static GameObject IndicatorPrefab()
    {
        GameObject indicator = Prefab("Target Indicator", false);
        indicator.AddComponent<RectTransform>();
        indicator.AddComponent<Image>();
        indicator.AddComponent<TargetIndicator>();
        return indicator;
    }

    static GameObject OrderUIPrefab()
    {
        GameObject order = Prefab("Order", false);
        Text("Order Text", order.transform);
        return order;
    }

    // ---- level assets ----

    static T MakeOrder<T>(string name, string item, float time, bool key) where T : Order
    {
        T order = ScriptableObject.CreateInstance<T>();
        order.name = name;
        // First throws if no spawnable has the name, so every item prefab must be built before
        // this; the Item is read from the prefab's root.
        order.OrderItem = spawnables.First(p => p.name == item).GetComponent<Item>();
        order.GivenTime = time;
        order.KeyOrder = key;
        return order;
    }

    static LevelData Level(string name, int time, uint normalOrders)
    {
        LevelData level = ScriptableObject.CreateInstance<LevelData>();
        level.name = name;
        level.LevelTime = time;
        level.targetNormalOrders = normalOrders;
        level.normalStartTime = 5;
        // These values are the same for all three difficulties; only the name and
        // targetNormalOrders differ.
        level.starThresholds = new Vector3(100, 200, 300);
        // Sword and Hammer are the normal orders, with priorities 1 and 2; the Axe order is added
        // at time 20 and the Dagger key order at time 120.
        level.GetNormalOrders().Add(new NormalLevelOrder { order = SwordOrder, priority = 1 });
        level.GetNormalOrders().Add(new NormalLevelOrder { order = HammerOrder, priority = 2 });
        level.GetSpecificOrders().Add(new SpecificLevelOrder { order = AxeOrder, time = 20 });
        level.GetKeyOrders().Add(new KeyLevelOrder { order = DaggerKeyOrder, time = 120 });
        return level;
    }

    static LevelDifficulties BuildLevelAssets()
    {
        // These must be made before the Level calls below, which read the order fields.
        SwordOrder = MakeOrder<Order>("Sword Order", "Sword", 90, false);
        HammerOrder = MakeOrder<Order>("Hammer Order", "IronHammer", 90, false);
        AxeOrder = MakeOrder<Order>("Axe Order", "IronAxe", 90, false);
        DaggerKeyOrder = MakeOrder<Order>("Dagger Key Order", "IronDagger", 120, true);
        // A CustomOrder for an Iron handle with 30 seconds.
        TestOrder = MakeOrder<CustomOrder>("Test Order", "IronHandle", 30, false);
        LevelDifficulties difficulties = ScriptableObject.CreateInstance<LevelDifficulties>();
        // Solo, Band and Party all run 300 seconds and differ in normal orders: 4, 6 and 8.
        // GameNetworkManager picks among them by room size, so two players get Band and its 6
        // orders.
        difficulties.SoloLevelData = Level("Forge Solo", 300, 4);
        difficulties.BandLevelData = Level("Forge Band", 300, 6);
        difficulties.PartyLevelData = Level("Forge Party", 300, 8);
        return difficulties;
    }

    static MaterialSoundProfile Profile(RefinedMaterialType type, AK.Wwise.Event impact, AK.Wwise.Event grab)
    {
        MaterialSoundProfile profile = ScriptableObject.CreateInstance<MaterialSoundProfile>();
        profile.materialType = type;
        profile.ImpactEvent = impact;
        profile.GrabEvent = grab;
        return profile;
    }

    static void BuildSounds()
    {
        SoundProfileManager sounds = Obj("Sound Profile Manager", Vector3.zero).AddComponent<SoundProfileManager>();
        // The None profile is the default; Iron is the only material with its own profile.
        sounds.DefaultMaterialSoundProfile = Profile(RefinedMaterialType.None, Sound("Play_Impact_Default"), Sound("Play_Grab_Default"));
        sounds.MaterialSoundProfiles.Add(Profile(RefinedMaterialType.Iron, Sound("Play_Impact_Iron"), Sound("Play_Grab_Iron")));
    }

    // ---- stations ----

    static void BuildMaterialStations()
    {
        // Ore boxes pass true with the ore to hand out.
        ResourceBoxAt("Iron Ore Box", 210, true, OreType.IronOre);
        ResourceBoxAt("Copper Ore Box", 240, true, OreType.CopperOre);
        // The hide box passes false; its OreType argument is still filled, and every box gets the
        // same hideType.
        ResourceBoxAt("Deer Hide Box", 270, false, OreType.IronOre);

        GameObject smelterObject = Station("Smelter", 150);
        Smelter smelter = smelterObject.AddComponent<Smelter>();
        // The smelter's one recipe takes two Iron ore and gives Iron.
        smelter.recipes = new[] { new Smelter.SmeltingRecipe { ingredientOne = RawMaterialType.IronOre, ingredientTwo = RawMaterialType.IronOre, result = RefinedMaterialType.Iron } };
        // Its local +z points towards the circle's centre, so this spawn point is 0.8 m in front
        // of the smelter, at 1 m height.
        smelter.spawnPoint = Obj("Spawn Point", new Vector3(0, 1, 0.8f), smelterObject.transform).transform;
        // The two ore meshes sit just above the 2 m station top, one either side of centre.
        smelter.OreOneMesh = Obj("Ore One Mesh", new Vector3(-0.2f, 2.05f, 0), smelterObject.transform);
        smelter.OreOneMesh.AddComponent<MeshRenderer>();
        smelter.OreTwoMesh = Obj("Ore Two Mesh", new Vector3(0.2f, 2.05f, 0), smelterObject.transform);
        smelter.OreTwoMesh.AddComponent<MeshRenderer>();
        GameObject inner = Obj("Inner Smelter", new Vector3(0, 2.3f, 0), smelterObject.transform);
        // A trigger from y = 2.1 to 2.5, just above the station's top, held by the smelter and
        // pointing back to it through InnerSmelter.
        smelter.innerCollider = Box(inner, Vector3.zero, new Vector3(0.8f, 0.4f, 0.8f), true);
        inner.AddComponent<InnerSmelter>().smelter = smelter;

        GameObject rackObject = Station("Tanning Rack", 180);
        TanningRack rack = rackObject.AddComponent<TanningRack>();
        // Turns RawDeerLeather into DeerLeather; the two blank materials below are for the raw and
        // tanned skins.
        rack.recipes = new[] { new TanningRack.TanningRecipe { ingredient = RawMaterialType.RawDeerLeather, result = RefinedMaterialType.DeerLeather } };
        rack.LeatherMesh = Obj("Leather Mesh", new Vector3(0, 1.2f, 0.45f), rackObject.transform);
        rack.LeatherMesh.AddComponent<MeshRenderer>();
        rack.VFX = Obj("VFX", new Vector3(0, 1.2f, 0.5f), rackObject.transform);
        rack.rawDeerSkin = Blank("Raw Deer Skin");
        rack.deerSkin = Blank("Deer Skin");

        // The hand-in station's only component beyond Station is OrderStation.
        GameObject handIn = Station("Hand In", 120);
        handIn.AddComponent<OrderStation>();
    }

    /// <summary>
    /// A box whose label shows while a player stands within its trigger, less than a metre away.
    /// </summary>
    static void ResourceBoxAt(string name, float angle, bool ore, OreType oreType)
    {
        // Boxes are 1.8 m high rather than the default 2.
        GameObject go = Station(name, angle, 1.8f);
        SphereCollider near = go.AddComponent<SphereCollider>();
        near.center = new Vector3(0, 0.9f, 0);
        near.radius = 0.9f;
        near.isTrigger = true;
        ResourceBox box = go.AddComponent<ResourceBox>();
        box.oreResource = ore;
        box.oreType = oreType;
        box.hideType = HideType.RawDeerLeather;
        // The label canvas sits 0.3 m above the box top.
        GameObject canvas = Obj("Canvas", new Vector3(0, 2.1f, 0), go.transform);
        canvas.AddComponent<Canvas>();
        Text("Label", canvas.transform);
        box.canvasTransform = canvas.transform;
    }

    static TriggeredAction Option(string text, Color color, Action action)
    {
        TriggeredAction option = new TriggeredAction { Text = text, Color = color, TriggeredFunctions = new EventTrigger.TriggerEvent() };
        // The listener drops the event data and calls the action, so a parameterless method such
        // as anvil.CraftHammer can be an option.
        option.TriggeredFunctions.AddListener(data => action());
        return option;
    }

    static T CraftingStationAt<T>(string name, float angle) where T : CraftingStation
    {
        GameObject go = Station(name, angle);
        // Placed 0.5 m towards the circle's centre at 1.6 m height.
        Obj("Canvas", new Vector3(0, 1.6f, 0.5f), go.transform).AddComponent<Canvas>();
        return go.AddComponent<T>();
    }

    static void BuildCraftingStations()
    {
        AnvilCraftingStation anvil = CraftingStationAt<AnvilCraftingStation>("Anvil", 0);
        // Anvil and sharpening station get three options each, the work and enchanting stations
        // two, each bound to that station instance's method.
        anvil.Options = new[] { Option("Hammer", Color.red, anvil.CraftHammer), Option("Mace", Color.green, anvil.CraftMace), Option("Hand Guard", Color.white, anvil.CraftHandGuard) };
        SharpeningCraftingStation sharpening = CraftingStationAt<SharpeningCraftingStation>("Sharpening Station", 30);
        sharpening.Options = new[] { Option("Blade", Color.red, sharpening.CraftBlade), Option("Dagger", Color.green, sharpening.CraftDagger), Option("Axe", Color.white, sharpening.CraftAxe) };
        WorkCraftingStation work = CraftingStationAt<WorkCraftingStation>("Work Station", 60);
        work.Options = new[] { Option("Handle", Color.red, work.CraftHandle), Option("Extension", Color.green, work.CraftExtension) };
        EnchantingStation enchanting = CraftingStationAt<EnchantingStation>("Enchanting Station", 90);
        enchanting.Options = new[] { Option("Fire", Color.red, enchanting.EnchantFire), Option("Ice", Color.white, enchanting.EnchantIce) };
    }

    /// <summary>
    /// The book lies on a table at 300 degrees; its pictures show the pages beside the current one.
    /// </summary>
    static void BuildTutorialBook()
    {
        // Not built through Station, so the table is not turned to face the centre and has no
        // network identity.
        GameObject table = Obj("Book Table", Slot(300));
        Box(table, new Vector3(0, 0.75f, 0), new Vector3(0.8f, 1.5f, 0.8f));
        // 1.5 m up, which is the top of the table's 1.5 m box.
        GameObject bookObject = Obj("Tutorial Book", Slot(300) + new Vector3(0, 1.5f, 0));
        bookObject.layer = Interactable;
        bookObject.AddComponent<NetworkIdentity>();
        bookObject.AddComponent<Rigidbody>();
        Box(bookObject, new Vector3(0, 0.15f, 0), new Vector3(0.4f, 0.3f, 0.3f));
        NetworkAnimator networkAnimator = bookObject.AddComponent<NetworkAnimator>();
        networkAnimator.animator = bookObject.AddComponent<Animator>();
        Book pages = bookObject.AddComponent<Book>();
        // Six pages named "Page 1" to "Page 6".
        pages.bookPages = Enumerable.Range(1, 6).Select(i => new Sprite { name = "Page " + i }).ToArray();
        pages.background = new Sprite { name = "Background" };
        AutoFlip flip = bookObject.AddComponent<AutoFlip>();
        flip.ControledBook = pages;
        TutorialBook book = bookObject.AddComponent<TutorialBook>();
        book.animator = networkAnimator;
        book.autoFlip = flip;
        book.leftPicture = Obj("Left Picture", new Vector3(-0.1f, 0.3f, 0), bookObject.transform).AddComponent<SpriteRenderer>();
        book.rightPicture = Obj("Right Picture", new Vector3(0.1f, 0.3f, 0), bookObject.transform).AddComponent<SpriteRenderer>();
        book.bookCanvas = Obj("Book Canvas", new Vector3(0, 0.3f, 0), bookObject.transform).AddComponent<Canvas>();
        book.PageTurnEventSFX = Sound("Play_Page_Turn");
    }
}

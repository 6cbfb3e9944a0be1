/*
 * Builds the game's objects in code, starts a Mirror host with the requested number of clients and
 * drives it from text commands. Start fills the shared static state in a set order: the item
 * prefabs and the sword under one Engine.Build, then the other prefabs, level assets, network
 * manager and player prefab under a second. Only then are the scene builders registered and the
 * host started. Those builders read Prefabs and Difficulties, so Start must come first. Run turns
 * each line into PlayerInput triggers, Input key or mouse states, button clicks or waits, and time
 * moves only through Frame's fixed steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Cinemachine;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The host's part: builds in code what Unity's editor data would hold (the level's assets, the
/// prefabs, the scenes "Forge" and "Lobby"), starts the Mirror host and runs frames on input lines.
/// The level's stations stand on a circle of radius Radius around the first spawn location, one
/// every 30 degrees clockwise from straight ahead (see README).
/// </summary>
public static partial class Forge
{
    /// <summary>
    /// One engine step of 1/60 s; Wait and the one-frame commands in Run count time in these steps.
    /// </summary>
    public const float FrameTime = 1f / 60;
    public const float Radius = 2.2f;
    public const float FloorHalfSize = 6f;

    /// <summary>
    /// Parent of every prefab; it is made inactive, so anything built under it stays inactive until
    /// copied out.
    /// </summary>
    public static Transform Prefabs;
    public static GameNetworkManager Manager;
    public static LevelDifficulties Difficulties;
    /// <summary>
    /// Every prefab Mirror may spawn by name; the same list object becomes Manager.spawnPrefabs and
    /// is searched by name in MakeOrder.
    /// </summary>
    static List<GameObject> spawnables;

    /// <summary>
    /// Depends on the host's local player existing, so it is only usable after Start has started
    /// the host and run a frame.
    /// </summary>
    public static GameObject Player => NetworkClient.localPlayer.gameObject;

    public static void Start(int players = 1)
    {
        Engine.Reset();
        // A new list on each Start, so a second Start does not carry over prefabs from the first.
        spawnables = new List<GameObject>();
        Engine.Build(() =>
        {
            Prefabs = new GameObject("Prefabs").transform;
            // Deactivated before any child is added under it.
            Prefabs.gameObject.SetActive(false);
            Object.DontDestroyOnLoad(Prefabs.gameObject);
            BuildItemPrefabs();
        });
        // The sword is built after the first pass and joins the same list, so it is parked under
        // Prefabs along with the item prefabs.
        spawnables.Add(SwordPrefab());
        foreach (GameObject item in spawnables)
        {
            // Passing true keeps the world position while moving each item under the inactive
            // Prefabs root.
            item.transform.SetParent(Prefabs, true);
        }
        Engine.Build(() =>
        {
            BuildPrefabs();
            // Must come before BuildPlayer below: BuildLevelAssets sets TestOrder, which
            // BuildPlayer hands to PlayerControl, and it must follow the item prefabs, whose names
            // MakeOrder looks up.
            Difficulties = BuildLevelAssets();
            Manager = new GameObject("Network Manager").AddComponent<GameNetworkManager>();
            Manager.playerPrefab = BuildPlayer();
            // The list reference itself is assigned, so prefabs added to spawnables later also
            // appear here.
            Manager.spawnPrefabs = spawnables;
            Manager.levelDifficulties = Difficulties;
            Manager.LevelNumber = 1;
            new GameObject("Save Data").AddComponent<SaveData>();
        });
        // Registered under the names that ServerChangeScene receives here and in
        // GameNetworkManager.ReturnToLobby.
        SceneManager.RegisterScene("Forge", BuildLevel);
        SceneManager.RegisterScene("Lobby", BuildLobby);
        Manager.StartHost();
        // Starts at 1 because the host is the first player: players = 3 adds two remote clients,
        // and players of 1 or less adds none.
        for (int i = 1; i < players; i++)
        {
            Manager.AddRemoteClient();
        }
        Frame();
        // The host starts in no built scene; the level is only built once this change is made.
        Manager.ServerChangeScene("Forge");
        Frame();
    }

    public static void Frame()
    {
        Engine.RunFrame(FrameTime);
    }

    public static void Wait(float seconds)
    {
        // The half-frame margin rounds the count to the nearest frame despite float drift:
        // Wait(0.5) runs 30 frames, Wait(0.01) runs one, and zero or negative runs none.
        for (float t = 0; t < seconds - FrameTime / 2; t += FrameTime)
        {
            Frame();
        }
    }

    /// <summary>
    /// One typed input line (DESIGN.md, "The example").
    /// </summary>
    public static void Run(string line)
    {
        // Repeated spaces are dropped, so "move  1 0" gives the same words as "move 1 0".
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # do nothing and need no local player.
        if (w.Length == 0 || w[0].StartsWith("#"))
        {
            return;
        }
        // Looked up before the switch, so every command other than blanks and comments needs the
        // local player; a missing argument makes the w[1] or w[2] index throw.
        PlayerInput input = Player.GetComponent<PlayerInput>();
        switch (w[0])
        {
            case "press":
            case "release":
                // "press Jump" sends true to the Jump action and "release Jump" sends false.
                input.Trigger(w[1], w[0] == "press");
                break;
            case "move":
                input.Trigger("Move", new Vector2(Number(w[1]), Number(w[2])));
                break;
            case "look":
                // The look delta is held for exactly one frame and then zeroed, so each look line
                // acts as one mouse movement rather than a steady turn.
                input.Trigger("Look", new Vector2(Number(w[1]), Number(w[2])));
                Frame();
                input.Trigger("Look", Vector2.zero);
                break;
            case "zoom":
                input.Trigger("Zoom", Number(w[1]));
                break;
            case "key":
                // All named keys go down together for one frame and then all go up, so "key
                // LeftShift E" acts as a chord; Enum.Parse throws on a name that is not a KeyCode.
                for (int i = 1; i < w.Length; i++)
                {
                    Input.SetKey(Enum.Parse<KeyCode>(w[i]), true);
                }
                Frame();
                for (int i = 1; i < w.Length; i++)
                {
                    Input.SetKey(Enum.Parse<KeyCode>(w[i]), false);
                }
                break;
            case "mouse":
                // Only the word "down" presses button 0; any other word releases it.
                Input.SetMouseButton(0, w[1] == "down");
                break;
            case "click":
                foreach (Button button in Object.FindObjectsOfType<Button>())
                {
                    // The remaining words are joined with single spaces, so "click Return Button"
                    // matches the object named "Return Button"; every button with that name is
                    // clicked, and none is clicked if no name matches.
                    if (button.gameObject.name == string.Join(" ", w, 1, w.Length - 1))
                    {
                        button.Click();
                    }
                }
                break;
            case "wait":
                Wait(Number(w[1]));
                break;
            default:
                Console.WriteLine("Unknown input: " + line);
                break;
        }
    }

    static float Number(string text)
    {
        // The invariant culture makes "0.5" parse the same on every machine locale; text that is
        // not a number throws FormatException.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    // ---- building blocks ----

    static GameObject Obj(string name, Vector3 position, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            // With worldPositionStays false the position set next is relative to the parent; with
            // no parent it is the world position.
            go.transform.SetParent(parent, false);
        }
        go.transform.localPosition = position;
        return go;
    }

    /// <summary>
    /// Center and size are in the object's local space, so a center at half the height puts the
    /// box's bottom at the pivot.
    /// </summary>
    static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    static GameObject Prefab(string name, bool spawnable = true)
    {
        // Prefabs sit under the inactive Prefabs root, so they stay inert until instantiated.
        GameObject go = Obj(name, Vector3.zero, Prefabs);
        if (spawnable)
        {
            spawnables.Add(go);
        }
        return go;
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        TextMeshProUGUI tmp = Obj(name, Vector3.zero, parent).AddComponent<TextMeshProUGUI>();
        tmp.text = text;
        return tmp;
    }

    static Material Blank(string name)
    {
        return new Material { name = name };
    }

    static AK.Wwise.Event Sound(string name)
    {
        return new AK.Wwise.Event { Name = name };
    }

    /// <summary>
    /// Where the station at the given angle (degrees clockwise from straight ahead) stands.
    /// </summary>
    public static Vector3 Slot(float angle, float radius = Radius)
    {
        // Angle 0 gives (0, 0, R) straight ahead and 90 gives (R, 0, 0) to the right; Slot(30) is
        // about (1.1, 0, 1.905) for R = 2.2.
        return new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad), 0, Mathf.Cos(angle * Mathf.Deg2Rad)) * radius;
    }

    static GameObject Station(string name, float angle, float height = 2f)
    {
        GameObject go = Obj(name, Slot(angle));
        // Adding 180 degrees turns the station's forward axis back towards the circle's centre, so
        // local +z offsets on a station face the middle.
        go.transform.rotation = Quaternion.Euler(0, angle + 180, 0);
        go.layer = LayerMask.NameToLayer("Interactable");
        // The box rises from the floor at y = 0 to the given height.
        Box(go, new Vector3(0, height / 2, 0), new Vector3(0.8f, height, 0.8f));
        go.AddComponent<NetworkIdentity>();
        return go;
    }

    // ---- the player ----

    static GameObject BuildPlayer()
    {
        // Passed false because Mirror receives it as playerPrefab rather than through
        // spawnPrefabs.
        GameObject p = Prefab("Player", false);
        p.AddComponent<NetworkIdentity>();
        CharacterController controller = p.AddComponent<CharacterController>();
        // A 1.8 m capsule centred at 0.9 spans y = 0 to 1.8, so the pivot is at the feet.
        controller.center = new Vector3(0, 0.9f, 0);
        controller.height = 1.8f;
        controller.radius = 0.3f;
        Animator animator = p.AddComponent<Animator>();
        p.AddComponent<PlayerInput>();
        p.AddComponent<RoomPlayer>();
        p.AddComponent<NetworkCommands>();
        PlayerMovement movement = p.AddComponent<PlayerMovement>();
        PlayerControl control = p.AddComponent<PlayerControl>();
        p.AddComponent<ItemGeneration>();
        p.AddComponent<ItemCrafting>();
        p.AddComponent<OrderManager>();

        GameObject body = Obj("Body", Vector3.zero, p.transform);
        body.AddComponent<SkinnedMeshRenderer>();
        GameObject head = Obj("Head", new Vector3(0, 1.6f, 0), p.transform);
        Text("Name", Obj("Name Tag", new Vector3(0, 2.1f, 0), p.transform).transform);
        // Five metres ahead at head height, giving the virtual camera's composer a point straight
        // in front to aim at.
        GameObject lookTarget = Obj("Look Target", new Vector3(0, 1.6f, 5), p.transform);
        GameObject cam = Obj("Virtual Camera", new Vector3(0, 1.6f, 0.1f), p.transform);
        // Starts inactive.
        cam.SetActive(false);
        CinemachineVirtualCamera vcam = cam.AddComponent<CinemachineVirtualCamera>();
        vcam.LookAt = lookTarget.transform;
        cam.AddComponent<CinemachineComposer>();
        // A child of the camera, placed right of, below and in front of its lens.
        Obj("Target Hold Position", new Vector3(0.3f, -0.3f, 0.8f), cam.transform);

        movement.controller = controller;
        movement._Camera = cam;
        movement.Head = head;
        movement.Skeleton = body.transform;
        movement.animator = animator;
        movement.GroundLayers = LayerMask.GetMask("Ground");
        control.throwCurve = new AnimationCurve(new Keyframe(0, 0.3f), new Keyframe(0.5f, 1f));
        // TestOrder is already set here because BuildLevelAssets runs earlier in the same
        // Engine.Build.
        control.testOrder = TestOrder;
        return p;
    }

    // ---- scenes ----

    static void MainCamera()
    {
        GameObject cam = Obj("Main Camera", new Vector3(0, 1.6f, 0));
        // The tag lets Camera.main find this camera, and the CinemachineBrain moves it to the
        // active virtual camera.
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.AddComponent<CinemachineBrain>();
        Obj("UI Camera", Vector3.zero, cam.transform).AddComponent<Camera>();
    }

    static void BuildLobby()
    {
        MainCamera();
        GameObject floor = Obj("Lobby Floor", Vector3.zero);
        floor.layer = LayerMask.NameToLayer("Ground");
        // A 20 m square slab whose top face is at y = 0, matching the level floor's height.
        Box(floor, new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20));
    }

    static void BuildLevel()
    {
        MainCamera();
        // The floor ends FloorHalfSize metres out on every side; past its ledge the player falls
        // ten metres onto the pit floor.
        GameObject floor = Obj("Floor", Vector3.zero);
        floor.layer = LayerMask.NameToLayer("Ground");
        Box(floor, new Vector3(0, -0.5f, 0), new Vector3(FloorHalfSize * 2, 1, FloorHalfSize * 2));
        GameObject pit = Obj("Pit Floor", new Vector3(0, -10, 0));
        pit.layer = LayerMask.NameToLayer("Ground");
        Box(pit, new Vector3(0, -0.5f, 0), new Vector3(80, 1, 80));

        Transform spawnOne = Obj("Spawn Location 1", Vector3.zero).transform;
        // The second spawn sits one metre right of and one behind the first, which is the centre
        // of the station circle.
        Transform spawnTwo = Obj("Spawn Location 2", new Vector3(1, 0, -1)).transform;
        GameObject gameManagerObject = Obj("Game Manager", Vector3.zero);
        gameManagerObject.AddComponent<NetworkIdentity>();
        GameManager gameManager = gameManagerObject.AddComponent<GameManager>();
        // The level's GameManager is given the Solo data directly.
        gameManager.levelData = Difficulties.SoloLevelData;
        gameManager.SpawnLocations = new Transform[] { spawnOne, spawnTwo };

        BuildInterface();
        BuildSounds();
        BuildMaterialStations();
        BuildCraftingStations();
        BuildTutorialBook();
    }

    static void BuildInterface()
    {
        GameObject canvas = Obj("Canvas", Vector3.zero);
        canvas.AddComponent<Canvas>();
        UISpawner spawner = canvas.AddComponent<UISpawner>();
        spawner.WheelPrefab = WheelPrefab();
        spawner.WarningIndicatorPrefab = IndicatorPrefab();
        spawner.OrderUIPrefab = OrderUIPrefab();

        GameObject hudObject = Obj("HUD", Vector3.zero, canvas.transform);
        HUD hud = hudObject.AddComponent<HUD>();
        hud.Panel = Obj("HUD Panel", Vector3.zero, hudObject.transform);
        DeathHUD deathHUD = Obj("Death HUD", Vector3.zero, hudObject.transform).AddComponent<DeathHUD>();
        deathHUD.Panel = Obj("Death Panel", Vector3.zero, deathHUD.transform);
        deathHUD.DeathText = Text("Death Text", deathHUD.Panel.transform);
        deathHUD.DeathTimer = Text("Death Timer", deathHUD.Panel.transform);
        // Hidden until shown, as are the options and result panels below.
        deathHUD.Panel.SetActive(false);
        hud.deathHUD = deathHUD;

        WarningText warning = Obj("Warning", Vector3.zero, canvas.transform).AddComponent<WarningText>();
        warning.text = Text("Warning Text", warning.transform);

        OptionsMenu options = Obj("Options Menu", Vector3.zero, canvas.transform).AddComponent<OptionsMenu>();
        options.Panel = Obj("Options Panel", Vector3.zero, options.transform);
        options.Panel.SetActive(false);

        ResultMenu result = Obj("Result Menu", Vector3.zero, canvas.transform).AddComponent<ResultMenu>();
        result.Panel = Obj("Result Panel", Vector3.zero, result.transform);
        result.Panel.SetActive(false);
        result.StarContainer = Obj("Stars", Vector3.zero, result.Panel.transform).transform;
        result.StarPrefab = StarPrefab();
        result.TitleText = Text("Title", result.Panel.transform, "Level Complete");
        result.PointsText = Text("Points", result.Panel.transform);
        result.DifficultyText = Text("Difficulty", result.Panel.transform);
        result.returnButton = Obj("Return Button", Vector3.zero, result.Panel.transform).AddComponent<Button>();
        Text("Return Text", result.returnButton.transform, "Return to Lobby");
        // The result panel's return button, found by Run's click command under the object name
        // "Return Button".
        result.returnButton.onClick.AddListener(result.InvokeReturnAction);
    }

    static GameObject StarPrefab()
    {
        // Not spawnable, as the result menu instantiates it locally.
        GameObject star = Prefab("Star", false);
        ResultStar resultStar = star.AddComponent<ResultStar>();
        star.AddComponent<Animator>();
        resultStar.fillImage = Obj("Fill", Vector3.zero, star.transform).AddComponent<Image>();
        return star;
    }
}

/*
 * Runs a timed level on the server. It waits until every room player has loaded, then counts the
 * level time down and spawns each scheduled order when its whole second comes up. Order results
 * feed a failure counter and a score. Running out of time wins the level, and three failures, or
 * one failed key order, lose it. Either outcome raises the shared level-completed event, which
 * leads to ReturnToLobby: it saves the star result, opens the result menu and finally sends
 * players back to the lobby.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using System;

public class GameManager : NetworkBehaviour
{
    public static GameManager instance;
    public LevelData levelData;
    [SyncVar]
    public bool GameStarted;
    bool GameCompleted;
    bool GameWon;
    [SyncVar, HideInInspector]
    public bool ReturningToLobby;

    [SyncVar]
    public float timeLeft;
    float timePassed;
    [SyncVar]
    public float points;
    [SyncVar]
    public int failedOrders;

    [HideInInspector]
    public bool InOptions;
    OrderManager refOrderManager;
    /// <summary>
    /// Looks up the OrderManager on the NetworkCommands object only the first time it is read, then
    /// reuses the cached reference.
    /// </summary>
    public OrderManager orderManager
    {
        get
        {
            if (refOrderManager != null)
            {
                return refOrderManager;
            }
            refOrderManager = NetworkCommands.instance.GetComponent<OrderManager>();
            return refOrderManager;
        }
    }
    public Action<OrderData, bool, float> OnOrderCompleted;
    /// <summary>
    /// Keyed by the whole elapsed second at which the listed orders should spawn.
    /// </summary>
    public Dictionary<int, List<Order>> Orders;
    public OrderList[] orderList;

    public Transform[] SpawnLocations;

    void Awake()
    {
        instance = this;
        InitializeGameMode();
        orderList = levelData.GenerateOrderList();
    }

    void Start()
    {
        // The level-completed handler is hooked up one second late, while the player is placed
        // after a delay of one frame's length.
        Invoke("InitializeLevel", 1);
        Invoke("InitializePlayer", Time.deltaTime);
    }
    void InitializeLevel() {
        
        NetworkCommands.instance.LevelCompleted += ReturnToLobby;
    }
    void InitializePlayer()
    {
        // The player's playerIndex picks the spawn point, so index 2 uses SpawnLocations[2].
        Transform spawn = SpawnLocations[NetworkCommands.instance.GetComponent<RoomPlayer>().playerIndex];
        NetworkCommands.instance.transform.position = spawn.position;
        NetworkCommands.instance.transform.rotation = spawn.rotation;
    }
    public void InitializeGameMode()
    {
        OnOrderCompleted += HandleOrderCompleted;
        // Uses the network manager's level when one exists, and otherwise keeps the level assigned
        // on this component.
        levelData = GameNetworkManager.instance != null ? GameNetworkManager.instance.levelData : levelData;
        Debug.Log(levelData);
        Orders = levelData.InitializeOrders();
        timeLeft = levelData.LevelTime;
        ReturningToLobby = false;
    }

    public void StartGame()
    {
        GameStarted = true;
    }
    void Update()
    {
        // The static reference is set again each frame, and everything below runs only on the
        // server.
        instance = this;
        if(!isServer) {
            return;
        }
        if (!GameStarted)
        {
            // With no RoomPlayers found the loop never runs, allLoaded stays true, and the game
            // starts at once.
            bool allLoaded = true;
            RoomPlayer[] RoomPlayers = FindObjectsOfType<RoomPlayer>();
            foreach (RoomPlayer player in RoomPlayers)
            {
                if (!player.LoadedIn)
                {
                    allLoaded = false;
                }
            }
            GameStarted = allLoaded;
        }
        // Holding left Shift while pressing right Shift forces the start before everyone has
        // loaded.
        if (!GameStarted && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.RightShift))
        {
            StartGame();
        }
        if (GameStarted && !GameCompleted)
        {
            // The timer is clamped so it stops at zero instead of going negative.
            timeLeft = timeLeft > 0 ? timeLeft - Time.deltaTime : 0;
            timePassed += Time.deltaTime;
            // The cast truncates, so from 5.0 to 5.99 seconds the key is 5; removing the entry
            // afterwards makes each batch spawn only once.
            if (Orders.ContainsKey((int)timePassed))
            {
                foreach (Order order in Orders[(int)timePassed])
                {
                    orderManager.SpawnOrder(order);
                }
                Orders.Remove((int)timePassed);
            }
            // Reaching the end of the timer counts as a win.
            if (timeLeft <= 0 && !GameCompleted)
            {
                GameCompleted = true;
                GameWon = true;
                NetworkCommands.instance.InvokeLevelCompleted();
                Debug.Log("Level Done");
            }
        }
    }
    /// <summary>
    /// A score of 0.5 or lower counts as a failure, and the popup only appears when the order was
    /// completed. A key order jumps the count straight to 3. A passing score of 0.8 shows "80%" and
    /// adds 80 points.
    /// </summary>
    public void HandleOrderCompleted(OrderData orderData, bool completed, float score) {
        if(score <= 0.5f) {
            if (completed)
            {
                NetworkCommands.instance.ShowNetworkPopup(((int)(score * 100)) + "%, <color=red>Failed " + (orderData.keyOrder ? "Key " : "") + "Order</color>. Less than 50% accurate", 1);
            }
            failedOrders += 1;
            if (orderData.keyOrder)
                failedOrders = 3;
        }
    else {
            NetworkCommands.instance.ShowNetworkPopup(((int)(score * 100)) + "%, <color=green>Order Completed</color>", 1);
            points += score * 100;
        }

        // The GameCompleted check keeps a win or loss that is already decided from raising the
        // event a second time.
        if (failedOrders >= 3 && !GameCompleted) {
            GameWon = false;
            GameCompleted = true;
            NetworkCommands.instance.InvokeLevelCompleted();
        }
    }
    public void SetOptions(bool enable) {
        OptionsMenu om = FindObjectOfType<OptionsMenu>();
        if (om != null)
        {
            if (enable && !InOptions)
            {
                om.OpenOptionsMenu();
            }
            else if(InOptions)
            {
                om.CloseOptionsMenu();
            }
        }
    }
    /// <summary>
    /// The thresholds are strict, so points equal to starThresholds.z still give 2 stars.
    /// </summary>
    public int CalculateResult() {
        if (points > levelData.starThresholds.z)
        {
            return 3;
        }
        if (points > levelData.starThresholds.y)
        {
            return 2;
        }
        if (points > levelData.starThresholds.x)
        {
            return 1;
        }
        return 0;
    }
    /// <summary>
    /// Unsubscribes first so one completion runs this only once. The save uses the level number,
    /// player count and star result. A host with no result menu returns at once.
    /// </summary>
    public void ReturnToLobby() {
        NetworkCommands.instance.LevelCompleted -= ReturnToLobby;
        ReturningToLobby = true;
        ResultMenu resultMenu = FindObjectOfType<ResultMenu>();
        if (resultMenu)
        {
            StartCoroutine(resultMenu.OpenResultMenu(isServer, 1));
            resultMenu.ReturnAction += Return;
        }
        NetworkCommands.instance.ShowNetworkPopup((GameWon ? "You Win!" : "You Lost!"), 0.5f);
        SaveData.instance.progressionData.UpdateLevelProgression(GameNetworkManager.instance.LevelNumber, GameNetworkManager.instance.RoomPlayers.Count, CalculateResult());
        SaveData.instance.progressionData.SaveData();
        if(resultMenu == null && isServer) {
            Return(null);
        }
    }
    /// <summary>
    /// Detaches from the menu's action, asks the server to prepare this player, and calls the
    /// network manager's ReturnToLobby two seconds later.
    /// </summary>
    void Return(ResultMenu resultMenu) {
        if (resultMenu)
            resultMenu.ReturnAction -= Return;
        NetworkCommands.instance.GetComponent<RoomPlayer>().CmdPrepareToReturnToLobby();
        GameNetworkManager.instance.Invoke("ReturnToLobby", 2);
    }
}

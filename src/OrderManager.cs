using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;

/// <summary>
/// Keeps the active orders on every client; the server times them out and scores hand-ins.
/// </summary>
public class OrderManager : NetworkBehaviour
{
    public List<OrderData> activeOrders = new List<OrderData>();
    Dictionary<int, GameObject> orderUIs = new Dictionary<int, GameObject>();
    int nextOrderID;

    public void SpawnOrder(Order order)
    {
        CmdSpawnOrder(order);
    }

    [Command]
    void CmdSpawnOrder(Order order)
    {
        RpcAddOrder(new OrderData { orderID = nextOrderID++, keyOrder = order.KeyOrder, timeLeft = order.GivenTime, order = order });
    }

    [ClientRpc]
    void RpcAddOrder(OrderData data)
    {
        activeOrders.Add(data);
        orderUIs[data.orderID] = Instantiate(UISpawner.instance.OrderUIPrefab, UISpawner.instance.transform);
        UpdateOrderText(data);
    }

    [ClientRpc]
    void RpcRemoveOrder(int orderID)
    {
        activeOrders.RemoveAll(o => o.orderID == orderID);
        Destroy(orderUIs[orderID]);
        orderUIs.Remove(orderID);
    }

    void Update()
    {
        // Orders belong to their level: they stop when it ends and go with its scene.
        if (GameManager.instance == null)
        {
            activeOrders.Clear();
            orderUIs.Clear();
            return;
        }
        if (GameManager.instance.ReturningToLobby)
        {
            return;
        }
        foreach (OrderData data in activeOrders.ToArray())
        {
            data.timeLeft -= Time.deltaTime;
            UpdateOrderText(data);
            if (isServer && data.timeLeft <= 0)
            {
                RpcRemoveOrder(data.orderID);
                GameManager.instance.OnOrderCompleted(data, false, 0);
            }
        }
    }

    /// <summary>
    /// Scores the item against every active order and completes the best match. Returns false,
    /// leaving the item alone, when no order is active or the level has ended.
    /// </summary>
    [Server]
    public bool HandInItem(Item item)
    {
        if (GameManager.instance.ReturningToLobby)
        {
            return false;
        }
        OrderData best = null;
        float bestScore = -1;
        foreach (OrderData data in activeOrders)
        {
            float score = GetComponent<ItemCrafting>().CompareItems(item, data.order.OrderItem);
            if (score > bestScore)
            {
                best = data;
                bestScore = score;
            }
        }
        if (best == null)
        {
            return false;
        }
        RpcRemoveOrder(best.orderID);
        GameManager.instance.OnOrderCompleted(best, true, bestScore);
        return true;
    }

    void UpdateOrderText(OrderData data)
    {
        orderUIs[data.orderID].GetComponentInChildren<TextMeshProUGUI>().text = data.order.OrderItem.name + " " + (int)data.timeLeft + "s";
    }
}

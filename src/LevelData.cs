/*
 * Level settings asset that builds the timetable of orders. InitializeOrders fills a map keyed by
 * time: first with specific orders, each taking one slot from the targetNormalOrders budget, then
 * with normal orders at fixed intervals in priority order until the budget is used, then with key
 * orders that do not count against it. GenerateOrderList flattens the map into an array sorted by
 * time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Levels/LevelData")]
public class LevelData: ScriptableObject
{
    /// <summary>
    /// Upper bound for order times: specific orders later than this are dropped, and first-pass
    /// normal order times are clamped to it.
    /// </summary>
    public int LevelTime = 600;
    // target normal orders MUST be greater than 0
    public uint targetNormalOrders = 1;
    public Vector3 starThresholds = new Vector3(150, 300, 450);
    /// <summary>
    /// Time of the first normal order; the first pass clamps it to at least 1.
    /// </summary>
    public uint normalStartTime;
    public float interval;
    
    [SerializeField]
    private List<NormalLevelOrder> normalOrders;
    [SerializeField]
    private List<SpecificLevelOrder> specificOrders;
    [SerializeField]
    private List<KeyLevelOrder> keyOrders;


    /// <summary>
    /// Returns a map from each time to the orders due then. For example, a target of 4 with one
    /// specific order leaves 3 normal slots; at LevelTime 600 the step is 150, so with
    /// normalStartTime 30 the normal orders land at 30, 180 and 330.
    /// </summary>
    public Dictionary<int, List<Order>> InitializeOrders()
    {
        Dictionary<int, List<Order>> orders = new Dictionary<int, List<Order>>();

        // Budget shared by specific and normal orders; key orders do not use it.
        int orderCntLeft = (int)targetNormalOrders;

        foreach (SpecificLevelOrder order in specificOrders)
        {
            if (orderCntLeft <= 0)
            {
                Debug.LogError("No more orders left in the level data to put in any more specific orders");
                break;
            }

            // An order with too late a time is skipped without using the budget.
            if (order.time > LevelTime)
            {
                Debug.LogError($"Specific Order time is invalid for the level time. Will not contain [{order.order}] in this level");
                continue;
            }
            AddOrder(orders, (int)order.time, order.order);
            orderCntLeft--;
        }

        if (orderCntLeft > 0)
        {
            List<NormalLevelOrder> orderSorted = new List<NormalLevelOrder>(normalOrders);
            // Sorts by ascending priority, so lower priority values are scheduled first.
            orderSorted.Sort((NormalLevelOrder order1, NormalLevelOrder order2) =>  order1.priority.CompareTo(order2.priority) );

            
            // Integer division happens before the float conversion: 600 over 7 gives 85, not 85.7.
            float interval = LevelTime / targetNormalOrders;
            int orderTime = (int)normalStartTime;

            foreach (NormalLevelOrder order in orderSorted)
            {
                if (orderCntLeft <= 0)
                {
                    break;
                }
                // Clamped only in this pass; the repeat loop below is not.
                AddOrder(orders, Mathf.Clamp(orderTime, 1, LevelTime), order.order);
                orderTime += (int)interval;
                orderCntLeft--;
            }

            // Runs when there are fewer normal orders than the remaining budget and picks repeats
            // at random. With no normal orders the rest of the budget stays unused.
            while (orderCntLeft > 0 && orderSorted.Count > 0)
            {
                AddOrder(orders, orderTime, orderSorted[Random.Range(0, orderSorted.Count)].order);
                orderTime += (int)interval;
                if (orderTime >= LevelTime)
                {
                    // Once repeats reach LevelTime, the time wraps to between a third and a half
                    // of the interval; with interval 150 that is 50 to 75.
                    orderTime = (int)( interval / (2 + Random.Range(0f, 1f)));
                }
                orderCntLeft--;
            }
            
        }

        foreach (KeyLevelOrder order in keyOrders)
        {
            // A key order must finish within the level: its time plus its GivenTime may not exceed
            // LevelTime, and the order must carry the KeyOrder flag.
            if (order.time + order.order.GivenTime > LevelTime)
            {
                Debug.LogError($"Key Order time is invalid for the level time. Will not contain [{order.order}] in this level. key order times must be less than the level time - the given time of the order"); 
                continue;
            }

            if (!order.order.KeyOrder) { 
                Debug.LogError($"Key Order's order [{order.order}] must be marked as key order to be added");
                continue;
            }
            AddOrder(orders, (int)order.time, order.order);
        }
        return orders;
    }

    /// <summary>
    /// Orders sharing a time are kept in one list in the order they were added; the existing list
    /// is copied and the entry replaced.
    /// </summary>
    public void AddOrder(Dictionary<int, List<Order>> orders, int time, Order order)
    {
        if (orders.ContainsKey(time))
        {
            List<Order> orderList = new List<Order>();
            orderList.AddRange(orders[time]);
            orderList.Add(order);
            orders.Remove(time);
            orders.Add(time, orderList);
        }
        else
        {
            orders.Add(time, new List<Order> { order });
        }
    }

    public List<NormalLevelOrder> GetNormalOrders()
    {
        return normalOrders;
    }

    public List<SpecificLevelOrder> GetSpecificOrders()
    {
        return specificOrders;
    }

    public List<KeyLevelOrder> GetKeyOrders()
    {
        return keyOrders;
    }

    /// <summary>
    /// Dictionary enumeration order is not guaranteed, so the entries are sorted by time after
    /// copying.
    /// </summary>
    public OrderList[] GenerateOrderList()
    {
        Dictionary<int, List<Order>> dict = InitializeOrders();
        OrderList[] res = new OrderList[dict.Count];
        for (int i = 0; i < dict.Count; i++)
        {
            res[i].Time = dict.ElementAt(i).Key;
            res[i].Orders = dict.ElementAt(i).Value;
        }
        res = res.OrderBy(x => x.Time).ToArray();
        return res;
    }
}
[System.Serializable]
public class NormalLevelOrder
{
    public Order order;
    /// <summary>
    /// Only the relative order matters here: InitializeOrders sorts by this value and uses it for
    /// nothing else.
    /// </summary>
    [Range (1,100)]
    public float priority = 1;
}

[System.Serializable]
public class SpecificLevelOrder
{
    public Order order;
    public uint time;
}

[System.Serializable]
public class KeyLevelOrder
{
    public Order order;
    public uint time;
}

using System.Collections.Generic;

/// <summary>
/// The orders due at one second of the level.
/// </summary>
public struct OrderList
{
    public int Time;
    public List<Order> Orders;
}

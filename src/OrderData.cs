using Mirror;

/// <summary>
/// A spawned order as sent to the clients.
/// </summary>
[System.Serializable]
public class OrderData : NetworkMessage
{
    public int orderID;
    public bool keyOrder;
    public float timeLeft;
    public Order order;
}

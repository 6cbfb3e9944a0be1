using UnityEngine;

/// <summary>
/// An order for a finished item, to be handed in within GivenTime seconds.
/// </summary>
[CreateAssetMenu(menuName = "Orders/Order")]
public class Order : ScriptableObject
{
    public float GivenTime = 60;
    public bool KeyOrder;
    public Item OrderItem;
}

using UnityEngine;

/// <summary>
/// An order made by hand for testing; only these can be spawned with the debug key.
/// </summary>
[CreateAssetMenu(menuName = "Orders/CustomOrder")]
public class CustomOrder : Order
{
}

using UnityEngine;

/// <summary>
/// Something a player can carry in hand.
/// </summary>
public interface IHoldable
{
    GameObject Hold(GameObject caller);
    GameObject Drop(GameObject caller);
}

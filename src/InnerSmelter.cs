/*
 * Passes the root object of whatever enters this trigger to the linked smelter.
 */
using UnityEngine;

public class InnerSmelter : MonoBehaviour
{
    public Smelter smelter;

    private void OnTriggerEnter(Collider other)
    {
        smelter.InnerColliderCollision(other.transform.root.gameObject);
    }

    
}

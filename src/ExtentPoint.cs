using Com.LuisPedroFonseca.ProCamera2D;
using Mirror;
using Mirror.Examples.Chat;
using Mirror.Examples.MultipleScenes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Marker component; its positions widen an item's bounds in IntializeItem.
/// </summary>
public class ExtentPoint : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

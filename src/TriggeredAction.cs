/*
 * Data for one wheel option: icon, label, tint and the events run when it is chosen.
 */
using UnityEngine;
using UnityEngine.EventSystems;


[System.Serializable]
public class TriggeredAction
{
    public Sprite image;
    public string Text;
    public Color Color = Color.white;
    
    public EventTrigger.TriggerEvent TriggeredFunctions;
}

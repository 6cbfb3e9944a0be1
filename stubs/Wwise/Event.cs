// Stands in for the Wwise audio engine's Unity integration (AK.Wwise.Event): posting an event prints it.
using System;
using UnityEngine;

namespace AK.Wwise;

[Serializable]
public class Event
{
    public string Name;
    public void Post(GameObject gameObject) => Console.WriteLine($"[Wwise] {Name} on {gameObject.name}");
}

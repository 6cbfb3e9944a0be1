// Stands in for the Wwise audio engine's Unity integration (AK.Wwise.Event): posting an event
// prints it and records its name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AK.Wwise
{
    [Serializable]
    public class Event
    {
        /// <summary>Names of all posted events, oldest first (host hook; tests clear it).</summary>
        public static readonly List<string> Posted = new List<string>();
        static uint nextPlayingId = 1;

        public string Name;

        public uint Post(GameObject gameObject)
        {
            Posted.Add(Name);
            Console.WriteLine("[Wwise] " + Name + " on " + (gameObject != null ? gameObject.name : "null"));
            return nextPlayingId++;
        }
    }
}

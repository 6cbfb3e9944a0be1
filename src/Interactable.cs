using System.Collections.Generic;
using UnityEngine;

namespace InteractableOutline
{
    /// <summary>
    /// Outline state of sensed objects. Nothing draws it here; Highlighted holds the objects
    /// whose outline is shown.
    /// </summary>
    public static class Interactable
    {
        public static readonly HashSet<GameObject> Highlighted = new HashSet<GameObject>();

        /// <summary>
        /// Prepares the object's outline, hidden, as after it is (re)built.
        /// </summary>
        public static void InitializeHighlight(GameObject gameObject)
        {
            ClearHighlight(gameObject);
        }

        public static void ShowHighlight(GameObject gameObject)
        {
            Highlighted.Add(gameObject);
        }

        /// <summary>
        /// Hides the object's outline and those of its children, so clearing a root clears the
        /// part that was sensed.
        /// </summary>
        public static void ClearHighlight(GameObject gameObject)
        {
            Highlighted.RemoveWhere(g => g == null || IsWithin(g.transform, gameObject.transform));
        }

        static bool IsWithin(Transform child, Transform parent)
        {
            for (Transform t = child; t != null; t = t.parent)
            {
                if (t == parent) return true;
            }
            return false;
        }
    }
}

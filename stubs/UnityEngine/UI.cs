// Stand-in for the Unity engine (which can't be had here): UnityEvents, the event system and the UI components.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // Runtime listeners: like Unity's, Instantiate does not copy them.
    [Serializable]
    public class UnityEvent
    {
        UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) => calls += call;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (current == this) current = null; }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system is ignored here; Unity's BaseEventData keeps it and routes
        /// selectedObject through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
        public GameObject selectedObject { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new();

        /// <summary>
        /// Unity's Button has no public Click; it fires onClick through pointer or submit events.
        /// </summary>
        public void Click() { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
    }
}

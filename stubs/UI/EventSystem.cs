// Stand-in for the engine's event system (UnityEngine.EventSystems): EventSystem, input modules, pointer data and handler interfaces, written for this project: only what src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        // The object under the pointer and all its parents, in the order they were entered.
        public List<GameObject> hovered = new List<GameObject>();

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        [NonSerialized] GameObject selected;

        // The first event system that is enabled.
        public static EventSystem current { get { return systems.Count > 0 ? systems[0] : null; } }

        public GameObject currentSelectedGameObject { get { return selected; } }

        // Selecting another object ends the editing of an input field that was selected.
        public void SetSelectedGameObject(GameObject selected)
        {
            if (ReferenceEquals(selected, this.selected)) return;
            GameObject previous = this.selected;
            this.selected = selected;
            if (previous != null)
                foreach (InputField field in previous.GetComponents<InputField>()) field.EndEdit();
        }

        public bool IsPointerOverGameObject()
        {
            BaseInputModule module = GetComponent<BaseInputModule>();
            return module != null && module.isActiveAndEnabled && module.IsPointerOverGameObject(-1);
        }

        void OnEnable() { systems.Add(this); }
        void OnDisable() { systems.Remove(this); }

        // Calls the handler on each enabled component of an active object that implements it.
        internal static void Execute<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return;
            foreach (T handler in target.GetComponents<T>())
                if (!(handler is Behaviour b) || b.enabled) call(handler);
        }

        // The object itself or the nearest parent that has an enabled handler of the kind.
        internal static GameObject FindHandler<T>(GameObject target) where T : class
        {
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
                foreach (T handler in t.gameObject.GetComponents<T>())
                    if (!(handler is Behaviour b) || b.isActiveAndEnabled) return t.gameObject;
            return null;
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        internal virtual bool IsPointerOverGameObject(int pointerId) { return false; }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        readonly Dictionary<int, PointerEventData> pointers = new Dictionary<int, PointerEventData>();

        // The data of a pointer (-1 is the left mouse button), made and kept when create is true;
        // returns whether it was made now.
        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (pointers.TryGetValue(id, out data) || !create) return false;
            data = new PointerEventData(eventSystem);
            pointers.Add(id, data);
            return true;
        }

        internal override bool IsPointerOverGameObject(int pointerId)
        {
            return pointers.TryGetValue(pointerId, out PointerEventData data) && data.pointerEnter != null;
        }
    }

    // The mouse is a device: whoever plays the engine says what it points at in the UI (PointAt) and
    // clicks (Click); the module sends the enter, exit and click events as the engine would.
    public class StandaloneInputModule : PointerInputModule
    {
        public void PointAt(GameObject target)
        {
            GetPointerData(-1, out PointerEventData data, true);
            var chain = new List<GameObject>();
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent) chain.Add(t.gameObject);
            foreach (GameObject left in data.hovered.ToArray())
            {
                if (chain.Exists(g => ReferenceEquals(g, left))) continue;
                data.hovered.Remove(left);
                EventSystem.Execute<IPointerExitHandler>(left, h => h.OnPointerExit(data));
            }
            data.pointerEnter = target;
            foreach (GameObject entered in chain)
            {
                if (data.hovered.Exists(g => ReferenceEquals(g, entered))) continue;
                data.hovered.Add(entered);
                EventSystem.Execute<IPointerEnterHandler>(entered, h => h.OnPointerEnter(data));
            }
        }

        // A press selects the nearest interactable Selectable (or nothing), then the release clicks
        // the nearest click handler.
        public void Click(GameObject target)
        {
            PointAt(target);
            GetPointerData(-1, out PointerEventData data, true);
            GameObject selectable = EventSystem.FindHandler<Selectable>(target);
            bool canSelect = selectable != null && selectable.GetComponent<Selectable>().interactable;
            eventSystem.SetSelectedGameObject(canSelect ? selectable : null);
            EventSystem.Execute<IPointerClickHandler>(EventSystem.FindHandler<IPointerClickHandler>(target), h => h.OnPointerClick(data));
        }
    }
}

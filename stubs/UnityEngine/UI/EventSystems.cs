// Stand-in for UnityEngine.EventSystems (Unity UI package): EventSystem selection, event data, handler interfaces.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        GameObject m_Selected;
        public static EventSystem current
        {
            get { foreach (var e in FindObjectsOfType<EventSystem>()) if (e.isActiveAndEnabled) return e; return null; }
        }
        public GameObject currentSelectedGameObject => m_Selected;
        public bool alreadySelecting { get; private set; }

        // Sends OnSelect to the ISelectHandler components of the newly selected object, as Unity does.
        public void SetSelectedGameObject(GameObject selected)
        {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + "while already selecting an object."); return; }
            if (selected == m_Selected) return;
            alreadySelecting = true;
            try
            {
                // The previous selection gets no OnDeselect here, unlike Unity, which sends it
                // before selecting the new object.
                m_Selected = selected;
                if (selected == null) return;
                var data = new BaseEventData(this);
                foreach (var c in selected.GetComponents<Component>())
                    if (c is ISelectHandler h && (!(c is Behaviour b) || b.isActiveAndEnabled)) h.OnSelect(data);
            }
            finally { alreadySelecting = false; }
        }
    }

    public abstract class BaseInputModule : UIBehaviour { }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped; Unity's BaseEventData keeps it to answer
        /// selectedObject and currentInputModule.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerDrag { get; set; }
        public Vector2 position { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : UnityEngine.EventSystems.BaseInputModule { }
}

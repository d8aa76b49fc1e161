// Stand-in for UnityEngine.EventSystems (Unity UI package): pointer handler interfaces, event data and the EventSystem.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerMoveHandler : IEventSystemHandler { void OnPointerMove(PointerEventData eventData); }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Reset() => m_Used = false;
        public virtual bool used => m_Used;
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { currentEventSystem = eventSystem; }
        public EventSystem currentEventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public InputButton button { get; set; }
    }

    // Base of the UI's behaviours; the messages are virtual so UI classes can override them.
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem currentField;
        GameObject selected;

        public static EventSystem current
        {
            get
            {
                // When no EventSystem is enabled, this stub finds one in the scene or creates a
                // GameObject with one. Unity's getter returns null instead.
                if (currentField == null)
                {
                    currentField = FindObjectOfType<EventSystem>();
                    if (currentField == null) currentField = new GameObject("EventSystem").AddComponent<EventSystem>();
                }
                return currentField;
            }
            set => currentField = value;
        }
        public GameObject currentSelectedGameObject => selected;
        public void SetSelectedGameObject(GameObject selected) => this.selected = selected;
        /// <summary>
        /// This overload and the one above only store the object. Unity's EventSystem also sends
        /// deselect and select events to the old and new objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => this.selected = selected;

        protected override void OnEnable() { if (currentField == null) currentField = this; }
        protected override void OnDisable() { if (currentField == this) currentField = null; }
    }
}

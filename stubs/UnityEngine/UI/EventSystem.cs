// Stand-in for the Unity engine: the event system, pointer data and handler interfaces.
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        public bool IsDestroyed() { return this == null; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public partial class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public partial class PointerEventData : BaseEventData
    {
        public Vector2 position, delta;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    // Screen-space-overlay raycasts: world position = screen pixels.
    public partial class EventSystem : UIBehaviour
    {
        static EventSystem instance;
        GameObject selected;
        int pressFrame = -1;

        public static EventSystem current
        {
            get
            {
                // Here the first read creates an EventSystem on a new object; in Unity, current
                // stays null until an EventSystem is enabled in the scene.
                if (instance == null) instance = new GameObject("EventSystem").AddComponent<EventSystem>();
                return instance;
            }
        }

        /// <summary>
        /// Selection is updated only when this is read in a frame where a press began; Unity's
        /// input module updates it every frame.
        /// </summary>
        public GameObject currentSelectedGameObject { get { TrackPress(); return selected; } }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }
        /// <summary>
        /// pointerId is ignored here; in Unity it chooses which pointer's data is tested.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            TrackPress();
            return Hit() != null;
        }

        // The pointer is the first touch, else the mouse.
        static Vector2 Pointer() { return Input.touchCount > 0 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition; }

        // The topmost active raycast target under the pointer; later in hierarchy order draws above.
        static Graphic Hit()
        {
            Vector2 p = Pointer();
            Graphic top = null;
            foreach (Graphic g in FindObjectsOfType<Graphic>())
            {
                RectTransform r = g.rectTransform;
                if (g.raycastTarget && g.enabled && r != null && RectTransformUtility.RectangleContainsScreenPoint(r, p)) top = g;
            }
            return top;
        }

        // A press selects the interactable Selectable on or above the graphic under the pointer, else nothing.
        void TrackPress()
        {
            bool down = Input.GetMouseButtonDown(0) || Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began;
            if (!down || pressFrame == Time.frameCount) return;
            pressFrame = Time.frameCount;
            selected = null;
            Graphic g = Hit();
            for (Transform t = g == null ? null : g.transform; t != null; t = t.parent)
            {
                Selectable[] s = t.gameObject.GetComponents<Selectable>();
                if (s.Length == 0) continue;
                if (s[0].interactable) selected = t.gameObject;
                break;
            }
        }
    }
}

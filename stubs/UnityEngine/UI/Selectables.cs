// Stand-in for the Unity engine: UI controls (buttons, toggles, sliders, input fields, scroll views).
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public partial class Selectable : UIBehaviour
    {
        public bool interactable = true;

        /// <summary>
        /// Unity returns the targetGraphic as an Image, which may sit on another object; here it is
        /// the Image on this object.
        /// </summary>
        public Image image { get { return GetComponent<Image>(); } }
    }

    public partial class Button : Selectable
    {
        public partial class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    // onValueChanged is raised only on a change; a group keeps at most one toggle on.
    public partial class Toggle : Selectable
    {
        public partial class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        bool on;
        ToggleGroup groupField;

        public ToggleGroup group
        {
            get { return Group(); }
            set
            {
                if (groupField != null) groupField.toggles.Remove(this);
                groupField = value;
                if (value == null) return;
                value.toggles.Add(this);
                if (on) value.TurnOffOthers(this);
            }
        }

        public bool isOn
        {
            get { return on; }
            set
            {
                ToggleGroup g = Group();
                // Refuses whenever switch-off is disallowed; Unity's Toggle turns off unless that
                // would leave its group with none on.
                if (!value && g != null && !g.allowSwitchOff) return;
                Set(value);
            }
        }

        // The scene's wiring: a placeholder toggle under an object named ToggleGroup belongs to it.
        ToggleGroup Group()
        {
            if (groupField == null && gameObject.placeholder && transform.parent != null && transform.parent.name == "ToggleGroup")
                group = transform.parent.GetComponent<ToggleGroup>();
            return groupField;
        }

        internal void Set(bool value)
        {
            if (on == value) return;
            on = value;
            if (value && groupField != null) groupField.TurnOffOthers(this);
            onValueChanged.Invoke(value);
        }
    }

    public partial class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        internal readonly List<Toggle> toggles = new List<Toggle>();

        internal void TurnOffOthers(Toggle on)
        {
            foreach (Toggle t in toggles.ToArray())
                if (t != null && t != on) t.Set(false);
        }
    }

    // value is clamped to [minValue, maxValue]; onValueChanged is raised only on a change.
    public partial class Slider : Selectable
    {
        public partial class SliderEvent : UnityEvent<float>
        {
        }

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue, maxValue = 1;
        float val;

        public float value
        {
            get { return val; }
            set
            {
                value = Mathf.Clamp(value, minValue, maxValue);
                if (val == value) return;
                val = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public partial class InputField : Selectable
    {
        string textField = "";

        /// <summary>
        /// Setting text raises no event here; Unity's InputField sends onValueChanged on a change.
        /// </summary>
        public string text { get { return textField; } set { textField = value ?? ""; } }
    }

    // The content is the child Viewport/Content. Normalized positions move it by the part hidden outside the viewport.
    public partial class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public partial class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        [SerializeField] Vector2 pos = new Vector2(0, 1);

        public RectTransform content { get { return AsRect(transform.Find("Viewport/Content")); } }
        public float horizontalNormalizedPosition { get { return pos.x; } set { SetPosition(new Vector2(value, pos.y)); } }
        public float verticalNormalizedPosition { get { return pos.y; } set { SetPosition(new Vector2(pos.x, value)); } }

        static RectTransform AsRect(Transform t) { return t as RectTransform ?? t.GetComponent<RectTransform>(); }

        Vector2 Hidden(RectTransform c)
        {
            Rect view = AsRect(transform.Find("Viewport")).rect, r = c.rect;
            return new Vector2(Mathf.Max(0, r.width - view.width), Mathf.Max(0, r.height - view.height));
        }

        void SetPosition(Vector2 p)
        {
            if (p.x == pos.x && p.y == pos.y) return;
            RectTransform c = content;
            Vector2 h = Hidden(c);
            c.anchoredPosition -= new Vector2((p.x - pos.x) * h.x, (p.y - pos.y) * h.y);
            pos = p;
            // Raised at once here; Unity's ScrollRect raises it in LateUpdate after the content
            // moves.
            onValueChanged.Invoke(p);
        }

        /// <summary>
        /// Empty here; Unity records the drag start and sets its dragging state.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }

        // Dragging moves the content with the pointer, within its ends.
        public virtual void OnDrag(PointerEventData eventData)
        {
            Vector2 h = Hidden(content);
            Vector2 d = eventData.delta;
            SetPosition(new Vector2(h.x > 0 ? Mathf.Clamp01(pos.x - d.x / h.x) : pos.x, h.y > 0 ? Mathf.Clamp01(pos.y - d.y / h.y) : pos.y));
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}

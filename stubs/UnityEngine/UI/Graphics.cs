// Stand-in for the Unity engine: UI graphics (text, images), effects and layout.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract partial class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public partial class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;

        // A plain estimate: the longest line's length times the font size.
        public virtual float preferredWidth
        {
            get
            {
                int n = 0;
                foreach (string line in (text ?? "").Split('\n')) n = Math.Max(n, line.Length);
                return n * fontSize;
            }
        }
    }

    public partial class Image : Graphic
    {
        public Sprite sprite;
        Sprite overrideField;
        float fill = 1;

        public Sprite overrideSprite { get { return overrideField != null ? overrideField : sprite; } set { overrideField = value; } }
        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }

        // Art has no pixel size here, so the rect keeps its size.
        public void SetNativeSize() { }
    }

    public partial class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    }

    public partial class Outline : Shadow
    {
    }

    // Children are not moved: the game only reads the spacing.
    public partial class HorizontalLayoutGroup : UIBehaviour
    {
        public float spacing;
    }
}

namespace UnityEngine
{
    public partial class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    // Screen-space-overlay maths: world position = screen pixels, so the camera is not used.
    public static partial class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }

        // A rect of zero size or scale contains nothing.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            Rect r = rect.rect;
            Vector3 s = rect.lossyScale;
            if (r.width == 0 || r.height == 0 || s.x == 0 || s.y == 0) return false;
            ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out Vector2 p);
            return r.Contains(p);
        }
    }
}

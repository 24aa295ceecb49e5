// Stand-in for the game engine's RectTransform, Canvas and CanvasGroup (UnityEngine): a UI element's place and size on the screen.
namespace UnityEngine
{
    // anchoredPosition is the local position's x and y; on the screen the element is a rectangle
    // centred at its world position, sizeDelta times lossyScale in pixels.
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect
        {
            get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
        }

        public Rect screenRect
        {
            get
            {
                Vector3 s = lossyScale;
                float w = sizeDelta.x * Mathf.Abs(s.x), h = sizeDelta.y * Mathf.Abs(s.y);
                return new Rect(position.x - w / 2, position.y - h / 2, w, h);
            }
        }
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool ignoreParentGroups;
    }
}

// Stand-in for the game engine's event system (UnityEngine.EventSystems): UI raycasts on the screen, pointer events and their handlers.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return enabled && gameObject.activeInHierarchy; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left }

        public Vector2 position, scrollDelta;
        public InputButton button;
        public GameObject pointerEnter, pointerPress, rawPointerPress;
        public RaycastResult pointerCurrentRaycast;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T>(T handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static readonly EventFunction<IScrollHandler> scrollHandler = (h, d) => h.OnScroll((PointerEventData)d);

        // The handlers on target: components of type T that are enabled on an active object.
        static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            List<T> list = new List<T>();
            if (target == null || !target.activeInHierarchy)
                return list;
            foreach (Component c in target.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.enabled))
                    list.Add(h);
            return list;
        }

        // As in the engine, an exception in a handler is logged and does not stop the others.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T h in handlers)
            {
                try { functor(h, eventData); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        // The nearest object from root upward that has a handler of type T.
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0)
                    return t.gameObject;
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            GameObject target = GetEventHandler<T>(root);
            Execute(target, eventData, functor);
            return target;
        }
    }

    public class EventSystem : UIBehaviour
    {
        // The first enabled EventSystem on an active object.
        public static EventSystem current
        {
            get
            {
                foreach (EventSystem e in FindObjectsOfType<EventSystem>())
                    if (e.enabled)
                        return e;
                return null;
            }
        }

        // Active raycast-target graphics whose screen rect holds the point, front first: a later
        // object in a depth-first walk of the hierarchy is in front (roots ordered by their canvas's
        // sortingOrder, then creation). A disabled GraphicRaycaster above a graphic hides it, and a
        // RectMask2D above it hides it outside the mask's rect.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            List<KeyValuePair<List<int>, Graphic>> hits = new List<KeyValuePair<List<int>, Graphic>>();
            foreach (Graphic g in FindObjectsOfType<Graphic>())
            {
                RectTransform rt = g.rectTransform;
                if (g.enabled && g.raycastTarget && rt != null && rt.screenRect.Contains(eventData.position) && !Hidden(g.transform, eventData.position))
                    hits.Add(new KeyValuePair<List<int>, Graphic>(DepthKey(g.transform), g));
            }
            hits.Sort((a, b) => Compare(b.Key, a.Key));
            foreach (KeyValuePair<List<int>, Graphic> hit in hits)
                raycastResults.Add(new RaycastResult { gameObject = hit.Value.gameObject });
        }

        static bool Hidden(Transform t, Vector2 position)
        {
            for (; t != null; t = t.parent)
            {
                GraphicRaycaster raycaster = t.GetComponent<GraphicRaycaster>();
                if (raycaster != null && !raycaster.enabled)
                    return true;
                RectMask2D mask = t.GetComponent<RectMask2D>();
                if (mask != null && mask.enabled && !((RectTransform)t).screenRect.Contains(position))
                    return true;
            }
            return false;
        }

        // The root canvas's sortingOrder, the root's creation order, then sibling indices downward.
        static List<int> DepthKey(Transform t)
        {
            List<int> key = new List<int>();
            int order = 0;
            for (; t != null; t = t.parent)
            {
                key.Insert(0, t.parent == null ? t.gameObject.GetInstanceID() : t.GetSiblingIndex());
                Canvas c = t.GetComponent<Canvas>();
                if (c != null)
                    order = c.sortingOrder;
            }
            key.Insert(0, order);
            return key;
        }

        static int Compare(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i])
                    return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }

        // Host call: a pointer down, up and click on target, each sent to the nearest object from
        // target upward that handles it.
        public static void SimulateClick(GameObject target)
        {
            PointerEventData data = new PointerEventData(current) { pointerEnter = target, rawPointerPress = target };
            RectTransform rt = target.transform as RectTransform;
            if (rt != null)
                data.position = rt.screenRect.center;
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerClickHandler);
        }
    }

    public class BaseInputModule : UIBehaviour
    {
        public virtual void Process() { }
    }

    // Each frame: the front UI element under the mouse gets pointer enter (it and its parents up
    // to the one shared with the previous element, which get exit); a left press and release over
    // the same click handler sends down, up and click. The wheel scrolls the nearest scroll
    // handler from that element upward.
    public class StandaloneInputModule : BaseInputModule
    {
        PointerEventData data;
        GameObject pressClickHandler;

        protected virtual void Update()
        {
            Process();
        }

        public override void Process()
        {
            EventSystem es = EventSystem.current;
            if (es == null)
                return;
            if (data == null)
                data = new PointerEventData(es);
            data.button = PointerEventData.InputButton.Left;
            GameObject over = Over(es, data);
            data.pointerCurrentRaycast = new RaycastResult { gameObject = over };
            EnterExit(over);
            data.scrollDelta = new Vector2(0, Input.GetAxis("Mouse ScrollWheel"));
            if (data.scrollDelta.y != 0)
                ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.scrollHandler);

            if (PressedDown())
            {
                data.rawPointerPress = over;
                pressClickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                data.pointerPress = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
                if (data.pointerPress == null)
                    data.pointerPress = pressClickHandler;
            }
            if (Released())
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (click != null && click == pressClickHandler)
                    ExecuteEvents.Execute(click, data, ExecuteEvents.pointerClickHandler);
                data.pointerPress = data.rawPointerPress = pressClickHandler = null;
            }
        }

        // The front UI element under the mouse.
        protected virtual GameObject Over(EventSystem es, PointerEventData eventData)
        {
            eventData.position = Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            es.RaycastAll(eventData, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        protected virtual bool PressedDown() { return Input.GetMouseButtonDown(0); }

        protected virtual bool Released() { return Input.GetMouseButtonUp(0); }

        void EnterExit(GameObject over)
        {
            GameObject old = data.pointerEnter;
            if (old == over)
                return;
            Transform common = null;
            for (Transform a = old == null ? null : old.transform; a != null && common == null; a = a.parent)
                for (Transform b = over == null ? null : over.transform; b != null; b = b.parent)
                    if (a == b) { common = a; break; }
            for (Transform t = old == null ? null : old.transform; t != null && t != common; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
            data.pointerEnter = over;
            for (Transform t = over == null ? null : over.transform; t != null && t != common; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
        }
    }
}

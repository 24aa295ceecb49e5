// Stand-in for the CurvedUI package: the canvas curve setting and the input module's custom controller ray.
using UnityEngine;

namespace CurvedUI
{
    public class CurvedUISettings : MonoBehaviour
    {
        public int Angle = 90;
    }
}

// The package declares its input module outside the CurvedUI namespace (UI.cs names it without a using).
// It points with the controller ray instead of the mouse: the front graphic of the world-space
// canvas whose collider the ray hits, compared in that canvas's own units; the controller button
// presses. The canvas is taken as flat.
public class CurvedUIInputModule : UnityEngine.EventSystems.StandaloneInputModule
{
    public static Ray CustomControllerRay;
    public static bool CustomControllerButtonDown;

    bool wasDown, isDown;

    protected override GameObject Over(UnityEngine.EventSystems.EventSystem es, UnityEngine.EventSystems.PointerEventData eventData)
    {
        wasDown = isDown;
        isDown = CustomControllerButtonDown;
        RaycastHit hit;
        if (!Physics.Raycast(CustomControllerRay, out hit, Mathf.Infinity, LayerMask.GetMask("UI")))
            return null;
        Transform canvas = hit.collider.transform;
        Vector3 p = canvas.InverseTransformPoint(hit.point);
        GameObject over = null;
        // Children come depth first, so the last one holding the point is in front.
        foreach (UnityEngine.UI.Graphic g in canvas.GetComponentsInChildren<UnityEngine.UI.Graphic>())
        {
            Vector3 c = canvas.InverseTransformPoint(g.transform.position);
            Vector2 half = g.rectTransform.sizeDelta * (g.transform.lossyScale.x / canvas.lossyScale.x / 2f);
            if (g.enabled && g.raycastTarget && Mathf.Abs(p.x - c.x) <= half.x && Mathf.Abs(p.y - c.y) <= half.y)
                over = g.gameObject;
        }
        return over;
    }

    protected override bool PressedDown() { return isDown && !wasDown; }

    protected override bool Released() { return wasDown && !isDown; }
}

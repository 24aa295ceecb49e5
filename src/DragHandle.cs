using System;
using UnityEngine;

/// <summary>
/// A knob that Sphere and Strip place on their sides. Pos is its base in the parent's space, Val
/// how far it reaches along axis from there; the knob sits handleOffset beyond that. The mouse (or
/// the VR laser) grabs it on the Handle layer and drags Val along the axis within minVal..maxVal.
/// </summary>
public class DragHandle : MonoBehaviour
{
    // The handle being dragged now, if any; the camera stays still meanwhile.
    public static DragHandle current;

    // The knob: a child with the renderer and the collider on the Handle layer.
    public GameObject model;

    public event Action<DragHandle> OnDragBeginEvent, OnDragEvent, OnDragEndEvent;

    public Vector3 Pos;
    public float Val;
    public Vector3 axis;
    public float minVal, maxVal = 10, handleOffset;
    // A spheric handle moves in half steps: a whole value is an open side, a .5 a closed one.
    public bool isSpheric, isSphereAllowOpen = true;
    // Set by Sphere with the parity of the module pattern at this handle's side.
    public bool oddShift;

    public bool isDragging { get { return current == this; } }

    private Vector3 grabBase, grabAxis;
    private float grabT, grabVal, lastVal;

    // Sphere gives Pos in scaled units, Strip in plain ones.
    private float Unit { get { return isSpheric ? Global.inst.scale : 1f; } }

    public void Init(Transform parent, Vector3 pos, Vector3 _axis, float val)
    {
        transform.parent = parent;
        axis = _axis;
        Pos = pos;
        Val = val;
        LateUpdate();
    }

    public Vector3 GetWorldPos()
    {
        return transform.parent.TransformPoint(Pos);
    }

    public Vector3 GetWorldAxis()
    {
        return transform.parent.TransformDirection(axis);
    }

    public void SetVisible(bool value)
    {
        model.GetComponent<Renderer>().enabled = value;
        model.GetComponent<Collider>().enabled = value;
    }

    /// <summary>
    /// The handle whose knob the collider is, or null.
    /// </summary>
    public static DragHandle Of(Collider c)
    {
        return c.gameObject.layer == LayerMask.NameToLayer("Handle") ? c.transform.parent.GetComponent<DragHandle>() : null;
    }

    /// <summary>
    /// The handle hit first by the ray on the Handle layer, or null.
    /// </summary>
    public static DragHandle Pick(Ray ray)
    {
        RaycastHit hit;
        return Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("Handle")) ? Of(hit.collider) : null;
    }

    public void BeginDrag(Ray ray)
    {
        grabBase = GetWorldPos();
        grabAxis = GetWorldAxis().normalized;
        grabT = 0f;
        grabT = AxisParam(ray);
        grabVal = lastVal = Val;
        current = this;
        if (OnDragBeginEvent != null)
            OnDragBeginEvent(this);
    }

    public void DragTo(Ray ray)
    {
        // The value follows the point of the axis line closest to the pointer ray, counted from
        // where it was grabbed.
        float v = Mathf.Clamp(grabVal + (AxisParam(ray) - grabT) / Unit, minVal, maxVal + (isSpheric ? 0.5f : 0f));
        if (isSpheric)
            v = isSphereAllowOpen ? Mathf.Round(v * 2f) * 0.5f : Mathf.Floor(v) + 0.5f;
        else
            v = Mathf.Floor(v);
        // A plain handle passes every whole unit on the way, one event each: Strip flips its
        // pattern once per tile it gains or loses on a negative side. A listener may lower maxVal
        // meanwhile (an edge that met a neighbour), which stops it there.
        while (v != lastVal)
        {
            float next = isSpheric ? v : Mathf.MoveTowards(lastVal, v, 1f);
            if (next > lastVal && next > maxVal + (isSpheric ? 0.5f : 0f))
                return;
            lastVal = Val = next;
            if (OnDragEvent != null)
                OnDragEvent(this);
        }
    }

    public void EndDrag()
    {
        current = null;
        if (OnDragEndEvent != null)
            OnDragEndEvent(this);
    }

    // Where along the grabbed axis line (from its base) the ray passes closest; a ray parallel to
    // the axis keeps the grab point.
    private float AxisParam(Ray ray)
    {
        float b = Vector3.Dot(grabAxis, ray.direction);
        float denom = 1f - b * b;
        if (denom < 1e-6f)
            return grabT;
        Vector3 w = grabBase - ray.origin;
        return (b * Vector3.Dot(ray.direction, w) - Vector3.Dot(grabAxis, w)) / denom;
    }

    private void Update()
    {
        // In VR the laser drives the handles.
        if (VRControl.inst.isVR)
            return;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (isDragging)
        {
            if (Input.GetMouseButton(0))
                DragTo(ray);
            else
                EndDrag();
        }
        else if (current == null && Input.GetMouseButtonDown(0) && GameView.inst.isOver && Pick(ray) == this)
        {
            BeginDrag(ray);
        }
    }

    private void LateUpdate()
    {
        transform.localPosition = Pos + axis * (Val * Unit + handleOffset);
    }
}

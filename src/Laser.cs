using UnityEngine;

/// <summary>
/// The VR pointer on the main hand: a ray along its forward that finds the UI, modules and handles
/// under it, shows a line to the hit, and drags handles while the main trigger is held.
/// </summary>
public class Laser : MonoBehaviour
{
    public LineRenderer line;
    public float maxLength = 10f;

    public bool isOverUI;
    public DragHandle overHandle;

    public bool isDraggingHandle { get { return overHandle != null && overHandle.isDragging; } }

    private void Update()
    {
        Ray ray = VRControl.inst.GetLaserRay();
        RaycastHit hit;
        bool isHit = Physics.Raycast(ray, out hit, maxLength, Global.inst.layerMaskLaser);
        isOverUI = isHit && hit.collider.gameObject.layer == LayerMask.NameToLayer("UI");
        OVRInput.Controller c = VRControl.inst.mainTouch;

        if (isDraggingHandle)
        {
            if (OVRInput.Get(OVRInput.Button.PrimaryIndexTrigger, c))
                overHandle.DragTo(ray);
            else
                overHandle.EndDrag();
        }
        else
        {
            overHandle = isHit ? DragHandle.Of(hit.collider) : null;
            // No grabbing in calibration mode, where the line is hidden.
            if (overHandle != null && VRControl.inst.isSelectMode && OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, c))
                overHandle.BeginDrag(ray);
        }

        line.SetPositions(new Vector3[] { ray.origin, isHit ? hit.point : ray.GetPoint(maxLength) });
    }
}

using UnityEngine;
using DG.Tweening;

/// <summary>
/// The desktop camera orbits targetPos + offsetPos: angleX turns it around the vertical, angleY
/// tilts it, distance is how far it stands. Left drag orbits, right or middle drag pans, the wheel
/// zooms. Draft mode tweens it to an orthographic view by a dolly zoom and back.
/// </summary>
public class CamControl : MonoBehaviour
{
    public static CamControl inst;

    public float angleX = 30f;
    public float angleY = 25f;
    public float distance = 10f;
    public Vector3 targetPos;
    public Vector3 offsetPos;

    public float minAngleY = -20f, maxAngleY = 85f;
    public float minDistance = 0.5f, maxDistance = 100f;
    public float orbitSpeed = 0.3f;   // degrees per pixel
    public float zoomSpeed = 0.005f;  // per pixel of pinch
    public float wheelZoom = 100f;    // pinch pixels per unit of the wheel axis
    public float orthoFov = 2f;       // the narrowest field of view before switching to orthographic

    private Camera cam;
    private float fov;
    private float orthoK;  // 0 perspective, 1 orthographic
    private int dragButton = -1;
    private Vector3 lastMousePos;
    private float defAngleX, defAngleY;

    private void Awake()
    {
        inst = this;
        cam = GetComponent<Camera>();
        fov = cam.fieldOfView;
        defAngleX = angleX;
        defAngleY = angleY;
    }

    private void Update()
    {
        bool locked = Select.inst.viewDragLocked || DragHandle.current != null || Input.touchCount > 1;
        for (int b = 0; b < 3; b++)
        {
            if (dragButton < 0 && !locked && GameView.inst.isOver && Input.GetMouseButtonDown(b))
            {
                dragButton = b;
                lastMousePos = Input.mousePosition;
            }
        }
        if (dragButton >= 0)
        {
            if (locked || !Input.GetMouseButton(dragButton))
                dragButton = -1;
            else
                OnDrag(Input.mousePosition - lastMousePos, dragButton != 0);
            lastMousePos = Input.mousePosition;
        }
        float wheel = Input.GetAxis("Mouse ScrollWheel");
        if (wheel != 0 && GameView.inst.isOver)
            OnZoom(wheel * wheelZoom);
    }

    private void LateUpdate()
    {
        // Other code may set the field of view while the view is fully perspective.
        if (orthoK <= 0)
            fov = cam.fieldOfView;
        else
            cam.fieldOfView = Mathf.Lerp(fov, orthoFov, orthoK);
        cam.orthographicSize = distance * Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
        transform.position = CalcPos(false);
        transform.rotation = Quaternion.Euler(angleY, angleX, 0);
    }

    /// <summary>
    /// The camera position; isLevel leaves out the tilt, e.g. for the VR rig looking level at the
    /// target. While the view narrows toward orthographic the camera backs off so the target keeps
    /// its size on screen.
    /// </summary>
    public Vector3 CalcPos(bool isLevel)
    {
        float dolly = orthoK > 0 ? Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad) / Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) : 1f;
        Quaternion rot = Quaternion.Euler(isLevel ? 0 : angleY, angleX, 0);
        return targetPos + offsetPos - rot * Vector3.forward * distance * dolly;
    }

    /// <summary>
    /// A pointer move in pixels: orbit turns and tilts the camera, pan moves the view so the point
    /// under the pointer follows it.
    /// </summary>
    public void OnDrag(Vector3 delta, bool isPan)
    {
        if (isPan)
        {
            // World units per pixel at the target's distance.
            float k = 2f * distance * Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad) / Screen.height;
            offsetPos -= (transform.right * delta.x + transform.up * delta.y) * k;
        }
        else
        {
            angleX += delta.x * orbitSpeed;
            angleY = Mathf.Clamp(angleY - delta.y * orbitSpeed, minAngleY, maxAngleY);
        }
    }

    /// <summary>
    /// Positive delta (fingers apart, wheel up) comes closer.
    /// </summary>
    public void OnZoom(float delta)
    {
        distance = Mathf.Clamp(distance * Mathf.Pow(2f, -delta * zoomSpeed), minDistance, maxDistance);
    }

    /// <summary>
    /// Looks at the middle of the design from the starting angles, just far enough to see all of it.
    /// </summary>
    public void ResetCamera()
    {
        Bounds b = Global.inst.bounds;
        targetPos = b.center;
        offsetPos = Vector3.zero;
        angleX = defAngleX;
        angleY = defAngleY;
        // The half angle of the narrower side of the view.
        float halfTan = Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad) * Mathf.Min(1f, cam.aspect);
        distance = Mathf.Clamp(b.extents.magnitude / Mathf.Sin(Mathf.Atan(halfTan)), minDistance, maxDistance);
    }

    public void LerpToOrtho(float duration)
    {
        LerpOrtho(1f, duration);
    }

    public void LerpToPersp(float duration)
    {
        cam.orthographic = false;
        LerpOrtho(0f, duration);
    }

    private void LerpOrtho(float to, float duration)
    {
        DOTween.Kill(this);
        DOTween.To(() => orthoK, x => orthoK = x, to, duration).SetEase(Ease.OutCubic).SetTarget(this)
            .OnComplete(() => { cam.orthographic = to > 0.5f; cam.fieldOfView = Mathf.Lerp(fov, orthoFov, to); });
    }
}

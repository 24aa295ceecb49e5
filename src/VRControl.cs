/*
 * Runs a VR rig for an Oculus headset and Touch controllers, and swaps the main camera between the
 * desktop CamControl and this rig as VR is switched on or off, including on headset mount and
 * unmount events. While VR is on, Update calls UpdateVR each frame. UpdateVR copies head and
 * right-hand tracking into the camera and avatar, moves and turns the rig from input axes, and
 * maps controller buttons to mode toggles. In fly mode it also passes grip input to UpdateDrag,
 * which orbits and zooms the rig around Global.inst.bounds.center. Each frame the laser's ray and
 * trigger state are fed to CurvedUI's input module, so UI picking follows the laser.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.XR;
using UnityEngine.UI;
using CurvedUI;

public class VRControl : MonoBehaviour
{
    /// <summary>
    /// Static reference to this component, set in Awake.
    /// </summary>
    public static VRControl inst;
    public bool isSelectMode = true;
    public bool isVR;
    public bool isFlyMode = true;
    public bool isLeftHanded;

    /// <summary>
    /// Set by ToggleLeftHanded; UpdateVR works out its own main and off controllers from
    /// isLeftHanded rather than reading this field.
    /// </summary>
    public OVRInput.Controller mainTouch = OVRInput.Controller.RTouch;

    public Transform handRight;
    public Transform handLeft;
    public OvrAvatar avatar;
    public Transform uiParent;
    public Transform vrMessageParent;

    public float moveSpeed = 1.0f;
    public float rotSpeed = 1.0f;

    public CharacterController charControl;

    public Laser laser;

    public GameObject collPlane;

    /// <summary>
    /// Grip state used by UpdateDrag: none, one hand (right or left), or both hands.
    /// </summary>
    VRDragMode dragMode;

    /// <summary>
    /// Hand local position from the previous frame, so each frame's delta is only that frame's
    /// movement.
    /// </summary>
    Vector3 dragOrigLocPos;
    /// <summary>
    /// Distance between the hands on the previous frame, used to get a per-frame zoom ratio.
    /// </summary>
    float dragOrigDist;

    /// <summary>
    /// Drag speeds outlive the frame and are halved each frame, so a released drag coasts to a
    /// stop.
    /// </summary>
    float dragSpeedY;
    float dragSpeedX;
    /// <summary>
    /// Multiplies the distance to the bounds center; reset to 1 at the end of every UpdateDrag, so
    /// it only has an effect on frames with a two-hand grip.
    /// </summary>
    float dragSpeedZoom = 1.0f;
    public float dragRotateSpeed = 1.0f;
    public float dragZoomSpeed = 1.0f;

    public GameObject hapticsPrefab;

    void Awake()
    {
        inst = this;
        charControl = GetComponent<CharacterController>();
        CamControl.inst.GetComponent<Camera>().fieldOfView = 60F;
    }

    // Use this for initialization
    void Start()
    {
        // With XR off, the else branch deactivates this object so Update never runs, and it
        // disables the Oculus UI button.
        if (XRSettings.enabled)
        {
            ToggleVR();
            transform.position = new Vector3(0, 0.5f, -5.0f);
            OVRManager.HMDMounted += OnHMDMount;
            OVRManager.HMDUnmounted += OnHMDUnmount;
            Instantiate(hapticsPrefab);
            // Each ToggleVR call flips isVR, so this delayed second call turns VR mode off again
            // one second after the first, until a later toggle such as OnHMDMount.
            Invoke("ToggleVR", 1.0f);
        }
        else
        {
            gameObject.SetActive(false);
            collPlane.SetActive(false);
            UI.inst.bOculus.SetInteractable(false);
        }
    }

    // Update is called once per frame
	void Update () 
    {
        if (isVR)
        {
            UpdateVR();
        }


	}

    public void UpdateVR()
    {        
        OVRPose eye = OVRManager.tracker.GetPose(0);
        // The camera is parented to the rig while VR is on, so the head pose is applied as an
        // offset from the rig.
        Camera.main.transform.localPosition = InputTracking.GetLocalPosition(XRNode.CenterEye);
        Camera.main.transform.localRotation = InputTracking.GetLocalRotation(XRNode.CenterEye);

        avatar.HandRight.transform.localPosition = OVRInput.GetLocalControllerPosition(OVRInput.Controller.RTouch);
        avatar.HandRight.transform.localRotation = OVRInput.GetLocalControllerRotation(OVRInput.Controller.RTouch);



        Vector3 moveVec = Vector3.zero;

        moveVec += Camera.main.transform.forward * Input.GetAxis("Vertical") * moveSpeed;
        moveVec += Camera.main.transform.right * Input.GetAxis("Horizontal") * moveSpeed;
        // Negated up, so a positive MoveVert axis moves the rig downward.
        moveVec += -Camera.main.transform.up * Input.GetAxis("MoveVert") * moveSpeed;

        if (!isFlyMode)
        {
            // Walk mode keeps the rig at least 0.25 above the floor object's height.
            if (transform.position.y < Floor.inst.transform.position.y + 0.25f)
                transform.position = new Vector3(transform.position.x, Floor.inst.transform.position.y + 0.25f, transform.position.z);
        }

        if (!isFlyMode && !laser.isDraggingHandle)
        {
            // SimpleMove takes a speed rather than a per-frame step and applies gravity, so
            // deltaTime is not used here and the vertical part of moveVec has no effect.
            charControl.SimpleMove(moveVec);
        }
        else
        {
            // Fly mode, or a handle being dragged by the laser, moves the rig directly without
            // collision.
            transform.position += moveVec * Time.deltaTime;
        }

        transform.Rotate(0f, Input.GetAxis("RotHor") * rotSpeed * Time.deltaTime, 0f, Space.Self);
        
        OVRInput.Controller mainController = isLeftHanded ? OVRInput.Controller.LTouch : OVRInput.Controller.RTouch;
        OVRInput.Controller offController = isLeftHanded ? OVRInput.Controller.RTouch : OVRInput.Controller.LTouch;


        // The main trigger only gives haptic feedback here; its held state is passed to CurvedUI
        // below.
        if (OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, mainController))
        {
            PlayHaptics(false);
        }

        if (OVRInput.GetDown(OVRInput.Button.One, mainController))
        {
            SetSelectMode(!isSelectMode);
            PlayHaptics(false);
        }

        // Thumbstick clicks and the two-button presses work on either controller, so these toggles
        // do not change with handedness.
        if(OVRInput.GetDown(OVRInput.Button.PrimaryThumbstick, OVRInput.Controller.RTouch) || OVRInput.GetDown(OVRInput.Button.PrimaryThumbstick, OVRInput.Controller.LTouch) || Input.GetKeyDown(KeyCode.F))
        {
            ToggleFlyMode();
        }

        if (OVRInput.GetDown(OVRInput.Button.Two, OVRInput.Controller.RTouch) || OVRInput.GetDown(OVRInput.Button.Two, OVRInput.Controller.LTouch) || Input.GetKeyDown(KeyCode.L))
        {
            ToggleLeftHanded();
        }

        if (OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, offController) || Input.GetKeyDown(KeyCode.I))
        {
            UI.inst.ToggleVRUI();
            PlayHaptics(true);
        }

        if (isFlyMode)
        {
            UpdateDrag();
        }

        CurvedUIInputModule.CustomControllerRay = GetLaserRay();
        // Counts as pressed while the trigger is held, the left mouse button is down, or any touch
        // is active.
        CurvedUIInputModule.CustomControllerButtonDown = OVRInput.Get(OVRInput.Button.PrimaryIndexTrigger, mainController) || Input.GetMouseButton(0) || Input.touchCount > 0;

    
    }

    public void UpdateDrag()
    {
        // The axes are rebuilt each frame from the direction to the bounds center, so horizontal
        // drags orbit around it and vertical drags tilt toward or away from it.
        Vector3 toCenter = (Global.inst.bounds.center - transform.position).normalized;

        Vector3 horizontalAxis = Vector3.Cross(toCenter, transform.up);
        Vector3 verticalAxis = Vector3.Cross(toCenter, horizontalAxis);

        if (dragMode == VRDragMode.none)
        {
            // Both grips must go down on the same frame to start a two-hand drag directly;
            // otherwise one hand starts it and the other is added by the checks below.
            if (OVRInput.GetDown(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.RTouch) &&  OVRInput.GetDown(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.LTouch))
            {
                dragMode = VRDragMode.both;
                dragOrigDist = Vector3.Distance(handRight.localPosition, handLeft.localPosition);
            }
            else if (OVRInput.GetDown(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.RTouch))
            {
                dragMode = VRDragMode.right;
                dragOrigLocPos = handRight.localPosition;
            }
            else if (OVRInput.GetDown(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.LTouch))
            {
                dragMode = VRDragMode.left;
                dragOrigLocPos = handLeft.localPosition;
            }
        }
        else if (dragMode == VRDragMode.right || dragMode == VRDragMode.left)
        {
            Transform curHand = dragMode == VRDragMode.right ? handRight : handLeft;

            Vector3 handDelta = curHand.localPosition - dragOrigLocPos;
            dragOrigLocPos = curHand.localPosition;


            // Converts the hand movement from rig-local to world space so it can be projected onto
            // the world-space orbit axes.
            Vector3 worldHandDelta = transform.TransformVector(handDelta);

            dragSpeedX = Vector3.Dot(worldHandDelta, horizontalAxis);
            dragSpeedY = Vector3.Dot(worldHandDelta, verticalAxis);

            // A release ends the drag, and a press by the other hand on the same frame changes the
            // state to a two-hand drag.
            if (dragMode == VRDragMode.right && OVRInput.GetUp(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.RTouch))
            {
                dragMode = VRDragMode.none;
            }

            if (dragMode == VRDragMode.left && OVRInput.GetUp(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.LTouch))
            {
                dragMode = VRDragMode.none;
            }

            if (dragMode == VRDragMode.right && OVRInput.GetDown(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.LTouch))
            {
                dragMode = VRDragMode.both;
                dragOrigDist = Vector3.Distance(handRight.localPosition, handLeft.localPosition);
            }

            if (dragMode == VRDragMode.left && OVRInput.GetDown(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.RTouch))
            {
                dragMode = VRDragMode.both;
                dragOrigDist = Vector3.Distance(handRight.localPosition, handLeft.localPosition);
            }
        }
        else if (dragMode == VRDragMode.both)
        {
            float curDist = Vector3.Distance(handRight.localPosition, handLeft.localPosition);
            // The ratio is old distance over new distance. For example, hands going from 0.4 to
            // 0.5 apart give 0.8, so a rig 10 units from the center moves to 8: spreading the
            // hands moves the rig closer.
            dragSpeedZoom = dragOrigDist / curDist;
          
            dragOrigDist = curDist;

            // Releasing either grip ends the whole drag; the state does not fall back to a
            // one-hand drag.
            if (OVRInput.GetUp(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.RTouch) || OVRInput.GetUp(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.LTouch))
            {
                dragMode = VRDragMode.none;
            }
        }


        Quaternion beforeRot = transform.rotation;

        transform.RotateAround(Global.inst.bounds.center, Vector3.up, -dragSpeedX * dragRotateSpeed);

        if (Global.inst.isOrbitMode)
        {
            // The orbit ramps in over three seconds after orbit mode starts; 1.5 s in, t is 0.5,
            // giving half the orbit speed.
            float t = Mathf.Clamp01((Time.time - Global.inst.orbitModeStartTime) / 3.0f);
            transform.RotateAround(Global.inst.bounds.center, Vector3.up, Global.inst.orbitSpeed * Time.deltaTime * t);
        }

        float pitch = transform.eulerAngles.x;

        // The tilt is skipped if the resulting pitch would reach 80 degrees either way. For
        // example, a pitch of 70 plus a step of 15 gives 85, so the step is dropped.
        if (Mathf.Abs(Mathf.DeltaAngle(0, pitch + dragSpeedY * dragRotateSpeed)) < 80.0f)
            transform.RotateAround(Global.inst.bounds.center, horizontalAxis, -dragSpeedY * dragRotateSpeed);

        // Rotating around the tilted horizontal axis can add roll, so roll is cleared here to keep
        // the view level.
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, 0);
        dragSpeedX *= 0.5f;
        dragSpeedY *= 0.5f;

        float dis = Vector3.Distance(Global.inst.bounds.center, transform.position);

        float setDis = dis * dragSpeedZoom;
        toCenter = (Global.inst.bounds.center - transform.position).normalized;
        // Moves the rig along the new line to the center so that its distance becomes dis times
        // the zoom ratio.
        transform.position = Global.inst.bounds.center - toCenter * setDis;

        dragSpeedZoom = 1.0f;
    }

    public void PlayHaptics(bool isOffHand)
    {
        if (HapticHelper.instance == null) return;
        // Mirrored when left-handed so the pulse reaches the correct physical controller.
        HapticHelper.instance.PlayGoodClip(isLeftHanded ? !isOffHand : isOffHand, false);
    }

    public void ToggleFlyMode()
    {
        isFlyMode = !isFlyMode;
        PlayHaptics(false);
        if (!isFlyMode)
        {
            // Walk mode keeps only yaw, so any pitch from fly-mode dragging is removed.
            transform.eulerAngles = new Vector3(0f, transform.eulerAngles.y, 0f);
        }
        // The collision plane is active only in walk mode, which is when UpdateVR moves the rig
        // through the CharacterController.
        collPlane.SetActive(!isFlyMode);
        UI.inst.ShowMessage( "Walk Mode " + (isFlyMode ? "OFF" : "ON"), Global.inst.IsDraftMode ? Color.black : Color.white);
    }

    public void ToggleLeftHanded()
    {
        isLeftHanded = !isLeftHanded;
        PlayHaptics(false);

        if (isLeftHanded)
        {
            // The laser goes on the main hand and the world-space UI on the other hand, swapping
            // with handedness.
            laser.transform.parent = handLeft;
            uiParent.parent = handRight;
        }
        else
        {
            laser.transform.parent = handRight;
            uiParent.parent = handLeft;
        }

        laser.transform.ResetTransform();
        uiParent.ResetTransform();
        // Mirrors the VR UI's sideways offset so it sits toward the side of the main hand.
        UI.inst.uiVR.transform.localPosition = new Vector3(isLeftHanded ? -0.25f : 0.25f, 0.25f, 0.25f);
        mainTouch = isLeftHanded ? OVRInput.Controller.LTouch : OVRInput.Controller.RTouch;
        UI.inst.ShowMessage("Left Handed Mode " + (isLeftHanded ? "ON" : "OFF"), Global.inst.IsDraftMode ? Color.black : Color.white);
    }

    public void OnHMDMount()
    {
        Debug.Log("HMD Mount");
        if (!isVR)
        {
            ToggleVR();
        }
    }

    public void OnHMDUnmount()
    {
        Debug.Log("HMD UnMount");
        if (isVR)
        {
            ToggleVR();
        }
    }

    public void ToggleVR()
    {
        isVR = !isVR;
        UI.inst.SetVRMode(isVR);

        if (isVR)
        {
            gameObject.SetActive(true);
            // Puts the rig under the desktop camera's horizontal position, at a fixed height above
            // the floor, and keeps only its yaw so the horizon stays level.
            transform.position = new Vector3(CamControl.inst.transform.position.x, Floor.inst.transform.position.y + 0.55554f, CamControl.inst.transform.position.z);
            transform.eulerAngles = new Vector3(0f, CamControl.inst.transform.eulerAngles.y, 0f);
            CamControl.inst.enabled = false;
            // The camera's local pose is zeroed so that UpdateVR's head tracking is applied
            // relative to the rig.
            Camera.main.transform.parent = transform;
            Camera.main.transform.localScale = Vector3.one;
            Camera.main.transform.localPosition = Vector3.zero;
            Camera.main.transform.localRotation = Quaternion.identity;
            Camera.main.nearClipPlane = 0.0033f;
            XRSettings.enabled = true;
            Floor.inst.mirror.transform.parent.gameObject.SetActive(false);
            Floor.inst.UpdateFloorAlpha();
            SetSelectMode(true);
            laser.gameObject.SetActive(true);
            vrMessageParent.parent = Camera.main.transform;
            vrMessageParent.ResetTransform();
            collPlane.SetActive(!isFlyMode);
            // Desktop raycasting is turned off here because UI input comes through CurvedUI's
            // laser ray while VR is on.
            UI.inst.ui.GetComponent<GraphicRaycaster>().enabled = false;
        }
        else
        {
            // Unparents the camera and hands control back to CamControl; the local values set next
            // are now world values.
            Camera.main.transform.parent = null;
            Camera.main.transform.localScale = Vector3.one;
            Camera.main.transform.localPosition = Vector3.zero;
            Camera.main.transform.localRotation = Quaternion.identity;
            CamControl.inst.enabled = true;
            XRSettings.enabled = false;
            Floor.inst.mirror.transform.parent.gameObject.SetActive(true);
            Floor.inst.UpdateFloorAlpha();
            CamControl.inst.GetComponent<Camera>().fieldOfView = 60.0F;
            Camera.main.nearClipPlane = 0.005F;
            laser.gameObject.SetActive(false);
            vrMessageParent.parent = transform;
            vrMessageParent.ResetTransform();
            gameObject.SetActive(false);
            collPlane.SetActive(false);
            UI.inst.ui.GetComponent<GraphicRaycaster>().enabled = true;
        }
    }

    public IEnumerator TryEnableVR()
    {
        Debug.Log("Enabling VR..., devices list : ");

        string[] devices = UnityEngine.XR.XRSettings.supportedDevices;
        foreach (string device in devices)

            Debug.Log("device " + device);

        // Loading takes effect at the end of the frame, so XR is only enabled after that wait.
        XRSettings.LoadDeviceByName("Oculus");
        yield return new WaitForEndOfFrame();

        XRSettings.enabled = true;

        Debug.Log("Loaded device is " + XRSettings.loadedDeviceName);
        Debug.Log("XRSettings is " + XRSettings.enabled);


    }

    public void SetSelectMode(bool isOn)
    {
        isSelectMode = isOn;
        // The laser line is shown only in select mode, and leaving select mode clears the current
        // selection.
        laser.line.enabled = isOn;
        if (!isSelectMode)
        {
            Select.inst.ClearSelection();
        }
    }

    public void SetAvatarVisible(bool isVisible)
    {
        if (avatar != null)
        {
            avatar.gameObject.SetActive(isVisible);
        }
    }

    public Ray GetLaserRay()
    {
        // The ray starts at the laser and points along its forward axis, so picking follows
        // whichever hand holds the laser.
        return new Ray(laser.transform.position, laser.transform.forward);
    }
}

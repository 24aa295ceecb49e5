// Stand-in for the Oculus integration (OVRInput, OVRManager, OVRPose, OVRCameraRig, OvrAvatar): controller and headset state set by the host.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class OVRInput
{
    [Flags]
    public enum Controller { None = 0, LTouch = 1, RTouch = 2, Touch = LTouch | RTouch, Active = 0x40000000 }

    [Flags]
    public enum Button { None = 0, One = 1, Two = 2, PrimaryIndexTrigger = 4, PrimaryHandTrigger = 8, PrimaryThumbstick = 16 }

    // Pressed buttons per touch controller: now, and as of the previous frame.
    static readonly Dictionary<Controller, Button> now = new Dictionary<Controller, Button>(), prev = new Dictionary<Controller, Button>();
    static readonly Dictionary<Controller, Button> frame = new Dictionary<Controller, Button>();
    static readonly Dictionary<Controller, Vector3> positions = new Dictionary<Controller, Vector3>();
    static readonly Dictionary<Controller, Quaternion> rotations = new Dictionary<Controller, Quaternion>();
    static readonly Controller[] touches = { Controller.LTouch, Controller.RTouch };

    public static float vibrationFrequency, vibrationAmplitude;
    public static Controller vibrationController;

    static OVRInput()
    {
        EngineHost.FrameStarting += () =>
        {
            foreach (Controller c in touches) { prev[c] = Mask(frame, c); frame[c] = Mask(now, c); }
        };
        EngineHost.WorldReset += () =>
        {
            now.Clear(); prev.Clear(); frame.Clear(); positions.Clear(); rotations.Clear();
            vibrationFrequency = vibrationAmplitude = 0;
            vibrationController = Controller.None;
        };
    }

    static Button Mask(Dictionary<Controller, Button> d, Controller c)
    {
        Button b;
        return d.TryGetValue(c, out b) ? b : Button.None;
    }

    // Active means any connected touch controller.
    static bool Test(Button b, Controller c, Func<Button, Button, bool> pred)
    {
        foreach (Controller t in touches)
            if ((c == Controller.Active || (c & t) != 0) && pred(Mask(frame, t) & b, Mask(prev, t) & b)) return true;
        return false;
    }

    public static bool Get(Button b, Controller c = Controller.Active) { return Test(b, c, (cur, old) => cur != 0); }
    public static bool GetDown(Button b, Controller c = Controller.Active) { return Test(b, c, (cur, old) => (cur & ~old) != 0); }
    public static bool GetUp(Button b, Controller c = Controller.Active) { return Test(b, c, (cur, old) => (old & ~cur) != 0); }

    public static Vector3 GetLocalControllerPosition(Controller c)
    {
        Vector3 p;
        return positions.TryGetValue(c, out p) ? p : Vector3.zero;
    }

    public static Quaternion GetLocalControllerRotation(Controller c)
    {
        Quaternion q;
        return rotations.TryGetValue(c, out q) ? q : Quaternion.identity;
    }

    public static void SetControllerVibration(float frequency, float amplitude, Controller c)
    {
        vibrationFrequency = frequency;
        vibrationAmplitude = amplitude;
        vibrationController = c;
    }

    // Host: the state is seen by Get from the next frame on; GetDown/GetUp are true in that frame only.
    public static void SetButton(Button b, Controller c, bool pressed)
    {
        foreach (Controller t in touches)
            if ((c & t) != 0) now[t] = pressed ? Mask(now, t) | b : Mask(now, t) & ~b;
    }

    public static void SetControllerPose(Controller c, Vector3 pos, Quaternion rot)
    {
        foreach (Controller t in touches)
            if ((c & t) != 0) { positions[t] = pos; rotations[t] = rot; }
    }
}

public struct OVRPose
{
    public Vector3 position;
    public Quaternion orientation;
}

public class OVRTracker
{
    public OVRPose pose = new OVRPose { position = Vector3.zero, orientation = Quaternion.identity };

    public OVRPose GetPose(int tracker = 0) { return pose; }
}

public class OVRManager : MonoBehaviour
{
    public static event Action HMDMounted, HMDUnmounted;
    public static OVRTracker tracker = new OVRTracker();

    static OVRManager()
    {
        EngineHost.WorldReset += () => { HMDMounted = HMDUnmounted = null; tracker = new OVRTracker(); };
    }

    // Host: the headset was put on (true) or taken off (false).
    public static void SetMounted(bool mounted)
    {
        Action a = mounted ? HMDMounted : HMDUnmounted;
        if (a != null) a();
    }
}

// The camera rig's hand anchors: like the SDK's OVRCameraRig, it puts them at the Touch controllers' local poses each frame.
public class OVRCameraRig : MonoBehaviour
{
    public Transform leftHandAnchor, rightHandAnchor;

    void Update()
    {
        if (leftHandAnchor != null)
        {
            leftHandAnchor.localPosition = OVRInput.GetLocalControllerPosition(OVRInput.Controller.LTouch);
            leftHandAnchor.localRotation = OVRInput.GetLocalControllerRotation(OVRInput.Controller.LTouch);
        }
        if (rightHandAnchor != null)
        {
            rightHandAnchor.localPosition = OVRInput.GetLocalControllerPosition(OVRInput.Controller.RTouch);
            rightHandAnchor.localRotation = OVRInput.GetLocalControllerRotation(OVRInput.Controller.RTouch);
        }
    }
}

public class OvrAvatarHand : MonoBehaviour { }

public class OvrAvatarAsset { }

public class OvrAvatar : MonoBehaviour
{
    public OvrAvatarHand HandRight;

    // Like the real avatar, it builds its hand object itself when none is assigned.
    void Awake()
    {
        if (HandRight == null)
        {
            var hand = new GameObject("hand_right");
            hand.transform.SetParent(transform, false);
            HandRight = hand.AddComponent<OvrAvatarHand>();
        }
    }
}

// Avatar SDK structs that src/OvrAvatarTypes.cs refers to; nothing reads their contents.
public struct ovrAvatarHandInputState { }

public struct ovrAvatarMaterialState { }

// Stand-in for the game engine's XR settings and head tracking (UnityEngine.XR): state set by the host when a headset is attached.
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public enum XRNode { CenterEye }

    public static class XRSettings
    {
        public static bool enabled;
        public static string loadedDeviceName = "";
        public static string[] supportedDevices = { "Oculus", "None" };

        static XRSettings()
        {
            EngineHost.WorldReset += () => { enabled = false; loadedDeviceName = ""; };
        }

        /// <summary>
        /// Sets the name at once, and only for a listed device, whereas Unity loads the device at
        /// the start of the next frame.
        /// </summary>
        public static void LoadDeviceByName(string deviceName)
        {
            if (System.Array.IndexOf(supportedDevices, deviceName) >= 0)
                loadedDeviceName = deviceName;
        }
    }

    public static class InputTracking
    {
        static Dictionary<XRNode, Vector3> positions = new Dictionary<XRNode, Vector3>();
        static Dictionary<XRNode, Quaternion> rotations = new Dictionary<XRNode, Quaternion>();

        static InputTracking()
        {
            EngineHost.WorldReset += () => { positions.Clear(); rotations.Clear(); };
        }

        public static void SetNodePose(XRNode node, Vector3 position, Quaternion rotation)
        {
            positions[node] = position;
            rotations[node] = rotation;
        }

        public static Vector3 GetLocalPosition(XRNode node)
        {
            return positions.TryGetValue(node, out Vector3 p) ? p : Vector3.zero;
        }

        public static Quaternion GetLocalRotation(XRNode node)
        {
            return rotations.TryGetValue(node, out Quaternion r) ? r : Quaternion.identity;
        }
    }
}

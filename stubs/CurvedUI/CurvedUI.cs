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
public class CurvedUIInputModule : MonoBehaviour
{
    public static Ray CustomControllerRay;
    public static bool CustomControllerButtonDown;
}

using System.Collections;
using UnityEngine;

/// <summary>
/// Short vibrations of the Touch controllers, made from the haptics prefab in VR.
/// </summary>
public class HapticHelper : MonoBehaviour
{
    public static HapticHelper instance;

    public float frequency = 1f;
    public float amplitude = 0.5f;
    public float clipLength = 0.1f;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// A short pulse on the left or right controller, or on both.
    /// </summary>
    public void PlayGoodClip(bool isLeft, bool isBoth)
    {
        if (isLeft || isBoth)
            StartCoroutine(crPlay(OVRInput.Controller.LTouch));
        if (!isLeft || isBoth)
            StartCoroutine(crPlay(OVRInput.Controller.RTouch));
    }

    private IEnumerator crPlay(OVRInput.Controller controller)
    {
        OVRInput.SetControllerVibration(frequency, amplitude, controller);
        yield return new WaitForSeconds(clipLength);
        OVRInput.SetControllerVibration(0f, 0f, controller);
    }
}

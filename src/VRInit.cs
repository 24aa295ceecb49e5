using UnityEngine;
using UnityEngine.XR;

/// <summary>
/// Removes the Oculus manager and avatar before other scripts run when XR is off.
/// </summary>
public class VRInit : MonoBehaviour {

    public GameObject OVRManager;
    public OvrAvatar avatar;

	// Use this for initialization
	void Awake () 
    {
        if (!XRSettings.enabled)
        {
            DestroyImmediate(OVRManager);
            DestroyImmediate(avatar);
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}

using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static OVRInput.Button;
using static OVRInput.Controller;

/// <summary>
/// VR on the headset stand-in, started with a headset attached.
/// </summary>
public class VRTests : World
{
    public VRTests() : base(vr: true) { }

    [Fact]
    public void HeadsetOnSelectsByLaserAndSavesANameFromTheKeyboard()
    {
        // The start turned VR on and back off after a second; wearing the headset turns it on.
        Assert.False(VRControl.inst.isVR);
        Click("bNewTriangle");
        Run(2f);
        OVRManager.SetMounted(true);
        Run(0);
        Assert.True(VRControl.inst.isVR);
        Assert.Same(VRControl.inst.transform, Camera.main.transform.parent);
        Assert.Same(UI.inst.uiVR, UI.inst);

        // The right hand moves so its laser points at the module; the trigger selects it.
        Module module = Global.inst.modules[0];
        MeshCollider body = module.GetBody.GetComponentInChildren<MeshCollider>();
        Vector3[] v = body.sharedMesh.vertices;
        int[] t = body.sharedMesh.triangles;
        Vector3 local = VRControl.inst.transform.InverseTransformPoint(body.transform.TransformPoint((v[t[0]] + v[t[1]] + v[t[2]]) / 3f));
        OVRInput.SetControllerPose(RTouch, new Vector3(local.x, local.y, 0f), Quaternion.identity);
        Run(0);
        Press(PrimaryIndexTrigger, RTouch);
        Assert.True(module.IsSelected);
        Assert.Equal(RTouch, OVRInput.vibrationController);

        // The left trigger opens the menu; save opens the keyboard, which names the file.
        Press(PrimaryIndexTrigger, LTouch);
        Run(0.5f);
        Assert.True(UI.inst.vrUIActive);
        // The laser points at the menu's save button, and the trigger clicks it.
        Transform rig = VRControl.inst.transform;
        Transform save = UI.inst.uiVR.GetComponentsInChildren<ButtonWithText>().First(b => b.name == "SaveToFile").transform;
        OVRInput.SetControllerPose(RTouch, Vector3.zero, Quaternion.LookRotation(Quaternion.Inverse(rig.rotation) * (save.position - rig.position)));
        Run(0);
        Press(PrimaryIndexTrigger, RTouch);
        Run(0);
        Assert.True(VRControl.inst.laser.isOverUI);
        Assert.Equal("Save File", TextOf("VRKeyboardTitle"));
        for (int i = 0; i < "New model".Length; i++)
        {
            Click("Backspace");
        }
        Click("V");
        Click("R");
        Click("T");
        string path = Path.Combine(Gallery.inst.galleryFolder, "VRT.evocad");
        try
        {
            Click("Confirm");
            Run(1f);
            Assert.True(new FileInfo(path).Length > 0);
            Assert.True(File.Exists(Path.ChangeExtension(path, ".png")));
        }
        finally
        {
            File.Delete(path);
            File.Delete(Path.ChangeExtension(path, ".png"));
        }

        // Taking the headset off goes back to the desktop.
        OVRManager.SetMounted(false);
        Run(0);
        Assert.False(VRControl.inst.isVR);
        Assert.Null(Camera.main.transform.parent);
        Assert.Same(UI.inst.ui, UI.inst);
    }
}

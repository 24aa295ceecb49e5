using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static OVRInput.Button;
using static OVRInput.Controller;

/// <summary>
/// The rules VR rests on: UpdateDrag's grip modes and its pitch limit, the left-handed swap and
/// the keyboard's modes.
/// </summary>
public class VRRuleTests : World
{
    static Transform rig;

    public VRRuleTests() : base(vr: true)
    {
        OVRManager.SetMounted(true);
        Run(0);
        // In front of the empty design's centre (the origin), facing it, 4 away.
        rig = VRControl.inst.transform;
        rig.position = new Vector3(0f, 0f, -4f);
        rig.eulerAngles = Vector3.zero;
        Hand(RTouch, 0.2f, 0f);
        Hand(LTouch, -0.2f, 0f);
    }

    static void Hand(OVRInput.Controller c, float x, float y)
    {
        OVRInput.SetControllerPose(c, new Vector3(x, y, 0.3f), Quaternion.identity);
        Run(0);
    }

    static void Grip(OVRInput.Controller c, bool down)
    {
        OVRInput.SetButton(PrimaryHandTrigger, c, down);
        Run(0);
    }

    static float Yaw { get { return Mathf.DeltaAngle(0, rig.eulerAngles.y); } }
    static float Pitch { get { return Mathf.DeltaAngle(0, rig.eulerAngles.x); } }
    static float Dist { get { return rig.position.magnitude; } }

    [Fact]
    public void GripsOrbitWithOneHandZoomWithTwoAndStopOnRelease()
    {
        // One grip: moving the hand 0.1 right turns the rig 10 degrees around the centre, at the
        // same distance.
        Grip(RTouch, true);
        Hand(RTouch, 0.3f, 0f);
        Run(0.5f);
        Assert.Equal(10f, Yaw, 2);
        Assert.Equal(4f, Dist, 3);

        // The second grip makes it a two-hand drag: spreading the hands from 0.5 to 1.0 halves
        // the distance.
        Grip(LTouch, true);
        float yaw = Yaw;
        Hand(LTouch, -0.7f, 0f);
        Assert.Equal(2f, Dist, 3);
        Assert.Equal(yaw, Yaw, 3);

        // Either release ends it; the hand still gripping does nothing until gripped again.
        Grip(LTouch, false);
        Hand(RTouch, 0.6f, 0.3f);
        Hand(LTouch, -0.2f, 0f);
        Run(0.5f);
        Assert.Equal(yaw, Yaw, 3);
        Assert.Equal(2f, Dist, 3);

        // The left hand alone orbits too.
        Grip(RTouch, false);
        Grip(LTouch, true);
        Hand(LTouch, -0.1f, 0f);
        Grip(LTouch, false);
        Run(0.5f);
        Assert.Equal(yaw + 10f, Yaw, 2);

        // Walking, the grips do nothing; the message hangs a metre before the eyes.
        Key(KeyCode.F);
        Text message = UI.inst.message;
        Assert.True(message.gameObject.activeInHierarchy);
        Assert.True((Camera.main.transform.InverseTransformPoint(message.transform.position) - Vector3.forward).magnitude < 1e-3f);
        Assert.Equal(0.0005f, message.transform.lossyScale.x, 6);
        yaw = Yaw;
        Grip(RTouch, true);
        Hand(RTouch, 0.9f, 0f);
        Assert.Equal(yaw, Yaw, 3);
    }

    [Fact]
    public void PitchStopsShortOf80Degrees()
    {
        Grip(RTouch, true);
        // Each step up asks for 30 degrees: the hand going up lowers the rig to look up at the
        // centre, and the step that would pass 80 degrees is refused.
        for (int i = 1; i <= 6; i++)
        {
            Hand(RTouch, 0.2f, 0.3f * i);
            Assert.True(Mathf.Abs(Pitch) < 80f, "pitch " + Pitch);
        }
        Assert.Equal(-60f, Pitch, 0);
        Assert.True(rig.position.y < 0f);
        Assert.Equal(4f, Dist, 3);
        Assert.Equal(0f, rig.eulerAngles.z, 3);

        // Going back down is allowed again.
        Hand(RTouch, 0.2f, 1.5f);
        Assert.Equal(-30f, Pitch, 0);
    }

    [Fact]
    public void LeftHandedSwapsLaserMenuAndButtons()
    {
        Key(KeyCode.L);
        VRControl vr = VRControl.inst;
        Assert.Same(vr.handLeft, vr.laser.transform.parent);
        Assert.Same(vr.handRight, vr.uiParent.parent);
        Assert.Equal(LTouch, vr.mainTouch);
        Assert.Equal(-0.25f, UI.inst.uiVR.transform.localPosition.x);

        // Button One on the left (main) hand leaves select mode, with a pulse on that hand; on
        // the right it does nothing.
        Press(One, RTouch);
        Assert.True(vr.isSelectMode);
        Press(One, LTouch);
        Assert.False(vr.isSelectMode);
        Assert.Equal(LTouch, OVRInput.vibrationController);
        Assert.True(OVRInput.vibrationAmplitude > 0f);
        Run(0.2f);
        Assert.Equal(0f, OVRInput.vibrationAmplitude);

        // The right trigger opens the menu, which now sits on the right hand; the laser points at it.
        Press(PrimaryIndexTrigger, RTouch);
        Run(0.5f);
        Assert.True(UI.inst.vrUIActive);
        Assert.Equal(RTouch, OVRInput.vibrationController);
        Hand(RTouch, 0.3f, 0f);
        Hand(LTouch, 0f, 0.25f);
        Assert.True(vr.laser.isOverUI);

        Press(Two, RTouch);
        Assert.Same(vr.handRight, vr.laser.transform.parent);
        Assert.Equal(RTouch, vr.mainTouch);
    }

    [Fact]
    public void KeyboardModesNameTheirFilesAndAnEmptyNameDoesNothing()
    {
        Click("bNewTriangle");
        Run(2f);
        Press(PrimaryIndexTrigger, LTouch);
        Run(0.5f);
        string data = Path.GetDirectoryName(Gallery.inst.galleryFolder);
        var modes = new[] {
            ("SaveToFile", "Save File", "New model", Path.Combine(Gallery.inst.galleryFolder, "VRK.evocad")),
            ("ExportObj", "Export model", "model", Path.Combine(data, "VRK.obj")),
            ("SaveScreenshot", "Save Screenshot", "Screenshot", Path.Combine(data, "VRK.png")),
            ("SavePhoto", "Save Photo", "Photo", Path.Combine(data, "VRK.png")) };
        try
        {
            foreach (var (button, title, name, path) in modes)
            {
                File.Delete(path);
                Click(button);
                Assert.Equal(title, TextOf("VRKeyboardTitle"));
                Assert.Equal(name, TextOf("VRKeyboardName"));
                for (int i = 0; i < name.Length; i++)
                {
                    Click("Backspace");
                }
                string[] before = Directory.GetFiles(data, "VRK*", SearchOption.AllDirectories);
                Click("Confirm");
                Run(1f);
                Assert.True(VRKeyboard.inst.gameObject.activeInHierarchy);
                Assert.Equal(before, Directory.GetFiles(data, "VRK*", SearchOption.AllDirectories));

                Click("V");
                Click("R");
                Click("K");
                Click("Confirm");
                Run(1f);
                Assert.False(VRKeyboard.inst.gameObject.activeInHierarchy);
                Assert.True(new FileInfo(path).Length > 0, path);
            }
            Texture2D photo = new Texture2D(2, 2);
            Assert.True(photo.LoadImage(File.ReadAllBytes(modes[3].Item4)));
            Assert.Equal((6000, 3375), (photo.width, photo.height));
            Assert.True(File.Exists(Path.ChangeExtension(modes[0].Item4, ".png")));
            Assert.True(File.Exists(Path.ChangeExtension(modes[1].Item4, ".mtl")));
        }
        finally
        {
            foreach (string f in new[] { ".evocad", ".png" }.Select(e => Path.ChangeExtension(modes[0].Item4, e))
                .Concat(new[] { ".obj", ".mtl", ".png" }.Select(e => Path.ChangeExtension(modes[1].Item4, e))))
            {
                File.Delete(f);
            }
        }
    }
}

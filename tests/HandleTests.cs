/*
 * Drives the handles and the camera as a user would, setting mouse position, buttons, wheel and
 * touches and then running one frame for each change. KnobAt turns a handle value into the screen
 * point of its knob, and MouseDrag moves from one point to another over four frames between press
 * and release. The tests read the results from sizes, positions, quad and strip counts, undo
 * entries and camera angles and distances.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The sphere's handles, the free strip's handles, orbit mode and the
/// camera, driven by mouse, wheel and touches through the input stand-in.
/// </summary>
public class HandleTests : World
{
    // The screen point over the handle's axis line where its knob sits at value v.
    static Vector3 KnobAt(DragHandle h, float v)
    {
        // Sphere handles count in Global.inst.scale units and strip handles in plain units;
        // handleOffset moves the point out to the knob.
        float unit = h.isSpheric ? Global.inst.scale : 1f;
        return ScreenPos(h.GetWorldPos() + h.GetWorldAxis() * (v * unit + h.handleOffset));
    }

    static void MouseDrag(Vector3 from, Vector3 to, int button = 0)
    {
        Input.mousePosition = from;
        Run(0);
        Input.SetMouseButton(button, true);
        Run(0);
        // Four steps give the drag several frames of movement between press and release.
        for (int k = 1; k <= 4; k++)
        {
            Input.mousePosition = Vector3.Lerp(from, to, k / 4f);
            Run(0);
        }
        Input.SetMouseButton(button, false);
        Run(0);
    }

    static void Touches(TouchPhase phase, params float[] xy)
    {
        var touches = new Touch[xy.Length / 2];
        // Each pair of numbers becomes one touch, whose fingerId is its index.
        for (int i = 0; i < touches.Length; i++)
            touches[i] = new Touch { fingerId = i, position = new Vector2(xy[2 * i], xy[2 * i + 1]), phase = phase };
        Input.SetTouches(touches);
        Run(0);
    }

    static void Zoomed(float wheel)
    {
        // This point is used for presses that should hit nothing.
        Input.mousePosition = new Vector3(1000, 200, 0);
        Run(0);
        Input.SetAxis("Mouse ScrollWheel", wheel);
        Run(0);
    }

    [Fact]
    public void SphereHandleGrowsClosesAndOpensASide()
    {
        Click("bNewSphere");
        Run(3f);
        Zoomed(-2f);
        Sphere sphere = Sphere.inst;
        DragHandle right = sphere.handles[0];
        // Both counts are kept so the drag can be shown to add modules and exactly one undo entry.
        int undo = Save.inst.undo.Count, modules = Global.inst.modules.Count;

        // Dragging from 1.5 to 3.5 gives a size of 3 with the +x side closed; two units grown to
        // +x move the centre to 1.
        MouseDrag(KnobAt(right, 1.5f), KnobAt(right, 3.5f));
        Assert.Equal(new Vector3(3, 1, 1), sphere.size);
        Assert.True(sphere.axesClosed[(int)AxisID.x]);
        Assert.Equal(1f, sphere.transform.position.x, 3);
        Assert.True(Global.inst.modules.Count > modules);
        Assert.Equal(undo + 1, Save.inst.undo.Count);

        // Back to the whole value 3 keeps the size and opens that side.
        MouseDrag(KnobAt(right, 3.5f), KnobAt(right, 3f));
        Assert.Equal(3f, sphere.size.x);
        Assert.False(sphere.axesClosed[(int)AxisID.x]);
        Assert.Null(DragHandle.current);
    }

    [Fact]
    public void FreeStripGetsHandlesResizesAndGrowsANewStrip()
    {
        Click("bNewTriangle");
        Run(2f);
        Key(KeyCode.Delete);
        Strip strip = Object.Instantiate(Global.inst.stripPrefab).GetComponent<Strip>();
        Zoomed(-2f);
        DragHandle[] handles = strip.GetComponentsInChildren<DragHandle>();
        Assert.Equal(8, handles.Length);
        Assert.Single(Global.inst.strips);

        // The strip grows on +x from 1 to 3, so its centre moves to 1 and it holds three quads.
        MouseDrag(KnobAt(handles[0], 1), KnobAt(handles[0], 3.4f));
        Assert.Equal(new Vector3(3, 1, 1), strip.size);
        Assert.Equal(1f, strip.transform.position.x, 3);
        Assert.Equal(3, Global.inst.quads.Count);

        DragHandle rot = handles[4];
        // Dragging the rotate handle grows a second strip of size 2 with two quads, set at right
        // angles to that handle's axis.
        MouseDrag(KnobAt(rot, 0), KnobAt(rot, 2.4f));
        Assert.Equal(2, Global.inst.strips.Count);
        Strip grown = Global.inst.strips[1];
        Assert.Equal(new Vector3(2, 1, 1), grown.size);
        Assert.Equal(0f, Vector3.Dot(grown.transform.forward, rot.GetWorldAxis()), 3);
        Assert.Equal(2, Global.inst.quads.Count(q => q.transform.parent == grown.transform));
    }

    [Fact]
    public void OrbitModeTurnsTheCameraAndShowsItsTextFor5s()
    {
        Click("bNewSphere");
        Run(3f);
        float angle = CamControl.inst.angleX;
        Click("ToggleOrbitMode");
        Assert.Equal("Orbit Mode is active!", TextOf("ActiveMode"));
        // After 4 seconds the camera has turned and the text still shows; after 5.6 seconds in
        // total the text is hidden.
        Run(4f);
        Assert.True(CamControl.inst.angleX > angle + 1f);
        Assert.True(UI.inst.ActiveMode.gameObject.activeSelf);
        Run(1.6f);
        Assert.False(UI.inst.ActiveMode.gameObject.activeSelf);

        // A second click stops the orbit, so a further second leaves the angle unchanged.
        Click("ToggleOrbitMode");
        angle = CamControl.inst.angleX;
        Run(1f);
        Assert.Equal(angle, CamControl.inst.angleX);
    }

    [Fact]
    public void CameraOrbitsPansAndZoomsByMouseAndTouch()
    {
        Restart(false, true);
        Click("bNewSphere");
        Run(3f);
        CamControl cam = CamControl.inst;
        float angleX = cam.angleX, distance = cam.distance;

        // One finger on the design (the camera looks at its middle) selects; on nothing clears.
        Touches(TouchPhase.Began, 640, 400);
        Touches(TouchPhase.Ended, 640, 400);
        Assert.Single(Select.inst.selected);
        Run(0.5f);
        Touches(TouchPhase.Began, 1000, 200);
        Touches(TouchPhase.Ended, 1000, 200);
        Assert.Empty(Select.inst.selected);

        // A left drag of 100 pixels adds 30 degrees to angleX; the right button pans, moving the
        // offset against the camera's right.
        MouseDrag(new Vector3(1000, 200), new Vector3(1100, 200));
        Assert.Equal(angleX + 30f, cam.angleX, 3);
        MouseDrag(new Vector3(1000, 200), new Vector3(1100, 200), 1);
        Assert.True(Vector3.Dot(cam.offsetPos, Camera.main.transform.right) < -0.5f);
        Zoomed(1f);
        Assert.True(cam.distance < distance);

        // A pinch that starts on the design zooms and selects nothing.
        distance = cam.distance;
        // The fingers start 100 pixels apart and end 200 apart, a ratio of 2, which divides the
        // distance by √2.
        Touches(TouchPhase.Began, 590, 400, 690, 400);
        Touches(TouchPhase.Moved, 540, 400, 740, 400);
        Touches(TouchPhase.Ended, 540, 400, 740, 400);
        Assert.Equal(distance / Mathf.Sqrt(2), cam.distance, 3);
        Assert.Empty(Select.inst.selected);

        Vector3 offset = cam.offsetPos;
        // Three fingers that all move 50 pixels right pan the view and leave the distance
        // unchanged.
        Touches(TouchPhase.Began, 900, 200, 1000, 200, 950, 250);
        Touches(TouchPhase.Moved, 950, 200, 1050, 200, 1000, 250);
        Touches(TouchPhase.Ended, 950, 200, 1050, 200, 1000, 250);
        Assert.True(Vector3.Dot(cam.offsetPos - offset, Camera.main.transform.right) < -0.1f);
        Assert.Equal(distance / Mathf.Sqrt(2), cam.distance, 3);
    }
}

/*
 * Checks the value rules beneath handle and camera input by calling their methods directly instead
 * of moving the mouse. At builds a ray that crosses a handle's axis at a chosen value, and Drag
 * runs BeginDrag, DragTo and EndDrag in that order, during which DragHandle.current holds the
 * handle. The sphere tests call OnDragBegin, set Val, then call OnDrag and OnDragEnd, the same
 * sequence a real drag goes through. The traces show a design centred on the origin that moves by
 * half a unit per unit grown, toward the side that grew.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules under the handles and the camera: a handle's value from the pointer, Sphere.OnDrag and
/// IsAllowOpen, Strip.OnDrag, and the camera's limits.
/// </summary>
public class HandleRuleTests : World
{
    // A ray that crosses the handle's axis line where the value is v (plain units from its base).
    static Ray At(DragHandle h, float v)
    {
        Vector3 axis = h.GetWorldAxis().normalized;
        // Vector3.back minus its part along the axis gives a direction at right angles to the
        // axis; for an axis along x it is back itself.
        Vector3 side = (Vector3.back - axis * Vector3.Dot(axis, Vector3.back)).normalized;
        // The ray starts 5 units off the axis point for value v and points straight back across
        // the axis, so its closest approach lies at v; with axis x the origin is (v, 0, -5) and
        // the direction (0, 0, 1).
        return new Ray(h.GetWorldPos() + axis * v + side * 5f, -side);
    }

    static void Drag(DragHandle h, float to)
    {
        // The drag starts at the handle's current value, so it moves by exactly to minus Val.
        h.BeginDrag(At(h, h.Val));
        h.DragTo(At(h, to));
        h.EndDrag();
        Run(0);
    }

    /// <summary>
    /// The first case clamps at maxVal 10 and fires for each whole value it passes, 2 through 10,
    /// giving nine events; the spheric cases move in half steps between minVal 1 and maxVal.
    /// </summary>
    [Theory]
    [InlineData(false, true, 1f, 20f, 10f, 9)]    // whole units, one event each, up to maxVal
    [InlineData(false, true, 1f, -5f, 0f, 1)]     // down to minVal
    [InlineData(true, true, 1.5f, 2.1f, 2f, 1)]   // half steps: a whole value opens the side
    [InlineData(true, true, 1.5f, 60f, 10.5f, 1)] // maxVal plus the closing half
    [InlineData(true, false, 1.5f, 2.1f, 2.5f, 1)] // not allowed to open: stays on .5
    [InlineData(true, false, 1.5f, 1.9f, 1.5f, 0)]
    public void HandleValueFollowsThePointerWithinItsLimits(bool spheric, bool allowOpen, float from, float to, float val, int events)
    {
        DragHandle h = Object.Instantiate(Global.inst.dragHandlePrefab).GetComponent<DragHandle>();
        h.isSpheric = spheric;
        h.isSphereAllowOpen = allowOpen;
        h.minVal = spheric ? 1 : 0;
        h.maxVal = 10;
        // The handle hangs under a fresh parent at the origin, points along +x and starts at from.
        h.Init(new GameObject("Parent").transform, Vector3.zero, Vector3.right, from);
        int n = 0;
        h.OnDragEvent += _ => n++;
        h.BeginDrag(At(h, from));
        Assert.Same(h, DragHandle.current);
        h.DragTo(At(h, to));
        h.EndDrag();
        Assert.Equal(val, h.Val);
        Assert.Equal(events, n);
        Assert.Null(DragHandle.current);
    }

    [Fact]
    public void MouseGrabsAHandleOnlyOverTheViewAndHoldsTheCamera()
    {
        Click("bNewSphere");
        Run(3f);
        DragHandle h = Sphere.inst.handles[0];
        float angle = CamControl.inst.angleX;
        Input.mousePosition = ScreenPos(h.model.transform.position);
        Run(0);
        // While the pointer is not over the view, pressing the button grabs no handle.
        GameView.inst.isOver = false;
        Input.SetMouseButton(0, true);
        Run(0);
        Assert.Null(DragHandle.current);
        Input.SetMouseButton(0, false);
        Run(0);

        GameView.inst.isOver = true;
        Input.SetMouseButton(0, true);
        Run(0);
        Assert.Same(h, DragHandle.current);
        // Unlike HandleTests.KnobAt, this position is not multiplied by Global.inst.scale;
        // releasing there leaves the sphere 2 wide.
        Input.mousePosition = ScreenPos(h.GetWorldPos() + h.GetWorldAxis() * (2.5f + h.handleOffset));
        Run(0);
        Input.SetMouseButton(0, false);
        Run(0);
        Assert.Null(DragHandle.current);
        Assert.Equal(2f, Sphere.inst.size.x);
        // The unchanged angle shows the camera did not orbit while the handle held the drag.
        Assert.Equal(angle, CamControl.inst.angleX);
    }

    [Fact]
    public void SphereDragSetsSizeClosednessAndOddShiftOnNegativeSides()
    {
        Click("bNewSphere");
        Run(3f);
        Sphere s = Sphere.inst;
        DragHandle minusX = s.handles[1], plusX = s.handles[0];
        s.OnDragBegin(minusX);
        // Growing on -x from 1 to 2 leaves that side open at a whole value and moves the centre
        // half a unit left, to -0.5.
        minusX.Val = 2;
        s.OnDrag(minusX);
        Assert.Equal(new Vector3(2, 1, 1), s.size);
        Assert.False(s.axesClosed[(int)AxisID.mx]);
        Assert.True(s.oddShiftX);
        Assert.Equal(-0.5f, s.transform.position.x, 3);
        // At 4.5 the size is 4 and the side is closed; growing 3 units to -x puts the centre at
        // -1.5.
        minusX.Val = 4.5f;
        s.OnDrag(minusX);
        Assert.Equal(4f, s.size.x);
        Assert.True(s.axesClosed[(int)AxisID.mx]);
        Assert.True(s.oddShiftX);
        Assert.Equal(-1.5f, s.transform.position.x, 3);
        s.OnDragEnd(minusX);
        // After the drag ends, the odd shift sits on the +x handle, and minusX keeps its half
        // value 4.5.
        Assert.True(plusX.oddShift);
        Assert.False(minusX.oddShift);
        Assert.Equal(4.5f, minusX.Val);

        s.OnDragBegin(plusX);
        // Growing +x by one to 5 moves the centre half a unit right, from -1.5 to -1.
        plusX.Val = 5.5f;
        s.OnDrag(plusX);
        s.OnDragEnd(plusX);
        Assert.Equal(5f, s.size.x);
        Assert.True(s.oddShiftX);
        Assert.Equal(-1f, s.transform.position.x, 3);
    }

    [Fact]
    public void SideMayOpenOnlyWhileTheOtherClosedSidesSpanTwoAxes()
    {
        Click("bNewSphere");
        Run(3f);
        Sphere s = Sphere.inst;
        Assert.All(s.handles, h => Assert.True(h.isSphereAllowOpen));
        foreach (int i in new[] { 4, 5 })
        {
            s.OnDragBegin(s.handles[i]);
            // After handles 4 and 5 are set to 1, handle 2 may no longer open, while 0 and 3 still
            // may.
            s.handles[i].Val = 1;
            s.OnDrag(s.handles[i]);
            s.OnDragEnd(s.handles[i]);
        }
        // Closed: x, -x, y. Without y only the x axis is left.
        Assert.False(s.handles[2].isSphereAllowOpen);
        Assert.True(s.handles[0].isSphereAllowOpen);
        Assert.True(s.handles[3].isSphereAllowOpen);
    }

    [Fact]
    public void StripDragSetsSizeAndShiftsThePatternOnNegativeSides()
    {
        // The strip is created directly; one frame lets it set itself up before its handles are
        // collected.
        Strip strip = Object.Instantiate(Global.inst.stripPrefab).GetComponent<Strip>();
        Run(0);
        DragHandle[] h = strip.GetComponentsInChildren<DragHandle>();
        Quad first = Global.inst.quads[0];
        Vector3 place = first.transform.position;
        // The first quad's place and kind are kept so the check below can show that growing on -x
        // shifts the pattern and leaves the quad there unchanged.
        int kind = first.kind;

        // A pointer at 2.4 leaves a size of 2; the growth goes to -x, so the centre moves to -0.5.
        Drag(h[1], 2.4f);
        Assert.Equal(new Vector3(2, 1, 1), strip.size);
        Assert.True(strip.oddShift);
        Assert.Equal(-0.5f, strip.transform.position.x, 3);
        Assert.Equal(kind, Global.inst.quads.Single(q => q.transform.position == place).kind);
        Drag(h[1], 4.4f);
        Assert.Equal(4f, strip.size.x);
        Assert.True(strip.oddShift);
        Drag(h[3], 2.4f);
        Assert.Equal(new Vector3(4, 2, 1), strip.size);
        Assert.False(strip.oddShift);
        Assert.True(strip.yOddShift);
        // From a centre of -1.5 at size 4, growing +x by one moves it to -1.
        Drag(h[0], 5.4f);
        Assert.Equal(5f, strip.size.x);
        Assert.False(strip.oddShift);
        Assert.Equal(-1f, strip.transform.position.x, 3);

        // A rotate handle let go at 0 grows nothing; an edge let go at 0 removes the strip.
        Drag(h[4], 0f);
        Assert.Single(Global.inst.strips);
        Drag(h[2], 0f);
        Assert.Empty(Global.inst.strips);
    }

    [Fact]
    public void CameraKeepsItsTiltLimitsAndStandsAtCalcPos()
    {
        CamControl cam = CamControl.inst;
        // The tilt stops at 85 going up and at -20 going down, whatever the drag's length.
        cam.OnDrag(new Vector3(1000, -1000), false);
        Assert.Equal(85f, cam.angleY);
        Assert.Equal(330f, cam.angleX, 3);
        cam.OnDrag(new Vector3(0, 1000), false);
        Assert.Equal(-20f, cam.angleY);
        // A huge zoom in stops at minDistance; after the zoom out, the distance is set directly to
        // 5.
        cam.OnZoom(1e6f);
        Assert.Equal(cam.minDistance, cam.distance);
        cam.OnZoom(-1e6f);
        cam.distance = 5;
        cam.offsetPos = new Vector3(1, 2, 3);
        Run(0);
        // The camera pivots around the target plus the pan offset, and stands at CalcPos(false), 5
        // units away and facing the pivot.
        Vector3 pivot = cam.targetPos + cam.offsetPos;
        Assert.Equal(cam.CalcPos(false), cam.transform.position);
        Assert.Equal(5f, Vector3.Distance(pivot, cam.transform.position), 3);
        Assert.Equal((pivot - cam.transform.position).normalized, cam.transform.forward);
        Assert.Equal(pivot.y, cam.CalcPos(true).y, 3);

        // No orbit from over a panel, nor while Select holds the view.
        float angle = cam.angleX;
        // The first point is over a panel; the second is over the view, but Select's lock is set
        // for it because its x exceeds 500, so neither press orbits.
        foreach (Vector3 from in new[] { new Vector3(200, 620), new Vector3(1000, 200) })
        {
            Select.inst.viewDragLocked = from.x > 500;
            Input.mousePosition = from;
            Run(0);
            Input.SetMouseButton(0, true);
            Run(0);
            Input.mousePosition = from + new Vector3(100, 0);
            Run(0);
            Input.SetMouseButton(0, false);
            Run(0);
            Assert.Equal(angle, cam.angleX);
        }
    }
}

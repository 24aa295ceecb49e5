/*
 * xUnit tests that drive a design session through the World base class's input helpers and then
 * read the shared singletons (Global.inst, Select.inst, Save.inst, ModelsPool.inst, UI.inst). Each
 * test starts a design with the new-sphere or new-triangle button and asserts on counts, kinds,
 * styles and the undo list after each step. The static helpers find modules and connectors by
 * world position within 0.01 and click them at their screen position. DesignRuleTests imports
 * NewTriangle, Build, At, ConAt and Nothing statically, so the positions used here are fixed
 * points that those tests also rely on.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Designing a structure with the buttons, the mouse and the keys.
public class DesignTests : World
{
    /// <summary>
    /// This is a screen point, not a world one: ClickAt takes it as is, and the static-element test
    /// also starts its camera drag from it.
    /// </summary>
    internal static readonly Vector3 Nothing = new Vector3(5, 400, 0);  // empty 3D view

    /// <summary>
    /// Returns the first module whose ghost flag matches and whose position is within 0.01 of (x,
    /// y, 0), so it only looks in the z = 0 plane. First throws when nothing matches, which fails
    /// the test at that call.
    /// </summary>
    internal static Module At(float x, float y, bool ghost = false) => Global.inst.modules
        .First(m => m.IsGhost == ghost && Vector3.Distance(m.transform.position, new Vector3(x, y, 0)) < 0.01f);

    /// <summary>
    /// Searches only the pool's Connector models, using the same 0.01 match in the z = 0 plane. It
    /// also throws when there is no match.
    /// </summary>
    internal static Connector ConAt(float x, float y) => ModelsPool.inst.GetModels(ModelKind.Connector).Cast<Connector>()
        .First(c => Vector3.Distance(c.transform.position, new Vector3(x, y, 0)) < 0.01f);

    /// <summary>
    /// Clicks the screen point of the module's GetCenter, not of its transform position.
    /// </summary>
    internal static void ClickModule(Module m) => ClickAt(ScreenPos(m.GetCenter()));

    // A kind-3 quad at the origin facing the camera, its module at (0, -0.5).
    internal static void NewTriangle()
    {
        Click("bNewTriangle");
        Run(2f);
    }

    // Selects the module at (x, y), clicks the ghost at (gx, gy), then clicks on nothing.
    internal static void Build(float x, float y, float gx, float gy)
    {
        // The first click selects the module, and that selection is what offers the ghosts that
        // the second click picks from.
        ClickModule(At(x, y));
        ClickModule(At(gx, gy, true));
        // Clearing the selection leaves no ghosts or dimmed modules
        // (ClickSelectsDragPaintsAndAClickOnNothingClears checks this). A later At(x, y, true)
        // therefore sees only the ghosts of the next selection.
        ClickAt(Nothing);
    }

    /// <summary>
    /// The pointer is placed on the first module before the button goes down, so the press lands on
    /// it; the loop then visits it again. Each move gets a frame of its own, and an empty path
    /// throws at path[0].
    /// </summary>
    static void Drag(params Module[] path)
    {
        Input.mousePosition = ScreenPos(path[0].GetCenter());
        Run(0);
        Input.SetMouseButton(0, true);
        foreach (Module m in path)
        {
            Input.mousePosition = ScreenPos(m.GetCenter());
            Run(0);
        }
        Input.SetMouseButton(0, false);
        Run(0);
    }

    /// <summary>
    /// Tests compare this with Global.inst.colors entries to see which palette colour a module
    /// shows.
    /// </summary>
    static Color Emission(Module m) => m.GetBody.render.material.GetColor("_EmissionColor");

    [Fact]
    public void NewSphereIsAClosedBoxWithBoundsAndFloor()
    {
        Click("bNewSphere");
        Run(2f);
        Global g = Global.inst;
        // Five closed sides (the bottom is open) with four corner modules.
        Assert.Equal((18, 13, 56, 4, 1), (g.strips.Count, g.quads.Count, g.modules.Count, g.modules.Count(m => m.Kind == 5), Save.inst.undo.Count));
        Assert.All(ModelsPool.inst.GetModels(ModelKind.Connector), c => Assert.NotNull(((Connector)c).conModel));
        Bounds b = g.bounds;
        // The box starts at the global bounds and grows by every module body's render bounds. An
        // unchanged size means no body reaches outside g.bounds.
        g.modules.ForEach(m => b.Encapsulate(m.GetBody.render.bounds));
        Assert.True(b.size == g.bounds.size);
        Assert.Equal(g.bounds.min.y, Floor.inst.transform.position.y, 4);
    }

    [Fact]
    public void NewTriangleIsOneQuadWithItsModuleInSlotTwo()
    {
        NewTriangle();
        Quad quad = Assert.Single(Global.inst.quads);
        Assert.Same(Assert.Single(Global.inst.modules), quad.modules[2]);
        // The new design is already the first undo step.
        Assert.True(quad.kind == 3 && Sphere.inst == null && Save.inst.undo.Count == 1);
    }

    [Fact]
    public void ClickSelectsDragPaintsAndAClickOnNothingClears()
    {
        NewTriangle();
        Module a = Global.inst.modules[0];
        ClickModule(a);
        Assert.Equal(new[] { a }, Select.inst.selected);
        ClickModule(At(0, 0.5f, true)); // ghosts offered: fill the quad
        ClickAt(Nothing);
        Module b = At(0.5f, 0), c = At(0, 0.5f), d = At(-0.5f, 0);
        // The click on Nothing at 565 cleared the selection, so this drag starts on an unselected
        // module and adds modules. The next drag starts on a selected one and takes modules out.
        Drag(a, b, c);
        Assert.Equal(new[] { a, b, c }, Select.inst.selected);
        // Modules outside a non-empty selection are dimmed.
        Assert.True(d.IsDimmed && !a.IsDimmed);
        // A drag that starts on a selected module takes modules out.
        Drag(b, c);
        Assert.Equal(new[] { a }, Select.inst.selected);
        ClickAt(Nothing);
        Assert.Empty(Select.inst.selected);
        Assert.DoesNotContain(Global.inst.modules, m => m.IsDimmed || m.IsGhost);
    }

    [Fact]
    public void ClickOnAGhostBuildsItsChainAsOneUndoStep()
    {
        NewTriangle();
        ClickModule(Global.inst.modules[0]);
        // The flat quad's far slot: it, the slot at the triangle and the two sides are built.
        ClickModule(At(0, -1.5f, true));
        Quad below = At(0, -1.5f).Parent;
        // Slot 2 of the triangle's links points to the quad built below it.
        Assert.Same(below, Global.inst.quads[0].links[2]);
        Connector shared = ConAt(0.5f, -0.5f);
        // Four modules filled in, a T connector owned by three modules, and the whole chain
        // recorded as a single step after the creation step.
        Assert.Equal((4, 3, ModelKind.T, 2), (below.modules.Count(m => m != null && !m.IsGhost), shared.owners.Count, shared.conKind, Save.inst.undo.Count));
    }

    [Fact]
    public void RemoveTakesTheSelectionAndDeleteEmptiesTheDesign()
    {
        NewTriangle();
        Build(0, -0.5f, 0, 0.5f);
        ClickModule(At(0.5f, 0));
        ClickModule(At(-0.5f, 0));
        Click("RemoveModules");
        // Of the four modules that fill the quad, two are removed. The removal is the third undo
        // step and leaves nothing selected.
        Assert.Equal((2, 0, 3), (Global.inst.modules.Count, Select.inst.selected.Count, Save.inst.undo.Count));
        Assert.Null(Global.inst.quads[0].modules[1]);
        Key(KeyCode.Delete);
        Assert.Equal((0, 0), (Global.inst.modules.Count, Global.inst.quads.Count));
    }

    [Fact]
    public void SizeScalesTheDesignOrTheSelectionAndResets()
    {
        NewTriangle();
        Build(0, -0.5f, 0, 0.5f);
        Module bottom = At(0, -0.5f), top = At(0, 0.5f), left = At(-0.5f, 0);
        Click("sizes2");
        Assert.True(Global.inst.Size == 2 && UI.inst.sizes[2].isOn);
        // At size 0 these two modules lie 1 apart; size 2 scales the distance by GetScale(2) =
        // 4/6.
        Assert.Equal(4f / 6f, Vector3.Distance(bottom.transform.position, top.transform.position), 3);

        // A selection takes its own size; the quad's other module along that axis follows.
        ClickModule(bottom);
        Click("sizes3");
        // Only the selected module and its partner along the axis take size 3. The left module
        // keeps -1 (no size of its own), and the global size stays 2.
        Assert.Equal((3, 3, -1, 2), (bottom.Size, top.Size, left.Size, Global.inst.Size));
        Assert.True(Global.inst.isMultiSize && UI.inst.MultisizeMode.gameObject.activeSelf);
        int steps = Save.inst.undo.Count;
        Click("ResetSize");
        // With a selection, ResetSize returns it to -1, turns the global size toggle back on and
        // adds one undo step.
        Assert.Equal((-1, true, steps + 1), (bottom.Size, UI.inst.sizes[2].isOn, Save.inst.undo.Count));
        ClickAt(Nothing);
        Click("ResetSize");
        // With nothing selected, ResetSize ends multi-size mode.
        Assert.False(Global.inst.isMultiSize);
    }

    [Fact]
    public void ColourGoesToTheDesignOrTheSelectionAtTheCurrentStep()
    {
        NewTriangle();
        Build(0, -0.5f, 0, 0.5f);
        Module a = At(0, -0.5f), b = At(0, 0.5f);
        Color[] palette = Global.inst.colors;
        Click("colors5");
        Assert.Equal((5, palette[5]), (Global.inst.style.colors[0], Emission(a)));
        ClickModule(a);
        Click("colors7");
        Assert.Equal((7, -1, palette[7]), (a.style.colors[0], b.style.colors[0], Emission(a)));
        Click("ResetColor");
        // -1 means the module uses the design colour again, so it glows with palette[5] and toggle
        // 5 shows on.
        Assert.Equal((-1, palette[5], true, false), (a.style.colors[0], Emission(a), UI.inst.colors[5].isOn, UI.inst.colors[7].isOn));
        ClickAt(Nothing);
        Click("animAdd");
        Click("colors3");
        // After animAdd the current step is 1, so the colour goes to colors[1] and colors[0] keeps
        // 5.
        Assert.Equal((1, 5, 3), (Anim.inst.CurStep, Global.inst.style.colors[0], Global.inst.style.colors[1]));
    }

    [Fact]
    public void SurfaceKindsForDesignOrSelectionAndTheLensFlips()
    {
        NewTriangle();
        Module m = Global.inst.modules[0];
        ModelKind[] bodies = { ModelKind.M3, ModelKind.M3, ModelKind.M3H, ModelKind.M3L_out, ModelKind.M3FK_out, ModelKind.M3FKSE_out };
        for (int i = 0; i < 6; i++)
        {
            Click("texs" + i);
            // Button i sets texture kind i + 1. Buttons 0 and 1 both give the M3 body, and button
            // 3 is the lens.
            Assert.Equal(((TexKinds)(i + 1), bodies[i], true), (Global.inst.style.texKind, m.GetBody.model.kind, UI.inst.texs[i].isOn));
        }
        Click("texs3");
        // The first click re-selects the lens; the second click on the active lens flips it
        // inward.
        Click("texs3");
        Assert.Equal((false, ModelKind.M3L_in), (m.isOut, m.GetBody.model.kind));
        ClickModule(m);
        Click("texs2");
        Assert.Equal((TexKinds.hole, TexKinds.lens, ModelKind.M3H), (m.style.texKind, Global.inst.style.texKind, m.GetBody.model.kind));
        Click("ResetTexKind");
        // Resetting the selection's kind makes the module follow the design's inward lens again,
        // and the hole toggle goes off.
        Assert.Equal((TexKinds.parent, ModelKind.M3L_in, false), (m.style.texKind, m.GetBody.model.kind, UI.inst.texs[2].isOn));
    }

    [Fact]
    public void StaticElementsArePlacedAndRemovedWithLinesBetweenThem()
    {
        NewTriangle();
        Build(0, -0.5f, 0, -1.5f);
        Build(0.5f, -1, 1.5f, -1);
        // Zoomed out and turned round, so that the deck ghosts do not hide the next one.
        Input.mousePosition = Nothing;
        // A negative scroll for one frame, followed by a 600-pixel drag from Nothing with button 0
        // held.
        Input.SetAxis("Mouse ScrollWheel", -3f);
        Run(0);
        Input.SetAxis("Mouse ScrollWheel", 0f);
        Input.SetMouseButton(0, true);
        Run(0);
        Input.mousePosition = Nothing + Vector3.right * 600;
        Run(0);
        Input.SetMouseButton(0, false);
        Build(1, -1.5f, 1, -2.5f);

        Click("ToggleStatel");
        Assert.Equal("Static Elements Mode is active!", TextOf("ActiveMode"));
        // At the centres of the two flat quads, a diagonal apart.
        Vector3[] spots = new[] { new Vector3(0, -1, 0), new Vector3(1, -2, 0) }.Select(c => ScreenPos(Object.FindObjectsOfType<StatelC>()
            .First(s => s.model != null && Vector3.Distance(s.transform.position, c) < 0.01f).model.renderers[0].bounds.center)).ToArray();
        ClickAt(spots[0]);
        ClickAt(spots[1]);
        Assert.Equal(2, Object.FindObjectsOfType<StatelC>().Count(s => !s.isGhost));
        // The two placed elements are joined by exactly one SEB2A model.
        Assert.Single(ModelsPool.inst.GetModels(ModelKind.SEB2A));
        // Removed; Z puts it back, and it is still taken away by a click at the same spot.
        for (int i = 0; i < 2; i++)
        {
            ClickAt(spots[1]);
            Assert.Empty(ModelsPool.inst.GetModels(ModelKind.SEB2A));
            Key(KeyCode.Z);
        }
        Assert.Single(ModelsPool.inst.GetModels(ModelKind.SEB2A));
        // Out of the mode only the placed ones show.
        Click("ToggleStatel");
        // Out of the mode, only the two placed SEC models are left.
        Assert.Equal(2, ModelsPool.inst.GetModels(ModelKind.SEC).Count);
    }

    [Fact]
    public void ConnectorSwitchTurnsTheModuleBetweenTwoConnectors()
    {
        NewTriangle();
        Build(0, -0.5f, 0, -1.5f);
        Connector first = ConAt(0.5f, -1.5f), second = ConAt(0.5f, -0.5f);
        Module between = At(0.5f, -1);
        ClickAt(ScreenPos(first.transform.position));
        Assert.Same(first, Select.inst.selectedCon);
        Assert.Equal("Connector switch is active!", TextOf("ActiveMode"));
        ClickAt(ScreenPos(second.transform.position));
        // The second click ends connector selection and turns the module between the two
        // connectors.
        Assert.True(Select.inst.selectedCon == null && between.IsTurn);
        // The turned module becomes kind 2 and the second connector an R; this is one undo step
        // after the build.
        Assert.Equal((2, ModelKind.R, 3), (between.Kind, second.conKind, Save.inst.undo.Count));
        // A second later the mode message is hidden.
        Run(1f);
        Assert.False(UI.inst.ActiveMode.gameObject.activeSelf);
    }

    [Fact]
    public void UndoAndRedoWalkTheHistoryByButtonsAndZ()
    {
        NewTriangle();
        Assert.False(Save.inst.bUndo.isInteractable);
        Build(0, -0.5f, 0, 0.5f);
        Click("sizes2");
        Click("bUndo");
        // Undo returns to the step after the build: size 0 with four modules.
        Assert.Equal((1, 0, 4), (Save.inst.curUndoInd, Global.inst.Size, Global.inst.modules.Count));
        Assert.True(Save.inst.bUndo.isInteractable && Save.inst.bRedo.isInteractable);
        Key(KeyCode.Z);
        // Z also undoes; at index 0 only the triangle's module is left and undo is disabled.
        Assert.Equal((0, 1, false), (Save.inst.curUndoInd, Global.inst.modules.Count, Save.inst.bUndo.isInteractable));
        Click("bRedo");
        Click("bRedo");
        // Two redos reach the last step, so redo becomes disabled.
        Assert.Equal((2, 2, 4, false), (Save.inst.curUndoInd, Global.inst.Size, Global.inst.modules.Count, Save.inst.bRedo.isInteractable));
    }
}

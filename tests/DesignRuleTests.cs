using System.Linq;
using UnityEngine;
using Xunit;
using static DesignTests;

// The rules under designing a structure, and their error paths.
public class DesignRuleTests : World
{
    [Fact]
    public void SizesScaleBySixthsAndAreLabelledInCentimetres()
    {
        Global g = Global.inst;
        Assert.Equal(new[] { 1f, 5f / 6f, 4f / 6f, 0.5f, 0f, 0f }, new[] { 0, 1, 2, 3, 4, -2 }.Select(g.GetScale));
        Assert.Equal(new[] { "360", "300", "240", "180", "180" }, new[] { 0, 1, 2, 3, 7 }.Select(g.SizeToString));
        Click("sizes1");
        Assert.Equal((5f / 6f, 5f / 6f, "300"), (g.GetScale(-1), g.scale, g.SizeString));
    }

    [Fact]
    public void AxisIdsRoundTripTheSixAxesInHandleOrder()
    {
        Vector3[] axes = { Vector3.right, -Vector3.right, Vector3.up, -Vector3.up, Vector3.forward, -Vector3.forward };
        for (int i = 0; i < 6; i++)
        {
            // Sphere indexes its six closed sides by these ids.
            Assert.Equal((i, axes[i], true), ((int)Global.AxisToId(axes[i]), Global.IdToAxis((AxisID)i), Global.IsAxisAligned(axes[i])));
        }
        Vector3 diagonal = new Vector3(1, 1, 0).normalized;
        Assert.Equal(AxisID.x, Global.AxisToId(new Vector3(1, 1e-6f, 0)));
        Assert.Equal((AxisID.unknown, AxisID.unknown), (Global.AxisToId(diagonal), Global.AxisToId(Vector3.zero)));
        Assert.Equal(Vector3.zero, Global.IdToAxis(AxisID.unknown));
        Assert.False(Global.IsAxisAligned(diagonal));
    }

    [Fact]
    public void ModuleStyleCopiesDeepAndClearsToParent()
    {
        ModuleStyle cleared = new ModuleStyle(true), plain = new ModuleStyle(false);
        Assert.Equal((TexKinds.parent, -1, -1), (cleared.texKind, cleared.colors.Min(), cleared.colors.Max()));
        Assert.Equal((TexKinds.on, 100, 0), (plain.texKind, plain.colors.Length, plain.colors.Max()));
        cleared.colors[3] = 9;
        cleared.texKind = TexKinds.lens;
        ModuleStyle copy = new ModuleStyle(cleared);
        cleared.colors[3] = 1;
        plain.CopyFrom(copy);
        Assert.Equal((TexKinds.lens, 9, 9, -1), (copy.texKind, copy.colors[3], plain.colors[3], plain.colors[0]));
        copy.Clear();
        Assert.Equal((TexKinds.parent, -1, 9), (copy.texKind, copy.colors[3], plain.colors[3]));
    }

    [Fact]
    public void PoolReusesAModelWithinAHundredthAndTurnedOnlyForNonEdgeKinds()
    {
        ModelsPool pool = ModelsPool.inst;
        GameObject o1 = new GameObject("o1"), o2 = new GameObject("o2");
        Vector3 p = new Vector3(10, 0, 0);
        Quaternion turned = Quaternion.Euler(0, 0, 90);
        // E1 is shared whatever its rotation; the last request sets rotation and size.
        Model e1 = pool.RequestModel(ModelKind.E1, 0, p, Quaternion.identity, o1);
        Assert.Same(e1, pool.RequestModel(ModelKind.E1, 2, p + Vector3.right * 0.005f, turned, o2));
        Assert.Equal((2, 90f), (e1.size, Mathf.Round(e1.transform.eulerAngles.z)));
        Assert.NotSame(e1, pool.RequestModel(ModelKind.E1, 0, p + Vector3.right * 0.02f, Quaternion.identity, o1));
        Assert.Same(e1, pool.FindModel(ModelKind.E1, p + Vector3.up * 0.005f));
        // E3 turned more than a degree is another model.
        Model e3 = pool.RequestModel(ModelKind.E3, 0, p, Quaternion.identity, o1);
        Assert.NotSame(e3, pool.RequestModel(ModelKind.E3, 0, p, turned, o2));
        Assert.Same(e3, pool.RequestModel(ModelKind.E3, 0, p, Quaternion.Euler(0, 0, 0.5f), o2));
        // Back to the pool when its last owner leaves.
        e1.RemoveOwner(o1);
        Assert.Contains(e1, pool.GetModels(ModelKind.E1));
        e1.RemoveOwner(o2);
        Assert.DoesNotContain(e1, pool.GetModels(ModelKind.E1));

        // A mesh without low references still maps its materials, and the pool starts.
        pool.gameObject.SetActive(false);
        GameObject copy = Object.Instantiate(pool.gameObject);
        ModelsPool second = copy.GetComponent<ModelsPool>();
        MeshDesc fkse = second.meshes[(int)ModelKind.M1FKSE_in];
        fkse.matMappingRefLow = new MeshRenderer[0];
        copy.SetActive(true);
        Assert.Equal((1, 3), (fkse.matMapping[0, 1], fkse.matMapping[3, 3]));
        Assert.NotNull(second.models);
        Assert.NotNull(second.textilePool);
    }

    [Fact]
    public void GhostsFillFreeSlotsAndOfferAFlatAndADeckQuadThenLinkByEdgeAndCorner()
    {
        NewTriangle();
        Quad top = Global.inst.quads[0];
        ClickModule(Global.inst.modules[0]);
        Assert.Equal(new[] { 0, 1, 3 }, Enumerable.Range(0, 4).Where(i => top.modules[i] != null && top.modules[i].IsGhost));
        // Beyond the module's edge: a flat quad of kind 1 (from 3), a deck of kind 3 folded 45°.
        Assert.Equal(0f, Vector3.Distance(new Vector3(0, -1, 0), Global.inst.quads.Single(q => q.kind == 1).transform.position), 3);
        Assert.Equal(45f, Quaternion.Angle(top.transform.rotation, Global.inst.quads.Single(q => q != top && q.kind == 3).transform.rotation), 2);
        ClickAt(Nothing);
        Build(0, -0.5f, 0, -1.5f);
        Build(0.5f, -1, 1.5f, -1);
        Quad flat = At(0, -1.5f).Parent, right = At(1.5f, -1).Parent;
        Assert.Equal((top, right), (flat.links[0], flat.links[1]));
        // Diagonal to the triangle's quad: a corner link, both ways.
        Assert.True(!top.links.Contains(right) && top.linksCorner.Contains(right) && right.linksCorner.Contains(top));
    }

    [Fact]
    public void ConnectorsResolveAndSwitchByCanSwitchCodes()
    {
        NewTriangle();
        Build(0, -0.5f, 0, -1.5f);
        Assert.True(ModelsPool.inst.ResolveConnectors());
        Connector shared = ConAt(0.5f, -0.5f), corner = ConAt(0.5f, -1.5f);
        Connector centre = ModelsPool.inst.GetModels(ModelKind.Connector).Cast<Connector>().First(c => c.isCenter);
        // -1 never (centre, or no module shared with the first), 3 the 1/3 line, 0 both lines
        // (waits for a second), 1 shares a module with the first.
        Assert.Equal((-1, 3, 0), (centre.CanSwitch(null), shared.CanSwitch(null), corner.CanSwitch(null)));
        Assert.Equal((1, -1), (shared.CanSwitch(corner), ConAt(-0.5f, -0.5f).CanSwitch(corner)));
        // One switchable line switches at the first click.
        ClickAt(ScreenPos(shared.transform.position));
        Assert.Equal((2, ModelKind.R), (At(0.5f, -1).Kind, shared.conKind));
        // Quads on both sides of the plane of axes 0 and 1 are refused.
        Vector3 normal = Vector3.Cross(shared.axes[0].axis, shared.axes[1].axis);
        Quad[] sides = shared.owners.Select(o => o.GetComponent<Module>().Parent).Distinct().ToArray();
        sides[0].transform.position += normal * 0.1f;
        sides[1].transform.position -= normal * 0.1f;
        Assert.False(shared.ResolveConnector());
    }

    [Fact]
    public void NewStepAfterUndoDropsTheRedoBranchAndLeavesTheUndoneStep()
    {
        NewTriangle();
        Build(0, -0.5f, 0, -1.5f);
        Click("sizes1");
        Click("bUndo");
        Click("bUndo");
        Click("bRedo");
        // A switch on the design that came back from the list: a new step that replaces the size.
        ClickAt(ScreenPos(ConAt(0.5f, -0.5f).transform.position));
        Assert.Equal((2, 3, 0, false), (Save.inst.curUndoInd, Save.inst.undo.Count, Save.inst.undo[2].size, Save.inst.bRedo.isInteractable));
        Click("bUndo");
        Assert.Equal(1, At(0.5f, -1).Kind);
        Assert.All(Save.inst.undo[1].quadData, q => Assert.DoesNotContain(true, q.isTurn));
    }

    [Fact]
    public void SizeTheLinksCannotTakeIsRefusedAndLeavesTheDesign()
    {
        Click("bNewSphere");
        Run(2f);
        // Without the edge quad between top and front, the ring round the sides only closes
        // while the top keeps its width.
        Quad edge = Global.inst.quads.First(q => Vector3.Distance(q.transform.position, new Vector3(0, 0.85f, -0.85f)) < 0.01f);
        foreach (Module m in edge.modules)
        {
            ClickModule(m);
        }
        Click("RemoveModules");
        string Design() => string.Join(";", Global.inst.modules.Select(m => $"{m.transform.position}{m.Kind}{m.GetSizeX()}").OrderBy(s => s));
        (string, int) before = (Design(), Save.inst.undo.Count);
        ClickModule(Global.inst.modules.First(m => Vector3.Distance(m.transform.position, new Vector3(0, 1.2071f, -0.5f)) < 0.01f));
        Click("sizes3");
        Assert.Equal("Can't change axis size!", TextOf("message"));
        Assert.Equal(before, (Design(), Save.inst.undo.Count));
        Assert.False(Global.inst.isMultiSize);
    }
}

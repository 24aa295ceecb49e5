/*
 * Ties a placed B1 statel to two connectors around its owner and forces caps on both. The
 * connectors are found at offsets in the owner's local space, scaled by size; isPlace2 swaps the
 * local x axis for the local y axis. The collider is also enlarged.
 */
using UnityEngine;

public class StatelB1 : Statel
{
    public bool isPlace2;

    void Awake()
    {
        modelKind = ModelKind.SEB1;
    }

    public override void ResolveModel()
    {
        base.ResolveModel();

        // Ghosts return here, so caps are forced only for placed statels.
        if (IsGhost)
            return;

        // With a scale of 1, pos1 is one unit along the owner's local x axis, or along local y
        // with isPlace2. pos2 is a diagonal toward the negative x and z axes, or the negative y
        // and z axes with isPlace2.
        Vector3 pos1 = new Vector3(1, 0, 0) * Global.inst.GetScale(size);
        if (isPlace2)
            pos1 = new Vector3(0, 1, 0) * Global.inst.GetScale(size);
        pos1 = owners[0].transform.TransformPoint(pos1);
        // The cast assumes a Connector exists at that point; a null result throws on the next
        // line.
        var conn1 = (Connector)ModelsPool.inst.FindModel(ModelKind.Connector, pos1);
        conn1.ForceCap = true;

        Vector3 pos2 = new Vector3(-0.7071075f, 0, -0.7071075f) * Global.inst.GetScale(size);
        if (isPlace2)
            pos2 = new Vector3(0, -0.7071075f, -0.7071075f) * Global.inst.GetScale(size);
        pos2 = owners[0].transform.TransformPoint(pos2);
        var conn2 = (Connector)ModelsPool.inst.FindModel(ModelKind.Connector, pos2);
        conn2.ForceCap = true;
    }

    public override void AddCollider()
    {
        base.AddCollider();

        var col = model.renderers[0].GetComponent<BoxCollider>();
        // Only y and z grow, so a 1×1×1 box becomes 1×4×4.
        col.size = new Vector3(col.size.x, col.size.y * 4f, col.size.z * 4f);
    }
}

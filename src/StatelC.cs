/*
 * Rebuilds the line pieces between C statels. ResolveStatelLines first releases all SEB2A, SEB2B
 * and SEB3 models from the pool's ownership. It then probes each placed statel in four directions
 * with Seek and requests new pieces, forcing caps on the connectors it meets. Seek sorts a
 * direction by looking for an E3 at the statel, a back-facing E3 √2·scale away, and a placed
 * statel at that far point. The collider is enlarged to double depth.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatelC : Statel
{
    void Awake()
    {
        modelKind = ModelKind.SEC;
    }

    public static void ResolveStatelLines()
    {
        var seb2as = ModelsPool.inst.GetModels(ModelKind.SEB2A);
        // Iterating from the end stays correct even if releasing a model drops it from this list.
        for (var i = seb2as.Count-1; i >= 0 ; i--)
        {
            seb2as[i].RemoveOwner(ModelsPool.inst.gameObject);
        }
        var seb2bs = ModelsPool.inst.GetModels(ModelKind.SEB2B);
        for (var i = seb2bs.Count - 1; i >= 0; i--)
        {
            seb2bs[i].RemoveOwner(ModelsPool.inst.gameObject);
        }

        var seb3s = ModelsPool.inst.GetModels(ModelKind.SEB3);
        for (var i = seb3s.Count - 1; i >= 0; i--)
        {
            seb3s[i].RemoveOwner(ModelsPool.inst.gameObject);
        }

        var seCs = ModelsPool.inst.GetModels(ModelKind.StatelC);
        for (int statelIndex = 0; statelIndex < seCs.Count; statelIndex++)
        {
            StatelC statel = (StatelC)seCs[statelIndex];
            if (statel.IsGhost)
                continue;

            // Size comes from the owning connector, not from the statel's own size field.
            var size = statel.owners[0].GetComponent<Connector>().size;

            SeekResult[] seekResults = new SeekResult[4];
            for (int i = 0; i < 4; i++)
            {
                // Direction i is the statel's down vector turned i·90° about its right axis, so
                // i=0 points down and i=2 points up, all in the plane normal to right.
                var dir = Quaternion.AngleAxis(i * 90, statel.transform.right) * -statel.transform.up;
                seekResults[i] = Seek(statel.transform.position, dir, statel.transform.right, size);
            }

            for (int i = 0; i < 4; i++)
            {
                if (seekResults[i] == SeekResult.None)
                    continue;

                // The opposite index wraps, for example i=3 gives 5−4=1. A piece is made only when
                // both opposite directions found something, so a lone side produces nothing.
                var opposite = i + 2;
                if (opposite > 3)
                    opposite -= 4;

                if (seekResults[opposite] == SeekResult.None)
                    continue;

                var dir = Quaternion.AngleAxis(i * 90, statel.transform.right) * -statel.transform.up;
				// Near means the far point has no back E3. The connector is half of √2·scale away,
				// about 0.707 units for scale 1. An SEB3 piece is turned 180° about up, then i·90°
				// about right.
				if (seekResults[i] == SeekResult.Near)
				{
					var connPos = statel.transform.position + dir * Mathf.Sqrt(2) * 0.5f * Global.inst.GetScale(size);
					Model connector = ModelsPool.inst.FindModel(ModelKind.Connector, connPos);

                    var rot = Quaternion.AngleAxis(180, statel.transform.up) * statel.transform.rotation;
					rot = Quaternion.AngleAxis(i * 90, statel.transform.right) * rot;
					ModelsPool.inst.RequestModel(ModelKind.SEB3, size, statel.transform.position, rot, ModelsPool.inst.gameObject);

					var conn = (Connector)connector;
					conn.ForceCap = true;
				}
				else if (seekResults[i] == SeekResult.Far || seekResults[i] == SeekResult.FarStatel)
				{
					// Far uses the same point that Seek checked for the back E3, and the SEB2B
					// piece faces dir with right as its up.
					var statelPos = statel.transform.position + dir * Mathf.Sqrt(2) * Global.inst.GetScale(size);
					Model connector = ModelsPool.inst.FindModel(ModelKind.Connector, statelPos);

                    var rot = Quaternion.LookRotation(dir, statel.transform.right);
					ModelsPool.inst.RequestModel(ModelKind.SEB2B, size, statel.transform.position, rot, ModelsPool.inst.gameObject);

					var conn = (Connector)connector;
					conn.ForceCap = true;

                    if (seekResults[i] == SeekResult.FarStatel)
                    {
                        // An SEB2A toward another statel is requested only while handling
                        // whichever of the two has the lower list index, so each pair yields one.
                        var otherStatel = SeekStatel(statelPos, statel.transform.right);
                        if (seCs.IndexOf(otherStatel) < statelIndex)
                            continue;

                        // The SEB2A is requested only if probing on past the far statel in the
                        // same direction finds another E3.
                        if(Seek(statelPos, dir, statel.transform.right, size) != SeekResult.None)
                        {
                            ModelsPool.inst.RequestModel(ModelKind.SEB2A, size, statel.transform.position, rot, ModelsPool.inst.gameObject);
                        }
                    }
				}
			}
        }
    }

    public enum SeekResult
    {
        None,
        Near,
        Far,
        FarStatel
    }

    /// <summary>
    /// An E3 must lie within 0.01 of pos with its right vector within about 25.8° of dir (dot at
    /// least 0.9). The back E3 must face −dir at √2·scale away. Near has no back E3, Far has one
    /// but no placed statel there, and FarStatel has both.
    /// </summary>
    static SeekResult Seek(Vector3 pos, Vector3 dir, Vector3 right, int size)
    {
        Model e3 = SeekE3(pos, dir);

        if (e3 == null)
            return SeekResult.None;

        var statelPos = pos + dir * Mathf.Sqrt(2) * Global.inst.GetScale(size);
        var backE3 = SeekE3(statelPos, -dir);

        if (backE3 == null)
            return SeekResult.Near;

        var statel = SeekStatel(statelPos, right);
        if (statel == null)
            return SeekResult.Far;

        return SeekResult.FarStatel;
    }

    static Model SeekE3(Vector3 pos, Vector3 dir)
    {
        // The first match in pool order is returned.
        List<Model> allE3 = ModelsPool.inst.GetModels(ModelKind.E3);

        foreach (var m in allE3)
        {
            if (Vector3.Distance(m.transform.position, pos) > 0.01f)
                continue;

            if (Vector3.Dot(m.transform.right, dir) < 0.9f)
                continue;
            return m;
        }
        return null;
    }

    static Model SeekStatel(Vector3 pos, Vector3 right)
    {
        List<Model> allStatCs = ModelsPool.inst.GetModels(ModelKind.StatelC);

        foreach (var m in allStatCs)
        {
            // Ghosts are skipped, so only placed statels count as line ends.
            if (((StatelC)m).IsGhost)
                continue;

            if (Vector3.Distance(m.transform.position, pos) > 0.01f)
                continue;

            if (Vector3.Dot(m.transform.right, right) < 0.9f)
                continue;
            return m;
        }
        return null;
    }

    public override void AddCollider()
    {
        base.AddCollider();

        var col = model.renderers[0].GetComponent<BoxCollider>();
        // Only y and z double, so a 1×1×1 box becomes 1×2×2.
        col.size = new Vector3(col.size.x, col.size.y * 2f, col.size.z * 2f);
    }
}

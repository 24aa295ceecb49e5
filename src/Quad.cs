/*
 * Keeps a four-sided panel with one module slot per edge (in local space slot 0 is at the top, 1
 * at the right, 2 at the bottom and 3 at the left) and the links that tie it to neighbouring
 * panels and to central-kind modules. Init registers the panel in Global.inst.quads, FindLinks
 * matches slot and corner positions against the other panels and central modules, and AlignLinks
 * follows those links to move neighbours until shared points meet. UpdateMultisize spreads edge
 * sizes through edge links, with -1 standing for Global.inst.Size. During building, CreateGhosts
 * fills empty slots with ghost modules and may spawn ghost panels or a ghost central module beside
 * a selected slot, keeping each ghost module only if ModelsPool.inst.ResolveConnectors succeeds.
 * MarkBuildChain then flags which ghosts to keep, Unghost makes them permanent, and
 * ClearBuildChain and DestroyGhosts undo the trial.
 */
using System.Collections.Generic;
using UnityEngine;

public class Quad : MonoBehaviour
{
    /// <summary>
    /// Chooses the sign of the forward offset applied to the probe and centre-connector points of
    /// trs and arch modules in FindCollision and FindInvalidCenterCon.
    /// </summary>
    public bool isFlipped;
    /// <summary>
    /// Set by UpdateMultisize to whether the effective sizes (with -1 resolved to the global size)
    /// differ.
    /// </summary>
    public bool isMultiSize;
    public bool isAlone = true;

    /// <summary>
    /// Indexed by slot; a null entry is an empty slot, and the panel destroys itself once all four
    /// are null through DestroyModule or DestroyGhosts.
    /// </summary>
    public Module[] modules;
    /// <summary>
    /// links[i] is the panel whose slot position coincides with slot i; FindLinks also sets the
    /// matching entry on that panel, and code that looks up the back index relies on it.
    /// </summary>
    public Quad[] links;
    /// <summary>
    /// Central-kind module whose edge point coincides with slot i; the module records this panel in
    /// its own linksM5 at the matching point index.
    /// </summary>
    public Module[] linksM5;
    /// <summary>
    /// Per-slot turn flag, read by GetModuleKind when a module is created and pushed to an existing
    /// module by SetTurn.
    /// </summary>
    public bool[] isTurn;
    /// <summary>
    /// Corner i lies between slot i and the next slot clockwise (corner 0 joins slots 0 and 1,
    /// corner 3 joins slots 3 and 0), so linksCorner[i] is the panel sharing that corner point.
    /// </summary>
    public Quad[] linksCorner;
    public Module[] linksCornerM5;
    /// <summary>
    /// Base module kind; GetModuleKind replaces it for turned slots, and the side ghost made in
    /// CreateGhosts swaps kind 1 for 3 and anything else for 1.
    /// </summary>
    public int kind;

    /// <summary>
    /// sizeX is the length of the top and bottom edges and sizeY of the left and right edges; -1
    /// means Global.inst.Size, as GetSizeX and GetSizeY resolve it.
    /// </summary>
    public int sizeX = -1;
    public int sizeY = -1;
    /// <summary>
    /// Slot of this panel that sits on Select.inst.buildRoot, found by CreateGhosts and consumed by
    /// MarkBuildChain; -1 when none matched.
    /// </summary>
    int rootInd = -1;

    /// <summary>
    /// Callers set sizeX and sizeY before Init, as CreateGhosts does for ghost panels, because slot
    /// positions and collision probes read them. The arrays are allocated first since CreateGhosts
    /// and FindLinks index them straight away.
    /// </summary>
    public void Init(Vector3 pos, Quaternion rot, int _kind, bool isGhost, bool createModules)
    {
        modules = new Module[4];
        links = new Quad[4];
        linksM5 = new Module[5];
        isTurn = new bool[4];
        linksCorner = new Quad[4];
        linksCornerM5 = new Module[4];

        kind = _kind;

        this.transform.position = pos;
        this.transform.rotation = rot;

        // Runs after the transform is placed, because every probe point comes from transform, and
        // before the panel joins Global.inst.quads.
        if (isGhost)
            CreateGhosts(-1);

        if (createModules)
        {
            for (int i = 0; i < 4; i++)
                CreateModule(i);

            // Linking needs the modules present, since FindLinks skips panels whose modules are
            // all ghosts and only non-ghost panels become targets.
            FindLinks();
        }

        Global.inst.quads.Add(this);
    }

    /// <summary>
    /// Each neighbour drops its reference back to this panel, so no other panel or central module
    /// keeps pointing at the destroyed object; this panel's own arrays are left as they are.
    /// </summary>
    public void Destroy()
    {
        for (int i = 0; i < 4; i++)
        {
            if (links[i] != null)
                links[i].Unlink(this);

            if (linksM5[i] != null)
                linksM5[i].Unlink(this);

            if (linksCorner[i] != null)
                linksCorner[i].Unlink(this);

            if (linksCornerM5[i] != null)
                linksCornerM5[i].Unlink(this);

            if (modules[i] != null)
                modules[i].Destroy();
        }

        Global.inst.quads.Remove(this);

        Destroy(gameObject);
    }

    /// <summary>
    /// An occupied slot is left untouched, so calling this for all four slots only fills the gaps.
    /// </summary>
    public void CreateModule(int ind, bool isGhost = false)
    {
        if (modules[ind] != null)
            return;

        var go = Instantiate(Global.inst.modulePrefab);
        var module = go.GetComponent<Module>();

        int modKind = GetModuleKind(ind);
        bool isFlipTex = GetModuleFlipped(ind);

        // Each module receives the length of its own edge first: with sizeX 2 and sizeY 3, slots 0
        // and 2 get (2, 3) while slots 1 and 3 get (3, 2). UpdateMultisize repeats the same swap.
        if (ind == 0 || ind == 2)
            module.Init(this, ind, modKind, sizeX, sizeY, isFlipTex, isGhost);
        else
            module.Init(this, ind, modKind, sizeY, sizeX, isFlipTex, isGhost);

        module.IsTurn = isTurn[ind];

        modules[ind] = module;
    }

    /// <summary>
    /// Expects a module in the slot. With killIfEmpty true, removing the last module destroys the
    /// whole panel, so callers still looping over this panel pass false.
    /// </summary>
    public void DestroyModule(int ind, bool killIfEmpty = true)
    {
        modules[ind].Destroy();
        modules[ind] = null;

        if (killIfEmpty && IsEmpty())
            Destroy();
    }

    public bool IsEmpty()
    {
        for (int i = 0; i < 4; i++)
            if (modules[i] != null)
                return false;
        return true;
    }

    /// <summary>
    /// True when no present module is solid, which includes a panel with no modules; FindLinks
    /// relies on this to ignore ghost and empty panels.
    /// </summary>
    public bool IsGhost()
    {
        for (int i = 0; i < 4; i++)
            if (modules[i] != null && !modules[i].IsGhost)
                return false;
        return true;
    }

    /// <summary>
    /// Storing the flag also affects modules created later, since CreateModule reads isTurn through
    /// GetModuleKind.
    /// </summary>
    public void SetTurn(int ind, bool value)
    {
        isTurn[ind] = value;
        if (modules[ind] != null)
            modules[ind].IsTurn = value;
    }

    public int GetSizeX()
    {
        if (sizeX == -1)
            return Global.inst.Size;
        return sizeX;
    }

    public int GetSizeY()
    {
        if (sizeY == -1)
            return Global.inst.Size;
        return sizeY;
    }

    /// <summary>
    /// Setting the same value returns early, which also ends the mutual recursion between linked
    /// panels in UpdateMultisize.
    /// </summary>
    public void SetSizeX(int value)
    {
        if (sizeX == value)
            return;
        sizeX = value;
        UpdateMultisize();
    }

    public void SetSizeY(int value)
    {
        if (sizeY == value)
            return;
        sizeY = value;
        UpdateMultisize();
    }

    /// <summary>
    /// The style source is the first selected module if any, otherwise the first present module in
    /// slot order; the texture style is shared only when all four slots are filled, and any gap
    /// switches textures off for every present module.
    /// </summary>
    public void UnifyTexStyle()
    {
        ModuleStyle style = null;

        // When a selected module supplies the style, the loop below copies it onto every present
        // module up to the first gap, including the selected one.
        foreach (var mod in modules)
            if (mod != null && mod.IsSelected)
            {
                style = new ModuleStyle(mod.style);
                break;
            }

        bool hasEmptySlot = false;
        // Stops at the first empty slot: with slots 0 and 1 filled and slot 2 empty, slot 1 takes
        // slot 0's style, and then both get texKind off below.
        for (int i = 0; i < 4; i++) 
        {
            if (modules[i] != null)
            {
                if (style == null)
                    style = new ModuleStyle(modules[i].style);
                else
                {
                    modules[i].style.CopyFrom(style);
                    modules[i].UpdateBody();
                    modules[i].UpdateModels();
                }
            }
            else
            {
                hasEmptySlot = true;
                break;
            }
        }

        if (hasEmptySlot)
            for (int i = 0; i < 4; i++)
                if (modules[i] != null)
                {
                    modules[i].style.texKind = TexKinds.off;
                    modules[i].UpdateBody();
                    modules[i].UpdateModels();
                }
    }

    /// <summary>
    /// An edge counts as present on a side when that side's slot holds a module, or when both slots
    /// beside it do; the link is present only if both panels pass this test.
    /// </summary>
    public bool IsLinkPresent(int i)
    {
        if (links[i] == null)
            return false;

        int ind1 = ShiftInd(i, 1);
        int ind2 = ShiftInd(i, -1);
        // For i = 0 the neighbours are slots 1 and 3, so an empty top slot still counts if the
        // right and left slots are filled.
        bool linkedPresent = modules[i] != null || (modules[ind1] != null && modules[ind2] != null);
        if (!linkedPresent)
            return false;

        // reverse check

        int linkedInd = -1;
        // Finds which slot of the neighbour points back here; the last match wins, and no match is
        // logged and treated as absent.
        for (int j = 0; j < 4; j++)
        {
            if (links[i].links[j] == this)
                linkedInd = j;
        }
        if (linkedInd == -1)
        {
            Debug.LogError("Cant find LinkedInd! " + name + " to " + links[i].name);
            return false;
        }

        ind1 = ShiftInd(linkedInd, 1);
        ind2 = ShiftInd(linkedInd, -1);
        bool linkModulePresent = links[i].modules[linkedInd] != null || (links[i].modules[ind1] != null && links[i].modules[ind2] != null);
        if (!linkModulePresent)
            return false;

        return true;
    }

    /// <summary>
    /// Pushes raw sizes to this panel's modules, then to edge-linked panels so that shared edges
    /// have equal length, then to edge-linked central modules. A neighbour recurses only when its
    /// size actually changes, so propagation stops once all linked panels agree.
    /// </summary>
    public void UpdateMultisize()
    {
        isMultiSize = GetSizeX() != GetSizeY();

        foreach (var mod in modules)
        {
            if (mod == null)
                continue;

            // Top and bottom modules take sizeX as their first size and side modules take sizeY,
            // matching CreateModule.
            if (mod.Ind == 0 || mod.Ind == 2)
            {
                mod.sizeX = sizeX;
                mod.sizeY = sizeY;
                mod.UpdateSizes();
            }
            else
            {
                mod.sizeX = sizeY;
                mod.sizeY = sizeX;
                mod.UpdateSizes();
            }
        }

        // The shared edge length is sizeX when it lies on this panel's slot 0 or 2 and sizeY
        // otherwise, and it is written to whichever size field runs along the neighbour's slot.
        for (int i = 0; i < 4; i++)
        {
            if (links[i] == null)
                continue;

            int linksInd = -1;
            for (int j = 0; j < 4; j++)
            {
                if (links[i].links[j] == this)
                    linksInd = j;
            }

            // Example: this panel's slot 0 meets the neighbour's slot 1, so the neighbour's sizeY
            // (its side edge length) is set to this panel's sizeX.
            if (i == 0 || i == 2)
            {
                if (linksInd == 0 || linksInd == 2)
                {
                    if (links[i].sizeX != sizeX)
                    {
                        links[i].sizeX = sizeX;
                        links[i].UpdateMultisize();
                    }
                }
                else
                {
                    if (links[i].sizeY != sizeX)
                    {
                        links[i].sizeY = sizeX;
                        links[i].UpdateMultisize();
                    }
                }
            }
            else
            {
                if (linksInd == 0 || linksInd == 2)
                {
                    if (links[i].sizeX != sizeY)
                    {
                        links[i].sizeX = sizeY;
                        links[i].UpdateMultisize();
                    }
                }
                else
                {
                    if (links[i].sizeY != sizeY)
                    {
                        links[i].sizeY = sizeY;
                        links[i].UpdateMultisize();
                    }
                }
            }
        }

        // Central modules take the length of the edge they touch: sizeX for slots 0 and 2, sizeY
        // for slots 1 and 3.
        for (int i = 0; i < 4; i++)
        {
            if (linksM5[i] == null)
                continue;

            if (i == 0 || i == 2)
                linksM5[i].Size = sizeX;
            else
                linksM5[i].Size = sizeY;
        }
    }

    /// <summary>
    /// Uses Global.inst.layerMaskBody only; on a hit it draws the segment in red and a yellow cross
    /// at the hit point for three seconds.
    /// </summary>
    public bool CheckCollision(Vector3 pos1, Vector3 pos2)
    {
        RaycastHit hit;
        if ( Physics.Linecast(pos1, pos2, out hit, Global.inst.layerMaskBody) )
        {
            Debug.DrawLine(pos1, pos2, Color.red, 3);
            Debug.DrawLine(hit.point - Vector3.forward * 0.5f, hit.point + Vector3.forward * 0.5f, Color.yellow, 3);
            Debug.DrawLine(hit.point - Vector3.up * 0.5f, hit.point + Vector3.up * 0.5f, Color.yellow, 3);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Probes a triangle spanning the slot: both ends of the edge and a point half a scaled size
    /// inward along the module's up. Returns true if any side of it hits a body collider.
    /// </summary>
    public bool FindCollision(int ind)
    {
        Vector3 pos = GetModulePos(ind);
        Vector3 up = GetModuleUp(ind);
        Vector3 right = Vector3.Cross(transform.forward, up);
        Vector3 forward = transform.forward;
        var modKind = GetModuleKind(ind);

        // The edge length is sizeX for slots 0 and 2 and sizeY for 1 and 3; the inward depth uses
        // the same value.
        int moduleHeight = ind == 0 || ind == 2 ? GetSizeX() : GetSizeY();
        int moduleLength = moduleHeight;

        var pos1 = pos + right * 0.5f * Global.inst.GetScale(moduleHeight);
        var pos2 = pos + right * -0.5f * Global.inst.GetScale(moduleHeight);
        var pos3 = pos + up * 0.5f * Global.inst.GetScale(moduleLength);

        // Trs and arch modules have their inner point moved along the panel's forward, with the
        // sign set by isFlipped, so the probe follows the shifted module body.
        if (modKind == (int)ModuleKind.trs || modKind == (int)ModuleKind.arch)
            pos3 += forward * 0.19412f * Global.inst.GetScale(moduleLength) * (isFlipped ? 1 : -1);

        // Each side is cast in both directions, because a Unity linecast does not report a
        // collider that contains its start point.
        if (CheckCollision(pos1, pos2)) return true;
        if (CheckCollision(pos2, pos1)) return true;

        if (CheckCollision(pos1, pos3)) return true;
        if (CheckCollision(pos3, pos1)) return true;

        if (CheckCollision(pos2, pos3)) return true;
        if (CheckCollision(pos3, pos2)) return true;

        return false;
    }

    /// <summary>
    /// Looks for a pooled connector at the end of the slot's edge, half of Global.inst.scale along
    /// the module's right; sign 1 gives the right end and -1 the left end. Returns null if none is
    /// there.
    /// </summary>
    public Connector FindCon(int ind, float sign)
    {
        Vector3 pos = GetModulePos(ind);
        Vector3 right = GetModuleRight(ind);

        var conCenterPos = pos + right * 0.5f * Global.inst.scale * sign;
        var con = ModelsPool.inst.FindModel(ModelKind.Connector, conCenterPos);
        if (con == null)
            return null;

        return (Connector)con;
    }

    /// <summary>
    /// Returns true, and so makes CreateGhosts skip the slot, only when a connector sits at the
    /// slot's inner centre point and neither orientation pair checked below lines up. No connector
    /// there means valid.
    /// </summary>
    public bool FindInvalidCenterCon(int ind)
    {
        Vector3 pos = GetModulePos(ind);
        Vector3 up = GetModuleUp(ind);
        Vector3 right = Vector3.Cross(transform.forward, up);
        Vector3 forward = transform.forward;
        var modKind = GetModuleKind(ind);

        // Uses the same inward point as FindCollision, including the trs and arch forward shift,
        // but scaled by Global.inst.scale rather than the slot's size.
        var conCenterPos = pos + up * 0.5f * Global.inst.scale;

        if (modKind == (int)ModuleKind.trs || modKind == (int)ModuleKind.arch)
            conCenterPos += forward * 0.19412f * Global.inst.scale * (isFlipped ? 1 : -1);

        var conCenter = ModelsPool.inst.FindModel(ModelKind.Connector, conCenterPos);
        if (conCenter == null)
            return false;

        // The connector is accepted if its right lies on the module's right line or its up on the
        // panel's right, or if its right lies on the module's up or its up on the panel's up.
        if (Connector.SameLine(conCenter.transform.right, right) || Connector.SameLine(conCenter.transform.up, transform.right))
            return false;
        if (Connector.SameLine(conCenter.transform.right, up) || Connector.SameLine(conCenter.transform.up, transform.up))
            return false;

        return true;
    }

    /// <summary>
    /// An empty position is allowed and leaves con1 null. A connector owned by any central module
    /// is rejected. Otherwise con1 is set and the position is allowed only if some axis has S equal
    /// to 0, 1 or 2.
    /// </summary>
    public bool CheckSAllowedConnector(Vector3 pos, out Connector con1)
    {
        Model conM = ModelsPool.inst.FindModel(ModelKind.Connector, pos);

        con1 = null;

        if (conM == null)
            return true;

        foreach (var mod in conM.owners)
        {
            Module module = mod.GetComponent<Module>();

            if (module.Kind == (int)ModuleKind.central)
                return false;
        }

        var con = (Connector)conM;

        con1 = con;

        for (int i = 0; i < 4; i++)
        {
            if (con.axes[i] != null)
            {
                if (con.axes[i].S == 0 || con.axes[i].S == 1 || con.axes[i].S == 2)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The three points come from a helper transform placed at pos and rot with unit scale, so
    /// TransformPoint maps the fixed local offsets into world space. The checks stop at the first
    /// disallowed point, and any out connector can be null when nothing occupies its point.
    /// </summary>
    public bool CheckM5Possibility(Vector3 pos, Quaternion rot, out Connector con1, out Connector con2, out Connector con3)
    {
        // Global.inst.TransHelper is shared, so its pose is overwritten on every call.
        Global.inst.TransHelper.position = pos;
        Global.inst.TransHelper.rotation = rot;
        Global.inst.TransHelper.localScale = Vector3.one;

        con1 = null;
        con2 = null;
        con3 = null;

        var posCon1 = Global.inst.TransHelper.TransformPoint(new Vector3(0, 0.7071068f, 0.5f) * Global.inst.scale);
        if (!CheckSAllowedConnector(posCon1, out con1))
            return false;

        var posCon2 = Global.inst.TransHelper.TransformPoint(new Vector3(0.5f, 0, 0) * Global.inst.scale);
        if (!CheckSAllowedConnector(posCon2, out con2))
            return false;

        var posCon3 = Global.inst.TransHelper.TransformPoint(new Vector3(-0.5f, 0, 0) * Global.inst.scale);
        if (!CheckSAllowedConnector(posCon3, out con3))
            return false;

        return true;
    }

    /// <summary>
    /// First fills every empty slot that passes the collision and centre-connector tests with a
    /// ghost module and records rootInd. When selectedInd is a slot, it then offers ghosts across
    /// that slot's edge: a neighbour's own ghosts, or new side, deck and central ghosts chosen by
    /// the connector axis flags.
    /// </summary>
    public void CreateGhosts(int selectedInd)
    {
        rootInd = -1;

        for (int i = 0; i < 4; i++)
        {
            if (modules[i] == null)
            {
                // Slots blocked by bodies or by a misaligned centre connector get no ghost and
                // cannot become the root slot through creation, though the root check below still
                // runs for them.
                if (FindCollision(i))
                    continue;

                if (FindInvalidCenterCon(i))
                {
                    Debug.Log("Invalid center con!");
                    continue;
                }

                // The ghost is attached as owner of the connectors at both ends of its edge before
                // resolving, so the resolve step sees it.
                CreateModule(i, true);

                var con1 = FindCon(i, 1);
                var con2 = FindCon(i, -1);

                if (con1 != null)
                {
                    modules[i].conRight = con1;
                    con1.AddOwner(modules[i].gameObject);
                }
                if (con2 != null)
                {
                    modules[i].conLeft = con2;
                    con2.AddOwner(modules[i].gameObject);
                }

                // create temporary connectors!
                if (!ModelsPool.inst.ResolveConnectors())
                {
                    // remove last module
                    DestroyModule(i, false);
                    // Passing false to DestroyModule above keeps this panel alive while its slot
                    // loop is still running. The same ApplyCurrentTurnData then ResolveConnectors
                    // pair follows both outcomes, a pattern that recurs for the central ghost
                    // below and in MarkBuildChain.
                    Save.inst.ApplyCurrentTurnData();
                    ModelsPool.inst.ResolveConnectors();
                    continue;
                }
                modules[i].ReleaseModels();
                Save.inst.ApplyCurrentTurnData();
                ModelsPool.inst.ResolveConnectors();
            }

            // Checked for every slot, filled or not, so the last slot within 0.01 of the build
            // root, or of either of two fixed points on a central-kind root, wins.
            if (Vector3.Distance(GetModulePos(i), Select.inst.buildRoot.transform.position) < 0.01f)
                rootInd = i;
            if (Select.inst.buildRoot.Kind == (int)ModuleKind.central)
            {
                var pos = Select.inst.buildRoot.transform.TransformPoint(new Vector3(0.25f, 0.3535532f, 0.25f) * Global.inst.scale);
                if (Vector3.Distance(GetModulePos(i), pos) < 0.01f)
                    rootInd = i;
                var pos2 = Select.inst.buildRoot.transform.TransformPoint(new Vector3(-0.25f, 0.3535532f, 0.25f) * Global.inst.scale);
                if (Vector3.Distance(GetModulePos(i), pos2) < 0.01f)
                    rootInd = i;
            }
        }

        if (selectedInd == -1)
            return;

        // The selected slot must hold a module with both conRight and conLeft set, because they
        // are cast and their axes are read without null checks.
        var target = modules[selectedInd];

        var targetSideQuad = links[target.Ind];

        var conRight = (Connector)target.conRight;
        var conLeft = (Connector)target.conLeft;

        ConAxis conAxisRight = null;
        ConAxis conAxisRightOpposite = null;
        ConAxis conAxisLeft = null;
        ConAxis conAxisLeftOpposite = null;

        // For each connector, the axis along the module's edge direction (-right at the right end,
        // right at the left end) is picked, together with the axis two places further round the
        // same connector.
        for (int i = 0; i < 4; i++)
        {
            // The axis opposite i; for example 3 maps to 1.
            int oppositeInd = i + 2;
            if (oppositeInd > 3)
                oppositeInd -= 4;

            if (conRight.axes[i] != null)
            {
                if (Connector.Aligned(conRight.axes[i].axis, -target.transform.right))
                {
                    conAxisRight = conRight.axes[i];
                    conAxisRightOpposite = conRight.axes[oppositeInd];
                }
            }

            if (conLeft.axes[i] != null)
            {
                if (Connector.Aligned(conLeft.axes[i].axis, target.transform.right))
                {
                    conAxisLeft = conLeft.axes[i];
                    conAxisLeftOpposite = conLeft.axes[oppositeInd];
                }
            }
        }

        // The flag tests read conAxisRight and conAxisLeft directly, so both connectors need an
        // axis that Connector.Aligned matches with the edge direction.
        bool allowCalvin = true;
        bool allowDeck = true;
        bool allow45 = false;

        // An S of 1 on exactly one side permits only the 45-degree kind-5 option and rules out
        // the flat and deck options.
        if ((conAxisRight.S == 1 && conAxisLeft.S != 1) || (conAxisLeft.S == 1 && conAxisRight.S != 1))
        {
            allow45 = true;
            allowCalvin = false;
            allowDeck = false;
        }
        // An R of 1 on any of the four axes rules out the side ghost, and a T of 1 below rules out
        // the deck ghost.
        if (conAxisRight.R == 1 || (conAxisRightOpposite != null && conAxisRightOpposite.R == 1) || conAxisLeft.R == 1 || (conAxisLeftOpposite != null && conAxisLeftOpposite.R == 1))
            allowCalvin = false;

        if (conAxisRight.T == 1 || (conAxisRightOpposite != null && conAxisRightOpposite.T == 1) || conAxisLeft.T == 1 || (conAxisLeftOpposite != null && conAxisLeftOpposite.T == 1))
            allowDeck = false;

        // create center
        if (targetSideQuad == null)
        {
            // Both sizes start from the selected module's size; a corner neighbour can override
            // sizeY, which becomes the depth of the new panel.
            int sizeX = target.Size;
            int sizeY = target.Size;

            int size = FindCornersSize(selectedInd);
            // -3 means the two corner neighbours disagree, and all options are dropped; -2 means
            // no corner neighbour, and the module size is kept.
            if (size == -3)
                return;
            if (size != -2)
                sizeY = size;



            if (allowCalvin)
            {
                var ghostC = Instantiate(Global.inst.quadPrefab).GetComponent<Quad>();

                // The side ghost's centre lies half its own depth from the selected module along
                // the module's -up, so its edge lands on the shared edge.
                Vector3 ghostPos = target.transform.position - target.transform.up * 0.5f * Global.inst.GetScale(sizeY);

                // Slots 1 and 3 turn the ghost half a turn about this panel's up.
                Quaternion ghostRot = transform.rotation;
                if (selectedInd == 1 || selectedInd == 3)
                    ghostRot = Quaternion.AngleAxis(180, transform.up) * ghostRot;

                ghostC.sizeX = sizeX;
                ghostC.sizeY = sizeY;
                // createModules false with isGhost true makes Init run CreateGhosts(-1) on the new
                // panel, which fills its slots with ghost modules under the same tests.
                ghostC.Init(ghostPos, ghostRot, kind == 1 ? 3 : 1, true, false);
            }

            if (allowDeck)
            {
                var ghostD = Instantiate(Global.inst.quadPrefab).GetComponent<Quad>();

                // The deck ghost starts in the plane of this panel, half the module size beyond
                // the edge, and is then swung 45 degrees about the module's right through the
                // module's position.
                Vector3 ghostPos = target.transform.position - target.transform.up * 0.5f * Global.inst.GetScale(target.Size);

                // The swing direction is reversed for kind 3 panels and for slots 1 and 3.
                float turnDeg = 45;
                if (kind == 3 || selectedInd == 1 || selectedInd == 3)
                    turnDeg = -turnDeg;


                Quaternion ghostRotInside = Quaternion.AngleAxis(turnDeg, target.transform.right);
                ghostPos = Global.RotateAround(ghostPos, target.transform.position, ghostRotInside);
                Quaternion ghostRot = transform.rotation;
                ghostRot = ghostRotInside * ghostRot;

                ghostD.sizeX = target.Size;
                ghostD.sizeY = target.Size;
                ghostD.Init(ghostPos, ghostRot, kind, true, false);
            }

            if (allow45)
            {
                // A central module already owning either end connector blocks a second central
                // ghost here.
                bool m5Invalid = false;
                // check big
                foreach (var mod in conLeft.owners)
                {
                    Module module = mod.GetComponent<Module>();
                    if (module.Kind == (int)ModuleKind.central)
                    {
                        m5Invalid = true;
                        break;
                    }
                }
                foreach (var mod in conRight.owners)
                {
                    Module module = mod.GetComponent<Module>();
                    if (module.Kind == (int)ModuleKind.central)
                    {
                        m5Invalid = true;
                        break;
                    }
                }

                if (!m5Invalid)
                {
                    // check M5
                    Vector3 pos = target.transform.position;
                    // The candidate sits on the selected module turned half a turn about its
                    // forward axis, and CheckM5Possibility tests its three connector points in
                    // that pose.
                    Quaternion rot = Quaternion.AngleAxis(180, target.transform.forward) * target.transform.rotation;
                    if (CheckM5Possibility(pos, rot, out Connector con1, out Connector con2, out Connector con3))
                    {
                        var m5Go = Instantiate(Global.inst.modulePrefab);
                        var module = m5Go.GetComponent<Module>();

                        module.transform.position = pos;
                        module.transform.rotation = rot;

                        // Created with no owning panel and slot index -1, with the module size for
                        // both dimensions, as a ghost.
                        module.Init(null, -1, (int)ModuleKind.central, target.Size, target.Size, false, true);

                        if (con1 != null)
                        {
                            con1.AddOwner(module.gameObject);
                            module.conCenter = con1;
                        }
                        if (con2 != null)
                        {
                            con2.AddOwner(module.gameObject);
                            module.conRight = con2;
                        }
                        if (con3 != null)
                        {
                            con3.AddOwner(module.gameObject);
                            module.conLeft = con3;
                        }

                        // create temporary connectors!
                        if (!ModelsPool.inst.ResolveConnectors())
                        {
                            // A failed resolve removes the central ghost outright; otherwise its
                            // models are released and it stays as a ghost.
                            module.Destroy();
                            Save.inst.ApplyCurrentTurnData();
                            ModelsPool.inst.ResolveConnectors();
                        }
                        else
                        {
                            module.ReleaseModels();
                            Save.inst.ApplyCurrentTurnData();
                            ModelsPool.inst.ResolveConnectors();
                        }
                    }
                }
            }
        }
        else
        {
            // With a panel already across the edge, only that panel's empty slots are offered as
            // ghosts, and no new panel is made.
            targetSideQuad.CreateGhosts(-1);
        }
    }

    /// <summary>
    /// Reads the size from the panel on each corner at the ends of slot ind (corners ind and ind-1,
    /// wrapped). Returns -2 if neither corner is linked and -3 if both are linked with different
    /// sizes; otherwise it returns corner ind's value before corner ind-1's, which may be -1 for a
    /// default-sized panel.
    /// </summary>
    public int FindCornersSize(int ind)
    {
        int ind1 = ind;
        int ind2 = ind - 1;
        if (ind2 < 0)
            ind2 += 4;

        int R1 = -3;
        if (linksCorner[ind1] != null)
            R1 = FindCornerSize(ind, ind1);

        int R2 = -3;
        if (linksCorner[ind2] != null)
            R2 = FindCornerSize(ind, ind2);

        {
            // -1 is resolved to Global.inst.Size only for the comparison: -1 against an explicit
            // size equal to the default counts as a match, and the raw -1 is returned.
            if (R1 != -3 && R2 != -3)
            {
                int size1 = R1 == -1 ? Global.inst.Size : R1;
                int size2 = R2 == -1 ? Global.inst.Size : R2;
                if (size1 != size2)
                    return -3;
            }
        }

        if (R1 != -3)
            return R1;
        if (R2 != -3)
            return R2;

        return -2;
    }

    /// <summary>
    /// Orients the corner panel's right to point from the shared corner into that panel. If this
    /// slot's inward up lies on the same side as that right, the corner panel's sizeX is returned,
    /// otherwise its sizeY; the raw field can be -1.
    /// </summary>
    public int FindCornerSize(int ind, int cornerInd)
    {
        var otherSideQuad = linksCorner[cornerInd];

        Vector3 cornerModuleRevDir = otherSideQuad.transform.position - GetCornerPos(cornerInd);
        Vector3 cornerModuleRight = otherSideQuad.transform.right;
        if (!Connector.SameSide(cornerModuleRevDir, cornerModuleRight))
            cornerModuleRight = -cornerModuleRight;

        Vector3 cornerModuleUp = otherSideQuad.transform.up;
        if (!Connector.SameSide(cornerModuleRevDir, cornerModuleUp))
            cornerModuleUp = -cornerModuleUp;

        Vector3 up = GetModuleUp(ind);
        if (Connector.SameSide(up, cornerModuleRight))
            return otherSideQuad.sizeX;
        else
            return otherSideQuad.sizeY;
    }

    /// <summary>
    /// DestroyModule may already destroy the panel when its last ghost goes; the final check also
    /// covers a panel that started with no modules.
    /// </summary>
    public void DestroyGhosts()
    {
        for (int i = 0; i < 4; i++)
        {
            if (modules[i] != null)
                if (modules[i].IsGhost)
                    DestroyModule(i);
        }

        if (IsEmpty())
            Destroy();
    }

    /// <summary>
    /// Corner i sits at (±half of the scaled sizeX, ±half of the scaled sizeY) in local space:
    /// corner 0 is (+,+), 1 is (+,-), 2 is (-,-) and 3 is (-,+).
    /// </summary>
    public Vector3 GetCornerPos(int ind)
    {
        float sign1 = ind == 0 || ind == 1 ? 1 : -1;
        float sign2 = ind == 0 || ind == 3 ? 1 : -1;
        var pos1 = sign1 * Vector3.right * 0.5f * Global.inst.GetScale(GetSizeX());
        var pos2 = sign2 * Vector3.up * 0.5f * Global.inst.GetScale(GetSizeY());
        return transform.TransformPoint(pos1 + pos2);
    }

    /// <summary>
    /// Uses a 0.1 tolerance, looser than the 0.01 used when links are matched.
    /// </summary>
    public bool HaveModulePos(Vector3 pos)
    {
        for (int i = 0; i < 4; i++)
            if (Vector3.Distance(GetModulePos(i), pos) < 0.1f)
                return true;

        return false;
    }

    /// <summary>
    /// Slot 0 lies half the scaled sizeY above the centre, and each further slot turns 90 degrees
    /// clockwise about -forward; slots 1 and 3 use sizeX.
    /// </summary>
    public Vector3 GetModuleLocPos(int ind)
    {
        int dim = ind == 0 || ind == 2 ? GetSizeY() : GetSizeX();
        return Quaternion.AngleAxis(ind * 90, -Vector3.forward) * Vector3.up * 0.5f * Global.inst.GetScale(dim);
    }
    public Quaternion GetModuleLocRot(int ind)
    {
        // Rotates each slot so that its up points inward, towards the panel centre.
        return Quaternion.AngleAxis(180 - ind * 90, Vector3.forward);
    }

    public Vector3 GetModulePos(int ind)
    {
        return transform.TransformPoint(GetModuleLocPos(ind));
    }
    public Vector3 GetModuleUp(int ind)
    {
        return transform.TransformDirection(GetModuleLocRot(ind) * Vector3.up);
    }
    public Vector3 GetModuleRight(int ind)
    {
        return transform.TransformDirection(GetModuleLocRot(ind) * Vector3.right);
    }

    /// <summary>
    /// A turned slot uses l2 on kind 1 panels and arch on all other kinds; unturned slots use the
    /// panel kind.
    /// </summary>
    int GetModuleKind(int ind)
    {
        int modKind = kind;
        if (isTurn[ind])
            modKind = kind == 1 ? (int)ModuleKind.l2 : (int)ModuleKind.arch;

        return modKind;
    }

    /// <summary>
    /// Only kind 1 panels flip textures, and only on the side slots 1 and 3.
    /// </summary>
    bool GetModuleFlipped(int ind)
    {
        bool flipped = false;
        if (kind == 1)
            flipped = ind == 1 || ind == 3;
        return flipped;
    }


    /// <summary>
    /// Wraps to 0..3 for any shift: ShiftInd(3, 1) is 0 and ShiftInd(0, -1) is 3.
    /// </summary>
    static int ShiftInd(int ind, int shift)
    {
        int ind2 = ind + shift;
        for (; ind2 < 0; ind2 += 4) { }
        for (; ind2 > 3; ind2 -= 4) { }
        return ind2;
    }

    /// <summary>
    /// Flags the chosen slot, then the root slot, then the chosen slot's two neighbours when
    /// neither is the root. Every later flag is kept only if connectors still resolve and is
    /// cleared again otherwise; the first one is not tested. modules[ind] must exist, and when
    /// rootInd is set its slot is read without a null check.
    /// </summary>
    public void MarkBuildChain(int ind)
    {
        modules[ind].IsInBuildChain = true;

        if (rootInd == -1)
            return;

        modules[rootInd].IsInBuildChain = true;
        if (!ModelsPool.inst.ResolveConnectors())
        {
            modules[rootInd].IsInBuildChain = false;
            Save.inst.ApplyCurrentTurnData();
            ModelsPool.inst.ResolveConnectors();
        }
        // When the chosen slot is the root or sits next to it, only the two already flagged
        // modules are marked.
        if (ind != rootInd)
        {
            int ind1 = ShiftInd(ind, 1);
            int ind2 = ShiftInd(ind, -1);
            if (ind1 != rootInd && ind2 != rootInd)
            {
                if (modules[ind1] != null)
                {
                    modules[ind1].IsInBuildChain = true;
                    if (!ModelsPool.inst.ResolveConnectors())
                    {
                        modules[ind1].IsInBuildChain = false;
                        Save.inst.ApplyCurrentTurnData();
                        ModelsPool.inst.ResolveConnectors();
                    }
                }

                if (modules[ind2] != null)
                {
                    modules[ind2].IsInBuildChain = true;
                    if (!ModelsPool.inst.ResolveConnectors())
                    {
                        modules[ind2].IsInBuildChain = false;
                        Save.inst.ApplyCurrentTurnData();
                        ModelsPool.inst.ResolveConnectors();
                    }
                }
            }
        }

        // Runs once more after all trials, so the pool ends resolved against the final set of
        // flags.
        ModelsPool.inst.ResolveConnectors();
    }

    /// <summary>
    /// Clears every flag in this panel, then restores the current turn data and re-resolves
    /// connectors.
    /// </summary>
    public void ClearBuildChain()
    {
        for (int i = 0; i < 4; i++)
            if (modules[i] != null)
                modules[i].IsInBuildChain = false;
        Save.inst.ApplyCurrentTurnData();
        ModelsPool.inst.ResolveConnectors();
    }

    /// <summary>
    /// Only modules flagged by MarkBuildChain become solid; other ghosts stay ghosts for
    /// DestroyGhosts. Relinking follows because a panel that now has solid modules becomes visible
    /// to FindLinks.
    /// </summary>
    public void Unghost()
    {
        for (int i = 0; i < 4; i++)
            if (modules[i] != null)
                if (modules[i].IsInBuildChain)
                {
                    modules[i].IsGhost = false;
                    modules[i].IsInBuildChain = false;
                }

        rootInd = -1;
        FindLinks();
        Global.inst.OnStructureChanged();
        Global.inst.OnChanged();
    }

    /// <summary>
    /// Clears every link on both sides first, then rebuilds. Each other solid panel gets at most
    /// one edge link with this one and, only without an edge link, at most one corner link; central
    /// modules follow the same rule.
    /// </summary>
    [ContextMenu("FindLinks")]
    public void FindLinks()
    {
        for (int i = 0; i < 4; i++)
        {
            if (links[i] != null)
            {
                links[i].Unlink(this);
                links[i] = null;
            }
            if (linksCorner[i] != null)
            {
                linksCorner[i].Unlink(this);
                linksCorner[i] = null;
            }
            if (linksM5[i] != null)
            {
                linksM5[i].Unlink(this);
                linksM5[i] = null;
            }
            if (linksCornerM5[i] != null)
            {
                linksCornerM5[i].Unlink(this);
                linksCornerM5[i] = null;
            }
        }

        // Skips this panel and any panel that IsGhost reports as ghost-only, so ghost panels never
        // become link targets.
        foreach (var q in Global.inst.quads)
        {
            if (q == this) continue;
            if (q.IsGhost()) continue;
            bool found = false;

            // Slots already linked to an earlier panel are skipped; the first slot pair within
            // 0.01 links both sides and ends the search for this panel.
            for (int i = 0; i < 4; i++)
            {
                if (links[i] != null) continue;


                for (int j = 0; j < 4; j++)
                {
                    if (Vector3.Distance(GetModulePos(i), q.GetModulePos(j)) < 0.01f)
                    {
                        links[i] = q;
                        q.links[j] = this;
                        found = true;
                        break;
                    }
                }

                if (found)
                    break;
            }
            // A panel sharing an edge also shares two corners, and skipping here keeps those
            // corners out of linksCorner.
            if (found)
                continue;

            // LINKS CORNERS

            for (int i = 0; i < 4; i++)
            {
                if (linksCorner[i] != null) continue;

                for (int j = 0; j < 4; j++)
                {
                    // Corners must coincide within 0.01, and the directions from each panel's
                    // centre to the corner must point roughly opposite ways; a dot above -0.5 (an
                    // angle under 120 degrees) is rejected. Two coplanar panels meeting only
                    // diagonally give -1 and link.
                    if (Vector3.Distance(GetCornerPos(i), q.GetCornerPos(j)) < 0.01f)
                    {
                        var dir0 = (GetCornerPos(i) - transform.position).normalized;
                        var dir1 = (GetCornerPos(i) - q.transform.position).normalized;
                        var dot = Vector3.Dot(dir0, dir1);

                        if (dot > -0.5f)
                            continue;

                        linksCorner[i] = q;
                        q.linksCorner[j] = this;
                        found = true;
                        break;
                    }
                }

                if (found)
                    break;
            }
        }

        // Links to kind-5 modules use their three edge points and three corner points, with at
        // most one edge link, or else one corner link, per module.
        foreach (var m5 in Global.inst.modules)
        {
            // Only central-kind modules take part.
            if (m5.Kind != (int)ModuleKind.central)
                continue;

            bool found = false;

            for (int i = 0; i < 4; i++)
            {
                if (linksM5[i] != null) continue;

                // Edge points of the central module are matched against this panel's slot
                // positions within 0.01; GetM5CornerPoss points are matched against its corners in
                // the next loop.
                var poss = m5.GetM5Poss();
                for (int j = 0; j < 3; j++)
                {
                    if (Vector3.Distance(poss[j], GetModulePos(i)) < 0.01f)
                    {
                        linksM5[i] = m5;
                        m5.linksM5[j] = this;
                        found = true;
                        break;
                    }
                }

                if (found)
                    break;
            }
            if (found)
                continue;

            for (int i = 0; i < 4; i++)
            {
                if (linksCornerM5[i] != null) continue;

                var poss = m5.GetM5CornerPoss();
                for (int j = 0; j < 3; j++)
                {
                    if (Vector3.Distance(poss[j], GetCornerPos(i)) < 0.01f)
                    {
                        linksCornerM5[i] = m5;
                        m5.linksCornerM5[j] = this;
                        found = true;
                        break;
                    }
                }

                if (found)
                    break;
            }
        }
    }

    /// <summary>
    /// Clears every edge and corner slot that points at other, so duplicates are removed as well.
    /// </summary>
    public void Unlink(Quad other)
    {
        for (int i = 0; i < 4; i++)
        {
            if (links[i] == other)
                links[i] = null;
            if (linksCorner[i] == other)
                linksCorner[i] = null;
        }
    }

    public void UnLinkM5(Module other)
    {
        for (int i = 0; i < 4; i++)
        {
            if (linksM5[i] == other)
                linksM5[i] = null;
            if (linksCornerM5[i] == other)
                linksCornerM5[i] = null;
        }
    }

    /// <summary>
    /// With release true, ReleaseModels runs between UpdateBody and UpdateModels; AlignLinks passes
    /// true after moving a panel.
    /// </summary>
    public void UpdateModels(bool release = false)
    {
        foreach (var module in modules)
        {
            if (module != null)
            {
                module.UpdateBody();
                if (release) 
                    module.ReleaseModels();
                module.UpdateModels();
            }
        }
    }

    /// <summary>
    /// Marks the position with three red axis lines ten units long that stay for five seconds.
    /// </summary>
    public void DrawErrorPoint(Vector3 pos)
    {
        Debug.DrawLine(pos - Vector3.up * 5, pos + Vector3.up * 5, Color.red, 5);
        Debug.DrawLine(pos - Vector3.up * 5, pos + Vector3.up * 5, Color.red, 5);
        Debug.DrawLine(pos - Vector3.right * 5, pos + Vector3.right * 5, Color.red, 5);
        Debug.DrawLine(pos - Vector3.right * 5, pos + Vector3.right * 5, Color.red, 5);
        Debug.DrawLine(pos - Vector3.forward * 5, pos + Vector3.forward * 5, Color.red, 5);
        Debug.DrawLine(pos - Vector3.forward * 5, pos + Vector3.forward * 5, Color.red, 5);
    }

    /// <summary>
    /// Moves linked parts so that their shared points meet this quad, then recurses from each moved
    /// part. Reaching root again means the loop cannot close, so it returns false. A missing
    /// back-link leaves ind at -1, and the kind-5 branches then index poss with it and throw.
    /// </summary>
    public bool AlignLinks(MonoBehaviour root)
    {
        // Once res is false, the && skips later recursive calls, though the remaining neighbours
        // in this call are still moved.
        bool res = true;
        for (int i = 0; i < 4; i++)
        {
            if (links[i] == null)
                continue;

            // The neighbour's index for this panel; the last match wins.
            int ind = -1;
            for (int j = 0; j < 4; j++)
            {
                if (links[i].links[j] == this)
                    ind = j;
            }

            Vector3 pos1 = GetModulePos(i);
            Vector3 pos2 = links[i].GetModulePos(ind);

            // Moving the neighbour by offset brings its point onto this one: pos1 (1, 0, 0) and
            // pos2 (1.2, 0, 0) give an offset of (-0.2, 0, 0).
            var offset = pos1 - pos2;

            // Neighbours already within 0.01 are neither moved nor revisited, which lets the
            // recursion end once all shared points meet.
            if (Vector3.Distance(pos1, pos2) > 0.01f)
            {
                if (links[i] == root)
                {
                    DrawErrorPoint(root.transform.position);
                    return false;
                }
                links[i].transform.position += offset;
                links[i].UpdateModels(true);
                res = res && links[i].AlignLinks(root);
            }
        }

        for (int i = 0; i < 4; i++)
        {
            if (linksCorner[i] == null)
                continue;

            int ind = -1;
            for (int j = 0; j < 4; j++)
            {
                if (linksCorner[i].linksCorner[j] == this)
                    ind = j;
            }

            Vector3 pos1 = GetCornerPos(i);
            Vector3 pos2 = linksCorner[i].GetCornerPos(ind);

            var offset = pos1 - pos2;

            if (Vector3.Distance(pos1, pos2) > 0.01f)
            {
                if (linksCorner[i] == root)
                {
                    DrawErrorPoint(root.transform.position);
                    return false;
                }
                linksCorner[i].transform.position += offset;
                linksCorner[i].UpdateModels(true);
                res = res && linksCorner[i].AlignLinks(root);
            }
        }

        // Central modules are moved the same way and continue the walk through AlignM5Links; for
        // the edge case, reaching root returns false without drawing the error point.
        for (int i = 0; i < 4; i++)
        {
            if (linksM5[i] == null)
                continue;

            int ind = -1;
            for (int j = 0; j < 3; j++)
            {
                if (linksM5[i].linksM5[j] == this)
                    ind = j;
            }

            var poss = linksM5[i].GetM5Poss();
            Vector3 pos1 = GetModulePos(i);
            Vector3 pos2 = poss[ind];

            var offset = pos1 - pos2;

            if (Vector3.Distance(pos1, pos2) > 0.01f)
            {
                if (linksM5[i] == root)
                {
                    return false;
                }
                linksM5[i].transform.position += offset;
                linksM5[i].ReleaseModels();
                linksM5[i].UpdateModels();
                res = res && linksM5[i].AlignM5Links(root);
            }
        }
        for (int i = 0; i < 4; i++)
        {
            if (linksCornerM5[i] == null)
                continue;

            int ind = -1;
            for (int j = 0; j < 3; j++)
            {
                if (linksCornerM5[i].linksCornerM5[j] == this)
                    ind = j;
            }

            var poss = linksCornerM5[i].GetM5CornerPoss();
            Vector3 pos1 = GetCornerPos(i);
            Vector3 pos2 = poss[ind];

            var offset = pos1 - pos2;

            if (Vector3.Distance(pos1, pos2) > 0.01f)
            {
                if (linksCornerM5[i] == root)
                {
                    DrawErrorPoint(root.transform.position);
                    return false;
                }
                linksCornerM5[i].transform.position += offset;

                linksCornerM5[i].ReleaseModels();
                linksCornerM5[i].UpdateModels();
                res = res && linksCornerM5[i].AlignM5Links(root);
            }
        }
        return res;
    }

    /// <summary>
    /// Aligns from each panel in turn, using it as its own root. After the first failure, the
    /// &amp;&amp; skips aligning the remaining panels.
    /// </summary>
    public static bool AlignAllLinks()
    {
        bool res = true;
        foreach (var q in Global.inst.quads)
            res = res && q.AlignLinks(q);
        return res;
    }

    // DEBUG:

    private void Update()
    {
        // Draws every link each frame: edge links in green to the neighbour's centre, corner links
        // in blue, corner links to central modules in cyan, and edge links to central modules in
        // green to their centres.
        for (int i = 0; i < 4; i++)
        {
            if(links[i] != null)
                Debug.DrawLine(GetModulePos(i), links[i].transform.position, Color.green);
        }
        for (int i = 0; i < 4; i++)
        {
            if (linksCorner[i] != null)
                Debug.DrawLine(GetCornerPos(i), linksCorner[i].transform.position, Color.blue);
        }
        for (int i = 0; i < 4; i++)
        {
            if (linksCornerM5[i] != null)
                Debug.DrawLine(GetCornerPos(i), linksCornerM5[i].GetCenter(), Color.cyan);
        }
        for (int i = 0; i < 4; i++)
        {
            if (linksM5[i] != null)
                Debug.DrawLine(GetModulePos(i), linksM5[i].GetCenter(), Color.green);
        }
    }
}

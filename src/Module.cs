/*
 * Each instance is one module piece in a Unity scene: it picks its body mesh, collision mesh,
 * material and colour from its kind, sizes, texture style, ghost state and in/out facing, and it
 * requests edge and connector models from the shared ModelsPool, placed around its transform.
 * Property setters store the new state and then rebuild through UpdateBody and UpdateModels, and
 * size changes are pushed on to the owning Quad or to the quads linked around a parentless module.
 * A ghost is a placeholder preview that becomes a real module when it is selected. The static
 * SyncInOut walk spreads a consistent isOut value across modules that share connector models. Init
 * must run before the other members are used, because it finds the body, allocates the link arrays
 * and registers the module in Global.inst.modules and UI.inst.articleables; Destroy undoes those
 * registrations.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// As an IArticleable, the module shows its kind number as a text label at its center point, and
/// only while it is present and a raycast finds nothing between that point and the main camera.
/// </summary>
public class Module : MonoBehaviour, IArticleable {
    /// <summary>
    /// Found among the children in Init, which also gives the body a back-reference to this module;
    /// IsFlipped rotates only this body, not the module transform.
    /// </summary>
    [SerializeField] private Body body;

    /// <summary>
    /// Indexed by Kind - 1 in GetCenter, so kind values start at 1 and the array needs an entry for
    /// each kind used.
    /// </summary>
    public Transform[] center;

    /// <summary>
    /// Replaced with a fresh style in Init; its texKind selects the mesh family and its per-step
    /// colors drive UpdateBodyColor.
    /// </summary>
    public ModuleStyle style;

    /// <summary>
    /// Pooled models held by this module as one of their owners; ReleaseModels hands each back with
    /// RemoveOwner and clears the field, and UpdateModels fills them again.
    /// </summary>
    public Model edgeDown;
    public Model edgeLeft;
    public Model edgeRight;
    /// <summary>
    /// Stays null for a multi-size module, because UpdateModels only requests the center connector
    /// in the single-size branch.
    /// </summary>
    public Model conCenter;
    public Model conLeft;
    public Model conRight;

    /// <summary>
    /// Quads linked on the three sides of a parentless module; entry i is matched against point i
    /// of GetM5Poss. Init replaces it with a new array of length 3.
    /// </summary>
    public Quad[] linksM5;
    /// <summary>
    /// Quads linked at the three corners of a parentless module; entry i is matched against point i
    /// of GetM5CornerPoss.
    /// </summary>
    public Quad[] linksCornerM5;

    /// <summary>
    /// Owning quad, or null for a free-standing module, which then uses the linksM5 arrays instead.
    /// </summary>
    private Quad parent;
    /// <summary>
    /// Slot index inside the parent quad; even slots 0 and 2 carry the quad's X size and the others
    /// its Y size, as UpdateSizes shows.
    /// </summary>
    private int ind;
    /// <summary>
    /// Stored as an int and compared against the ModuleKind values throughout.
    /// </summary>
    private int kind;

    /// <summary>
    /// Mirrored into parent.isTurn[ind] whenever it changes.
    /// </summary>
    private bool isTurn;

    private bool isFlipped;

    private bool isMultiSize;
    
    /// <summary>
    /// A value of -1 means no size of its own: GetSizeX and GetSizeY then fall back to
    /// Global.inst.Size.
    /// </summary>
    public int sizeX = -1;
    public int sizeY = -1;

    private bool isGhost;
    private bool isInBuildChain;
    private bool isOver;
    private bool isSelected;
    private bool isDimmed;
    
    /// <summary>
    /// Written by UpdateArticleVisibility from a raycast toward the main camera.
    /// </summary>
    public bool isArticleVisible;
    /// <summary>
    /// Time.time of the last change of isArticleVisible.
    /// </summary>
    private float visChangeTime;

    /// <summary>
    /// Selects the _out or _in mesh variant for lens, fk and fkse textures and is passed to
    /// SetMaterial; SyncInOut keeps it consistent across linked modules.
    /// </summary>
    public bool isOut = true;

    public Body GetBody {get{return body;}}
    /// <summary>
    /// Only reparents the transform and keeps the previous local values; set Ind afterwards to snap
    /// the module into its slot.
    /// </summary>
    public Quad Parent {
        get {return parent;}
        set {
            parent = value;
            if (parent != null)
                transform.parent = parent.transform;
            else 
                transform.parent = null;
        }
    }
    /// <summary>
    /// With a parent, the setter also moves the module to the local position and rotation the quad
    /// gives for that slot; without one it only stores the index.
    /// </summary>
    public int Ind {
        get {
            return ind;
        }
        set {
            ind = value;
            if (parent != null) {
                transform.localPosition = parent.GetModuleLocPos(ind);
                transform.localRotation = parent.GetModuleLocRot(ind);
            }
        }
    }
    /// <summary>
    /// An unchanged value returns early, so nothing is rebuilt; otherwise the body is rebuilt
    /// before the models.
    /// </summary>
    public int Kind {
        get {
            return kind;
        }
        set {
            if (kind == value)
                return;
            kind = value;
            UpdateBody();
            UpdateModels();
        }
    }

    /// <summary>
    /// Turning swaps between paired kinds: l1 becomes l2 and trs becomes arch, and turning back
    /// reverses it. For example, an l1 module set to IsTurn = true becomes l2 through the Kind
    /// setter, which rebuilds it; kinds outside these pairs keep their kind and only store the
    /// flag.
    /// </summary>
    public bool IsTurn {
        get {
            return isTurn;
        }
        set {
            if (isTurn == value)
                return;
            // The parent's per-slot flag is written before the local field, so both agree once the
            // kind swap below runs.
            if (parent != null)
                parent.isTurn[ind] = value;
            isTurn = value;
            if (isTurn) {
                if (Kind == (int)ModuleKind.l1)
                    Kind = (int)ModuleKind.l2;
                if (Kind == (int)ModuleKind.trs)
                    Kind = (int)ModuleKind.arch;
            }
            else {
                if (Kind == (int)ModuleKind.l2)
                    Kind = (int)ModuleKind.l1;
                if (Kind == (int)ModuleKind.arch)
                    Kind = (int)ModuleKind.trs;
            }
        }
    }
    
    /// <summary>
    /// There is no early return, so each assignment rewrites the body rotation; edge and connector
    /// models read the flag only when UpdateModels runs.
    /// </summary>
    public bool IsFlipped {
        get {
            return isFlipped;
        }
        set {
            isFlipped = value;
            body.transform.localEulerAngles = 
                isFlipped ? Vector3.up * 180f : Vector3.zero;
        }
    }

    /// <summary>
    /// Models are released before they are requested again, so the pool entries for the old shape
    /// are handed back first.
    /// </summary>
    public bool IsMultiSize {
        get {
            return isMultiSize;
        }
        set {
            if (isMultiSize == value)
                return;
            isMultiSize = value;
            UpdateBody();
            ReleaseModels();
            UpdateModels();
        }
    }

    /// <summary>
    /// Applies the current sizeX: it re-snaps the slot pose, rebuilds body and models, and reports
    /// the size to the neighbouring quads.
    /// </summary>
    public void UpdateSizes() {
        // Reassigning Ind reapplies the slot pose from the parent for the current state.
        Ind = ind;
        // A central module is always kept square, so its Y size follows its X size.
        if (kind == (int)ModuleKind.central)
            sizeY = sizeX;
        // Compared on the effective sizes. For example, sizeX = 1 with sizeY = -1 and a global
        // size of 1 gives 1 == 1, so the module is not multi-size.
        isMultiSize = GetSizeX() != GetSizeY();
        UpdateBody();
        ReleaseModels();
        UpdateModels();

        if (parent != null) {
            // Slots 0 and 2 set the quad's X size and slots 1 and 3 its Y size, and both receive
            // this module's sizeX.
            if (ind == 0 || ind == 2)
                parent.SetSizeX(sizeX);
            else
                parent.SetSizeY(sizeX);
        }
        else {
            // A parentless module finds which of the four slots of each linked quad holds it and
            // applies the same even/odd rule to that quad.
            for (int i = 0; i < 3; i++) {
                if (linksM5[i] != null) {
                    int mInd = -1;
                    for (int j = 0; j < 4; j++) {
                        if (linksM5[i].linksM5[j] == this)
                            mInd = j;
                    }
                    if (mInd == 0 || mInd == 2)
                        linksM5[i].SetSizeX(sizeX);
                    else
                        linksM5[i].SetSizeY(sizeX);
                }
            }
        }
    }
    /// <summary>
    /// Writes sizeX only and then runs UpdateSizes, which may copy it into sizeY for a central
    /// module.
    /// </summary>
    public int Size {
        get {
            return sizeX;
        }
        set {
            sizeX = value;
            UpdateSizes();
        }
    }
    /// <summary>
    /// Effective size used for every mesh, model and scale lookup.
    /// </summary>
    public int GetSizeX() {
        if (sizeX == -1)
            return Global.inst.Size;
        return sizeX;
    }
    public int GetSizeY() {
        if (sizeY == -1)
            return Global.inst.Size;
        return sizeY;
    }
    
    /// <summary>
    /// No change check: each assignment rebuilds models first and body second.
    /// </summary>
    public bool IsGhost {
        get {
            return isGhost;
        }
        set {
            isGhost = value;
            UpdateModels();
            UpdateBody();
        }
    }
    /// <summary>
    /// Only a ghost needs a rebuild here, because UpdateModels gives models only to real modules
    /// and to ghosts inside the build chain. Entering the chain creates its models; leaving it
    /// releases them and requests none.
    /// </summary>
    public bool IsInBuildChain {
        get {
            return isInBuildChain;
        }
        set {
            if (isInBuildChain == value)
                return;
            isInBuildChain = value;
            if (!isGhost)
                return;
            UpdateBody();
            ReleaseModels();
            UpdateModels();
        }
    }
    /// <summary>
    /// Hovering a ghost that has a parent asks the quad to mark the build chain from this slot, and
    /// moving off clears it. The body is refreshed in both cases for the highlight.
    /// </summary>
    public bool IsOver {
        get {
            return isOver;
        }
        set {
            if (isOver == value)
                return;
            bool wasOver = isOver;
            isOver = value;
            if (parent != null) {
                if (isGhost && isOver)
                    parent.MarkBuildChain(ind);
                if (isGhost && wasOver && !isOver)
                    parent.ClearBuildChain();
            }
            UpdateBody();
        }
    }
    /// <summary>
    /// Keeps Select.inst.selected in step with the flag, adding or removing this module.
    /// </summary>
    public bool IsSelected {
        get {
            return isSelected;
        }
        set {
            if (isSelected == value)
                return;
            isSelected = value;
            if (isSelected)
                Select.inst.selected.Add(this);
            else
                Select.inst.selected.Remove(this);

            // Selecting a ghost makes it real. With a parent the quad unghosts it; a parentless
            // ghost unghosts itself, then every quad relinks and both change notifications fire.
            if (isSelected && isGhost) {
                Global.inst.OnCustomize(true);
                if (parent != null) 
                    parent.Unghost();
                else {
                    // The IsGhost setter rebuilds models and body before the quads look for links.
                    IsGhost = false;
                    foreach (Quad quad in Global.inst.quads)
                        quad.FindLinks();
                    Global.inst.OnStructureChanged();
                    Global.inst.OnChanged();
                }
            }

            UpdateBody();
        }
    }
    /// <summary>
    /// Dimming changes only the material color, so the meshes are kept.
    /// </summary>
    public bool IsDimmed {
        get {
            return isDimmed;
        }
        set {
            if (isDimmed == value)
                return;
            isDimmed = value;
            UpdateBodyColor();
        }
    }
    /// <summary>
    /// False for ghosts and for modules whose game object is inactive in the hierarchy.
    /// </summary>
    public bool IsPresent {get {return !isGhost && gameObject.activeInHierarchy;}}

    /// <summary>
    /// The order matters: the body is found before IsFlipped rotates it, Parent is set before Ind
    /// so the slot pose applies, sizes are set before isMultiSize is computed, and kind and isGhost
    /// are written to the fields so no setter rebuilds early. A single UpdateBody and UpdateModels
    /// then build everything. For non-central kinds, UpdateModels reads parent.isFlipped, so those
    /// need a quad.
    /// </summary>
    public void Init(Quad _quad, int _ind, 
            int _kind, int _sizeX, int _sizeY, bool _isFlipped, bool _isGhost) {
        style = new ModuleStyle(true);
        body = GetComponentInChildren<Body>();
        body.module = this;
        // The name becomes the prefix of every connector name built in UpdateModels.
        gameObject.name = "id" + Global.inst.ModuleId;
        Parent = _quad;
        sizeX = _sizeX; sizeY = _sizeY;
        isMultiSize = GetSizeX() != GetSizeY();
        Ind = _ind;
        IsFlipped = _isFlipped;
        kind = _kind;
        isGhost = _isGhost;
        linksM5 = new Quad[3];
        linksCornerM5 = new Quad[3];
        UpdateBody();
        UpdateModels();

        Global.inst.modules.Add(this);
        UI.inst.articleables.Add(this);
    }
    /// <summary>
    /// A module inside a quad is removed through the quad's DestroyModule so the quad can update
    /// its slot; a free module destroys itself directly.
    /// </summary>
    public void Remove() {
        if (parent != null)
            parent.DestroyModule(ind, true);
        else
            Destroy();
    }
    /// <summary>
    /// Unlinks from every side and corner quad, leaves the global, selection and article lists,
    /// returns its pooled models and destroys the game object immediately, so the module must not
    /// be used afterwards.
    /// </summary>
    public void Destroy() {
        for (int i = 0; i < 3; i++) {
            if (linksM5[i] != null)
                linksM5[i].UnLinkM5(this);
            if (linksCornerM5[i] != null)
                linksCornerM5[i].UnLinkM5(this);
        }
        Global.inst.modules.Remove(this);
        Select.inst.selected.Remove(this);
        UI.inst.articleables.Remove(this);
        ReleaseModels();
        DestroyImmediate(gameObject);
    }

    /// <summary>
    /// Each field is cleared after RemoveOwner, so a second call finds nothing to release.
    /// </summary>
    public void ReleaseModels() {
        if (edgeDown != null) {
            edgeDown.RemoveOwner(gameObject);
            edgeDown = null;
        }
        if (edgeRight != null) {
            edgeRight.RemoveOwner(gameObject);
            edgeRight = null;
        }
        if (edgeLeft != null) {
            edgeLeft.RemoveOwner(gameObject);
            edgeLeft = null;
        }

        if (conCenter != null) {
            conCenter.RemoveOwner(gameObject);
            conCenter = null;
        }
        if (conRight != null) {
            conRight.RemoveOwner(gameObject);
            conRight = null;
        }
        if (conLeft != null) {
            conLeft.RemoveOwner(gameObject);
            conLeft = null;
        }
    }
    /// <summary>
    /// Requests the edge and connector models for the current kind, size and flip state. A ghost
    /// outside the build chain gets none and keeps whatever fields it already holds.
    /// </summary>
    public void UpdateModels() {
        if (isGhost && !isInBuildChain)
            return;
        
        // Starts from the module's world pose; a flip turns it 180 degrees about the module's up
        // axis to match the flipped body.
        Vector3 pos = transform.position;
        Quaternion rot = transform.rotation;
        
        if (IsFlipped)
            rot = Quaternion.AngleAxis(180f, transform.up) * rot;
        
        // Only the lower edge gets this tilt. A central module is first turned 180 degrees about
        // forward and then tilted +22.5 degrees about right; an unflipped l2 is tilted +22.5
        // degrees; a flipped l2 and every arch are tilted -22.5 degrees.
        if (kind == (int)ModuleKind.l2 ||
            kind == (int)ModuleKind.arch ||
            kind == (int)ModuleKind.central) {
            if (kind == (int)ModuleKind.central) {
                rot = Quaternion.AngleAxis(180f, transform.forward) * rot;
                rot = Quaternion.AngleAxis(22.5f, transform.right) * rot;
            }
            else if (kind == (int)ModuleKind.l2 && !isFlipped)
                rot = Quaternion.AngleAxis(22.5f, transform.right) * rot;
            else
                rot = Quaternion.AngleAxis(-22.5f, transform.right) * rot;
        }

        // Every kind gets the lower edge, multi-size modules included.
        edgeDown = ModelsPool.inst.RequestModel(ModelKind.E1, 
            GetSizeX(), pos, rot, gameObject); //EDGE DOWN
        edgeDown.DisableArticle();

        // Scale factor for the effective size; the side edge and center connector offsets below
        // are multiplied by it.
        float sx = Global.inst.GetScale(GetSizeX());

        // Multi-size modules skip the side edges and the center connector and keep only the lower
        // edge and the side connectors requested further down.
        if (!isMultiSize) {
            if (kind == (int)ModuleKind.l1 || kind == (int)ModuleKind.l2) {
                // Both side edges sit half a scaled unit up the module's up axis and differ only
                // in rotation about forward: -45 degrees for the right edge and -135 degrees for
                // the left. l1 and l2 use E3 edges, and trs and arch use E2.
                pos = transform.position + transform.up * 0.5f * sx;
                rot = Quaternion.AngleAxis(-45f, transform.forward)
                      * transform.rotation;
                edgeRight = ModelsPool.inst.RequestModel(ModelKind.E3, 
                        GetSizeX(), pos, rot, gameObject); //EDGE RIGHT

                pos = transform.position + transform.up * 0.5f * sx;
                rot = Quaternion.AngleAxis(-135f, transform.forward)
                      * transform.rotation;
                edgeLeft = ModelsPool.inst.RequestModel(ModelKind.E3, 
                        GetSizeX(), pos, rot, gameObject); //EDGE LEFT
            }
            else if (kind == (int)ModuleKind.trs || kind == (int)ModuleKind.arch) {
                pos = transform.position + transform.up * 0.5f * sx;
                rot = Quaternion.AngleAxis(-45f, transform.forward)
                      * transform.rotation;
                edgeRight = ModelsPool.inst.RequestModel(ModelKind.E2, 
                        GetSizeX(), pos, rot, gameObject); //EDGE RIGHT

                pos = transform.position + transform.up * 0.5f * sx;
                rot = Quaternion.AngleAxis(-135f, transform.forward)
                      * transform.rotation;
                edgeLeft = ModelsPool.inst.RequestModel(ModelKind.E2, 
                        GetSizeX(), pos, rot, gameObject); //EDGE LEFT
            }
            else if (kind == (int)ModuleKind.central) {
                // The shared helper transform is parented here only to turn local offsets into a
                // world pose, then detached again, so it is not left as a child of this module.
                Global.inst.TransHelper.parent = transform;
                // The left edge below uses the mirrored pose: the same X angle, with Y and Z
                // angles and the X offset negated.
                Global.inst.TransHelper.localEulerAngles = 
                    new Vector3(40.790f, -14.639f, -69.05901f);
                Global.inst.TransHelper.localPosition = 
                    new Vector3(0.25f, 0.3535534f, 0.25f) * sx;
                Global.inst.TransHelper.parent = null;

                edgeRight = ModelsPool.inst.RequestModel(ModelKind.E1, 
                        GetSizeX(), 
                        Global.inst.TransHelper.position, 
                        Global.inst.TransHelper.rotation, gameObject); //EDGE RIGHT

                Global.inst.TransHelper.parent = transform;
                Global.inst.TransHelper.localEulerAngles = 
                    new Vector3(40.790f, 14.639f, 69.05901f);
                Global.inst.TransHelper.localPosition = 
                    new Vector3(-0.25f, 0.3535534f, 0.25f) * sx;
                Global.inst.TransHelper.parent = null;
                edgeLeft = ModelsPool.inst.RequestModel(ModelKind.E1, 
                        GetSizeX(), 
                        Global.inst.TransHelper.position, 
                        Global.inst.TransHelper.rotation, gameObject); //EDGE LEFT
            }

            // The center connector sits at half a scaled unit up. For trs and arch it is pulled
            // back along forward by a size-dependent offset; a size outside 0 to 3 matches no case
            // and leaves the offset at 0.
            if (kind != (int)ModuleKind.central) {
                pos = transform.position + transform.up * 0.5f * sx;
                rot = transform.rotation;

                if (kind == (int)ModuleKind.trs || kind == (int)ModuleKind.arch) {
                    float offset = 0;
                    switch (GetSizeX()) {
                        case 0:
                            offset = 0.19412112f;
                            break;
                        case 1:
                            offset = 0.16214418f;
                            break;
                        case 2:
                            offset = 0.13016778f;
                            break;
                        case 3:
                            offset = 0.09819112f;
                            break;
                    }
                    pos -= transform.forward * offset;
                }

                // Marked as a center connector. Its name records the module name, kind and both
                // flip flags, which assumes a parent quad.
                conCenter = ModelsPool.inst.RequestModel(
                        ModelKind.Connector, GetSizeX(), pos, rot, gameObject); //Connector CENTER
                ((Connector) conCenter).isCenter = true;
                conCenter.name = gameObject.name + "_" + kind + 
                    "Center_flip_" + IsFlipped +
                    "_quadFlip_" + parent.isFlipped;
            }
            else {
                // A central module places its center connector through LocalToGlobal from a local
                // offset and Euler angles at its size, and marks it with isCenter5 rather than
                // isCenter.
                Global.inst.LocalToGlobal(
                    transform,
                    Vector3.up * 0.7071068f + Vector3.forward * 0.5f,
                    new Vector3(-90f, 0f, -135f),
                    out pos, out rot, GetSizeX());
                conCenter = ModelsPool.inst.RequestModel(
                        ModelKind.Connector, GetSizeX(), pos, rot, gameObject); //Connector CENTER
                ((Connector) conCenter).isCenter = false;
                ((Connector) conCenter).isCenter5 = true;
                conCenter.name = gameObject.name + "_5Center" + 
                    "_flip_" + IsFlipped;
            }
        }
       
        // Side connectors for every kind: the right one at +0.5 on local X and the left at -0.5,
        // each with a rotation chosen by kind and flip. For l1 the flipped left rotation also
        // depends on the parent quad's flip. Any kind other than these five leaves conRight and
        // conLeft unset, and the casts that follow need them.
        if (kind == (int)ModuleKind.central) {
            Global.inst.LocalToGlobal(
                transform,
                Vector3.right * 0.5f,
                new Vector3(-180f, -45f, 0f),
                out pos, out rot, GetSizeX());
            conRight = ModelsPool.inst.RequestModel(
                    ModelKind.Connector, GetSizeX(), pos, rot, gameObject); //Connector RIGHT
            ((Connector) conRight).isCenter = false;
            ((Connector) conRight).isCenter5 = false;
            conRight.name = gameObject.name + "_5Right" + 
                    "_flip_" + IsFlipped;

            Global.inst.LocalToGlobal(
                transform,
                Vector3.right * -0.5f,
                new Vector3(0f, -135f, -90f),
                out pos, out rot, GetSizeX());
            conLeft = ModelsPool.inst.RequestModel(
                    ModelKind.Connector, GetSizeX(), pos, rot, gameObject); //Connector LEFT
            ((Connector) conLeft).isCenter = false;
            ((Connector) conLeft).isCenter5 = false;
            conLeft.name = gameObject.name + "_5Left" + 
                    "_flip_" + IsFlipped;
        }
        else if (kind == (int)ModuleKind.arch) {
            Global.inst.LocalToGlobal(
                transform,
                Vector3.right * 0.5f,
                new Vector3(45f, -180f, -90f),
                out pos, out rot, GetSizeX());
            conRight = ModelsPool.inst.RequestModel(
                    ModelKind.Connector, GetSizeX(), pos, rot, gameObject); //Connector RIGHT
            ((Connector) conRight).isCenter = false;
            conRight.name = gameObject.name + "_4Right" + 
                    "_flip_" + IsFlipped + "_quadFlip_" + parent.isFlipped;

            Global.inst.LocalToGlobal(
                transform,
                Vector3.right * -0.5f,
                new Vector3(0f, 180f, 90f),
                out pos, out rot, GetSizeX());
            conLeft = ModelsPool.inst.RequestModel(
                    ModelKind.Connector, GetSizeX(), pos, rot, gameObject); //Connector LEFT
            ((Connector) conLeft).isCenter = false;
            conLeft.name = gameObject.name + "_4Left" + 
                    "_flip_" + IsFlipped + "_quadFlip_" + parent.isFlipped;
        }
        else if (kind == (int)ModuleKind.trs) {
            Global.inst.LocalToGlobal(
                transform,
                Vector3.right * 0.5f,
                new Vector3(0f, 180f, 0f),
                out pos, out rot, GetSizeX());
            conRight = ModelsPool.inst.RequestModel(
                    ModelKind.Connector, GetSizeX(), pos, rot, gameObject); //Connector RIGHT
            ((Connector) conRight).isCenter = false;
            conRight.name = gameObject.name + "_3Right" + 
                    "_flip_" + IsFlipped + "_quadFlip_" + parent.isFlipped;

            Global.inst.LocalToGlobal(
                transform,
                Vector3.right * -0.5f,
                new Vector3(0f, -180f, 90f),
                out pos, out rot, GetSizeX());
            conLeft = ModelsPool.inst.RequestModel(
                    ModelKind.Connector, GetSizeX(), pos, rot, gameObject); //Connector LEFT
            ((Connector) conLeft).isCenter = false;
            conLeft.name = gameObject.name + "_3Left" +
                    "_flip_" + IsFlipped + "_quadFlip_" + parent.isFlipped;
        }
        else if (kind == (int)ModuleKind.l2) {
            // An l2 module uses different rotations for its right and left connectors when
            // flipped.
            if (!isFlipped)
                Global.inst.LocalToGlobal(
                    transform,
                    Vector3.right * 0.5f,
                    new Vector3(45f, 0f, -90f),
                    out pos, out rot, GetSizeX());
            else
                Global.inst.LocalToGlobal(
                    transform,
                    Vector3.right * 0.5f,
                    new Vector3(0f, 180f, 90f),
                    out pos, out rot, GetSizeX());
            conRight = ModelsPool.inst.RequestModel(ModelKind.Connector, GetSizeX(), 
                    pos, rot, gameObject); //Connector RIGHT
            ((Connector) conRight).isCenter = false;
            conRight.name = gameObject.name + "_2Right" +
                    "_flip_" + IsFlipped + "_quadFlip_" + parent.isFlipped;

            if (!isFlipped)
                Global.inst.LocalToGlobal(
                    transform,
                    Vector3.right * -0.5f,
                    new Vector3(0f, 0f, 90f),
                    out pos, out rot, GetSizeX());
            else
                Global.inst.LocalToGlobal(
                    transform,
                    Vector3.right * -0.5f,
                    new Vector3(135f, 0f, 90f),
                    out pos, out rot, GetSizeX());
            conLeft = ModelsPool.inst.RequestModel(
                    ModelKind.Connector, GetSizeX(), pos, rot, gameObject); //Connector LEFT
            ((Connector) conLeft).isCenter = false;
            conLeft.name = gameObject.name + "_2Left" +
                    "_flip_" + IsFlipped + "_quadFlip_" + parent.isFlipped;
        }
        else if (kind == (int)ModuleKind.l1) {
            if (!isFlipped)
                Global.inst.LocalToGlobal(
                    transform,
                    Vector3.right * 0.5f,
                    new Vector3(0f, -180f, -90f),
                    out pos, out rot, GetSizeX());
            else
                Global.inst.LocalToGlobal(
                    transform,
                    Vector3.right * 0.5f,
                    new Vector3(0f, 0f, -180f),
                    out pos, out rot, GetSizeX());
            conRight = ModelsPool.inst.RequestModel(
                    ModelKind.Connector, GetSizeX(), pos, rot, gameObject); //Connector RIGHT
            ((Connector) conRight).isCenter = false;
            conRight.name = gameObject.name + "_1Right" + 
                    "_flip_" + IsFlipped + "_quadFlip_" + parent.isFlipped;

            // Three cases for the l1 left connector: unflipped, flipped inside a flipped quad, and
            // flipped inside an unflipped quad.
            if (!isFlipped) 
                Global.inst.LocalToGlobal(
                    transform,
                    Vector3.right * -0.5f,
                    new Vector3(-180f, 0f, 0f),
                    out pos, out rot, GetSizeX());
            else if (parent.isFlipped) {
                Global.inst.LocalToGlobal(
                    transform,
                    Vector3.right * -0.5f,
                    new Vector3(0f, -45f, -180f),
                    out pos, out rot, GetSizeX());
            }
            else
                Global.inst.LocalToGlobal(
                    transform,
                    Vector3.right * -0.5f,
                    new Vector3(0f, -180f, 0f),
                    out pos, out rot, GetSizeX());
            conLeft = ModelsPool.inst.RequestModel(
                    ModelKind.Connector, GetSizeX(), pos, rot, gameObject); //Connector LEFT
            ((Connector) conLeft).isCenter = false;
            conLeft.name = gameObject.name + "_1Left" + 
                    "_flip_" + IsFlipped + "_quadFlip_" + parent.isFlipped;
        }

        ((Connector) conRight).isRight = true;
        ((Connector) conLeft).isRight = false;

        // The center connector is null for multi-size modules, so it alone is guarded; the side
        // connectors are always set by the branches above.
        if (conCenter != null)
            ((Connector) conCenter).parentModule = this;
        ((Connector) conRight).parentModule = this;
        ((Connector) conLeft).parentModule = this;
    }

    /// <summary>
    /// Chooses the body mesh, collision mesh, material, highlight, color and layer from kind,
    /// sizes, ghost state, texture kind and isOut.
    /// </summary>
    public void UpdateBody() {
        TexKinds texKind = Global.inst.GetTexKind(style.texKind);
        // Multi-size bodies of the non-central kinds use mixed meshes: the kind picks the family,
        // sizeX picks the variant and sizeY is passed as the size. For example, l1 with sizeX 2
        // and sizeY 0 gets MixM1_240 at size 0. Any texture other than off is shown as on.
        if (isMultiSize && kind != (int)ModuleKind.central) {
            if (texKind != TexKinds.off)
                texKind = TexKinds.on;
            switch (kind) {
            case (int)ModuleKind.l1:
                switch (GetSizeX()) {
                    case 0:
                        body.SetMesh(ModelKind.MixM1_360, GetSizeY());
                        break;
                    case 1:
                        body.SetMesh(ModelKind.MixM1_300, GetSizeY());
                        break;
                    case 2:
                        body.SetMesh(ModelKind.MixM1_240, GetSizeY());
                        break;
                    case 3:
                        body.SetMesh(ModelKind.MixM1_180, GetSizeY());
                        break;
                }
                break;
            case (int)ModuleKind.l2:
                switch (GetSizeX()) {
                    case 0:
                        body.SetMesh(ModelKind.MixM2_360, GetSizeY());
                        break;
                    case 1:
                        body.SetMesh(ModelKind.MixM2_300, GetSizeY());
                        break;
                    case 2:
                        body.SetMesh(ModelKind.MixM2_240, GetSizeY());
                        break;
                    case 3:
                        body.SetMesh(ModelKind.MixM2_180, GetSizeY());
                        break;
                }
                break;
            case (int)ModuleKind.trs:
                switch (GetSizeX()) {
                    case 0:
                        body.SetMesh(ModelKind.MixM3_360, GetSizeY());
                        break;
                    case 1:
                        body.SetMesh(ModelKind.MixM3_300, GetSizeY());
                        break;
                    case 2:
                        body.SetMesh(ModelKind.MixM3_240, GetSizeY());
                        break;
                    case 3:
                        body.SetMesh(ModelKind.MixM3_180, GetSizeY());
                        break;
                }
                break;
            case (int)ModuleKind.arch:
                switch (GetSizeX()) {
                    case 0:
                        body.SetMesh(ModelKind.MixM4_360, GetSizeY());
                        break;
                    case 1:
                        body.SetMesh(ModelKind.MixM4_300, GetSizeY());
                        break;
                    case 2:
                        body.SetMesh(ModelKind.MixM4_240, GetSizeY());
                        break;
                    case 3:
                        body.SetMesh(ModelKind.MixM4_180, GetSizeY());
                        break;
                }
                break;
            }
            // The collision mesh is taken from the first filter of the body model, so it follows
            // the mixed mesh that SetMesh just applied.
            body.SetCollMesh(body.model.filters[0].sharedMesh);
        }
        else {
            // A single-size ghost always shows the ghost mesh of its kind, whatever its texture.
            if (isGhost) {
                switch (kind) {
                    case (int)ModuleKind.l1:
                        body.SetMesh(ModelKind.M1Ghost, GetSizeX());
                        break;
                    case (int)ModuleKind.l2:
                        body.SetMesh(ModelKind.M2Ghost, GetSizeX());
                        break;
                    case (int)ModuleKind.trs:
                        body.SetMesh(ModelKind.M3Ghost, GetSizeX());
                        break;
                    case (int)ModuleKind.arch:
                        body.SetMesh(ModelKind.M4Ghost, GetSizeX());
                        break;
                    case (int)ModuleKind.central:
                        body.SetMesh(ModelKind.M5Ghost, GetSizeX());
                        break;
                }
            }
            else if (texKind == TexKinds.on || texKind == TexKinds.off) {
                switch (kind) {
                    case (int)ModuleKind.l1:
                        body.SetMesh(ModelKind.M1, GetSizeX());
                        break;
                    case (int)ModuleKind.l2:
                        body.SetMesh(ModelKind.M2, GetSizeX());
                        break;
                    case (int)ModuleKind.trs:
                        body.SetMesh(ModelKind.M3, GetSizeX());
                        break;
                    case (int)ModuleKind.arch:
                        body.SetMesh(ModelKind.M4, GetSizeX());
                        break;
                    case (int)ModuleKind.central:
                        body.SetMesh(ModelKind.M5, GetSizeX());
                        break;
                }
            }
            else if (texKind == TexKinds.hole) {
                switch (kind) {
                    case (int)ModuleKind.l1:
                        body.SetMesh(ModelKind.M1H, GetSizeX());
                        break;
                    case (int)ModuleKind.l2:
                        body.SetMesh(ModelKind.M2H, GetSizeX());
                        break;
                    case (int)ModuleKind.trs:
                        body.SetMesh(ModelKind.M3H, GetSizeX());
                        break;
                    case (int)ModuleKind.arch:
                        body.SetMesh(ModelKind.M4H, GetSizeX());
                        break;
                    case (int)ModuleKind.central:
                        body.SetMesh(ModelKind.M5H, GetSizeX());
                        break;
                }
            }
            else if (texKind == TexKinds.lens) {
                if (isOut) {
                    switch (kind) {
                        case (int)ModuleKind.l1:
                            body.SetMesh(ModelKind.M1L_out, GetSizeX());
                            break;
                        case (int)ModuleKind.l2:
                            body.SetMesh(ModelKind.M2L_out, GetSizeX());
                            break;
                        case (int)ModuleKind.trs:
                            body.SetMesh(ModelKind.M3L_out, GetSizeX());
                            break;
                        case (int)ModuleKind.arch:
                            body.SetMesh(ModelKind.M4L_out, GetSizeX());
                            break;
                        case (int)ModuleKind.central:
                            body.SetMesh(ModelKind.M5L_out, GetSizeX());
                            break;
                    }
                }
                else {
                    switch (kind) {
                        case (int)ModuleKind.l1:
                            body.SetMesh(ModelKind.M1L_in, GetSizeX());
                            break;
                        case (int)ModuleKind.l2:
                            body.SetMesh(ModelKind.M2L_in, GetSizeX());
                            break;
                        case (int)ModuleKind.trs:
                            body.SetMesh(ModelKind.M3L_in, GetSizeX());
                            break;
                        case (int)ModuleKind.arch:
                            body.SetMesh(ModelKind.M4L_in, GetSizeX());
                            break;
                        case (int)ModuleKind.central:
                            body.SetMesh(ModelKind.M5L_in, GetSizeX());
                            break;
                    }
                }
            }
            else if (texKind == TexKinds.fk) {
                if (isOut) {
                    switch (kind) {
                        case (int)ModuleKind.l1:
                            body.SetMesh(ModelKind.M1FK_out, GetSizeX());
                            break;
                        case (int)ModuleKind.l2:
                            body.SetMesh(ModelKind.M2FK_out, GetSizeX());
                            break;
                        case (int)ModuleKind.trs:
                            body.SetMesh(ModelKind.M3FK_out, GetSizeX());
                            break;
                        case (int)ModuleKind.arch:
                            body.SetMesh(ModelKind.M4FK_out, GetSizeX());
                            break;
                        case (int)ModuleKind.central:
                            body.SetMesh(ModelKind.M5FK_out, GetSizeX());
                            break;
                    }
                }
                else {
                    switch (kind) {
                        case (int)ModuleKind.l1:
                            body.SetMesh(ModelKind.M1FK_in, GetSizeX());
                            break;
                        case (int)ModuleKind.l2:
                            body.SetMesh(ModelKind.M2FK_in, GetSizeX());
                            break;
                        case (int)ModuleKind.trs:
                            body.SetMesh(ModelKind.M3FK_in, GetSizeX());
                            break;
                        case (int)ModuleKind.arch:
                            body.SetMesh(ModelKind.M4FK_in, GetSizeX());
                            break;
                        case (int)ModuleKind.central:
                            body.SetMesh(ModelKind.M5FK_in, GetSizeX());
                            break;
                    }
                }
            }
            else if (texKind == TexKinds.fkse) {
                if (isOut) {
                    switch (kind) {
                        case (int)ModuleKind.l1:
                            body.SetMesh(ModelKind.M1FKSE_out, GetSizeX());
                            break;
                        case (int)ModuleKind.l2:
                            body.SetMesh(ModelKind.M2FKSE_out, GetSizeX());
                            break;
                        case (int)ModuleKind.trs:
                            body.SetMesh(ModelKind.M3FKSE_out, GetSizeX());
                            break;
                        case (int)ModuleKind.arch:
                            body.SetMesh(ModelKind.M4FKSE_out, GetSizeX());
                            break;
                        case (int)ModuleKind.central:
                            body.SetMesh(ModelKind.M5FKSE_out, GetSizeX());
                            break;
                    }
                }
                else {
                    switch (kind) {
                        case (int)ModuleKind.l1:
                            body.SetMesh(ModelKind.M1FKSE_in, GetSizeX());
                            break;
                        case (int)ModuleKind.l2:
                            body.SetMesh(ModelKind.M2FKSE_in, GetSizeX());
                            break;
                        case (int)ModuleKind.trs:
                            body.SetMesh(ModelKind.M3FKSE_in, GetSizeX());
                            break;
                        case (int)ModuleKind.arch:
                            body.SetMesh(ModelKind.M4FKSE_in, GetSizeX());
                            break;
                        case (int)ModuleKind.central:
                            body.SetMesh(ModelKind.M5FKSE_in, GetSizeX());
                            break;
                    }
                }
            }

            // Single-size bodies always collide with the plain mesh of their kind at sizeX,
            // whatever hole, lens or fk mesh is rendered.
            switch (kind) {
                case (int)ModuleKind.l1:
                    body.SetCollMesh(ModelsPool.inst
                          .GetMesh(ModelKind.M1, GetSizeX()));
                    break;
                case (int)ModuleKind.l2:
                    body.SetCollMesh(ModelsPool.inst
                          .GetMesh(ModelKind.M2, GetSizeX()));
                    break;
                case (int)ModuleKind.trs:
                    body.SetCollMesh(ModelsPool.inst
                          .GetMesh(ModelKind.M3, GetSizeX()));
                    break;
                case (int)ModuleKind.arch:
                    body.SetCollMesh(ModelsPool.inst
                          .GetMesh(ModelKind.M4, GetSizeX()));
                    break;
                case (int)ModuleKind.central:
                    body.SetCollMesh(ModelsPool.inst
                          .GetMesh(ModelKind.M5, GetSizeX()));
                    break;
            }
        }
        // Ghost materials always use the on texture kind. The highlight flag is hover or
        // build-chain membership for a ghost and selection for a real module.
        if (isGhost)
            texKind = TexKinds.on;
        body.SetMaterial(
                isGhost,
                isGhost ? (isOver || IsInBuildChain) : isSelected,
                texKind,
                isMultiSize,
                isOut,
                GetSizeX());
        // The glow follows hover or selection, whether or not the module is a ghost.
        body.SetHighLight(isGhost, isOver || isSelected);

        UpdateBodyColor();

        // Ghosts and real bodies go on separate layers taken from Global.
        body.model.gameObject.layer = isGhost ? 
            Global.inst.layerGhost : Global.inst.layerBody;
    }
    /// <summary>
    /// Ghost bodies keep the material they already have. A real module takes its palette color for
    /// the current animation step from its style, with emission 0 for black and 1 for any other
    /// color.
    /// </summary>
    public void UpdateBodyColor() {
        if (isGhost)
            return;
        TexKinds texKind = Global.inst.GetTexKind(style.texKind);
        Color col = Global.inst.colors[
            Global.inst.GetColorId(
                    style.colors[Anim.inst.CurStep],
                    Anim.inst.CurStep)];
        float emission = col.Equals(Color.black) ? 0f : 1f;

        // During playback the color fades from the previous step's color. The fraction is time /
        // fade, capped at 1, and a fade of 0.1 or less snaps at once. For example, fade 2 and time
        // 0.5 give 0.25, so a change from a lit color to black has emission 0.75.
        if (Anim.inst.IsPlaying) {
            Color prevCol = Global.inst.colors[
                Global.inst.GetColorId(
                        style.colors[Anim.inst.PrevStep],
                        Anim.inst.PrevStep)];
            float prevEmission = prevCol.Equals(Color.black) ? 0f : 1f;
            float lerpValue = Mathf.Min(1f, 
                    Anim.inst.steps[Anim.inst.CurStep].fade > 0.1f ? 
                    Anim.inst.time / Anim.inst.steps[Anim.inst.CurStep].fade :
                    1f);
            col = Color.Lerp(prevCol, col, lerpValue);
            emission = Mathf.Lerp(prevEmission, emission, lerpValue);
        }
        body.SetMaterialColor(col, emission, isDimmed);
    }

    /// <summary>
    /// A module inside a quad lets the quad create the ghosts for its slot; a free module spawns
    /// ghost quads around itself.
    /// </summary>
    public void CreateGhosts() {
        if (parent == null)
            CreateM5Ghosts();
        else
            parent.CreateGhosts(ind);
    }
    /// <summary>
    /// Reuses a quad already within 0.01 units of pos by adding ghosts to it; otherwise spawns a
    /// new quad there. The rotation is not compared.
    /// </summary>
    private void CreateM5Ghost(Vector3 pos, Quaternion rot) {
        foreach (Quad quad in Global.inst.quads) {
            if (Vector3.Distance(quad.transform.position, pos) < 0.01f) {
                quad.CreateGhosts(-1);
                return;
            }
        }
        Quad newq = Instantiate(Global.inst.quadPrefab).GetComponent<Quad>();
        newq.Init(pos, rot, 3, true, false);
    }
    /// <summary>
    /// Three world points at this module's size: one above and forward, and one on each side. Point
    /// i is compared with corner link i in AlignM5Links; the rotations are computed but not
    /// returned.
    /// </summary>
    public Vector3[] GetM5CornerPoss() {
        Vector3[] poss = new Vector3[3];
        Vector3 pos;
        Quaternion rot;

        Global.inst.LocalToGlobal(
            transform,
            new Vector3(0f, 0.7071068f, 0.5f),
            new Vector3(0f, -0f, 0f),
            out pos, out rot, GetSizeX());
        poss[0] = pos;

        Global.inst.LocalToGlobal(
            transform,
            new Vector3(0.5f, 0.0f, 0.0f),
            new Vector3(45f, -45f, 0f),
            out pos, out rot, GetSizeX());
        poss[1] = pos;

        Global.inst.LocalToGlobal(
            transform,
            new Vector3(-0.5f, 0.0f, 0.0f),
            new Vector3(45f, 45f, 0f),
            out pos, out rot, GetSizeX());
        poss[2] = pos;

        return poss;
    }
    /// <summary>
    /// Three world points at this module's size: the module origin and two raised points to either
    /// side. Point i is compared with side link i in AlignM5Links.
    /// </summary>
    public Vector3[] GetM5Poss() {
        Vector3[] poss = new Vector3[3];
        Vector3 pos;
        Quaternion rot;

        Global.inst.LocalToGlobal(
            transform,
            new Vector3(0f, 0f, 0f),
            new Vector3(0f, -0f, 0f),
            out pos, out rot, GetSizeX());
        poss[0] = pos;

        Global.inst.LocalToGlobal(
            transform,
            new Vector3(0.25f, 0.3535532f, 0.25f),
            new Vector3(45f, -45f, 0f),
            out pos, out rot, GetSizeX());
        poss[1] = pos;

        Global.inst.LocalToGlobal(
            transform,
            new Vector3(-0.25f, 0.3535532f, 0.25f),
            new Vector3(45f, 45f, 0f),
            out pos, out rot, GetSizeX());
        poss[2] = pos;

        return poss;
    }
    /// <summary>
    /// Spawns or extends a ghost quad at each of three poses: one below the module and two further
    /// out to the sides than the GetM5Poss points.
    /// </summary>
    private void CreateM5Ghosts() {
        Vector3 pos;
        Quaternion rot;

        Global.inst.LocalToGlobal(
            transform,
            new Vector3(0f, -0.5f, 0f),
            new Vector3(0f, -0f, 0f),
            out pos, out rot, GetSizeX());
        CreateM5Ghost(pos, rot);

        Global.inst.LocalToGlobal(
            transform,
            new Vector3(0.6035533f, 0.3535532f, 0.6035533f),
            new Vector3(45f, -45f, 0f),
            out pos, out rot, GetSizeX());
        CreateM5Ghost(pos, rot);

        Global.inst.LocalToGlobal(
            transform,
            new Vector3(-0.6035533f, 0.3535532f, 0.6035533f),
            new Vector3(45f, 45f, 0f),
            out pos, out rot, GetSizeX());
        CreateM5Ghost(pos, rot);
    }

    /// <summary>
    /// The kind's center marker is taken in local space, its Y scaled by the sizeY scale and its Z
    /// by the sizeX scale, and then transformed to world space through the marker's parent.
    /// </summary>
    public Vector3 GetCenter() {
        Vector3 pos = center[Kind-1].localPosition;
        pos.y *= Global.inst.GetScale(GetSizeY());
        pos.z *= Global.inst.GetScale(GetSizeX());

        return center[Kind-1].parent.TransformPoint(pos);
    }

    /// <summary>
    /// The label is offered only while the module is present.
    /// </summary>
    public bool IsShowArticle() {
        return IsPresent;
    }
    public bool IsArticleVisible() {
        return isArticleVisible;
    }
    public ArticleKinds GetArticleKind() {
        return ArticleKinds.text;
    }
    /// <summary>
    /// The label text is the kind number.
    /// </summary>
    public string GetArticle() {
        return kind.ToString();
    }
    public Vector3 GetArticlePos() {
        return GetCenter();
    }
    public float GetVisChangeTime() {
        return visChangeTime;
    }

    /// <summary>
    /// Casts a ray from the module center toward the main camera, starting 0.05 units along it so
    /// the hit test begins just off the center point. The ray runs the full center-to-camera
    /// distance, and any collider hit hides the label. A change in visibility records the time.
    /// </summary>
    public void UpdateArticleVisibility() {
        Vector3 pos = GetArticlePos();
        Vector3 delta = Camera.main.transform.position - pos;
        Vector3 dir = delta.normalized;
        pos += dir * 0.05f;
        RaycastHit hit;

        bool wasVisible = isArticleVisible;
        isArticleVisible = !Physics.Raycast(pos, dir, out hit, delta.magnitude);

        if (isArticleVisible != wasVisible)
            visChangeTime = Time.time;
    }

    /// <summary>
    /// One visited list is shared across the walks from every module, so each module is processed
    /// at most once per call.
    /// </summary>
    public static void SyncInOut() {
        List<Module> synced = new List<Module>();
        foreach (Module module in Global.inst.modules) 
            SyncInOutRecursive(module, synced);
    }
    /// <summary>
    /// Walks only the connector network reachable from one module.
    /// </summary>
    public static void SyncInOutFromModule(Module module) {
        List<Module> synced = new List<Module>();
        SyncInOutRecursive(module, synced);
    }
    /// <summary>
    /// Stops at modules whose texture has no in/out variant, at multi-size modules, at ones already
    /// visited and at ghosts. Otherwise it collects every module owning one of its three
    /// connectors, itself included but skipped as already visited, and sets each unvisited
    /// neighbour's isOut to match or oppose its own, depending on whether their bodies face the
    /// same side.
    /// </summary>
    public static void SyncInOutRecursive(Module module, List<Module> synced) {
        if (!Global.inst.IsInOutKind(
                    Global.inst.GetTexKind(module.style.texKind)))
            return;
        if (module.isMultiSize)
            return;
        if (synced.Contains(module))
            return;
        if (module.isGhost)
            return;

        synced.Add(module);

        List<Module> linked = new List<Module>();

        // The three connectors are read without a null check, so a module that gets this far needs
        // all three set.
        foreach (GameObject o in module.conRight.owners) {
            Module m = o.GetComponent<Module>();
            if (!linked.Contains(m))
                linked.Add(m);
        }
        foreach (GameObject o in module.conLeft.owners) {
            Module m = o.GetComponent<Module>();
            if (!linked.Contains(m))
                linked.Add(m);
        }
        foreach (GameObject o in module.conCenter.owners) {
            Module m = o.GetComponent<Module>();
            if (!linked.Contains(m))
                linked.Add(m);
        }

        foreach (Module lModule in linked) {
            if (synced.Contains(lModule))
                continue;

            bool wasOut = lModule.isOut;
            Vector3 forward = module.body.transform.forward;
            // Kind 5 faces lean 22.5 degrees about their right axis, the tilt UpdateModels gives
            // their lower edge, so the same tilt is applied here before the facing directions are
            // compared.
            if (module.kind == (int)ModuleKind.central) {
                // The Debug.DrawLine calls only draw the compared directions in the editor for 10
                // seconds.
                forward = Quaternion.AngleAxis(
                        22.5f, module.transform.right) * forward; 
                Debug.DrawLine(
                        module.transform.position,
                        module.transform.position + forward * 100f, 
                        Color.blue, 10f);
            }
            Vector3 lForward = lModule.body.transform.forward;
            if (lModule.kind == (int)ModuleKind.central) {
                lForward = Quaternion.AngleAxis(
                        22.5f, lModule.transform.right) * lForward; 
                Debug.DrawLine(
                        lModule.transform.position,
                        lModule.transform.position + lForward * 100f, 
                        Color.cyan, 10f);
            }
            // A neighbour facing the same side copies isOut, and one facing the other side takes
            // the opposite value. The value is set before the recursive call checks that
            // neighbour, so a multi-size or ghost neighbour is updated too but is not walked past.
            if (Connector.SameSide(forward, lForward))
                lModule.isOut = module.isOut;
            else
                lModule.isOut = !module.isOut;

            // The body is rebuilt only when the value changed, because isOut picks the mesh
            // variant.
            if (lModule.isOut != wasOut)
                lModule.UpdateBody();

            SyncInOutRecursive(lModule, synced);
        }
    }
    /// <summary>
    /// Clears every side and corner entry that points at the quad, since one quad can fill more
    /// than one entry.
    /// </summary>
    public void Unlink(Quad quad) {
        for (int i = 0; i < 3; i++) {
            if (linksM5[i] == quad)
                linksM5[i] = null;
            if (linksCornerM5[i] == quad)
                linksCornerM5[i] = null;
        }
    }

    /// <summary>
    /// For each linked quad it finds the slot holding this module and compares that slot's position
    /// with the matching point of this module. A gap over 0.01 units moves the quad by the
    /// difference, rebuilds its models and aligns its own links onward with the same root. Returns
    /// false at once if the quad that would need to move is the root, which ends the chain where it
    /// started.
    /// </summary>
    public bool AlignM5Links(MonoBehaviour root) {
        bool res = true;
        Vector3 [] poss = GetM5Poss();
        Vector3 [] cornerPoss = GetM5CornerPoss();
        for (int i = 0; i < 3; i++) {
            if (linksM5[i] != null) {
                int mInd = -1;
                for (int j = 0; j < 4; j++) {
                    if (linksM5[i].linksM5[j] == this)
                        mInd = j;
                }
                Vector3 pos1 = poss[i];
                Vector3 pos2 = linksM5[i].GetModulePos(mInd);
                Vector3 delta = pos1 - pos2;
                if (Vector3.Distance(pos1, pos2) > 0.01f) {
                    if (linksM5[i] == root)
                        return false;
                    linksM5[i].transform.position += delta;
                    linksM5[i].UpdateModels(true);
                    res = res && linksM5[i].AlignLinks(root);
                }
            }
        }
        // Corner links get the same treatment, with the quad's corner position matched against
        // GetM5CornerPoss.
        for (int i = 0; i < 3; i++) {
            if (linksCornerM5[i] != null) {
                int mInd = -1;
                for (int j = 0; j < 4; j++) {
                    if (linksCornerM5[i].linksCornerM5[j] == this)
                        mInd = j;
                }
                Vector3 pos1 = cornerPoss[i];
                Vector3 pos2 = linksCornerM5[i].GetCornerPos(mInd);
                Vector3 delta = pos1 - pos2;
                if (Vector3.Distance(pos1, pos2) > 0.01f) {
                    if (linksCornerM5[i] == root)
                        return false;
                    linksCornerM5[i].transform.position += delta;
                    linksCornerM5[i].UpdateModels(true);
                    res = res && linksCornerM5[i].AlignLinks(root);
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Shown in the component's context menu in the inspector so the connector sync can be run by
    /// hand on this module.
    /// </summary>
    [ContextMenu("SyncModuleConnectors")]
    public void DebugSyncConnectors() {
        bool modified = false;
        Connector.SyncModuleConnectors(this, out modified, true);
    }

    private void Update() {

    }
}

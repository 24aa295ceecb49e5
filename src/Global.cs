/*
 * Holds the scene-wide state of a modular model editor as a singleton and coordinates the editing
 * operations on it. Edits to size, texture kind and colour apply to the selected modules when
 * there is a selection, and otherwise to the global style or size. Most edits end with the same
 * chain: UpdateMultiSize, OnStructureChanged or OnColorChanged, then OnChanged. OnStructureChanged
 * recomputes connectors, caps, legs, bounds and the floor, and OnChanged stores an undo snapshot.
 * It also creates new models, opens and saves files, takes photos and screenshots, exports OBJ,
 * and toggles the view modes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SFB;
using System.IO;

public class Global : MonoBehaviour
{

    /// <summary>
    /// Set in Awake, so other components can reach it only after this object has awoken.
    /// </summary>
    public static Global inst;

    public Material matBodyInvis, matBody, matBodyMultiSize, matBodyLens;
    public Material matLensMetal, matGlossMetal;
    public Material matGhost, matGhostMultiSize, matGhostOver, matGhostOverMultiSize;
    public Material matGhostStatel, matGhostStatelOver;
    public Material stripMatNonDraft, stripMatDraft;
    public Material matSkybox;

    /// <summary>
    /// Palette indexed by colour ids; style.colors holds one such id per animation step.
    /// </summary>
    public Color[] colors;

    public GameObject quadPrefab;
    public GameObject modulePrefab;
    public GameObject stripPrefab;
    public GameObject dragHandlePrefab;
    public GameObject spherePrefab;

    public List<Strip> strips;
    public List<Quad> quads;
    public List<Module> modules;

    /// <summary>
    /// Combined world bounds of the model, recomputed by UpdateBounds and used to place and size
    /// the floor.
    /// </summary>
    public Bounds bounds { get; private set; }
    public ModuleStyle style { get; private set; }
    
    /// <summary>
    /// Each read increments the counter, so reading twice gives two different ids; the first read
    /// returns 1.
    /// </summary>
    public int ModuleId { get
        {
            lastModuleId++;
            return lastModuleId;
        } }
    
    public string SizeString { get
        {
            return SizeToString(Size);
        } }
    /// <summary>
    /// Maps size indices 0 to 3 to their labels; any other value, including -1, falls through to
    /// "180".
    /// </summary>
    public string SizeToString(int size)
    {
        return size == 0 ? "360" : size == 1 ? "300" : size == 2 ? "240" : "180";
    }
    public float scale { get; private set; }
    /// <summary>
    /// Returns the scale for a size index relative to size 0, where -1 means the current Size. The
    /// four values follow the label ratios, for example 240/360 = 4/6 for size 2. Any unknown index
    /// gives 0.
    /// </summary>
    public float GetScale(int size)
    {
        switch (size == -1 ? Size : size)
        {
            case 0: return 1f;
            case 1: return 5f/6f;
            case 2: return 4f/6f;
            case 3: return 3f/6f;
        }
        return 0f;
    }

    public float orbitSpeed = 1f;
    public float legMaxDist = 0.1f;

    public Light light;

    public UnityEngine.PostProcessing.PostProcessingProfile ppNonDraft;
    public UnityEngine.PostProcessing.PostProcessingProfile ppDraft;

    /// <summary>
    /// Layer indices are paired with bit masks for raycasts; for example, if the Body layer were 8,
    /// layerMaskBody would be 1 &lt;&lt; 8 = 256.
    /// </summary>
    public int layerBody, layerMaskBody;
    public int layerGhost, layerMaskBodyGhost;
    public int layerStatel, layerMaskLaser;

    public Transform TransHelper;

    public ReflectionProbe refProbe;

    int lastModuleId;
    public bool isMultiSize;
    /// <summary>
    /// Current global size index, changed only through the Size setter, which also rescales the
    /// model.
    /// </summary>
    int _size;
    public int Size
    {
        get
        {
            return _size;
        }
        set
        {
            // Setting the same size only refreshes the UI, without rescaling or writing undo data.
            if (_size == value)
            {
                UI.inst.SelectCurSize();
                return;
            }
            DestroyGhosts();
            // The old scale has to be read before scale is updated, because their ratio drives the
            // rescale.
            float lastScale = scale;
            _size = value;
            UI.inst.SelectCurSize();
            scale = GetScale(_size);
            Vector3 c = bounds.center;
            // Quad and module positions are scaled about the bounds centre by the new-to-old
            // ratio. For example, going from size 0 (scale 1) to size 2 (scale 4/6) gives commonK
            // = 0.667, so a quad at centre + (3,0,0) moves to centre + (2,0,0).
            float commonK = scale / lastScale;
            // When a sphere exists, it rebuilds its own model and handles instead of having the
            // quads and modules moved here.
            if (Sphere.inst)
            {
                Sphere.inst.UpdateModel();
                Sphere.inst.UpdateDragHandles();
            }
            else
            {
                foreach (Quad quad in quads)
                {
                    Vector3 pos = quad.transform.position - c;
                    pos *= commonK;
                    quad.transform.position = c + pos;
                }
                foreach (Module mod in modules)
                {
                    Vector3 pos = mod.transform.position - c;
                    pos *= commonK;
                    mod.transform.position = c + pos;
                    mod.Ind = mod.Ind;
                    // A module counts as multi-size when its X and Y sizes differ.
                    mod.IsMultiSize = mod.GetSizeX() != mod.GetSizeY();
                    mod.ReleaseModels();
                    mod.UpdateModels();
                    mod.UpdateBody();
                }
            }
            if (isMultiSize)
            {
                Quad.AlignAllLinks();
            }
            UpdateMultiSize();
            // Module data and connector data are applied again from the current undo snapshot
            // after the rescale.
            Save.inst.ApplyAllModuleData(Save.inst.undo[Save.inst.curUndoInd]);
            Save.inst.ApplyCurrentConnectorData();
            OnStructureChanged();
        }
    }

    /// <summary>
    /// Applies a size to each selected module, or to the whole model through the Size setter when
    /// nothing is selected.
    /// </summary>
    public void SetSize(int value)
    {
        if (Select.inst.selected.Count > 0)
        {
            // Passing false converts any sphere to loose quads first, whether or not something is
            // selected.
            OnCustomize(false);
            DestroyGhosts();
            for (int i = 0; i < Select.inst.selected.Count; i++)
            {
                Module m = Select.inst.selected[i];
                m.Size = value;
            }
            isMultiSize = true;
            // If the links cannot be aligned after the per-module change, the current undo
            // snapshot is reloaded. The early return skips OnChanged, so the failed attempt adds
            // no undo entry.
            if (!Quad.AlignAllLinks())
            {
                UI.inst.ShowMessage("Can't change axis size!", Color.red);
                Save.inst.LoadModel(Save.inst.undo[Save.inst.curUndoInd]);
                return;
            }
            Save.inst.ApplyCurrentConnectorData();
            UpdateMultiSize();
            OnStructureChanged();
            
        }
        else
        {
            Size = value;
        }
        UI.inst.SelectCurSize();
        OnChanged();
    }

    /// <summary>
    /// With a selection, each selected module's size is set to -1. With no selection, the per-axis
    /// sizes on every quad and every root module go back to -1 and multi-size mode is turned off.
    /// </summary>
    public void ResetSize()
    {
        if (Select.inst.selected.Count > 0)
        {
            DestroyGhosts();
            foreach (Module m in Select.inst.selected)
            {
                m.Size = -1;
            }
            // Same failure handling as in SetSize: show a message, reload the current undo state,
            // and return without saving undo.
            if (!Quad.AlignAllLinks())
            {
                UI.inst.ShowMessage("Can't change axis size!", Color.red);
                Save.inst.LoadModel(Save.inst.undo[Save.inst.curUndoInd]);
                return;
            }
            Save.inst.ApplyCurrentConnectorData();
            OnStructureChanged();
        }
        else
        {
            foreach (Quad quad in quads)
            {
                quad.sizeX = -1;
                quad.sizeY = -1;
                quad.UpdateMultisize();
            }
            foreach (Module mod in modules)
            {
                // Only modules with no Parent are reset here.
                if (mod.Parent == null)
                {
                    mod.sizeX = -1;
                    mod.sizeY = -1;
                    mod.UpdateSizes();
                }
            }
            isMultiSize = false;
            UpdateMultiSize();
            DestroyGhosts();
            Quad.AlignAllLinks();
            OnStructureChanged();
        }
        UI.inst.SelectCurSize();
        OnChanged();
    }

    /// <summary>
    /// The UI mode is refreshed on every call, but the texture and edge work runs only in
    /// multi-size mode.
    /// </summary>
    public void UpdateMultiSize()
    {
        UI.inst.UpdateActiveMode();
        if (!isMultiSize)
        {
            return;
        }
        foreach (Quad quad in quads)
        {
            if (quad.isMultiSize)
            {
                quad.UnifyTexStyle();
            }
        }
        foreach (Module mod in modules)
        {
            if (mod.IsMultiSize)
            {
                mod.edgeDown.EnableArticle();
            }
        }
    }

    bool isStatelMode;
    public bool IsStatelMode
    {
        get
        {
            return isStatelMode;
        }
        // Switching this mode makes the connectors be resolved again.
        set
        {
            isStatelMode = value;
            ModelsPool.inst.ResolveConnectors();
        }
    }

    public bool isOrbitMode;
    bool isDraftMode;
    public bool isArticles;

    public float orbitModeStartTime;
    public bool isHQ;
    public bool isEnv;
    public bool isEnvLoaded;

    public bool IsShowHandles = true;

    public bool isShadows = true;

    /// <summary>
    /// Sets up the empty lists, the default style (colour id 1 for step 0, texture kind "on") and
    /// the layer masks before any Start runs.
    /// </summary>
    void Awake()
    {
        inst = this;
        strips = new List<Strip>();
        quads = new List<Quad>();
        modules = new List<Module>();
        bounds = new Bounds(Vector3.zero, Vector3.one);
        style = new ModuleStyle(true);
        style.colors[0] = 1;
        style.texKind = TexKinds.on;
        scale = 1f;
        layerBody = LayerMask.NameToLayer("Body");
        layerMaskBody = 1 << layerBody;
        layerGhost = LayerMask.NameToLayer("Ghost");
        layerMaskBodyGhost = (1 << layerBody) | (1 << layerGhost);
        layerStatel = LayerMask.NameToLayer("Statel");
        layerMaskLaser = LayerMask.GetMask("UI","Body","Ghost","Statel","Handle");
        Application.targetFrameRate = 60;
    }

    /// <summary>
    /// Builds the initial empty model through the same BeginNew and EndNew path used for new
    /// models.
    /// </summary>
    void Start()
    {
        QualitySettings.SetQualityLevel(0);
        BeginNew();
        EndNew();
        UpdateFloor();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Delete))
        {
            Clear();
        }
        if (Input.GetKeyDown(KeyCode.Z))
        {
            Save.inst.LoadUndo();
        }
        // Orbit speed ramps up linearly over 3 seconds. For example, 1.5 s after orbit starts, k =
        // 0.5, so the camera turns at half of orbitSpeed.
        if (isOrbitMode)
        {
            float k = Mathf.Clamp01((Time.time-orbitModeStartTime) / 3f);
            CamControl.inst.angleX += orbitSpeed * Time.deltaTime * k;
            if (isEnv)
            {
                // With an environment loaded, the skybox turns the opposite way by the same
                // amount.
                matSkybox.SetFloat("_Rotation", matSkybox.GetFloat("_Rotation")-orbitSpeed * Time.deltaTime * k);
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(bounds.center, bounds.size);
    }

    /// <summary>
    /// Clears the selection, removes any sphere, then destroys every quad and module.
    /// </summary>
    public void Clear()
    {
        Select.inst.Clear();
        if (Sphere.inst)
        {
            Sphere.inst.Destroy();
        }
        // Each loop keeps destroying the first item, so it ends only if Destroy removes the item
        // from its list.
        while (quads.Count > 0)
        {
            quads[0].Destroy();
        }
        while (modules.Count > 0)
        {
            modules[0].Destroy();
        }
    }

    /// <summary>
    /// Each call stores an undo snapshot, so callers run it once after a complete edit.
    /// </summary>
    public void OnChanged()
    {
        Save.inst.SaveUndo();
        UpdateArticles();
    }
    public void OnTexChanged()
    {
        ModelsPool.inst.ResolveConnectors();
    }
    /// <summary>
    /// Caps and legs are updated in two passes with a bounds update after each. The second pass
    /// runs against the bounds produced by the first, and the floor is then placed from the final
    /// bounds.
    /// </summary>
    public void OnStructureChanged()
    {
        Module.SyncInOut();
        ModelsPool.inst.ResolveConnectors();
        Connector.UpdateCaps(true);
        Connector.UpdateLegs(true);
        UpdateBounds();
        Connector.UpdateCaps(false);
        Connector.UpdateLegs(false);
        UpdateBounds();
        UpdateFloor();
    }
    public void OnColorChanged()
    {
        UpdateFloorColor();
        Anim.inst.UpdateButtons();
    }
    /// <summary>
    /// With true, a sphere is converted to loose parts only when something is selected; with false,
    /// any existing sphere is converted.
    /// </summary>
    public void OnCustomize(bool ifSelected = true)
    {
        if (ifSelected)
        {
            if (Select.inst.selected.Count > 0)
            {
                if (Sphere.inst)
                {
                    ConvertSphere();
                }
            }
        }
        else
        {
            if (Sphere.inst)
            {
                ConvertSphere();
            }
        }
    }

    /// <summary>
    /// Starts from a 2-unit cube at the origin. The first strip or module found replaces it instead
    /// of being added to it, so the default cube does not inflate the result.
    /// </summary>
    public void UpdateBounds()
    {
        Bounds b = new Bounds(Vector3.zero, Vector3.one * 2f);
        bool initialized = false;
        // Strips count towards the bounds only while the sphere is in drag mode, and only the
        // active ones.
        if (Sphere.inst != null && Sphere.inst.isDragMode)
        {
            foreach (Strip strip in strips)
            {
                if (strip.gameObject.activeSelf)
                {
                    if (!initialized)
                    {
                        b = strip.model.GetComponent<MeshRenderer>().bounds;
                        initialized = true;
                    }
                    else
                    {
                        b.Encapsulate(strip.model.GetComponent<MeshRenderer>().bounds);
                    }
                }
            }
        }
        foreach (Module mod in modules)
        {
            // Modules that are not present are left out of the bounds.
            if (!mod.IsPresent)
            {
                continue;
            }
            if (!initialized)
            {
                b = mod.GetBody.render.bounds;
                initialized = true;
            }
            else
            {
                b.Encapsulate(mod.GetBody.render.bounds);
            }
        }
        // Connector parts and E1 to E3 models are always encapsulated. If no strip or module set
        // the starting box, the default cube therefore stays inside the result.
        List<Model> mds = ModelsPool.inst.GetModels(ModelKind.Connector);
        foreach (Model mod in mds)
        {
            Connector con = (Connector)mod;
            if (con.conModel != null)
            {
                b.Encapsulate(con.conModel.renderers[0].bounds);
            }
            if (con.capModel != null)
            {
                b.Encapsulate(con.capModel.renderers[0].bounds);
            }
            if (con.legModel != null)
            {
                b.Encapsulate(con.legModel.renderers[0].bounds);
            }
        }
        foreach (Model mod in ModelsPool.inst.GetModels(ModelKind.E1))
        {
            b.Encapsulate(mod.renderers[0].bounds);
        }
        foreach (Model mod in ModelsPool.inst.GetModels(ModelKind.E2))
        {
            b.Encapsulate(mod.renderers[0].bounds);
        }
        foreach (Model mod in ModelsPool.inst.GetModels(ModelKind.E3))
        {
            b.Encapsulate(mod.renderers[0].bounds);
        }
        bounds = b;
    }

    /// <summary>
    /// Sizes the floor to the bounds and puts it at the bottom centre of the bounds.
    /// </summary>
    public void UpdateFloor()
    {
        Vector3 floorPos = Floor.inst.transform.position;
        Floor.inst.Size = bounds.size;
        Floor.inst.transform.position = bounds.center - Vector3.up * bounds.extents.y;
        // The VR rig moves up or down with the floor so the user keeps the same height above it.
        // This is skipped while dragging a handle whose axis points down (y < -0.5).
        bool isDraggingHandle = VRControl.inst.laser.overHandle != null
            && VRControl.inst.laser.overHandle.isDragging
            && VRControl.inst.laser.overHandle.axis.y < -0.5f;
        if (!isDraggingHandle)
        {
            // For example, if the floor drops from y = 0 to y = -0.3, the rig moves down by 0.3.
            float diff = Floor.inst.transform.position.y - floorPos.y;
            VRControl.inst.transform.position += Vector3.up * diff;
        }
    }

    public void UpdateFloorColor()
    {
        // Uses the global style's colour for the current step as the floor colour.
        Color c = colors[style.colors[Anim.inst.CurStep]];
        if (Anim.inst.IsPlaying)
        {
            Color prevc = colors[style.colors[Anim.inst.PrevStep]];
            // The colour fades from the previous step over the current step's fade time. For example,
            // with a fade of 2 and a time of 0.5, it is 25% of the way. Fades of 0.1 or less
            // switch instantly.
            c = Color.Lerp(prevc, c, Mathf.Min(1f, 
                (Anim.inst.steps[Anim.inst.CurStep].fade>0.1f)
                ?(Anim.inst.time / Anim.inst.steps[Anim.inst.CurStep].fade) : 1f));
        }
        Floor.inst.Color = c;
    }

    /// <summary>
    /// Loops run from the end because destroying a ghost module changes the modules list while the
    /// loop is still walking it.
    /// </summary>
    public void DestroyGhosts()
    {
        for (int ind = quads.Count - 1; ind >= 0; ind--)
        {
            quads[ind].DestroyGhosts();
        }
        for (int ind = modules.Count - 1; ind >= 0; ind--)
        {
            if (modules[ind].IsGhost)
            {
                modules[ind].Destroy();
            }
        }
    }

    /// <summary>
    /// Resets every strip's connections, then checks each unordered pair once. For example, 4
    /// strips give 6 checks. Drag handles are refreshed only after all pairs are done.
    /// </summary>
    public void CheckAllStripConnections()
    {
        foreach (Strip strip in strips)
        {
            strip.ResetConnections();
        }
        for (int i = 0; i < strips.Count - 1; i++)
        {
            for (int j = i + 1; j < strips.Count; j++)
            {
                strips[i].CheckStripConnection(strips[j]);
            }
        }
        foreach (Strip s in strips)
        {
            s.UpdateDragHandles();
        }
    }

    /// <summary>
    /// Rotates pos about point. For example, with a 90° turn about Y, pos (1,0,0) about the origin
    /// becomes (0,0,-1).
    /// </summary>
    public static Vector3 RotateAround(Vector3 pos, Vector3 point, Quaternion rot)
    {
        return rot * (pos - point) + point;
    }

    /// <summary>
    /// XOR of the three tests: (0,-1,0) gives true, while (0.7,0.7,0) gives false because no
    /// component is ±1.
    /// </summary>
    public static bool IsAxisAligned(Vector3 dir)
    {
        return Mathf.Approximately(Mathf.Abs(dir.x), 1f) ^ Mathf.Approximately(Mathf.Abs(dir.y), 1f) ^ Mathf.Approximately(Mathf.Abs(dir.z), 1f);
    }

    /// <summary>
    /// Unity's Vector3 == compares approximately, so axes that are close to exact still map; any
    /// other direction gives unknown.
    /// </summary>
    public static AxisID AxisToId(Vector3 axis)
    {
        if (axis == Vector3.right)
        {
            return AxisID.x;
        }
        else if (axis == -Vector3.right)
        {
            return AxisID.mx;
        }
        else if (axis == Vector3.up)
        {
            return AxisID.y;
        }
        else if (axis == -Vector3.up)
        {
            return AxisID.my;
        }
        else if (axis == Vector3.forward)
        {
            return AxisID.z;
        }
        else if (axis == -Vector3.forward)
        {
            return AxisID.mz;
        }
        return AxisID.unknown;
    }

    /// <summary>
    /// Inverse of AxisToId; unknown or any other id gives the zero vector.
    /// </summary>
    public static Vector3 IdToAxis(AxisID id)
    {
        if (id == AxisID.x)
        {
            return Vector3.right;
        }
        else if (id == AxisID.mx)
        {
            return -Vector3.right;
        }
        else if (id == AxisID.y)
        {
            return Vector3.up;
        }
        else if (id == AxisID.my)
        {
            return -Vector3.up;
        }
        else if (id == AxisID.z)
        {
            return Vector3.forward;
        }
        else if (id == AxisID.mz)
        {
            return -Vector3.forward;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Converts a sphere first if something is selected, removes the selected modules from the last
    /// one back, then clears the selection and runs the usual update chain.
    /// </summary>
    public void RemoveModules()
    {
        OnCustomize(true);
        for (int i = Select.inst.selected.Count-1; i >= 0; i--)
        {
            Select.inst.selected[i].Remove();
        }
        Select.inst.ClearSelection();
        UpdateMultiSize();
        OnStructureChanged();
        OnChanged();
    }

    /// <summary>
    /// Detaches the quads and sphere corner modules from the sphere hierarchy and marks the quads
    /// as standalone. It then destroys all strips and the sphere.
    /// </summary>
    public void ConvertSphere()
    {
        foreach (Quad quad in quads)
        {
            quad.transform.parent = null;
            quad.isAlone = true;
        }
        foreach (Module mod in Sphere.inst.corners)
        {
            mod.transform.parent = null;
        }
        foreach (Strip str in strips)
        {
            Destroy(str.gameObject);
        }
        strips.Clear();
        Destroy(Sphere.inst.gameObject);
        // Unity destroys objects only at the end of the frame, so the reference is cleared now to
        // make the sphere checks fail right away.
        Sphere.inst = null;
    }

    /// <summary>
    /// The parent kind resolves to the global style's kind; every other kind is returned unchanged.
    /// </summary>
    public TexKinds GetTexKind(TexKinds kind)
    {
        if (kind == TexKinds.parent)
        {
            return style.texKind;
        }
        return kind;
    }

    /// <summary>
    /// Lens, fk and fkse are the kinds that have an in/out orientation.
    /// </summary>
    public bool IsInOutKind(TexKinds kind)
    {
        return kind == TexKinds.lens || kind == TexKinds.fk || kind == TexKinds.fkse;
    }

    public void SetTexKind(int kind)
    {
        OnCustomize(true);
        // Choosing an in/out kind that is already active flips the orientation instead. This
        // applies to a single selected module whose resolved kind matches, or to every module when
        // nothing is selected and the global kind matches. The kind is still assigned below either
        // way.
        if (IsInOutKind((TexKinds)kind))
        {
            if (Select.inst.selected.Count == 1 && GetTexKind(Select.inst.selected[0].style.texKind) == (TexKinds)kind)
            {
                Select.inst.selected[0].isOut = !Select.inst.selected[0].isOut;
                Select.inst.selected[0].UpdateBody();
                Module.SyncInOutFromModule(Select.inst.selected[0]);
            }
            else if (Select.inst.selected.Count == 0 && IsInOutKind(style.texKind) && style.texKind == (TexKinds)kind)
            {
                foreach (Module mod in modules)
                {
                    mod.isOut = !mod.isOut;
                    mod.UpdateBody();
                }
            }
        }
        // The chosen kind goes on the selected modules, or on the global style when nothing is
        // selected.
        if (Select.inst.selected.Count > 0)
        {
            foreach (Module mod in Select.inst.selected)
            {
                mod.style.texKind = (TexKinds)kind;
                mod.UpdateBody();
            }
        }
        else
        {
            style.texKind = (TexKinds)kind;
            foreach (Module mod in modules)
            {
                mod.UpdateBody();
            }
        }
        UI.inst.SelectTex((TexKinds)kind);
        UpdateMultiSize();
        OnStructureChanged();
        OnChanged();
    }

    public void ResetTexKind()
    {
        // mods refers to the live list itself, not a copy; every module's kind goes back to
        // inheriting from the parent.
        List<Module> mods = modules;
        if (Select.inst.selected.Count > 0)
        {
            mods = Select.inst.selected;
        }
        foreach (Module mod in mods)
        {
            mod.style.texKind = TexKinds.parent;
            mod.UpdateBody();
        }
        UI.inst.SelectCurTex();
        UpdateMultiSize();
        OnStructureChanged();
        OnChanged();
    }

    /// <summary>
    /// An id of -1 means "inherit": it resolves to the global colour for that animation step.
    /// </summary>
    public int GetColorId(int id, int step)
    {
        if (id == -1)
        {
            return style.colors[step];
        }
        return id;
    }

    /// <summary>
    /// Colours are stored per animation step, so this changes only Anim's current step, on the
    /// selection or on the global style.
    /// </summary>
    public void SetColor(int id)
    {
        OnCustomize(true);
        if (Select.inst.selected.Count > 0)
        {
            foreach (Module mod in Select.inst.selected)
            {
                mod.style.colors[Anim.inst.CurStep] = id;
                mod.UpdateBodyColor();
            }
        }
        else
        {
            style.colors[Anim.inst.CurStep] = id;
            foreach (Module mod in modules)
            {
                mod.UpdateBodyColor();
            }
        }
        UpdateMultiSize();
        OnColorChanged();
        OnChanged();
    }

    public void ResetColor()
    {
        List<Module> mods = modules;
        if (Select.inst.selected.Count > 0)
        {
            mods = Select.inst.selected;
        }
        foreach (Module mod in mods)
        {
            // Sets the current step back to -1, so those modules inherit the global colour again.
            mod.style.colors[Anim.inst.CurStep] = -1;
            mod.UpdateBodyColor();
        }
        UI.inst.SelectCurColor();
        OnColorChanged();
        OnChanged();
    }

    /// <summary>
    /// BeginNew clears the scene and EndNew finishes the structure and undo history; a new shape is
    /// built between them.
    /// </summary>
    public void NewSphere()
    {
        BeginNew();
        Instantiate(spherePrefab);
        Sphere.inst.SetSize(Vector3.one);
        EndNew();
    }

    public void NewTriangle()
    {
        BeginNew();
        GameObject quadObj = Instantiate(quadPrefab);
        quadObj.GetComponent<Quad>().Init(Vector3.zero, Quaternion.identity, 3, false, false);
        quadObj.GetComponent<Quad>().CreateModule(2, false);
        EndNew();
    }

    /// <summary>
    /// Resets to an empty scene with one animation step, size 0 and the default style. Setting Size
    /// through its setter also refreshes the UI and runs the structure update.
    /// </summary>
    public void BeginNew()
    {
        Clear();
        Anim.inst.Clear();
        Anim.inst.AddStep(true);
        Size = 0;
        isMultiSize = false;
        style = new ModuleStyle(true);
        style.colors[0] = 1;
        style.texKind = TexKinds.on;
    }
    /// <summary>
    /// SetColor(1) records an undo entry, and ClearUndo then discards it, so the history starts
    /// from a single snapshot of the new model.
    /// </summary>
    public void EndNew()
    {
        OnStructureChanged();
        SetColor(1);
        CamControl.inst.ResetCamera();
        Save.inst.ClearUndo();
        Save.inst.SaveUndo();
        UI.inst.SelectCurTex();
    }

    /// <summary>
    /// Returns the path unchanged.
    /// </summary>
    public string ProcessPath(string path)
    {
        return path;
    }
    public void OpenFile()
    {
        var paths = StandaloneFileBrowser.OpenFilePanel("Open File", Gallery.inst.galleryFolder, "evocad", false);
        // An empty result or an empty first path means the dialog was cancelled, so nothing is
        // loaded.
        if (paths.Length < 1 || paths[0] == string.Empty)
            return;
        string path = ProcessPath(paths[0]);
        Save.inst.LoadFromFile(path);
    }

    public void SaveToFile()
    {
        // In VR a virtual keyboard is opened in save mode instead of the desktop dialog.
        if (VRControl.inst.isVR)
        {
            VRKeyboard.inst.OpenKeyboard(VRKeyboardMode.save);
            return;
        }
        string path = StandaloneFileBrowser.SaveFilePanel("Save File", Gallery.inst.galleryFolder, "New model", "evocad");
        DoSaveToFile(path);
    }
    /// <summary>
    /// An empty path means the dialog was cancelled.
    /// </summary>
    public void DoSaveToFile(string path)
    {
        if (path == String.Empty)
            return;
        Save.inst.SaveToFile(path);
        //preview save
        string dir = Directory.GetParent(path).Name;
        // Saves into a folder named "Gallery" also write a 960×540 preview image next to the model
        // file.
        if (dir == "Gallery")
        {
            // Drops the last seven characters, which is the length of ".evocad", and adds ".png".
            string prevpath = path.Remove(path.Length - 7, 7) + ".png";
            StartCoroutine(crTakePhoto(prevpath, 960, 540));
        }
    }

    public void SavePhoto()
    {
        if (VRControl.inst.isVR)
        {
            VRKeyboard.inst.OpenKeyboard(VRKeyboardMode.photo);
            return;
        }
        string path = StandaloneFileBrowser.SaveFilePanel("Save Photo", "", "Photo", "png");
        if (path == String.Empty)
            return;
        // Width is fixed at 6000 and height follows the screen aspect; for example, a 1920×1080
        // screen gives 6000 × 0.5625 = 3375.
        int resWidth = 6000;
        int resHeight = (int)(resWidth * ((float)Screen.height / (float)Screen.width));
        StartCoroutine(crTakePhoto(path, resWidth, resHeight));
    }

    /// <summary>
    /// After the frame ends, hides the avatar, handles and vignette, renders the main camera into
    /// an off-screen texture at a 60° field of view, and writes a PNG. The camera target, field of
    /// view and the hidden items are then restored.
    /// </summary>
    public IEnumerator crTakePhoto(string path, int width, int height)
    {
        yield return new WaitForEndOfFrame();
        VRControl.inst.SetAvatarVisible(false);
        SetHandles(false);
        inst.ppNonDraft.vignette.enabled = false;
        float lastFov = Camera.main.fieldOfView;
        RenderTexture rt = new RenderTexture(width, height, 24);
        Camera.main.targetTexture = rt;
        Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
        Camera.main.fieldOfView = 60f;
        Camera.main.Render();
        // ReadPixels reads from the active render texture, so rt must be made active before
        // reading and released afterwards.
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        Camera.main.targetTexture = null;
        Camera.main.fieldOfView = lastFov;
        RenderTexture.active = null;
        Destroy(rt);

        byte[] bytes = screenShot.EncodeToPNG();
        Destroy(screenShot);
        File.WriteAllBytes(path, bytes);
        inst.ppNonDraft.vignette.enabled = true;
        SetHandles(true);
        VRControl.inst.SetAvatarVisible(true);
    }

    public void SaveScreenshot()
    {
        if (VRControl.inst.isVR)
        {
            VRKeyboard.inst.OpenKeyboard(VRKeyboardMode.screenshot);
            return;
        }
        string path = StandaloneFileBrowser.SaveFilePanel("Save Screenshot", "", "Screenshot", "png");
        if (path == String.Empty)
            return;
        StartCoroutine(crSaveScreenshot(path));
    }

    /// <summary>
    /// Hides the UI, handles, vignette and avatar before waiting for the end of frame, so the
    /// captured frame is drawn without them. It then reads the screen at native resolution.
    /// </summary>
    public IEnumerator crSaveScreenshot(string path)
    {
        UI.inst.buttonsParent.SetActive(false);
        UI.inst.ui.vrPartGroup.gameObject.SetActive(false);
        SetHandles(false);
        inst.ppNonDraft.vignette.enabled = false;
        VRControl.inst.SetAvatarVisible(false);
        yield return new WaitForEndOfFrame();
        int resWidth = Screen.width;
        int resHeight = Screen.height;
        Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
        screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
        byte[] bytes = screenShot.EncodeToPNG();
        Destroy(screenShot);
        File.WriteAllBytes(path, bytes);
        UI.inst.buttonsParent.SetActive(true);
        UI.inst.ui.vrPartGroup.gameObject.SetActive(true);
        SetHandles(true);
        inst.ppNonDraft.vignette.enabled = true;
        VRControl.inst.SetAvatarVisible(true);
    }

    public void ExportObj()
    {
        if (VRControl.inst.isVR)
        {
            VRKeyboard.inst.OpenKeyboard(VRKeyboardMode.export);
            return;
        }
        string path = StandaloneFileBrowser.SaveFilePanel("Export model", "", "model", "obj");
        StartCoroutine(crExportOBJ(path));
    }

    /// <summary>
    /// Waits 0.55 s so the export message can appear before the blocking export.
    /// </summary>
    public IEnumerator crExportOBJ(string path)
    {
        if (path == String.Empty)
            yield break;
        UI.inst.ShowMessage("Exporting model to " + Path.GetFileName(path) + "...", Color.white);
        yield return new WaitForSeconds(0.55f);
        List<MeshFilter> meshes = new List<MeshFilter>();
        // Walks every model kind in the pool. Models with no renderers, or whose first material is
        // the invisible body material, are skipped.
        foreach (ModelKind el in Enum.GetValues(typeof(ModelKind)))
        {
            List<Model> mods = ModelsPool.inst.GetModels(el);
            foreach (Model mod in mods)
            {
                if (mod.renderers==null || mod.renderers.Length==0)
                    continue;
                if (mod.renderers[0].sharedMaterials[0] == inst.matBodyInvis)
                    continue;
                MeshFilter mf = null;
                if (mod.filters != null)
                {
                    if (isHQ)
                    {
                        mf = mod.filters[0];
                    }
                    else
                    {
                        // In normal quality the second filter is used when there is one. With a
                        // single filter, Min(1, 0) = 0 picks the first.
                        mf = mod.filters[Mathf.Min(1, mod.filters.Length-1)];
                    }
                }
                if (mf != null && mf.sharedMesh != null)
                {
                    meshes.Add(mf);
                }
            }
        }
        OBJExporter.MeshesToFile(meshes.ToArray(), path);
        GC.Collect();
        UI.inst.HideMessage();
    }

    /// <summary>
    /// Stores the flag and applies it to every drag handle in the scene.
    /// </summary>
    public void SetHandles(bool value)
    {
        IsShowHandles = value;
        foreach (DragHandle h in FindObjectsOfType<DragHandle>())
        {
            h.SetVisible(value);
        }
    }

    public void ToggleShadows()
    {
        isShadows = !isShadows;
        light.gameObject.SetActive(isShadows);
        // Ambient light is 0.5 white with the light on, and is raised to 0.75 when the
        // shadow-casting light is switched off.
        RenderSettings.ambientLight = isShadows ? 0.5f * Color.white : Color.white * 0.75f;
    }

    public bool IsDraftMode { get { return isDraftMode; } }

    /// <summary>
    /// Entering draft mode first turns off the environment. Outside VR it then eases the camera to
    /// orthographic and swaps in the draft post-processing profile. Leaving draft mode eases back
    /// to perspective. Strips, selected modules and the floor then take their draft or normal look.
    /// </summary>
    public void ToggleDraft()
    {
        isDraftMode = !isDraftMode;
        if (isDraftMode && isEnv)
        {
            ToggleEnv();
        }
        UI.inst.SetDraftMode(isDraftMode);
        if (isDraftMode)
        {
            if (!VRControl.inst.isVR && !isEnv)
            {
                CamControl.inst.LerpToOrtho(UI.inst.draftAnimDuration);
                CamControl.inst.GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile = ppDraft;
            }
        }
        else
        {
            CamControl.inst.LerpToPersp(UI.inst.draftAnimDuration);
            CamControl.inst.GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile = ppNonDraft;
        }
        foreach (Strip str in strips)
        {
            str.SetMaterial(isDraftMode ? stripMatDraft : stripMatNonDraft);
        }
        foreach (Module mod in Select.inst.selected)
        {
            mod.UpdateBody();
        }
        Floor.inst.SetDraftMode(isDraftMode);
    }

    /// <summary>
    /// The articles panel is filled from Articles.GenerateArticles(false) when shown, and
    /// UpdateArticles refreshes it after each change.
    /// </summary>
    public void ToggleArticles()
    {
        isArticles = !isArticles;
        if (isArticles)
        {
            UI.inst.ShowArticles(Articles.inst.GenerateArticles(false));
        }
        else
        {
            UI.inst.HideArticles();
        }
    }

    public void UpdateArticles()
    {
        if (isArticles)
        {
            UI.inst.ShowArticles(Articles.inst.GenerateArticles(false));
        }
    }

    /// <summary>
    /// Writes GenerateArticles(true) to a text file line by line, so each '\n' becomes the platform
    /// line ending.
    /// </summary>
    public void Estimate()
    {
        string path = StandaloneFileBrowser.SaveFilePanel("Save estimation", "", "Estimation", "txt");
        if (path == String.Empty)
            return;
        StreamWriter sw = new StreamWriter(path);
        string est = Articles.inst.GenerateArticles(true);
        string[] lines = est.Split('\n');
        foreach (string line in lines)
        {
            sw.WriteLine(line);
        }
        sw.Close();
    }

    public void ToggleStatel()
    {
        IsStatelMode = !IsStatelMode;
        UI.inst.UpdateActiveMode();
    }

    /// <summary>
    /// Starting orbit records the start time used for the speed ramp in Update. In VR it also
    /// switches to fly mode if that is off. The UI mode is refreshed now and again after 5.1 s.
    /// </summary>
    public void ToggleOrbitMode()
    {
        isOrbitMode = !isOrbitMode;
        if (isOrbitMode)
        {
            orbitModeStartTime = Time.time;
            if (VRControl.inst.isVR && !VRControl.inst.isFlyMode)
            {
                VRControl.inst.ToggleFlyMode();
            }
        }
        UI.inst.UpdateActiveMode();
        UI.inst.Invoke("UpdateActiveMode", 5.1f);
    }

    /// <summary>
    /// Alternates between quality levels 0 and 1 based on the current level, separately from the
    /// isHQ flag used for OBJ export.
    /// </summary>
    public void ToggleHQ()
    {
        isHQ = !isHQ;
        if (QualitySettings.GetQualityLevel() == 1)
        {
            QualitySettings.SetQualityLevel(0);
        }
        else
        {
            QualitySettings.SetQualityLevel(1);
        }
    }

    /// <summary>
    /// Turning the environment on opens the gallery in environment mode; isEnvLoaded stays false
    /// until LoadEnv runs. Turning it off removes the skybox, puts the reflection probe back to
    /// realtime at intensity 1, and refreshes every module body.
    /// </summary>
    public void ToggleEnv()
    {
        isEnv = !isEnv;
        isEnvLoaded = false;
        if (isEnv)
        {
            Gallery.inst.OpenGallery(true);
        }
        else
        {
            RenderSettings.skybox = null;
            refProbe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
            refProbe.intensity = 1f;
            foreach (Module mod in modules)
            {
                mod.UpdateBody();
            }
        }
        UI.inst.bEnviron.SetOn(isEnv);
    }

    /// <summary>
    /// Uses the texture as the skybox and bakes the reflection probe from it once at intensity 2,
    /// then refreshes every module body.
    /// </summary>
    public void LoadEnv(Texture2D tex)
    {
        matSkybox.mainTexture = tex;
        RenderSettings.skybox = matSkybox;
        isEnvLoaded = true;
        refProbe.mode = UnityEngine.Rendering.ReflectionProbeMode.Custom;
        refProbe.refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.OnAwake;
        refProbe.RenderProbe();
        refProbe.intensity = 2f;
        foreach (Module mod in modules)
        {
            mod.UpdateBody();
        }
    }

    public void Exit()
    {
        Application.Quit();
    }


    /// <summary>
    /// Uses the shared TransHelper as a temporary child of trans to convert a local pose to world
    /// space. localPos is scaled by GetScale(size), where -1 means the current size. The helper is
    /// detached again after reading its world pose.
    /// </summary>
    public void LocalToGlobal(Transform trans, Vector3 localPos, Vector3 localEuler, out Vector3 pos, out Quaternion rot, int size)
    {
        TransHelper.parent = trans;
        TransHelper.localScale = Vector3.one;
        TransHelper.localEulerAngles = localEuler;
        TransHelper.localPosition = localPos * GetScale(size);
        TransHelper.parent = null;
        pos = TransHelper.position;
        rot = TransHelper.rotation;
    }

}

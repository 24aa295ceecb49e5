using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.PostProcessing;

/// <summary>
/// The start: builds in code what the engine's scene held (the objects, their components and the
/// fields the scene filled in), then leaves the player loop to run them. Every object is built
/// inactive and switched on in an order in which each Awake finds what it uses.
/// </summary>
public static class Startup
{
    static Transform prefabs;
    static int slot;

    public static void Load()
    {
        slot = 0;
        prefabs = Node("Prefabs", null).transform;

        // The main camera, with the scripts the scene put on it.
        GameObject camObj = Node("Main Camera", null);
        camObj.tag = "MainCamera";
        Camera cam = camObj.AddComponent<Camera>();
        cam.fieldOfView = 60f;
        cam.nearClipPlane = 0.005f;
        cam.backgroundColor = Color.black;
        camObj.AddComponent<EnableCameraDepthInForward>();
        PostProcessingBehaviour ppb = camObj.AddComponent<PostProcessingBehaviour>();
        camObj.AddComponent<CamControl>();

        Global global = Node("Global", null).AddComponent<Global>();
        FillGlobal(global);
        ppb.profile = global.ppNonDraft;

        ModelsPool pool = Node("ModelsPool", null).AddComponent<ModelsPool>();
        FillPool(pool);

        // The event system with both input modules; UI switches between them.
        GameObject esObj = Node("EventSystem", null);
        esObj.AddComponent<EventSystem>();
        StandaloneInputModule stdInput = esObj.AddComponent<StandaloneInputModule>();
        CurvedUIInputModule curvedInput = esObj.AddComponent<CurvedUIInputModule>();

        UI ui = BuildPanel("UI", false, stdInput, curvedInput);
        UI uiVR = BuildPanel("UIVR", true, stdInput, curvedInput);
        // The VR menu is a world-space panel on the UI layer, where the laser finds its collider.
        uiVR.gameObject.layer = LayerMask.NameToLayer("UI");
        uiVR.gameObject.AddComponent<BoxCollider>().size = new Vector3(1280f, 720f, 1f);
        ui.ui = uiVR.ui = ui;
        ui.uiVR = uiVR.uiVR = uiVR;

        Save save = Node("Save", null).AddComponent<Save>();
        save.bUndo = Button("bUndo", ui.buttonsParent.transform, () => Save.inst.LoadUndo());
        save.bRedo = Button("bRedo", ui.buttonsParent.transform, () => Save.inst.LoadRedo());

        Select select = Node("Select", null).AddComponent<Select>();
        select.eventSystem = esObj.GetComponent<EventSystem>();

        GameObject floorObj = Node("Floor", null);
        Floor floor = floorObj.AddComponent<Floor>();
        FillFloor(floor);

        GameObject artObj = Node("Articles", null);
        artObj.AddComponent<Articles>();
        GameObject animObj = Node("Anim", null);
        Anim anim = animObj.AddComponent<Anim>();
        FillAnim(anim);
        Gallery gallery = Node("Gallery", null).AddComponent<Gallery>();
        GameObject touchObj = Node("TouchControl", null);
        touchObj.AddComponent<TouchControl>();

        // The headset rig: hands, laser, the VR menu's parent, the message parent and the avatar.
        GameObject rig = Node("VRControl", null);
        rig.AddComponent<CharacterController>();
        // The camera rig puts the hands where the controllers are, each frame before VRControl.
        OVRCameraRig cameraRig = rig.AddComponent<OVRCameraRig>();
        VRControl vr = rig.AddComponent<VRControl>();
        vr.dragRotateSpeed = 100f;
        vr.handRight = Node("HandRight", rig.transform).transform;
        vr.handLeft = Node("HandLeft", rig.transform).transform;
        cameraRig.rightHandAnchor = vr.handRight;
        cameraRig.leftHandAnchor = vr.handLeft;
        vr.uiParent = Node("UIParent", vr.handLeft).transform;
        vr.vrMessageParent = Node("VRMessageParent", rig.transform).transform;
        GameObject laserObj = Node("Laser", vr.handRight);
        LineRenderer line = laserObj.AddComponent<LineRenderer>();
        vr.laser = laserObj.AddComponent<Laser>();
        vr.laser.line = line;
        vr.collPlane = Node("CollPlane", null);
        vr.collPlane.AddComponent<BoxCollider>().size = new Vector3(100f, 0.01f, 100f);
        GameObject haptics = Node("Haptics", prefabs);
        haptics.AddComponent<HapticHelper>();
        vr.hapticsPrefab = haptics;
        GameObject avatarObj = Node("Avatar", rig.transform);
        OvrAvatar avatar = avatarObj.AddComponent<OvrAvatar>();
        avatar.HandRight = Node("AvatarHandRight", avatarObj.transform).AddComponent<OvrAvatarHand>();
        vr.avatar = avatar;
        GameObject ovrObj = Node("OVRManager", null);
        ovrObj.AddComponent<OVRManager>();
        VRInit vrInit = Node("VRInit", null).AddComponent<VRInit>();
        vrInit.OVRManager = ovrObj;
        vrInit.avatar = avatar;

        BuildKeyboard(uiVR);

        // Switched on in the order the Awake calls need: Global before Articles and Save, UI
        // before Save, the camera before VRControl, and the VR panel before the rig that hides it.
        foreach (GameObject go in new GameObject[] { global.gameObject, camObj, pool.gameObject, esObj,
            ui.gameObject, uiVR.gameObject, save.gameObject, select.gameObject, floorObj, artObj, animObj,
            gallery.gameObject, touchObj, vrInit.gameObject, ovrObj })
        {
            go.SetActive(true);
        }
        uiVR.transform.SetParent(vr.uiParent, false);
        // The VR panel's messages show before the eyes: the message parent follows the camera in VR.
        uiVR.message.transform.SetParent(vr.vrMessageParent, false);
        uiVR.message.transform.localPosition = new Vector3(0, 0, 1f);
        uiVR.message.transform.localScale = Vector3.one * 0.0005f;
        vr.collPlane.SetActive(true);
        rig.SetActive(true);
    }

    /// <summary>
    /// A new object, inactive unless it is built under another object.
    /// </summary>
    static GameObject Node(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        if (parent == null)
        {
            go.SetActive(false);
        }
        else
        {
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    static Material Mat(string name, Color color)
    {
        Material m = new Material(Shader.Find("Standard"));
        m.name = name;
        m.color = color;
        m.SetColor("_EmissionColor", Color.black);
        return m;
    }

    static Mesh MakeMesh(string name, Vector3[] vertices, int[] triangles)
    {
        Mesh mesh = new Mesh();
        mesh.name = name;
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = new Vector2[vertices.Length];
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    static Mesh Box(string name, Vector3 size)
    {
        Vector3 e = size * 0.5f;
        Vector3[] v = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            v[i] = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
        }
        return MakeMesh(name, v, new int[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4,
            2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 });
    }

    /// <summary>
    /// The module's flat triangle: its base along the quad's edge and its tip at the quad's centre,
    /// drawn in by a tenth about its centroid, as a real body sits inside its edge bars; so the
    /// lines Quad.FindCollision casts along a slot's edges do not graze the neighbouring bodies.
    /// </summary>
    static Mesh Triangle(string name, float scale)
    {
        Vector3 c = new Vector3(0, 0.5f / 3f, 0);
        Vector3[] v = { new Vector3(-0.5f, 0, 0), new Vector3(0.5f, 0, 0), new Vector3(0, 0.5f, 0) };
        for (int i = 0; i < v.Length; i++)
        {
            v[i] = (c + (v[i] - c) * 0.9f) * scale;
        }
        return MakeMesh(name, v, new int[] { 0, 1, 2, 0, 2, 1 });
    }

    static void FillGlobal(Global g)
    {
        g.matBodyInvis = Mat("BodyInvis", Color.clear);
        g.matBody = Mat("Body", Color.white);
        g.matBodyMultiSize = Mat("BodyMultiSize", Color.white);
        g.matBodyLens = Mat("BodyLens", Color.white);
        g.matLensMetal = Mat("LensMetal", Color.gray);
        g.matGlossMetal = Mat("GlossMetal", Color.gray);
        g.matGhost = Mat("Ghost", new Color(1, 1, 1, 0.2f));
        g.matGhostMultiSize = Mat("GhostMultiSize", new Color(1, 0.5f, 0.5f, 0.2f));
        g.matGhostOver = Mat("GhostOver", new Color(1, 1, 1, 0.5f));
        g.matGhostOverMultiSize = Mat("GhostOverMultiSize", new Color(1, 0.5f, 0.5f, 0.5f));
        g.matGhostStatel = Mat("GhostStatel", new Color(1, 1, 1, 0.2f));
        g.matGhostStatelOver = Mat("GhostStatelOver", new Color(1, 1, 1, 0.5f));
        g.stripMatNonDraft = Mat("Strip", new Color(1, 1, 1, 0.3f));
        g.stripMatDraft = Mat("StripDraft", new Color(0, 0, 0, 0.3f));
        g.matSkybox = Mat("Skybox", Color.white);
        g.matSkybox.SetFloat("_Rotation", 0f);
        // Colour 0 is black; articles.csv fills 1 to 13.
        g.colors = new Color[14];
        g.colors[0] = Color.black;

        g.light = Node("Light", g.transform).AddComponent<Light>();
        g.ppNonDraft = ScriptableObject.CreateInstance<PostProcessingProfile>();
        g.ppDraft = ScriptableObject.CreateInstance<PostProcessingProfile>();
        g.TransHelper = Node("TransHelper", null).transform;
        g.TransHelper.gameObject.SetActive(true);
        g.refProbe = Node("ReflectionProbe", g.transform).AddComponent<ReflectionProbe>();
        // The scene's probe is realtime: turning the environment off returns it to that.
        g.refProbe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;

        g.quadPrefab = Node("Quad", prefabs);
        g.quadPrefab.AddComponent<Quad>();
        g.spherePrefab = Node("Sphere", prefabs);
        g.spherePrefab.AddComponent<Sphere>();

        // The module: a Body child holding the model, and a centre point per module kind 1..5.
        g.modulePrefab = Node("Module", prefabs);
        Module module = g.modulePrefab.AddComponent<Module>();
        GameObject body = Node("Body", g.modulePrefab.transform);
        body.AddComponent<Body>();
        module.center = new Transform[5];
        for (int i = 0; i < 5; i++)
        {
            module.center[i] = Node("Center" + (i + 1), body.transform).transform;
            module.center[i].localPosition = new Vector3(0, 0.5f / 3f, 0);
        }

        // The strip: a flat unit square that Strip scales to its size.
        g.stripPrefab = Node("Strip", prefabs);
        Strip strip = g.stripPrefab.AddComponent<Strip>();
        strip.model = Node("Model", g.stripPrefab.transform);
        strip.model.AddComponent<MeshFilter>().sharedMesh = MakeMesh("Strip",
            new Vector3[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0) },
            new int[] { 0, 1, 2, 0, 2, 3, 0, 2, 1, 0, 3, 2 });
        strip.model.AddComponent<MeshRenderer>().sharedMaterial = g.stripMatNonDraft;

        // The drag handle: a small box on the Handle layer.
        g.dragHandlePrefab = Node("DragHandle", prefabs);
        GameObject handleModel = Node("Model", g.dragHandlePrefab.transform);
        handleModel.layer = LayerMask.NameToLayer("Handle");
        handleModel.AddComponent<MeshFilter>().sharedMesh = Box("Handle", Vector3.one * 0.2f);
        handleModel.AddComponent<MeshRenderer>().sharedMaterial = Mat("Handle", Color.white);
        handleModel.AddComponent<BoxCollider>();
        DragHandle handle = g.dragHandlePrefab.AddComponent<DragHandle>();
        handle.model = handleModel;
    }

    /// <summary>
    /// One description per model kind up to M5FKSE_out, each with a blank placeholder mesh per
    /// size: the module's flat triangle, the edge's thin bar, the connector's small box.
    /// </summary>
    static void FillPool(ModelsPool pool)
    {
        pool.metal = Mat("Metal", Color.gray);
        pool.metalLine = Mat("MetalLine", Color.gray);
        pool.metalConnector = Mat("MetalConnector", Color.gray);
        pool.metalGloss = Mat("GlossMetal", Color.white);
        pool.textile = Mat("Textile", Color.white);
        pool.lens = Mat("Lens", Color.white);

        // FKSE bodies map their four material slots by name, one reference renderer per size.
        GameObject refs = Node("MatMappingRefs", prefabs);
        Material[] fkseMats = { Mat("Body", Color.white), Mat("Body2", Color.white), Mat("Metal", Color.gray), Mat("GlossMetal", Color.gray) };
        MeshRenderer[] mapping = new MeshRenderer[4];
        for (int i = 0; i < 4; i++)
        {
            mapping[i] = Node("Ref" + i, refs.transform).AddComponent<MeshRenderer>();
            mapping[i].sharedMaterials = fkseMats;
        }

        int count = (int)ModelKind.M5FKSE_out + 1;
        pool.meshes = new MeshDesc[count];
        for (int k = 0; k < count; k++)
        {
            ModelKind kind = (ModelKind)k;
            string name = kind.ToString();
            bool isEdge = kind <= ModelKind.E3;
            bool isPart = !isEdge && (kind <= ModelKind.R || (kind >= ModelKind.S && kind <= ModelKind.SEB3));
            MeshDesc d = new MeshDesc();
            // Ghost previews are no parts: an empty name keeps them out of the parts list.
            d.article = kind >= ModelKind.M1Ghost && kind <= ModelKind.M5Ghost ? "" : name;
            d.sizeMeshes = new Mesh[4];
            for (int s = 0; s < 4; s++)
            {
                float scale = (6 - s) / 6f;
                d.sizeMeshes[s] = isEdge ? Box(name, new Vector3(scale, 0.02f, 0.02f))
                    : isPart ? Box(name, Vector3.one * 0.05f) : Triangle(name, scale);
            }
            d.sizeMeshesMed = d.sizeMeshes;
            d.sizeMeshesLow = d.sizeMeshes;
            d.mats = new Material[] { isEdge || isPart ? pool.metal : pool.textile };
            bool isLod = (kind >= ModelKind.M1L_in && kind <= ModelKind.M5L_out) || kind >= ModelKind.M1FK_in;
            d.maxLod = isLod ? 1 : 0;
            d.lodPreset = LODPresets.B;
            d.useReflProbes = isLod;
            if (kind >= ModelKind.M1FKSE_in)
            {
                d.matMappingRef = mapping;
                d.matMappingRefLow = mapping;
            }
            pool.meshes[k] = d;
        }
    }

    static Text Label(string name, Transform parent, string text, bool outline)
    {
        GameObject go = Node(name, parent);
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(300, 30);
        Text t = go.AddComponent<Text>();
        t.text = text;
        t.raycastTarget = false;
        if (outline)
        {
            go.AddComponent<Outline>();
        }
        return t;
    }

    static Image Picture(string name, Transform parent, Vector2 pos, Vector2 size, bool raycastTarget)
    {
        GameObject go = Node(name, parent);
        RectTransform rt = go.AddComponent<RectTransform>();
        rt.sizeDelta = size;
        go.transform.position = pos;
        Image image = go.AddComponent<Image>();
        image.raycastTarget = raycastTarget;
        return image;
    }

    /// <summary>
    /// A button laid out in rows along the top of the screen, with its image and its text.
    /// </summary>
    static ButtonWithText Button(string name, Transform parent, UnityAction action, bool isToggle = false)
    {
        Vector2 pos = new Vector2(24 + (slot % 30) * 42, 700 - (slot / 30) * 36);
        slot++;
        return Button(name, parent, pos, new Vector2(40, 30), action, isToggle);
    }

    static ButtonWithText Button(string name, Transform parent, Vector2 pos, Vector2 size, UnityAction action, bool isToggle)
    {
        GameObject go = Node(name, parent);
        go.AddComponent<RectTransform>().sizeDelta = size;
        go.transform.position = pos;
        ButtonWithText b = go.AddComponent<ButtonWithText>();
        b.image = Picture("Image", go.transform, pos, size, true);
        b.text = Label(name + "Text", go.transform, "", true);
        b.text.transform.position = pos;
        b.isToggle = isToggle;
        if (action != null)
        {
            b.action.AddListener(action);
        }
        return b;
    }

    static CanvasGroup Group(string name, Transform parent)
    {
        GameObject go = Node(name, parent);
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(1280, 720);
        go.transform.position = new Vector3(640, 360, 0);
        return go.AddComponent<CanvasGroup>();
    }

    /// <summary>
    /// One UI panel, the desktop one or the VR one, with every control UI reads, each wired to the
    /// public method it stands for.
    /// </summary>
    static UI BuildPanel(string name, bool isVR, StandaloneInputModule stdInput, CurvedUIInputModule curvedInput)
    {
        GameObject root = Node(name, null);
        root.AddComponent<RectTransform>().sizeDelta = new Vector2(1280, 720);
        root.transform.position = new Vector3(640, 360, 0);
        root.AddComponent<Canvas>();
        root.AddComponent<CanvasGroup>();
        root.AddComponent<GraphicRaycaster>();
        root.AddComponent<CurvedUI.CurvedUISettings>();
        UI ui = root.AddComponent<UI>();
        Transform t = root.transform;
        ui.isVR = isVR;
        ui.stdInputModule = stdInput;
        ui.curvedInputModule = curvedInput;
        slot = 0;

        // The 3D view sits behind everything else and reports the pointer over it.
        if (!isVR)
        {
            Image view = Picture("GameView", t, new Vector2(640, 360), new Vector2(1280, 720), true);
            view.color = Color.clear;
            view.gameObject.AddComponent<GameView>();
        }
        ui.background = Picture("Background", t, new Vector2(640, 360), new Vector2(1280, 720), false);

        ui.interfaceGroup = Group("Interface", t);
        ui.buttonsParent = ui.interfaceGroup.gameObject;
        Transform bp = ui.buttonsParent.transform;
        ui.vrPartGroup = Group("VRPart", bp);

        ui.bArticles = Button("bArticles", bp, () => Global.inst.ToggleArticles(), true);
        ui.bDraftMode = Button("bDraftMode", bp, () => Global.inst.ToggleDraft(), true);
        ui.bLogo = Button("bLogo", bp, () => ui.ShowNewButtons());
        ui.bGrid = Button("bGrid", bp, () => Floor.inst.ToggleGrid(), true);
        ui.bFloor = Button("bFloor", bp, () => Floor.inst.ToggleFloor(), true);
        ui.bReflect = Button("bReflect", bp, () => Floor.inst.ToggleMirror(), true);
        ui.bShadows = Button("bShadows", bp, () => Global.inst.ToggleShadows(), true);
        ui.bHQ = Button("bHQ", bp, () => Global.inst.ToggleHQ(), true);
        ui.bOculus = Button("bOculus", ui.vrPartGroup.transform, () => VRControl.inst.ToggleVR(), true);
        ui.bEnviron = Button("bEnviron", bp, () => Global.inst.ToggleEnv(), true);
        // The floor parts and the light start shown.
        ui.bGrid.isOn = ui.bFloor.isOn = ui.bReflect.isOn = ui.bShadows.isOn = true;
        Button("OpenFile", bp, () => Global.inst.OpenFile());
        Button("SaveToFile", bp, () => Global.inst.SaveToFile());
        Button("ExportObj", bp, () => Global.inst.ExportObj());
        Button("Estimate", bp, () => Global.inst.Estimate());
        Button("SavePhoto", bp, () => Global.inst.SavePhoto());
        Button("SaveScreenshot", bp, () => Global.inst.SaveScreenshot());
        Button("RemoveModules", bp, () => Global.inst.RemoveModules());
        Button("ResetSize", bp, () => Global.inst.ResetSize());
        Button("ResetColor", bp, () => Global.inst.ResetColor());
        Button("ResetTexKind", bp, () => Global.inst.ResetTexKind());
        Button("ToggleStatel", bp, () => Global.inst.ToggleStatel());
        Button("ToggleOrbitMode", bp, () => Global.inst.ToggleOrbitMode());
        Button("Exit", bp, () => Global.inst.Exit());
        Button("OpenGallery", bp, () => Gallery.inst.OpenGallery(false));
        Button("ToggleInterface", t, () => ui.ToggleInterface());
        // The black screen covers the toolbar and catches the pointer; the intro is in front of it.
        ui.blackness = Picture("Blackness", t, new Vector2(640, 360), new Vector2(1280, 720), true);
        ui.blackness.color = Color.black;
        ui.blackness.gameObject.SetActive(false);

        ui.sizes = new ButtonWithText[4];
        for (int i = 0; i < ui.sizes.Length; i++)
        {
            int size = i;
            ui.sizes[i] = Button("sizes" + i, bp, () => Global.inst.SetSize(size), true);
        }
        ui.texs = new ButtonWithText[6];
        for (int i = 0; i < ui.texs.Length; i++)
        {
            int kind = i + 1;
            ui.texs[i] = Button("texs" + i, bp, () => Global.inst.SetTexKind(kind), true);
        }
        ui.colorTogglesGroup = Node("ColorToggles", bp).AddComponent<ToggleGroup>();
        ui.colors = new Toggle[14];
        for (int i = 0; i < ui.colors.Length; i++)
        {
            int color = i;
            Image image = Picture("colors" + i, bp, new Vector2(24 + i * 42, 628), new Vector2(40, 30), true);
            Toggle toggle = image.gameObject.AddComponent<Toggle>();
            toggle.targetGraphic = image;
            toggle.group = ui.colorTogglesGroup;
            toggle.onValueChanged.AddListener((bool on) => { if (on) Global.inst.SetColor(color); });
            ui.colors[i] = toggle;
        }

        ui.ArticlesText = Label("ArticlesText", t, "", false);
        ui.ArticlesText.transform.position = new Vector3(1100, 300, 0);
        ui.ArticlesText.gameObject.SetActive(false);
        ui.ActiveMode = Label("ActiveMode", t, "", true);
        ui.ActiveMode2 = Label("ActiveMode2", t, "", true);
        ui.MultisizeMode = Label("MultisizeMode", t, "Multisize mode is active!", true);
        ui.MultisizeMode2 = Label("MultisizeMode2", t, "Use reset size to turn it off", true);
        ui.message = Label("message", t, "", true);

        // The intro: the logo, then the choice between the two new models.
        ui.logo = Picture("logo", t, new Vector2(640, 360), new Vector2(300, 150), false);
        ui.logo.gameObject.SetActive(false);
        ui.selectNewText = Label("selectNewText", t, "SELECT NEW", false);
        ui.selectNewText.transform.position = new Vector3(640, 480, 0);
        ui.selectNewText.gameObject.SetActive(false);
        ui.bNewSphere = Button("bNewSphere", t, new Vector2(540, 360), new Vector2(160, 160), null, false);
        ui.bNewSphere.action.AddListener(() => ui.PlayNewSequence(ui.bNewSphere));
        ui.bNewTriangle = Button("bNewTriangle", t, new Vector2(740, 360), new Vector2(160, 160), null, false);
        ui.bNewTriangle.action.AddListener(() => ui.PlayNewSequence(ui.bNewTriangle));
        ui.bNewSphere.gameObject.SetActive(false);
        ui.bNewTriangle.gameObject.SetActive(false);
        ui.newModelAnim = Picture("newModelAnim", t, new Vector2(640, 360), new Vector2(160, 160), false);
        ui.newModelAnim.gameObject.SetActive(false);

        Texture2D blank = new Texture2D(1, 1);
        ui.ConArticleTexture = blank;
        ui.CapsuleArticleTexture = blank;

        // The gallery panel that Gallery fills with one button per file.
        ui.galRootObject = Node("Gallery", t);
        ui.galRootObject.AddComponent<RectTransform>().sizeDelta = new Vector2(1000, 500);
        ui.galRootObject.transform.position = new Vector3(640, 330, 0);
        ui.galBackground = Picture("galBackground", ui.galRootObject.transform, new Vector2(640, 330), new Vector2(1000, 500), true);
        // A click on the panel's background closes the gallery without opening anything.
        ui.galBackground.gameObject.AddComponent<Button>().onClick.AddListener(() => Gallery.inst.CloseGallery());
        ui.galScrollBar = Picture("galScrollBar", ui.galRootObject.transform, new Vector2(1130, 330), new Vector2(10, 500), true).rectTransform;
        // A scroll view: the content hangs from the panel's top, and the panel masks it.
        ui.galContent = Node("galContent", ui.galRootObject.transform).AddComponent<RectTransform>();
        ui.galContent.sizeDelta = new Vector2(1000, 500);
        ui.galContent.pivot = new Vector2(0.5f, 1f);
        ui.galContent.transform.position = new Vector3(640, 580, 0);
        ScrollRect scroll = ui.galRootObject.AddComponent<ScrollRect>();
        scroll.content = ui.galContent;
        scroll.scrollSensitivity = 145f;
        ui.galRootObject.AddComponent<RectMask2D>();
        ui.galLoadingText = Label("galLoadingText", ui.galRootObject.transform, "Loading...", false);
        ui.galRootObject.SetActive(false);

        // The animation bar along the bottom of the screen.
        ui.animPlay = Button("animPlay", bp, new Vector2(24, 20), new Vector2(40, 30), () => Anim.inst.TogglePlay(), false).gameObject.AddComponent<PlayButton>();
        ui.animPlay.image = ui.animPlay.GetComponent<ButtonWithText>().image;
        ui.animPlay.text = ui.animPlay.GetComponent<ButtonWithText>().text;
        // Blank placeholder icons: play and pause, each plain and for draft mode.
        ui.animPlay.sprPlay = Sprite.Create(blank, new Rect(0, 0, 1, 1), Vector2.zero);
        ui.animPlay.sprPause = Sprite.Create(blank, new Rect(0, 0, 1, 1), Vector2.zero);
        ui.animPlay.sprPlayDraft = Sprite.Create(blank, new Rect(0, 0, 1, 1), Vector2.zero);
        ui.animPlay.sprPauseDraft = Sprite.Create(blank, new Rect(0, 0, 1, 1), Vector2.zero);
        ui.animAdd = Button("animAdd", bp, new Vector2(66, 20), new Vector2(40, 30), () => Anim.inst.NewStep(), false);
        ui.animFadeMinus = Button("animFadeMinus", bp, new Vector2(108, 20), new Vector2(40, 30), () => Anim.inst.ChangeFade(-1), false);
        ui.animFadePlus = Button("animFadePlus", bp, new Vector2(150, 20), new Vector2(40, 30), () => Anim.inst.ChangeFade(1), false);
        ui.animHoldMinus = Button("animHoldMinus", bp, new Vector2(192, 20), new Vector2(40, 30), () => Anim.inst.ChangeHold(-1), false);
        ui.animHoldPlus = Button("animHoldPlus", bp, new Vector2(234, 20), new Vector2(40, 30), () => Anim.inst.ChangeHold(1), false);
        ui.animFadeText = Label("animFadeText", bp, "FADE", true);
        ui.animFadeTime = Label("animFadeTime", bp, "", true);
        ui.animHoldText = Label("animHoldText", bp, "HOLD", true);
        ui.animHoldTime = Label("animHoldTime", bp, "", true);
        ui.animScrollContent = Node("animScrollContent", bp).AddComponent<RectTransform>();
        ui.animStepButtonParent = Node("animStepButtonParent", ui.animScrollContent).AddComponent<RectTransform>();
        ui.animStepButtonParent.transform.position = new Vector3(300, 20, 0);

        ui.btnColorDefaultNonDraft = new Color(1, 1, 1, 0.8f);
        ui.btnColorDisabledNonDraft = new Color(1, 1, 1, 0.2f);
        ui.btnColorOffNonDraft = new Color(1, 1, 1, 0.5f);
        ui.btnColorOverNonDraft = Color.white;
        ui.btnColorDefaultDraft = new Color(0, 0, 0, 0.8f);
        ui.btnColorDisabledDraft = new Color(0, 0, 0, 0.2f);
        ui.btnColorOffDraft = new Color(0, 0, 0, 0.5f);
        ui.btnColorOverDraft = Color.black;
        ui.btnColorDefault = ui.btnColorDefaultNonDraft;
        ui.btnColorDisabled = ui.btnColorDisabledNonDraft;
        ui.btnColorOff = ui.btnColorOffNonDraft;
        ui.btnColorOver = ui.btnColorOverNonDraft;
        ui.btnScaleOver = 1.1f;
        ui.btnTimeOver = 0.1f;
        ui.btnScalePressed = 0.9f;
        ui.btnTimePressed = 0.1f;
        ui.btnEaseEnter = DG.Tweening.Ease.OutCubic;
        ui.btnEaseExit = DG.Tweening.Ease.OutCubic;
        ui.btnEasePressed = DG.Tweening.Ease.OutCubic;
        ui.ArtShowEase = DG.Tweening.Ease.OutCubic;
        return ui;
    }

    static Renderer Plane(string name, Transform parent, Mesh mesh, Material material)
    {
        GameObject go = Node(name, parent);
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = material;
        return r;
    }

    /// <summary>
    /// The floor, the grid, the mirror under its own parent, and the big floor reaching to the
    /// horizon: flat unit squares that Floor scales.
    /// </summary>
    static void FillFloor(Floor floor)
    {
        Mesh mesh = MakeMesh("Plane", new Vector3[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(-0.5f, 0, 0.5f),
            new Vector3(0.5f, 0, 0.5f), new Vector3(0.5f, 0, -0.5f) }, new int[] { 0, 1, 2, 0, 2, 3 });
        floor.matFloor = Mat("Floor", Color.white);
        floor.matFloorDraft = Mat("FloorDraft", new Color(0.9f, 0.9f, 0.9f));
        floor.matGrid = Mat("Grid", new Color(1, 1, 1, 0.3f));
        floor.matGridDraft = Mat("GridDraft", new Color(0, 0, 0, 0.3f));
        floor.floor = Plane("Floor", floor.transform, mesh, floor.matFloor);
        floor.grid = Plane("Grid", floor.transform, mesh, floor.matGrid);
        floor.mirror = Plane("Mirror", Node("Reflection", floor.transform).transform, mesh, Mat("Mirror", Color.white));
        floor.bigFloor = Plane("BigFloor", floor.transform, mesh, Mat("BigFloor", Color.black));
        floor.bigFloor.transform.localScale = Vector3.one * 1000f;
    }

    /// <summary>
    /// The step-button prefab: a toggle with the step's number, its colour swatch and its remove
    /// button.
    /// </summary>
    static void FillAnim(Anim anim)
    {
        ButtonWithText b = Button("StepButton", prefabs, Vector2.zero, new Vector2(30, 30), null, true);
        StepButton step = b.gameObject.AddComponent<StepButton>();
        step.button = b;
        step.number = b.text;
        step.image = Picture("StepColor", b.transform, new Vector2(0, -12), new Vector2(26, 4), false);
        step.remove = Button("StepRemove", b.transform, new Vector2(0, 26), new Vector2(16, 16), null, false);
        anim.stepButtonPrefab = b.gameObject;
    }

    /// <summary>
    /// The VR menu's keyboard: its title, the name typed, a key per letter and digit, backspace
    /// and confirm.
    /// </summary>
    static VRKeyboard BuildKeyboard(UI uiVR)
    {
        GameObject go = Node("VRKeyboard", uiVR.transform);
        VRKeyboard keyboard = go.AddComponent<VRKeyboard>();
        keyboard.title = Label("VRKeyboardTitle", go.transform, "", true);
        keyboard.name = Label("VRKeyboardName", go.transform, "", true);
        string keys = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        for (int i = 0; i < keys.Length; i++)
        {
            string key = keys.Substring(i, 1);
            Button(key, go.transform, new Vector2(400 + (i % 10) * 42, 300 - (i / 10) * 36), new Vector2(40, 30),
                () => VRKeyboard.inst.TypeKey(key), false);
        }
        Button("Backspace", go.transform, new Vector2(820, 300), new Vector2(80, 30), () => VRKeyboard.inst.Backspace(), false);
        Button("Confirm", go.transform, new Vector2(820, 192), new Vector2(80, 30), () => VRKeyboard.inst.Confirm(), false);
        return keyboard;
    }
}

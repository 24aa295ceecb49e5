/*
 * Body owns one pooled Model for its GameObject and controls how that model's renderers look.
 * SetMesh releases any held model, requests a new one from ModelsPool with this GameObject as
 * owner, and takes the per-size material slot tables from the mesh description. SetMaterial then
 * assigns shared materials to the main renderer and the LOD renderer according to the ghost flag
 * and TexKinds, and SetMaterialColor tints those materials afterwards. DestroyMaterials resets the
 * main renderer to the invisible material, and the highlighter is reinitialised each time the
 * material set changes. ConAxis pairs an axis vector with three integers and a Connector link.
 */
using UnityEngine;

/// <summary>
/// Класс тела модуля (то, что испускается лучом и обычно подсвечивается)
/// </summary>
public class Body : MonoBehaviour
{
    private void Awake()
    {
        // The highlighter is created here so it exists before SetHighLight, SetMaterial or
        // DestroyMaterials runs, since all three use hl directly.
        hl = gameObject.AddComponent<HighlightingSystem.Highlighter>();
    }
    private void OnDestroy()
    {
        ReleaseModel();
        // DestroyMaterials runs here again so the renderer's instanced materials are destroyed
        // even when no model is held.
        DestroyMaterials();
    }
    public Module module;
    public Model model;
    public ModelKind modelKind;
    public int modelSize;
    public MeshRenderer render;
    private HighlightingSystem.Highlighter hl;
    private Material mat;
    private Material matLens;
    /// <summary>
    /// Each row is a size and columns 0 to 3 give the material slot for the Body, Body2, Metal and
    /// GlossMetal roles, as built in ModelsPool.Awake. matMappingLow holds the same for the LOD
    /// renderer. Both stay unset unless the mesh description has mapping references.
    /// </summary>
    private int[,] matMapping;
    private int[,] matMappingLow;
    /// <summary>
    /// Base _Color captured in SetMaterial. SetMaterialColor always scales from this value rather
    /// than from the current color, so repeated tints do not compound.
    /// </summary>
    private Color origAlbedo;
    /// <summary>
    /// Специальный тип материала для модели.
    /// </summary>
    public TexKinds texKind;
    public bool isOut;
    public int size;
    public void ReleaseModel()
    {
        // Materials are destroyed before ownership is dropped, because RemoveOwner returns the
        // model to the pool when this was its last owner.
        if (model != null)
        {
            DestroyMaterials();
            model.RemoveOwner(gameObject);
        }
    }
    public void SetMesh(ModelKind _kind, int _size)
    {
        ReleaseModel();
        modelKind = _kind;
        modelSize = _size;
        // render is always the model's first LOD renderer. The mapping fields are replaced only
        // when the description has references; otherwise they are left as they were.
        model = ModelsPool.inst.RequestModel(modelKind, modelSize, gameObject);
        render = model.renderers[0];
        MeshDesc m = ModelsPool.inst.meshes[(int)modelKind];
        if (m.matMappingRef != null && m.matMappingRef.Length > 0)
        {
            matMapping = m.matMapping;
            matMappingLow = m.matMappingLow;
        }
    }
    public void SetCollMesh(Mesh mesh)
    {
        MeshCollider mc = null;
        // A convex MeshCollider is added on the first call and reused afterwards. Convex is set
        // only when the collider is created.
        if (model.GetComponent<MeshCollider>() == null)
        {
            mc = model.gameObject.AddComponent<MeshCollider>();
            mc.convex = true;
        }
        else
        {
            mc = model.GetComponent<MeshCollider>();
        }
        // sharedMesh is reassigned only when it differs, so an unchanged mesh does not make the
        // collider rebuild.
        if (mc.sharedMesh != mesh)
        {
            mc.sharedMesh = mesh;
        }
    }
    public void SetHighLight(bool isGhost, bool isHighlighted)
    {
        if (isHighlighted)
        {
            // The outline is black in draft mode and white otherwise. isGhost is not read. Both on
            // and off pass the same 0.1 value.
            hl.ConstantParams(Global.inst.IsDraftMode ? Color.black : Color.white);
            hl.ConstantOn(0.1f);
        }
        else
        {
            hl.ConstantOff(0.1f);
        }
    }
    public void SetMaterial(bool isGhost, bool isHighlighted, TexKinds _texKind, bool isMultiSize, bool _isOut, int _size)
    {
        // These are stored before anything else because SetMaterialColor branches on them later.
        texKind = _texKind;
        isOut = _isOut;
        size = _size;
        // Runs first so that the off case returns with only the invisible material set.
        DestroyMaterials();
        if (texKind == TexKinds.off)
        {
            //Деакторированное тело всегда деакторированное
            return;
        }
        // A ghost sets a single material on the main renderer only. The multi-size ghost material
        // wins over the highlighted and plain ones.
        if (isGhost)
        {
            if (isHighlighted)
            {
                render.sharedMaterial = isMultiSize ? Global.inst.matGhostMultiSize : Global.inst.matGhostOver;
            }
            else
            {
                render.sharedMaterial = isMultiSize ? Global.inst.matGhostMultiSize : Global.inst.matGhost;
            }
        }
        else
        {
            // The main renderer holds metal in slot 0 and the lens body in slot 1. The LOD
            // renderer normally has the reverse order, so SetMaterialColor tints slot 1 on the
            // main renderer and slot 0 on the LOD renderer.
            if (texKind == TexKinds.lens)
            {
                Material[] bodyMats = new Material[2];
                bodyMats[1] = Global.inst.matBodyLens;
                bodyMats[0] = Global.inst.matLensMetal;
                origAlbedo = Global.inst.matBodyLens.GetColor("_Color");
                render.sharedMaterials = bodyMats;
                Material[] lodMats = new Material[2];
                lodMats[0] = Global.inst.matBodyLens;
                lodMats[1] = Global.inst.matLensMetal;
                // For an InkPrism that is not out and has size 0, the LOD order matches the main
                // renderer. SetMaterialColor tests the same condition to tint LOD slot 1, so the
                // two checks must stay alike.
                if (!isOut && size == 0 && module.Kind == (int)ModuleKind.InkPrism)
                {
                    //Призма в черном антуре
                    lodMats[1] = Global.inst.matBodyLens;
                    lodMats[0] = Global.inst.matLensMetal;
                }
                model.renderers[1].sharedMaterials = lodMats;
            }
            else if (texKind == TexKinds.fk)
            {
                Material[] bodyMats = new Material[2];
                bodyMats[0] = Global.inst.matBody;
                bodyMats[1] = Global.inst.matLensMetal;
                origAlbedo = Global.inst.matBody.GetColor("_Color");
                render.sharedMaterials = bodyMats;
                Material[] lodMats = new Material[2];
                lodMats[0] = Global.inst.matBody;
                lodMats[1] = Global.inst.matLensMetal;
                model.renderers[1].sharedMaterials = lodMats;
            }
            else if (texKind == TexKinds.fkse)
            {
                // Slots are placed through the mapping row for size. For example, a row {2,0,1,3}
                // puts the body material in slots 2 and 0, lens metal in 1 and gloss metal in 3.
                // Without a mapping, both arrays stay all null and only a log line is written.
                // size must be a valid row.
                Material[] bodyMats = new Material[4];
                Material[] lodMats = new Material[4];
                if (matMapping != null)
                {
                    bodyMats[matMapping[size, 0]] = Global.inst.matBody;
                    bodyMats[matMapping[size, 1]] = Global.inst.matBody;
                    bodyMats[matMapping[size, 2]] = Global.inst.matLensMetal;
                    bodyMats[matMapping[size, 3]] = Global.inst.matGlossMetal;

                    lodMats[matMappingLow[size, 0]] = Global.inst.matBody;
                    lodMats[matMappingLow[size, 1]] = Global.inst.matBody;
                    lodMats[matMappingLow[size, 2]] = Global.inst.matLensMetal;
                    lodMats[matMappingLow[size, 3]] = Global.inst.matGlossMetal;
                }
                else
                {
                    Debug.Log("Mat mapping absent in FKSE!");
                }

                origAlbedo = Global.inst.matBody.GetColor("_Color");
                render.sharedMaterials = bodyMats;
                model.renderers[1].sharedMaterials = lodMats;
            }
            else
            {
                // A single slot is used here. The multi-size material can be chosen, but
                // origAlbedo is still taken from matBody.
                Material[] bodyMats = new Material[1];
                bodyMats[0] = isMultiSize ? Global.inst.matBodyMultiSize : Global.inst.matBody;
                origAlbedo = Global.inst.matBody.GetColor("_Color");
                render.sharedMaterials = bodyMats;
            }
        }
        // Probes blend only for non-ghost bodies that are lens or when Global.inst.isEnv is set.
        // The loop starts at 1 because render is renderers[0], and it copies this setting to every
        // LOD renderer.
        render.reflectionProbeUsage = (!isGhost && (texKind == TexKinds.lens || Global.inst.isEnv)) ? UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes : UnityEngine.Rendering.ReflectionProbeUsage.Off;

        for (int i = 1; i < model.renderers.Length; i++)
        {
            model.renderers[i].reflectionProbeUsage = render.reflectionProbeUsage;
        }
        hl.ReinitMaterials();
    }
    public void SetMaterialColor(Color color, float litKoeff, bool isDimmed)
    {
        if (texKind == TexKinds.off)
        {
            return;
        }
        // litKoeff 0 gives origAlbedo*1.5 and litKoeff 1 gives origAlbedo*color. For example,
        // origAlbedo (0.4,0.4,0.4), color (1,0,0) and litKoeff 0.5 blend (0.6,0.6,0.6) with
        // (0.4,0,0) into (0.5,0.3,0.3).
        Color albedoColor = Color.Lerp(origAlbedo * 1.5f, origAlbedo * color, litKoeff);
        Color emColor = color;
        if (texKind == TexKinds.lens)
        {
            emColor *= 0.9f;
        }
        // Dimming scales both colors by 0.66, so a dimmed lens emits color*0.594.
        if (isDimmed)
        {
            emColor *= 0.66f;
            albedoColor *= 0.66f;
        }
        if (texKind == TexKinds.fkse)
        {
            // Reading materials makes per-renderer instances, which DestroyMaterials later frees.
            // Slot 0 is tinted whatever role it holds. The Body2 slot then gets half emission, and
            // without a mapping the method stops after slot 0.
            render.materials[0].SetColor("_Color", albedoColor);
            render.materials[0].SetColor("_EmissionColor", emColor);
            model.renderers[1].materials[0].SetColor("_Color", albedoColor);
            model.renderers[1].materials[0].SetColor("_EmissionColor", emColor);
            if (matMapping != null)
            {
                render.materials[matMapping[size, 1]].SetColor("_Color", albedoColor);
                render.materials[matMapping[size, 1]].SetColor("_EmissionColor", emColor * 0.5f);
                model.renderers[1].materials[matMappingLow[size, 1]].SetColor("_Color", albedoColor);
                model.renderers[1].materials[matMappingLow[size, 1]].SetColor("_EmissionColor", emColor * 0.5f);
            }
            else
            {
                return;
            }
        }
        else if (texKind != TexKinds.lens)
        {
            // Slot 0 is tinted, and the LOD renderer is tinted only when the model has more than
            // one level.
            render.materials[0].SetColor("_Color", albedoColor);
            render.materials[0].SetColor("_EmissionColor", emColor);
            if (model.renderers.Length > 1)
            {
                model.renderers[1].materials[0].SetColor("_Color", albedoColor);
                model.renderers[1].materials[0].SetColor("_EmissionColor", emColor);
            }
        }
        else
        {
            render.materials[1].SetColor("_Color", albedoColor);
            render.materials[1].SetColor("_EmissionColor", emColor);
            if (!isOut && size == 0 && module.Kind == (int)ModuleKind.InkPrism)
            {
                //Призма в черном антуре
                model.renderers[1].materials[1].SetColor("_Color", albedoColor);
                model.renderers[1].materials[1].SetColor("_EmissionColor", emColor);
            }
            else
            {
                model.renderers[1].materials[0].SetColor("_Color", albedoColor);
                model.renderers[1].materials[0].SetColor("_EmissionColor", emColor);
            }
        }
    }
    /// <summary>
    /// Destroys each instanced material on the main renderer, then points it at the invisible
    /// material so it keeps no destroyed references. LOD renderers are not reset here.
    /// </summary>
    public void DestroyMaterials()
    {
        foreach (Material m in render.materials)
        {
            UnityEngine.Object.Destroy(m);
        }
        render.sharedMaterials = new Material[] { Global.inst.matBodyInvis };
        hl.ReinitMaterials();
    }
    /// <summary>
    /// Обновляет материалы для лодов, без создания копий, т.е. явно взяв их из шаренного материала главного рендера (0)
    /// </summary>
    public void UpdateLodRenders()
    {
        for (int i = 1; i < model.renderers.Length; i++)
        {
            // The same array is assigned to every LOD renderer from index 1, so they share
            // renderer 0's materials.
            model.renderers[i].sharedMaterials = model.renderers[0].sharedMaterials;
        }
    }
}
/// <summary>
/// Ось, описывающая зону активации и виды коннекторов на ней
/// </summary>
public class ConAxis
{
    public Vector3 axis;
    public int T;
    public int R;
    public int S;
    public Connector link;

    /// <summary>
    /// Only the axis is stored here. The three integers stay 0 and link stays null until SetTRS and
    /// an assignment set them.
    /// </summary>
    public ConAxis(Vector3 _axis)
    {
        axis = _axis;
    }
    public void SetTRS(int _T, int _R, int _S)
    {
        T = _T;
        R = _R;
        S = _S;
    }
}

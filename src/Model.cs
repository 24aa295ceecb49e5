/*
 * Model is the pooled renderable unit. Init builds one child object per LOD level, with its mesh
 * from ModelsPool.GetMesh and the description's shared materials, and adds a LODGroup when there
 * is more than one level. Owners are kept as a set of GameObjects, and once the last one is
 * removed the model goes back to ModelsPool. As an IArticleable it supplies label text, shape and
 * position, plus a visibility flag that UpdateArticleVisibility recomputes by sphere-casting
 * toward the main camera.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Класс запрашиваемой и возвращаемой модели.
/// </summary>
public class Model : MonoBehaviour, IArticleable
{
    public MeshDesc desc;
    public int size;
    public List<GameObject> owners;
    public MeshFilter[] filters;
    public MeshRenderer[] renderers;
    public ModelKind kind { get; protected set; }
    /// <summary>
    /// Видна ли подпись для этой модели.
    /// </summary>
    public bool isArticleVisible;
    private float visChangeTime;
    public virtual void Init(ModelKind _kind, int _size)
    {
        // Init resets the owner list, so a model always starts with no owners.
        owners = new List<GameObject>();
        kind = _kind;
        size = _size;
        desc = ModelsPool.inst.meshes[(int)kind];
        name = kind.ToString();
        // There are maxLod+1 levels. Index 0 holds the size mesh, and Body treats renderers[0] as
        // the main renderer and renderers[1] as the LOD renderer.
        filters = new MeshFilter[desc.maxLod + 1];
        renderers = new MeshRenderer[desc.maxLod + 1];
        for (int i = 0; i < desc.maxLod + 1; i++)
        {
            GameObject go = new GameObject("Lod_" + i);
            go.transform.parent = transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            filters[i] = go.AddComponent<MeshFilter>();
            filters[i].mesh = ModelsPool.inst.GetMesh(kind, size, i);
            renderers[i] = go.AddComponent<MeshRenderer>();
            // Materials are shared from the description here; per-renderer copies appear only when
            // Body.SetMaterialColor reads render.materials.
            renderers[i].sharedMaterials = ModelsPool.inst.meshes[(int)kind].mats;
            renderers[i].reflectionProbeUsage = ModelsPool.inst.meshes[(int)kind].useReflProbes ? UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes : UnityEngine.Rendering.ReflectionProbeUsage.Off;
        }
        if (desc.maxLod > 0)
        {
            LODGroup gr = gameObject.AddComponent<LODGroup>();
            gr.fadeMode = LODFadeMode.None;
            LOD[] lods = new LOD[desc.maxLod + 1];
            for (int i = 0; i < lods.Length; i++)
            {
                lods[i].renderers = new Renderer[] { renderers[i] };
                // Per-level heights by preset: C with maxLod 2 gives 0.066, 0.033 and 0.005; E
                // gives 0.999 then 0.001; B gives 0.5 then 0.001. Other presets leave the heights
                // at 0.
                switch (desc.lodPreset)
                {
                    case LODPresets.C:
                        lods[i].screenRelativeTransitionHeight = (i == 0) ? 0.066f : ((i == 1) ? 0.033f : 0.005f);
                        break;
                    case LODPresets.E:
                        lods[i].screenRelativeTransitionHeight = (i == 0) ? 0.999f : 0.001f;
                        break;
                    case LODPresets.B:
                        lods[i].screenRelativeTransitionHeight = (i == 0) ? 0.5f : 0.001f;
                        break;
                }
            }
            gr.SetLODs(lods);
        }
    }
    public virtual void AddOwner(GameObject owner)
    {
        // A null owner is logged and ignored, and duplicates are skipped so each owner counts
        // once, which lets RemoveOwner reach zero.
        if (owner == null)
        {
            Debug.LogError("Adding null owner!");
            return;
        }
        if (!owners.Contains(owner))
        {
            owners.Add(owner);
        }
    }
    public virtual void RemoveOwner(GameObject owner)
    {
        owners.Remove(owner);
        // The model is pooled as soon as no owners remain.
        if (owners.Count == 0)
        {
            ModelsPool.inst.ReturnToPool(this);
        }
    }
    public virtual void SetRotation(Quaternion rot)
    {
        transform.rotation = rot;
    }
    public virtual void SetSize(int _size)
    {
        // Meshes are reloaded only when the size actually changes.
        if (size != _size)
        {
            size = _size;
            UpdateMesh();
        }
    }
    public virtual void UpdateMesh()
    {
        // Reloads every LOD filter. ModelsPool calls this for all models when IsLow changes.
        for(int i = 0; i < filters.Length; i ++)
        {
            filters[i].mesh = ModelsPool.inst.GetMesh(kind, size,i);
        }
    }
    public void EnableArticle()
    {
        if(!UI.inst.articleables.Contains(this))
        {
            UI.inst.articleables.Add(this);
        }
    }
    public void DisableArticle()
    {
        UI.inst.articleables.Remove(this);
    }
    public bool IsShowArticle()
    {
        // Pooled models are inactive, so they report false here.
        return gameObject.activeInHierarchy;
    }
    public bool IsArticleVisible()
    {
        return isArticleVisible;
    }
    public ArticleKinds GetArticleKind()
    {
        // C, T, R, S and Connector use a circle, E1 and E2 use a capsule, and every other kind
        // uses text.
        switch(kind)
        {
            case ModelKind.C:
                return ArticleKinds.circle;
            case ModelKind.T:
                return ArticleKinds.circle;
            case ModelKind.R:
                return ArticleKinds.circle;
            case ModelKind.S:
                return ArticleKinds.circle;
            case ModelKind.Connector:
                return ArticleKinds.circle;
            case ModelKind.E1:
                return ArticleKinds.capsule;
            case ModelKind.E2:
                return ArticleKinds.capsule;
            default:
                return ArticleKinds.text;
        }
    }
    public virtual Vector3 GetArticlePos()
    {
        if(kind == ModelKind.E1 || kind == ModelKind.E2)
        {
            // The E1 and E2 labels sit behind the model along forward, at 0.1 times
            // Global.inst.GetScale(size).
            return transform.position - transform.forward * 0.1f * Global.inst.GetScale(size);

        }
        return transform.position;
    }
    public virtual string GetArticle()
    {
        switch (kind)
        {
            case ModelKind.C:
                return "C";
            case ModelKind.T:
                return "T";
            case ModelKind.R:
                return "R";
            case ModelKind.S:
                return "S";
            case ModelKind.Connector:
                return "TRS";
            case ModelKind.E1:
                return Global.inst.SizeToString(size);
            case ModelKind.E2:
                return Global.inst.SizeToString(size);
            default:
                return "???";
        }
    }
    public float GetVisChangeTime()
    {
        return visChangeTime;
    }
    public void UpdateArticleVisibility()
    {
        Vector3 p = transform.position;
        Vector3 toCam = Camera.main.transform.position - p;
        Vector3 dir = toCam.normalized;
        p += dir * 0.1f; //Чтобы волной пройти дальше
        RaycastHit hit;
        bool prevVis = isArticleVisible;
        // The model counts as visible when a 0.1-radius sphere cast meets nothing along the full
        // distance to the camera. visChangeTime is set only when the flag flips.
        isArticleVisible = !Physics.SphereCast(p,0.1f, dir, out hit, toCam.magnitude);
        if(isArticleVisible != prevVis)
        {
            visChangeTime = Time.time;
        }
    }       
}

/*
 * ModelsPool is a singleton, set in Awake, that keeps pre-built inactive Models for each ModelKind
 * under a root object and moves them between the idle pool dictionary and the in-use models
 * dictionary. Awake first turns each MeshDesc's reference renderers into integer tables that give,
 * for every size row, the slot of four named material roles; it then fills the pools, the in-use
 * lists and a textile MaterialPool. RequestModel takes an idle model, growing the list by poolSize
 * when it is empty, or in the positional overload reuses an in-use model at the same place, and
 * adds the caller as owner. Model.RemoveOwner calls ReturnToPool once no owners remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Описание одной модели в пуле с ссылками на меши, материалы и пресеты дополнительных материалов.
/// </summary>
[Serializable]
public class MeshDesc
{
    public string article;
    /// <summary>
    /// Arrays are indexed by size. GetMesh uses entry 0 for every size when an array has a single
    /// entry.
    /// </summary>
    public Mesh[] sizeMeshes;
    //ЛОДы
    public Mesh[] sizeMeshesMed;
    public Mesh[] sizeMeshesLow;

    public Material[] mats;
    public bool useReflProbes;
    //Разные пресеты для одного и того же меша, пить не проси.
    public MeshRenderer[] matMappingRef;
    public MeshRenderer[] matMappingRefLow;
    public int[,] matMapping;
    public int[,] matMappingLow;
    /// <summary>
    /// maxLod decides how many LOD children a Model builds and which of the Med and Low arrays
    /// GetMesh uses.
    /// </summary>
    public int maxLod;
    public LODPresets lodPreset;
}
/// <summary>
/// Пул для однотипных материалов, используется для текстиля для выделения по много одинаковых экземов.
/// </summary>
public class MaterialPool
{
    public Material origMat;
    public List<Material> mats;
    public List<bool> isUsed;

    public MaterialPool(Material orig)
    {
        origMat = orig;
        mats = new List<Material>();
        isUsed = new List<bool>();
        // 200 copies of the original material are created up front, all marked free.
        ExpandPool(200);
    }
    public void ExpandPool(int count)
    {
        for(int i = 0; i < count; i ++)
        {
            mats.Add(UnityEngine.Object.Instantiate(origMat));
            isUsed.Add(false);
        }
    }
    public Material GetMaterial()
    {
        // Scans linearly for the first free entry. When all are used, it adds 100 copies and
        // retries, and the retry finds the first of the new ones.
        for(int i = 0; i < mats.Count; i ++)
        {
            if(!isUsed[i])
            {
                isUsed[i] = true;
                return mats[i];
            }
        }
        ExpandPool(100);
        return GetMaterial();
    }
    public void ReturnMaterial(Material mat)
    {
        // The slot is found by IndexOf, so the material passed in must be one this pool handed
        // out.
        isUsed[mats.IndexOf(mat)] = false;
    }
}
/// <summary>
/// Пул моделей. 
/// Так как по сравнению с другими похожими проектами у нас нет необходимости постоянного подсчета обьектов, 
/// пул обьектов реализован достаточно простым способом.
/// В Корне есть обьект рут. При запросе модели она перепривязывается к тому, кто её запросил.
/// </summary>
public class ModelsPool : MonoBehaviour
{
    public static ModelsPool inst;
    public MeshDesc[] meshes;
    public Material metal;
    public Material metalLine;
    public Material metalConnector;
    public Material metalGloss;
    public Material textile;
    public Material lens;
    /// <summary>
    /// Словарь моделей в пуле. Словарь используется для того, чтобы иметь разделение моделей по типу.
    /// (На самом деле для нашей задачи это избыточно). 
    /// </summary>
    private Dictionary<ModelKind, List<Model>> pool;
    /// <summary>
    /// Словарь используемых моделей.
    /// </summary>
    public Dictionary<ModelKind, List<Model>> models;
    /// <summary>
    /// Корневой обьект.
    /// </summary>
    public GameObject poolRoot;
    /// <summary>
    /// Number of models created per kind at start, and the growth step when a kind runs out.
    /// </summary>
    public int poolSize = 10;
    private bool _isLow;
    public bool IsLow
    {
        get
        {
            return _isLow;
        }
        set
        {
            // Setting the same value does nothing. A change reloads the meshes of every idle and
            // in-use model.
            if (_isLow == value)
            {
                return;
            }
            _isLow = value;
            UpdateAllModels();
        }
    }
    public MaterialPool textilePool;
    void Awake()
    {
        inst = this;
        foreach (var m in meshes)
        {
            if (m.matMappingRef != null && m.matMappingRef.Length > 0)
            {
                // The column count comes from the material count of the first reference, and each
                // row i is built from reference i. Body reads columns 0 to 3, so references used
                // with fkse need at least four materials.
                m.matMapping = new int[m.matMappingRef.Length, m.matMappingRef[0].sharedMaterials.Length];
                m.matMappingLow = new int[m.matMappingRef.Length, m.matMappingRef[0].sharedMaterials.Length];
                for (int i = 0; i < m.matMappingRef.Length; i++)
                {
                    for (int j = 0; j < m.matMappingRef[0].sharedMaterials.Length; j++)
                    {
                        // Each name maps to a column: Body or Material #2146 to 0, Body2 or
                        // Material #2149 to 1, Metal or Material #2147 to 2, GlossMetal or
                        // Material #2148 to 3. For example, names [Metal, Body, GlossMetal, Body2]
                        // give the row {1,3,0,2}. Unknown names are logged and leave the entry at
                        // 0.
                        if (m.matMappingRef[i].sharedMaterials[j].name == "Body" || m.matMappingRef[i].sharedMaterials[j].name == "Material #2146")
                        {
                            m.matMapping[i, 0] = j;
                        }
                        else if (m.matMappingRef[i].sharedMaterials[j].name == "Body2" || m.matMappingRef[i].sharedMaterials[j].name == "Material #2149")
                        {
                            m.matMapping[i, 1] = j;
                        }
                        else if (m.matMappingRef[i].sharedMaterials[j].name == "Metal" || m.matMappingRef[i].sharedMaterials[j].name == "Material #2147")
                        {
                            m.matMapping[i, 2] = j;
                        }
                        else if (m.matMappingRef[i].sharedMaterials[j].name == "GlossMetal" || m.matMappingRef[i].sharedMaterials[j].name == "Material #2148")
                        {
                            m.matMapping[i, 3] = j;
                        }
                        else
                        {
                            Debug.LogError("Unknown material in ref mapping : " + m.matMappingRef[i].sharedMaterials[j].name + ", mesh is " + m.matMappingRef[i].name);
                        }

                        // The low reference array is indexed with the same i and j; a mesh without
                        // a low reference for this row keeps its low mapping at 0.
                        if (m.matMappingRefLow == null || i >= m.matMappingRefLow.Length)
                        {
                            continue;
                        }
                        if (m.matMappingRefLow[i].sharedMaterials[j].name == "Body" || m.matMappingRefLow[i].sharedMaterials[j].name == "Material #2146")
                        {
                            m.matMappingLow[i, 0] = j;
                        }
                        else if (m.matMappingRefLow[i].sharedMaterials[j].name == "Body2" || m.matMappingRefLow[i].sharedMaterials[j].name == "Material #2149")
                        {
                            m.matMappingLow[i, 1] = j;
                        }
                        else if (m.matMappingRefLow[i].sharedMaterials[j].name == "Metal" || m.matMappingRefLow[i].sharedMaterials[j].name == "Material #2147")
                        {
                            m.matMappingLow[i, 2] = j;
                        }
                        else if (m.matMappingRefLow[i].sharedMaterials[j].name == "GlossMetal" || m.matMappingRefLow[i].sharedMaterials[j].name == "Material #2148")
                        {
                            m.matMappingLow[i, 3] = j;
                        }
                        else
                        {
                            Debug.LogError("Unknown material in ref mapping low : " + m.matMappingRefLow[i].sharedMaterials[j].name + ", mesh is " + m.matMappingRefLow[i].name);
                        }
                    }
                }
            }
        }
        // The idle pools are built before the in-use dictionary. Both hold one list for every
        // ModelKind value, so lookups by kind never miss.
        CreatePool();
        models = new Dictionary<ModelKind, List<Model>>();
        foreach (ModelKind k in Enum.GetValues(typeof(ModelKind)))
        {
            models.Add(k, new List<Model>());
        }
        textilePool = new MaterialPool(textile);
    }
    void CreatePool()
    {
        // The root sits at the world origin, and every pooled model is parented to it while idle.
        poolRoot = new GameObject("ModelsPoolRoot");
        poolRoot.transform.position = Vector3.zero;
        poolRoot.transform.rotation = Quaternion.identity;
        pool = new Dictionary<ModelKind, List<Model>>();

        foreach (ModelKind k in Enum.GetValues(typeof(ModelKind)))
        {
            List<Model> l = new List<Model>();
            for (int i = 0; i < poolSize; i++)
            {
                Model m = CreateModel(k, 0);
                l.Add(m);
            }
            pool.Add(k, l);
        }
    }
    void ExpandPool(ModelKind kind)
    {
        List<Model> p = pool[kind];
        for (int i = 0; i < poolSize; i++)
        {
            Model m = CreateModel(kind, 0);
            p.Add(m);
        }
    }
    /// <summary>
    /// Connector, StatelC and StatelB1 get their own Model subclasses, and every other kind gets
    /// the base Model. Init runs before parenting, and the model is left inactive.
    /// </summary>
    public Model CreateModel(ModelKind kind, int size)
    {
        GameObject go = new GameObject();
        Model model = null;
        if (kind == ModelKind.Connector)
        {
            model = go.AddComponent<Connector>();
        }
        else if (kind == ModelKind.StatelC)
        {
            model = go.AddComponent<StatelC>();
        }
        else if (kind == ModelKind.StatelB1)
        {
            model = go.AddComponent<StatelB1>();
        }
        else
        {
            model = go.AddComponent<Model>();
        }
        model.Init(kind, size);
        model.transform.parent = poolRoot.transform;
        model.gameObject.SetActive(false);
        return model;
    }
    void UpdateAllModels()
    {
        foreach (ModelKind kind in Enum.GetValues(typeof(ModelKind)))
        {
            foreach (Model m in pool[kind])
            {
                m.UpdateMesh();
            }
            foreach (Model m in models[kind])
            {
                m.UpdateMesh();
            }
        }
    }
    public Model ActivateModelFromPool(ModelKind kind)
    {
        // An unknown kind is logged and yields null. Otherwise the last idle model is moved to the
        // in-use list and activated, still parented to the root until the caller moves it.
        if (!pool.ContainsKey(kind))
        {
            Debug.LogError("No such kind in models pool : " + kind.ToString());
            return null;
        }
        if (pool[kind].Count == 0)
        {
            ExpandPool(kind);
        }
        Model m = pool[kind][pool[kind].Count - 1];
        pool[kind].Remove(m);
        models[kind].Add(m);
        m.gameObject.SetActive(true);
        return m;
    }
    /// <summary>
    /// Возвращает модель обратно в пул.
    /// </summary>
    /// <param name="model"></param>
    public void ReturnToPool(Model model)
    {
        models[model.kind].Remove(model);
        // The parent is restored only while the root still exists. The model is also dropped from
        // the UI label list so an inactive model is not labelled.
        if (poolRoot != null)
        {
            model.transform.parent = poolRoot.transform;
        }
        model.gameObject.SetActive(false);
        pool[model.kind].Add(model);
        UI.inst.articleables.Remove(model);
    }
    public Mesh GetMesh(ModelKind kind, int size, int lod = 0)
    {
        // A kind past the end of meshes gives null. lod 0 uses sizeMeshes, lod 1 uses Low when
        // maxLod is 1 and Med otherwise, and lod 2 uses Low. With maxLod 2, levels 0, 1 and 2 map
        // to full, Med and Low.
        if ((int)kind > meshes.Length - 1)
        {
            return null;
        }
        MeshDesc m = meshes[(int)kind];
        Mesh[] lodMeshes = m.sizeMeshes;
        if (lod == 1)
        {
            if (m.maxLod == 1)
            {
                lodMeshes = meshes[(int)kind].sizeMeshesLow;
            }
            else
            {
                lodMeshes = meshes[(int)kind].sizeMeshesMed;
            }
        }
        else if (lod == 2)
        {
            lodMeshes = meshes[(int)kind].sizeMeshesLow;
        }
        if (lodMeshes.Length > 1)
        {
            return lodMeshes[size];
        }
        else
        {
            return lodMeshes[0];
        }
    }
    /// <summary>
    /// Перепривязывает модель к запрашивающему обьекту. Привязка осуществляется в виде дочернего на корневой обьект.
    /// </summary>
    /// <param name="kind"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    public Model RequestModel(ModelKind kind, int size, GameObject owner)
    {
        // The model is parented to the owner, and its local transform is reset after the size is
        // applied.
        Model m = ActivateModelFromPool(kind);
        m.transform.parent = owner.transform;
        m.AddOwner(owner);
        m.SetSize(size);
        m.transform.localPosition = Vector3.zero;
        m.transform.localRotation = Quaternion.identity;
        m.transform.localScale = Vector3.one;
        return m;
    }
    public Model RequestModel(ModelKind kind, int size, Vector3 pos, Quaternion rot, GameObject owner)
    {
        // An in-use model within 0.01 of pos is shared. For the kinds listed in norot it must also
        // be within 1 degree of rot; any other matching kind is turned to rot instead. Each sharer
        // is added as an owner.
        List<Model> models = this.models[kind];
        for (int i = 0; i < models.Count; i++)
        {
            Model m = models[i];
            if (Vector3.Distance(pos, m.transform.position) > 0.01f)
            {
                continue;
            }
            bool norot = (kind == ModelKind.E2 || kind == ModelKind.E3 || kind == ModelKind.StatelC || kind == ModelKind.StatelB1
                || kind == ModelKind.SEC || kind == ModelKind.SEB1 || kind == ModelKind.SEB2A || kind == ModelKind.SEB2B || kind == ModelKind.SEB3);
            if (norot && Quaternion.Angle(rot, m.transform.rotation) > 1f)
            {
                continue;
            }
            m.AddOwner(owner);
            m.SetRotation(rot);
            m.SetSize(size);
            return m;
        }
        // When nothing matches, a fresh model is placed in world space and stays under the pool
        // root.
        Model n = ActivateModelFromPool(kind);
        n.transform.position = pos;
        n.transform.rotation = rot;
        n.AddOwner(owner);
        n.SetSize(size);
        return n;
    }
    public Model FindModel(ModelKind kind, Vector3 pos)
    {
        // Returns the first in-use model closer than 0.01, or null.
        List<Model> models = GetModels(kind);
        foreach (Model m in models)
        {
            if (Vector3.Distance(m.transform.position, pos) < 0.01f)
            {
                return m;
            }
        }
        return null;
    }
    public Model FindModel(ModelKind kind, Vector3 pos, Quaternion rot)
    {
        List<Model> models = GetModels(kind);
        foreach (Model m in models)
        {
            if (Vector3.Distance(m.transform.position, pos) < 0.01f &&
                Quaternion.Angle(m.transform.rotation, rot) < 1f)
            {
                return m;
            }
        }
        return null;
    }
    public List<Model> GetModels(ModelKind kind)
    {
        return models[kind];
    }

    /// <summary>
    /// Only in-use models are changed, and models without renderers are skipped.
    /// </summary>
    public void ForceRefProbes(bool isOn)
    {
        foreach (ModelKind kind in Enum.GetValues(typeof(ModelKind)))
        {
            foreach (Model m in models[kind])
            {
                if (m.renderers == null)
                {
                    continue;
                }
                foreach (var r in m.renderers)
                {
                    r.reflectionProbeUsage = isOn ? UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes : UnityEngine.Rendering.ReflectionProbeUsage.Off;
                }
            }
        }
    }

    /// <summary>
    /// The ContextMenu attribute lets this run from the Inspector. ForceCap is cleared on all
    /// connectors before any is resolved. The first ResolveConnector or ResolveConnectorLinks
    /// failure returns false, skipping the remaining steps. Every model in the Connector list is a
    /// Connector, since CreateModel adds that subclass for the kind.
    /// </summary>
    [ContextMenu("ResolveConnectors")]
    public bool ResolveConnectors()
    {
        List<Model> cons = GetModels(ModelKind.Connector);
        foreach (Model m in cons)
        {
            (m as Connector).ForceCap = false;
        }
        foreach (Model m in cons)
        {
            Connector con = m as Connector;
            if (!con.ResolveConnector())
            {
                //Конфликт коннекторов
                return false;
            }
            con.ResolveModel();
        }
        if (!Connector.ResolveConnectorLinks())
        {
            return false;
        }
        // After the links resolve, rotations are updated, then caps, then statel lines, in that
        // order.
        foreach (Model m in cons)
        {
            (m as Connector).UpdateRot();
        }
        Connector.UpdateCaps(false);
        StatelC.ResolveStatelLines();
        return true;
    }
}

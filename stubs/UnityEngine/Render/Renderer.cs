// Stand-in for the game engine's renderers and materials (UnityEngine): Renderer, MeshRenderer, LineRenderer, Material, Shader, LODGroup, LOD and the Rendering enums; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage { Off, BlendProbes }
    public enum ReflectionProbeMode { Baked, Realtime, Custom }
    public enum ReflectionProbeRefreshMode { OnAwake }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Unlike the engine, which gives null for a shader name it cannot find, this stub always
        /// returns a new Shader carrying the given name, so a misspelt name is never caught.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        internal Object owner;

        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : new Color(0, 0, 0, 0); }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float f; return floats.TryGetValue(name, out f) ? f : 0f; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return textures.TryGetValue(name, out t) ? t : null; }
        public void SetTextureScale(string name, Vector2 value) { scales[name] = value; }
        public Vector2 GetTextureScale(string name) { Vector2 s; return scales.TryGetValue(name, out s) ? s : Vector2.one; }
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];

        public bool enabled = true;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage = Rendering.ReflectionProbeUsage.BlendProbes;

        public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); } }

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set
            {
                if (mats.Length == 0) mats = new Material[1];
                mats[0] = value;
            }
        }

        // Like the engine, reading `materials` gives this renderer its own copy of each material once.
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < mats.Length; i++)
                    if (mats[i] != null && mats[i].owner != this)
                        mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)", owner = this };
                return (Material[])mats.Clone();
            }
            set { sharedMaterials = value; }
        }

        public Material material
        {
            get { return mats.Length > 0 ? materials[0] : null; }
            set { sharedMaterial = value; }
        }

        // World bounds of the mesh's vertices (or the object's position when it has no mesh).
        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                Vector3[] v = mf != null && mf.sharedMesh != null ? mf.sharedMesh.vertices : new Vector3[0];
                Bounds b = new Bounds(v.Length > 0 ? transform.TransformPoint(v[0]) : transform.position, Vector3.zero);
                foreach (Vector3 p in v) b.Encapsulate(transform.TransformPoint(p));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];


        public void SetPositions(Vector3[] positions) { points = (Vector3[])positions.Clone(); }
    }

    public enum LODFadeMode { None }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];

        public LODFadeMode fadeMode;

        /// <summary>
        /// The levels are only stored: unlike the engine, nothing here turns renderers on or off as
        /// the object's screen height crosses each screenRelativeTransitionHeight.
        /// </summary>
        public void SetLODs(LOD[] value) { lods = (LOD[])value.Clone(); }
    }
}

// Stand-in for the game engine's Camera, Light, ReflectionProbe, RenderSettings and QualitySettings (UnityEngine): projection maths and background fills, no drawing.
namespace UnityEngine
{
    public enum DepthTextureMode { None = 0, Depth = 1 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public DepthTextureMode depthTextureMode;
        public RenderTexture targetTexture;

        // The enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        // "Rendering" fills the target (or the screen) with the background colour.
        public void Render()
        {
            (targetTexture != null ? targetTexture : RenderTexture.ScreenPixels(false)).Fill(backgroundColor);
        }

        // Half the view height at a depth: fixed for orthographic, growing with depth for perspective.
        float HalfHeight(float depth)
        {
            return orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        // Pixels (origin bottom-left) and depth along forward to a camera-local point.
        Vector3 ScreenToLocal(Vector3 p, float depth)
        {
            float hh = HalfHeight(depth);
            return new Vector3((2f * p.x / pixelWidth - 1f) * hh * aspect, (2f * p.y / pixelHeight - 1f) * hh, depth);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 o = transform.position + transform.rotation * ScreenToLocal(pos, nearClipPlane);
            return new Ray(o, orthographic ? transform.forward : o - transform.position);
        }

        // Pixels of the point, and its distance along forward as z.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float hh = HalfHeight(l.z);
            return new Vector3((l.x / (hh * aspect) + 1f) * 0.5f * pixelWidth, (l.y / hh + 1f) * 0.5f * pixelHeight, l.z);
        }
    }

    public class Light : Behaviour { }

    public class ReflectionProbe : Behaviour
    {
        public Rendering.ReflectionProbeMode mode = Rendering.ReflectionProbeMode.Baked;
        public Rendering.ReflectionProbeRefreshMode refreshMode;
        public float intensity = 1f;
        int renders;

        // What the probe captured: the skybox's texture at its last render.
        public Texture texture { get; private set; }

        public int RenderProbe()
        {
            texture = RenderSettings.skybox != null ? RenderSettings.skybox.mainTexture : null;
            return ++renders;
        }
    }

    public static class RenderSettings
    {
        static readonly Color defaultAmbient = new Color(0.212f, 0.227f, 0.259f);

        public static Material skybox;
        public static Color ambientLight = defaultAmbient;

        static RenderSettings() { EngineHost.WorldReset += () => { skybox = null; ambientLight = defaultAmbient; }; }
    }

    public static class QualitySettings
    {
        static int level;

        static QualitySettings() { EngineHost.WorldReset += () => level = 0; }

        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = index; }
    }
}

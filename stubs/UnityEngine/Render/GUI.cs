// Stand-in for the game engine's immediate-mode GUI and Gizmos (UnityEngine): GUI keeps the labels drawn this frame, Gizmos draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill }

    public static class GUI
    {
        public static readonly List<(Rect rect, string text)> drawnLabels = new List<(Rect rect, string text)>();
        public static Color contentColor = Color.white;

        static GUI()
        {
            EngineHost.FrameStarting += () => drawnLabels.Clear();
            EngineHost.WorldReset += () => { drawnLabels.Clear(); contentColor = Color.white; };
        }

        public static void Label(Rect position, string text) { drawnLabels.Add((position, text)); }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect,
            Color color, float borderWidth, float borderRadius) { }
    }

    public static class Gizmos
    {
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}

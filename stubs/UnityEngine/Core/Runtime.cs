// Stand-in for the game engine's Time, Application, Screen, Debug and script attributes (UnityEngine).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;
        public static float time { get { return (float)now; } }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            deltaTime = step;
            now += deltaTime;
        }
        internal static void Reset() { now = 0; deltaTime = 0; frameCount = 0; }
    }

    public static class Application
    {
        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Data"); } }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only raises a flag for the host to read, while Unity's Quit shuts the player down.
        /// </summary>
        public static void Quit() { EngineHost.quitRequested = true; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        /// <summary>
        /// Only the reported size changes and fullscreen is ignored, while Unity resizes the actual
        /// window or display.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    // Messages go to standard error, so the host's own output stays readable.
    public static class Debug
    {
        public static void Log(object message, Object context = null) { Console.Error.WriteLine(message); }
        public static void LogError(object message, Object context = null) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception exception, Object context = null) { Console.Error.WriteLine("Exception: " + exception); }
        /// <summary>
        /// Draws nothing, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent, Type requiredComponent2 = null, Type requiredComponent3 = null)
        {
            m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3;
        }
    }
}

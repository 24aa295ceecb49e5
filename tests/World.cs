using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.XR;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty world, runs the start and its intro, and then drives the
/// program as the example does.
/// </summary>
public abstract class World
{
    protected World(bool vr = false)
    {
        Restart(vr, false);
    }

    /// <summary>
    /// An empty world and the start again; touch is whether the device reports a touch screen.
    /// </summary>
    protected static void Restart(bool vr, bool touch)
    {
        EngineHost.ResetWorld();
        Input.touchSupported = touch;
        Screen.SetResolution(1280, 720, false);
        XRSettings.enabled = vr;
        Startup.Load();
        Run(4f);
    }

    protected static void Run(float seconds)
    {
        int frames = Math.Max(1, (int)Math.Round(seconds / EngineHost.step));
        for (int i = 0; i < frames; i++)
        {
            EngineHost.Frame();
        }
    }

    /// <summary>
    /// A pointer click on the active object of that name; the lines given answer file dialogs.
    /// </summary>
    protected static void Click(string name, params string[] dialogLines)
    {
        Console.SetIn(new StringReader(string.Join("\n", dialogLines) + "\n"));
        GameObject target = GameObject.Find(name);
        Assert.True(target != null, "no active object named " + name);
        EventSystem.SimulateClick(target);
        Run(0);
    }

    protected static void NewSphere()
    {
        Click("bNewSphere");
        Run(2f);
    }

    /// <summary>
    /// Saves the design to the path, makes a new triangle in its place, then opens the file.
    /// </summary>
    protected static void SaveAndReopen(string path)
    {
        Click("SaveToFile", path);
        Run(1f);
        Click("bLogo");
        Run(1f);
        Click("bNewTriangle");
        Run(2f);
        Click("OpenFile", path);
        Run(1f);
    }

    protected static void Key(KeyCode key)
    {
        Input.SetKey(key, true);
        Run(0);
        Input.SetKey(key, false);
        Run(0);
    }

    /// <summary>
    /// A controller button pressed and released, as the example's press and release lines.
    /// </summary>
    protected static void Press(OVRInput.Button button, OVRInput.Controller controller)
    {
        OVRInput.SetButton(button, controller, true);
        Run(0);
        OVRInput.SetButton(button, controller, false);
        Run(0);
    }

    /// <summary>
    /// Moves the mouse to the screen point and presses and releases the left button there.
    /// </summary>
    protected static void ClickAt(Vector3 screenPos)
    {
        Input.mousePosition = screenPos;
        Run(0);
        Input.SetMouseButton(0, true);
        Run(0);
        Input.SetMouseButton(0, false);
        Run(0);
    }

    protected static Vector3 ScreenPos(Vector3 world)
    {
        return Camera.main.WorldToScreenPoint(world);
    }

    protected static string TextOf(string name)
    {
        return GameObject.Find(name).GetComponent<Text>().text;
    }

    protected static string TempPath(string file)
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests");
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, file);
        File.Delete(path);
        return path;
    }
}

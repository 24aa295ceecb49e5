using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.XR;

// The host's part: starts the engine stand-in, calls the start, runs frames at a fixed step and
// turns each input line into what the engine would deliver. A file dialog reads the next line.
public static class Program
{
    static readonly Dictionary<Text, string> shown = new Dictionary<Text, string>();

    public static int Main(string[] args)
    {
        Screen.SetResolution(1280, 720, false);
        XRSettings.enabled = Array.IndexOf(args, "--vr") >= 0;
        Startup.Load();
        // The intro (logo, then the choice of a new model) plays before any input is read.
        if (Run(4f)) return 0;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (Do(words)) return 0;
        }
        return 0;
    }

    static float ParseFloat(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Applies one command and runs its frames; true when the program asked to quit.
    /// </summary>
    static bool Do(string[] words)
    {
        switch (words[0])
        {
            case "click":
                GameObject target = GameObject.Find(words[1]);
                if (target == null)
                {
                    Console.WriteLine("no active object named " + words[1]);
                    return false;
                }
                // The pointer moves onto the element first, as a user's does, so it leaves the 3D view.
                RectTransform rect = target.GetComponent<RectTransform>();
                if (rect != null)
                {
                    Input.mousePosition = rect.screenRect.center;
                    if (Run(0)) return true;
                }
                EventSystem.SimulateClick(target);
                return Run(0);
            case "key":
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
                Input.SetKey(key, true);
                if (Run(0)) return true;
                Input.SetKey(key, false);
                return Run(0);
            case "mouse":
                Input.mousePosition = new Vector3(ParseFloat(words[1]), ParseFloat(words[2]), 0);
                return Run(0);
            case "down":
            case "up":
                Input.SetMouseButton(words.Length > 1 ? int.Parse(words[1]) : 0, words[0] == "down");
                return Run(0);
            case "scroll":
                Input.SetAxis("Mouse ScrollWheel", ParseFloat(words[1]));
                if (Run(0)) return true;
                Input.SetAxis("Mouse ScrollWheel", 0);
                return false;
            case "wait":
                return Run(ParseFloat(words[1]));
            case "press":
            case "release":
                // A controller button: press|release BUTTON CONTROLLER, e.g. press One RTouch.
                OVRInput.SetButton((OVRInput.Button)Enum.Parse(typeof(OVRInput.Button), words[1]),
                    (OVRInput.Controller)Enum.Parse(typeof(OVRInput.Controller), words[2]), words[0] == "press");
                return Run(0);
            case "hand":
                // hand CONTROLLER X Y Z moves that controller.
                OVRInput.SetControllerPose((OVRInput.Controller)Enum.Parse(typeof(OVRInput.Controller), words[1]),
                    new Vector3(ParseFloat(words[2]), ParseFloat(words[3]), ParseFloat(words[4])), Quaternion.identity);
                return Run(0);
            case "headset":
                OVRManager.SetMounted(words[1] == "on");
                return Run(0);
        }
        Console.WriteLine("unknown command " + words[0]);
        return false;
    }

    /// <summary>
    /// Runs frames for the given seconds (at least one), then prints the texts that changed.
    /// </summary>
    static bool Run(float seconds)
    {
        int frames = Math.Max(1, (int)Math.Round(seconds / EngineHost.step));
        for (int i = 0; i < frames && !EngineHost.quitRequested; i++)
        {
            EngineHost.Frame();
        }
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            string last;
            if (!shown.TryGetValue(text, out last) || last != text.text)
            {
                shown[text] = text.text;
                if (text.text != "") Console.WriteLine(text.name + ": " + text.text);
            }
        }
        return EngineHost.quitRequested;
    }
}

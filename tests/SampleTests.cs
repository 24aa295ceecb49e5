/*
 * Each test builds a bare object that carries one file-browser sample component, clicks it, and
 * answers the dialog through standard input. It then checks the text or file that results. Button
 * resets the world and adds the extra components before the sample, and Fresh deletes old files so
 * earlier runs cannot satisfy a check.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The file-browser samples on a button of their own (no start): a click, the dialog answered.
/// </summary>
public class SampleTests
{
    static readonly string dir = Path.Combine(Path.GetTempPath(), "game-tests");

    static GameObject Button<T>(params Type[] others) where T : Component
    {
        EngineHost.ResetWorld();
        Directory.CreateDirectory(dir);
        // Extra component types go to the constructor so they already exist when the sample
        // component is added.
        GameObject go = new GameObject(typeof(T).Name, others);
        go.AddComponent<T>();
        // One frame passes before the object is returned.
        EngineHost.Frame();
        return go;
    }

    static void Click(GameObject go, string dialogLine)
    {
        Console.SetIn(new StringReader(dialogLine + "\n"));
        EventSystem.SimulateClick(go);
        EngineHost.Frame();
    }

    static string Fresh(string file)
    {
        string path = Path.Combine(dir, file);
        File.Delete(path);
        return path;
    }

    [Fact]
    public void OpenFileTextShowsTheFileAndKeepsItOnCancel()
    {
        GameObject go = Button<CanvasSampleOpenFileText>(typeof(Text));
        Text text = go.GetComponent<Text>();
        // Without a scene, the sample's output field is wired by hand.
        go.GetComponent<CanvasSampleOpenFileText>().output = text;
        string path = Fresh("sample-open.txt");
        File.WriteAllText(path, "line one\nline twö");
        // A relative answer, as a user may type it.
        Click(go, Path.GetRelativePath(Environment.CurrentDirectory, path));
        Assert.Equal("line one\nline twö", text.text);
        // An empty answer cancels the dialog, and the text shown before stays.
        Click(go, "");
        Assert.Equal("line one\nline twö", text.text);
    }

    [Fact]
    public void SaveFileTextWritesTheSampleText()
    {
        GameObject go = Button<CanvasSampleSaveFileText>();
        go.GetComponent<CanvasSampleSaveFileText>().Extension = "txt";
        string path = Fresh("sample-save.txt");
        Click(go, "");
        Assert.False(File.Exists(path));
        // The answer drops the four characters of ".txt", and the file still appears at the full
        // path, with the extension taken from Extension.
        Click(go, path.Substring(0, path.Length - 4));
        Assert.Equal("Example text created by StandaloneFileBrowser", File.ReadAllText(path));
    }

    [Fact]
    public void SaveFileImageWritesARedPng()
    {
        GameObject go = Button<CanvasSampleSaveFileImage>();
        string path = Fresh("sample-red.png");
        Click(go, path);
        // The 2 by 2 size is only a starting size, and LoadImage replaces it with the PNG's 100 by
        // 100.
        Texture2D png = new Texture2D(2, 2);
        Assert.True(png.LoadImage(File.ReadAllBytes(path)));
        Assert.Equal((100, 100), (png.width, png.height));
        Assert.All(png.GetPixels(), c => Assert.Equal(Color.red, c));
    }
}

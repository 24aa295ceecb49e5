/*
 * Drives each file feature through its button, passing the file dialog's answer as the second
 * argument to Click, where an empty string stands for a cancelled dialog. Each test builds a
 * design, presses the buttons, lets frames run, and then checks the files on disk or the state
 * read back. PngSize reads a picture's pixel size. Files and Cancelled check that a cancelled
 * dialog leaves both the temp folder and the gallery unchanged. Tests that write into the gallery
 * folder delete their files in a finally block, so other tests' gallery listings do not see them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

// Saving, opening, the gallery, environments, export, articles, estimate and pictures, each through its button and its file dialog.
public class FileTests : World
{
    static (int, int) PngSize(string path)
    {
        // The 2x2 size is only a starting size: LoadImage replaces it with the image's own size,
        // such as 960x540 for a preview.
        Texture2D tex = new Texture2D(2, 2);
        Assert.True(tex.LoadImage(File.ReadAllBytes(path)));
        return (tex.width, tex.height);
    }

    // The files of the temp folder and the gallery: a cancelled dialog writes nothing.
    static string Files()
    {
        // Both folders' full paths are sorted and joined into one string, so two snapshots compare
        // by plain string equality whatever order the directory listing returns.
        return string.Join(",", Directory.GetFiles(Path.GetDirectoryName(TempPath("x"))).Concat(
            Directory.GetFiles(Gallery.inst.galleryFolder)).OrderBy(f => f));
    }

    static void Cancelled(params string[] buttons)
    {
        string before = Files();
        foreach (string b in buttons)
        {
            // An empty path is the cancelled dialog; the second of frames after it gives any write
            // time to happen before the snapshot is compared.
            Click(b, "");
            Run(1f);
        }
        Assert.Equal(before, Files());
    }

    [Fact]
    public void SaveWritesTheFileAndAPreviewInTheGallery()
    {
        NewSphere();
        string path = TempPath("file-save.evocad");
        // The path is given without an extension, so the check below expects the save to append
        // ".evocad".
        Click("SaveToFile", Path.ChangeExtension(path, null));
        Run(1f);
        Assert.True(new FileInfo(path).Length > 0);
        // Outside the gallery folder the save writes no preview next to the file.
        Assert.False(File.Exists(Path.ChangeExtension(path, ".png")));
        Cancelled("SaveToFile");

        string gal = Path.Combine(Gallery.inst.galleryFolder, "FileTestsSave");
        try
        {
            // Saving inside the gallery folder also writes a 960x540 png preview beside the
            // design.
            Click("SaveToFile", gal);
            Run(1f);
            Assert.True(File.Exists(gal + ".evocad"));
            Assert.Equal((960, 540), PngSize(gal + ".png"));
        }
        finally
        {
            File.Delete(gal + ".evocad");
            File.Delete(gal + ".png");
        }
    }

    [Fact]
    public void OpenRestoresDesignStylesStepsAndCameraAndRefusesOtherFiles()
    {
        NewSphere();
        Click("colors7");
        Click("animAdd");
        Click("colors3");
        Click("animHoldPlus");
        // The camera is set directly, so the values checked after reopening can only come from the
        // save.
        CamControl.inst.angleX = 50f;
        CamControl.inst.distance = 6f;
        string path = TempPath("file-open.evocad");
        SaveAndReopen(path);
        Assert.NotNull(Sphere.inst);
        Assert.Equal(56, Global.inst.modules.Count);
        Assert.Equal(new[] { 7, 3 }, Global.inst.style.colors.Take(2));
        Assert.Equal((2, 2f), (Anim.inst.steps.Count, Anim.inst.steps[1].hold));
        Assert.Equal((50f, 6f), (CamControl.inst.angleX, CamControl.inst.distance));
        // After opening, the undo history holds exactly one entry.
        Assert.Single(Save.inst.undo);

        // A type SaveDataBinder refuses, no save file, or a cancelled dialog: the design stays.
        string other = TempPath("file-dict.evocad");
        using (FileStream f = File.Create(other))
        {
            // This is a valid BinaryFormatter stream, but of Dictionary<string, int>, a type
            // SaveDataBinder throws on.
            new BinaryFormatter().Serialize(f, new Dictionary<string, int> { { "a", 1 } });
        }
        string text = TempPath("file-text.evocad");
        File.WriteAllText(text, "no save file");
        // The refused type, a text file and a cancelled dialog must each leave the 56 modules and
        // colour 7 in place.
        foreach (string p in new[] { other, text, "" })
        {
            Click("OpenFile", p);
            Run(0.5f);
            Assert.Equal(56, Global.inst.modules.Count);
            Assert.Equal(7, Global.inst.style.colors[0]);
        }
    }

    [Fact]
    public void GalleryListsSavedDesignsAndOpensTheClickedOne()
    {
        string a = Path.Combine(Gallery.inst.galleryFolder, "FileTestsA");
        string b = Path.Combine(Gallery.inst.galleryFolder, "FileTestsB");
        // Every name starts with FileTests, so the wildcard in the finally block finds them,
        // previews included.
        string copies = Path.Combine(Gallery.inst.galleryFolder, "FileTestsC");
        try
        {
            Click("bNewTriangle");
            Run(2f);
            Click("SaveToFile", a);
            Run(1f);
            Click("bLogo");
            Run(1f);
            Click("bNewSphere");
            Run(2f);
            Click("SaveToFile", b);
            Run(1f);

            // Sixteen designs, four rows: more than the panel holds.
            for (int i = 0; i < 14; i++)
            {
                // Fourteen copies of A, named FileTestsC00 to FileTestsC13, overwrite leftovers
                // from an earlier run; with A and B that makes sixteen entries.
                File.Copy(a + ".evocad", copies + i.ToString("00") + ".evocad", true);
            }

            Click("OpenGallery");
            Run(0.5f);
            ButtonWithText[] buttons = UI.inst.galContent.GetComponentsInChildren<ButtonWithText>();
            foreach (string s in new[] { a, b })
            {
                Assert.Contains(buttons, x => x.name == Path.GetFileName(s) && x.openFilePath == s + ".evocad"
                    && x.image.sprite != null);
            }
            // The list starts at the panel's top; the wheel over it brings the last row in.
            Rect panel = ((RectTransform)UI.inst.galRootObject.transform).screenRect;
            // The top button's upper edge sits half a spacing below the panel's top, within one
            // pixel.
            Assert.Equal(panel.yMax - Gallery.inst.spacing / 2, buttons.Max(x => ((RectTransform)x.transform).screenRect.yMax), 1);
            // C13 sorts after every other name, so it lies on the last row, below the panel before
            // scrolling.
            Transform last = buttons.Last(x => x.name == "FileTestsC13").transform;
            Assert.True(last.position.y < panel.yMin);
            Input.mousePosition = new Vector3(640, 330, 0);
            // The pointer at (640, 330) lies over the list; a wheel value of -1 scrolls the last
            // row into the panel.
            Input.SetAxis("Mouse ScrollWheel", -1f);
            Run(0);
            Assert.True(panel.Contains(last.position));
            // The clicked entry is a copy of the triangle design, so opening it closes the gallery
            // and leaves no sphere and one module.
            ClickAt(last.position);
            Run(1f);
            Assert.False(UI.inst.galRootObject.activeSelf);
            Assert.Null(Sphere.inst);
            Assert.Single(Global.inst.modules);
        }
        finally
        {
            foreach (string s in Directory.GetFiles(Gallery.inst.galleryFolder, "FileTests*"))
            {
                File.Delete(s);
            }
        }
    }

    [Fact]
    public void EnvironmentSetsSkyboxAndProbeAndOffRestoresThem()
    {
        NewSphere();
        ReflectionProbe probe = Global.inst.refProbe;
        // The skybox and the probe's mode and intensity are captured so the second click can be
        // checked to restore them.
        var before = (RenderSettings.skybox, probe.mode, probe.intensity);
        Click("bEnviron");
        Run(0.5f);
        Assert.Equal(new[] { "Blank" }, UI.inst.galContent.GetComponentsInChildren<ButtonWithText>().Select(x => x.name));

        // Blank is the only environment listed; choosing it sets the scene's skybox material and a
        // custom probe of intensity 2 with the Blank texture.
        Click("Blank");
        Run(0.5f);
        Assert.Same(Global.inst.matSkybox, RenderSettings.skybox);
        Assert.Equal((ReflectionProbeMode.Custom, 2f), (probe.mode, probe.intensity));
        Assert.Equal("Blank", probe.texture.name);

        // Clicking the toggle again turns the environment off and restores all three captured
        // values.
        Click("bEnviron");
        Run(0.5f);
        Assert.Equal(before, (RenderSettings.skybox, probe.mode, probe.intensity));
        Assert.False(UI.inst.bEnviron.isOn);
    }

    [Fact]
    public void ExportObjWritesTheVisiblePartsInWorldSpace()
    {
        NewSphere();
        string obj = TempPath("file-dome.obj");
        // The extension is dropped here, so the file read below shows that ".obj" is appended.
        Click("ExportObj", Path.ChangeExtension(obj, null));
        Run(1f);
        string[] lines = File.ReadAllLines(obj);
        string[] v = lines.Where(l => l.StartsWith("v ")).ToArray();
        // Only the vertex index before any '/' is kept; OBJ counts from 1, so a minimum of 1 and a
        // maximum equal to the vertex count mean every face points into the written list.
        int[] faces = lines.Where(l => l.StartsWith("f ")).SelectMany(l => l.Split(' ').Skip(1))
            .Select(s => int.Parse(s.Split('/')[0])).ToArray();
        Assert.True(faces.Length > 0 && faces.Min() == 1 && faces.Max() == v.Length);
        string[] mtl = File.ReadAllLines(Path.ChangeExtension(obj, ".mtl"));
        // For "usemtl X", Substring(3) gives "mtl X" and the prefix gives "newmtl X", which must
        // appear in the .mtl file.
        Assert.All(lines.Where(l => l.StartsWith("usemtl ")), l => Assert.Contains("new" + l.Substring(3), mtl));
        // x is negated for OBJ's right-handed axes; the parts span the design's bounds.
        float maxX = v.Max(l => float.Parse(l.Split(' ')[1], System.Globalization.CultureInfo.InvariantCulture));
        Assert.Equal(-Global.inst.bounds.min.x, maxX, 2);
        Assert.Contains(lines, l => l.StartsWith("g M4_"));

        // With the surface off the modules are invisible and left out.
        Click("texs0");
        Run(0.5f);
        Click("ExportObj", obj);
        Run(1f);
        Assert.DoesNotContain(File.ReadAllLines(obj), l => l.StartsWith("g M"));
        Cancelled("ExportObj");
    }

    [Fact]
    public void ArticlesShowThePartsListAndLabelsOnTheParts()
    {
        NewSphere();
        Click("bArticles");
        Run(0.5f);
        string text = TextOf("ArticlesText");
        Assert.Contains("<b>Modules</b>\nM3-360 : 8 pcs.\nM4-360 : 44 pcs.\nM5-360 : 4 pcs.", text);
        // The Specifications block must close the text, with price and weight matching the
        // estimate's totals.
        Assert.EndsWith("<b>Specifications</b>\nTriangles - 56 pcs.\nWeight - 290.70 kg.\nPrice - 4902.0 €"
            + "\nSize(LxWxH) - 10.3 x 10.3 x 7.0 m.", text);
        // Modules are labelled with their kind, connectors with theirs.
        Assert.Contains(GUI.drawnLabels, l => l.text == "4");
        Assert.Contains(GUI.drawnLabels, l => l.text == "C");

        // A second click hides the text and stops every label from being drawn.
        Click("bArticles");
        Run(0.5f);
        Assert.Empty(GUI.drawnLabels);
        Assert.False(UI.inst.ArticlesText.gameObject.activeSelf);
    }

    [Fact]
    public void EstimateWritesACostTablePerCategoryWithTotals()
    {
        NewSphere();
        string path = TempPath("file-cost.txt");
        Click("Estimate", Path.ChangeExtension(path, null));
        // The file is read with no frame run after the click, so it is already written by the time
        // Click returns.
        string[] lines = File.ReadAllLines(path);
        // Lines that start with a letter are category headings, apart from the closing "Total".
        Assert.Equal(new[] { "Edges", "Connectors", "Modules" }, lines.Where(l => l.Length > 0 && char.IsLetter(l[0]) && l != "Total"));
        // The cost column is price times count: 60.0 × 44 = 2640.0.
        Assert.Contains("|           M4-360 |       60.0 |         44 |     2640.0 |     132.00 |", lines);
        // The three category totals add up to the final price: 952 + 590 + 3360 = 4902.
        Assert.Equal(new[] { "   Total : 952.0 €", "   Total : 590.0 €", "   Total : 3360.0 €" },
            lines.Where(l => l.StartsWith("   Total")));
        Assert.Equal(new[] { "Total", "   Weight : 290.70 kg.", "   Price  : 4902.0 €" }, lines.Skip(lines.Length - 3));
        Cancelled("Estimate");
    }

    [Fact]
    public void PhotoIs6000PixelsWideAndScreenshotTheScreensSize()
    {
        // A wide, low screen keeps the photo small: its height follows the screen's shape.
        Screen.SetResolution(1000, 100, false);
        NewSphere();
        string photo = TempPath("file-photo.png");
        string shot = TempPath("file-shot.png");
        Click("SavePhoto", photo);
        Run(0.2f);
        Click("SaveScreenshot", Path.ChangeExtension(shot, null));
        Run(0.2f);
        Assert.Equal((6000, 600), PngSize(photo));
        Assert.Equal((1000, 100), PngSize(shot));
        Cancelled("SavePhoto", "SaveScreenshot");
    }
}

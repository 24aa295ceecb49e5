using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine;
using Xunit;

// The rules of the file work: the save file's types, what a save keeps, articles.csv and the counts.
public class FileRuleTests : World
{
    [Fact]
    public void SaveDataBinderAllowsOnlyTheSaveTypes()
    {
        SaveDataBinder binder = new SaveDataBinder();
        foreach (Type t in new[] { typeof(SaveData), typeof(QuadData[]), typeof(List<ModelData>), typeof(TexKinds),
            typeof(int), typeof(string), typeof(bool[]) })
        {
            Assert.Equal(t, binder.BindToType(t.Assembly.FullName, t.FullName));
        }
        foreach (Type t in new[] { typeof(Dictionary<string, int>), typeof(List<object>), typeof(Uri), typeof(Vector3),
            typeof(object), typeof(List<Uri>[]) })
        {
            Assert.Throws<SerializationException>(() => binder.BindToType(t.Assembly.FullName, t.FullName));
        }
        Assert.Throws<SerializationException>(() => binder.BindToType(typeof(SaveData).Assembly.FullName, "NoSuchType"));
    }

    // What a save must keep of a free design, in an order that does not depend on the lists'.
    static string[] Design()
    {
        Global g = Global.inst;
        string F(bool b) => b ? "1" : "0";
        IEnumerable<string>[] parts =
        {
            g.quads.Where(q => !q.IsGhost()).Select(q => $"{q.transform.position}{q.transform.rotation}{q.kind} {q.sizeX} {q.sizeY} "
                + string.Concat(q.isTurn.Select(F)) + string.Concat(q.modules.Select(m => F(m != null && !m.IsGhost)))),
            g.modules.Where(m => m.Parent == null && !m.IsGhost).Select(m => $"{m.transform.position}{m.Kind}"),
            g.modules.Where(m => !m.IsGhost).Select(m => $"{m.transform.position}{m.style.colors[0]} {m.style.colors[1]}"),
            UnityEngine.Object.FindObjectsOfType<Connector>().Where(c => c.isStatel1 || c.isStatel2 || c.isStatelB1 || c.isStatelB2)
                .Select(c => c.transform.position + F(c.isStatel1) + F(c.isStatel2) + F(c.isStatelB1) + F(c.isStatelB2)),
            Anim.inst.steps.Select(s => s.fade + "/" + s.hold),
        };
        return parts.Select(p => string.Join(";", p.OrderBy(s => s))).ToArray();
    }

    [Fact]
    public void FreeDesignKeepsQuadsFreeModulesStatelsAndStepsThroughSaveAndOpen()
    {
        NewSphere();
        // Placing static elements turns the sphere into free quads and corner modules.
        Click("ToggleStatel");
        for (int i = 0; i < 2; i++)
        {
            Statel s = UnityEngine.Object.FindObjectsOfType<Statel>().Where(x => x.isGhost && x.model != null)
                .OrderBy(x => x.transform.position.x * (i == 0 ? 1 : -1)).First();
            ClickAt(ScreenPos(s.model.renderers[0].bounds.center));
        }
        Assert.Null(Sphere.inst);
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Statel>().Count(x => !x.isGhost));
        // The ghost statels shown are not counted.
        Assert.Contains("SEB1-360 : 2 pcs.", Articles.inst.GenerateArticles(false));
        Click("ToggleStatel");
        Click("animAdd");
        Click("animFadePlus");
        // A module removed, one coloured and left selected: the ghost in the gap is not saved.
        Vector3 eye = Camera.main.transform.position;
        Module[] near = Global.inst.modules.OrderBy(m => Vector3.Distance(eye, m.GetBody.render.bounds.center)).ToArray();
        ClickAt(ScreenPos(near[0].GetBody.render.bounds.center));
        Click("RemoveModules");
        ClickAt(ScreenPos(near[1].GetBody.render.bounds.center));
        Assert.Equal(new[] { near[1] }, Select.inst.selected);
        Click("colors9");
        Assert.Contains(Global.inst.modules, m => m.IsGhost);
        string[] saved = Design();
        Assert.Contains(" 9", saved[2]);
        Assert.NotEqual("", saved[1]);
        string path = TempPath("rule-free.evocad");
        SaveAndReopen(path);
        Assert.Equal(saved, Design());
        Assert.DoesNotContain(Global.inst.modules, m => m.IsGhost);
    }

    [Fact]
    public void SphereKeepsItsSizeAndLensSideThroughSaveAndOpen()
    {
        NewSphere();
        Click("sizes2");
        Click("texs3");
        // The same in/out kind again turns every lens inward.
        Click("texs3");
        Run(0.5f);
        Assert.All(Global.inst.modules, m => Assert.False(m.isOut));
        string path = TempPath("rule-sphere.evocad");
        Click("SaveToFile", path);
        Run(1f);
        Click("texs3");
        Run(0.5f);

        Click("OpenFile", path);
        Run(1f);
        Assert.NotNull(Sphere.inst);
        Assert.Equal((2, TexKinds.lens), (Global.inst.Size, Global.inst.style.texKind));
        Assert.All(Global.inst.modules, m => Assert.False(m.isOut));
        Assert.Contains("M4L_in-240 : 44 pcs.", Articles.inst.GenerateArticles(false));
    }

    static void Row(string row)
    {
        typeof(Articles).GetMethod("ParseString", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Articles.inst, new object[] { row });
    }

    [Fact]
    public void ArticleRowsAreCountedRoundedUpOrderedAndTotalled()
    {
        NewSphere();
        // A sized element (weights, then prices, from 180 to 360), a single one, and the four
        // corner modules (M5, size 360) made of 0.3 nuts and 0.5 bolts each, 5 more bolts at 180.
        Row("Bolts,BOLT,0.1,0.2,0.3,0.4,1,2,3,4");
        Row("Bolts,NUT,0.05,,,,0.5");
        Articles.inst.articles.Remove("M5");
        Row("MODEL,M5,1 M5,(360) 0.3 NUT,(180) 5 BOLT,0.5 BOLT,");
        string path = TempPath("rule-cost.txt");
        Click("Estimate", path);
        string[] lines = File.ReadAllLines(path);
        // The new category comes after those of the file, its elements in file order; 1.2 nuts
        // round up to 2.
        int i = Array.IndexOf(lines, "Bolts");
        Assert.True(i > Array.IndexOf(lines, "Modules"));
        Assert.Equal(new[]
        {
            "|         BOLT-360 |        4.0 |          2 |        8.0 |       0.80 |",
            "|              NUT |        0.5 |          2 |        1.0 |       0.10 |",
            "", "   Total : 9.0 €", "   Weight : 0.90 kg.",
        }, lines.Skip(i + 3).Take(5));
        Assert.Equal(new[] { "   Weight : 291.60 kg.", "   Price  : 4911.0 €" }, lines.Skip(lines.Length - 2));

        Articles.ElComparer el = new Articles.ElComparer();
        Articles.CatComparer cat = new Articles.CatComparer();
        Assert.True(el.Compare("E1*180", "E1*360") < 0);
        Assert.True(el.Compare("E2*180", "E1*360") > 0);
        Assert.True(el.Compare("NUT", "BOLT*360") > 0);
        Assert.True(cat.Compare("Edges", "Static elements") < 0);
        Assert.True(cat.Compare("Unknown", "Edges") < 0);

        // PARAMETER: prices hidden (the estimate button goes, the list shows no price) and the palette.
        Row("PARAMETER,false," + string.Join(",", Enumerable.Repeat("255 128 0", 13)));
        Assert.Null(GameObject.Find("Estimate"));
        Assert.Equal(new Color(1f, 128f / 255f, 0f), Global.inst.colors[13]);
        string spec = Articles.inst.GenerateArticles(false);
        Assert.Contains("Weight - 291.60 kg.", spec);
        Assert.DoesNotContain("Price", spec);

        // Modules with the surface off are still triangles but no parts.
        Click("texs0");
        spec = Articles.inst.GenerateArticles(false);
        Assert.Contains("Triangles - 56 pcs.", spec);
        Assert.DoesNotContain("Modules", spec);

        // The file's numbers keep their dots where the system writes decimals with a comma.
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Restart(false, false);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        NewSphere();
        Assert.Contains("Weight - 290.70 kg.", Articles.inst.GenerateArticles(false));
    }

    class Part : IArticleable
    {
        public int updates;
        public bool IsShowArticle() { return false; }
        public bool IsArticleVisible() { return false; }
        public float GetVisChangeTime() { return 0; }
        public ArticleKinds GetArticleKind() { return ArticleKinds.circle; }
        public void UpdateArticleVisibility() { updates++; }
        public Vector3 GetArticlePos() { return Vector3.zero; }
        public string GetArticle() { return ""; }
    }

    [Fact]
    public void LabelVisibilityGoesRoundEveryPartInTurn()
    {
        Click("bArticles");
        Part[] parts = { new Part(), new Part(), new Part() };
        UI.inst.articleables.Clear();
        UI.inst.articleables.AddRange(parts);
        for (int i = 0; i < 4; i++)
        {
            UI.inst.OnGUI();
        }
        Assert.All(parts, p => Assert.Equal(4, p.updates));
    }
}

/*
 * The base constructor has already run the start. These tests check the empty design it leaves,
 * and that toolbar clicks do nothing while the black screen covers it.
 */
using UnityEngine;
using Xunit;

public class StartTests : World
{
    [Fact]
    public void StartMakesAnEmptyDesignAndPlaysTheIntro()
    {
        Assert.Empty(Global.inst.modules);
        // The one undo entry is the empty starting design.
        Assert.Single(Save.inst.undo);
        Assert.Equal("SELECT NEW", TextOf("selectNewText"));
        Assert.True(UI.inst.bNewSphere.gameObject.activeSelf);
        Assert.True(UI.inst.bNewTriangle.gameObject.activeSelf);
        Assert.False(UI.inst.logo.gameObject.activeSelf);
    }

    [Fact]
    public void TheBlackScreenKeepsTheToolbarFromThePointer()
    {
        ClickAt(GameObject.Find("OpenGallery").transform.position);
        ClickAt(GameObject.Find("ToggleInterface").transform.position);
        Assert.False(UI.inst.galRootObject.activeSelf);
        Assert.Equal(1f, UI.inst.interfaceGroup.alpha);
        ClickAt(UI.inst.bNewSphere.transform.position);
        Run(2f);
        Assert.NotNull(Sphere.inst);
        Assert.False(UI.inst.blackness.gameObject.activeSelf);
    }
}

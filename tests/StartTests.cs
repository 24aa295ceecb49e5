using UnityEngine;
using Xunit;

public class StartTests : World
{
    [Fact]
    public void StartMakesAnEmptyDesignAndPlaysTheIntro()
    {
        Assert.Empty(Global.inst.modules);
        Assert.Single(Save.inst.undo);
        Assert.Equal("SELECT NEW", TextOf("selectNewText"));
        Assert.True(UI.inst.bNewSphere.gameObject.activeSelf);
        Assert.True(UI.inst.bNewTriangle.gameObject.activeSelf);
        Assert.False(UI.inst.logo.gameObject.activeSelf);
    }
}

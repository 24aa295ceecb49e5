/*
 * Each test starts from the world that the base constructor has loaded and run. It then makes a
 * new sphere and waits two seconds, and drives the program only by clicking active objects by name
 * and letting frames pass. Afterwards it reads the camera, materials, quality and light settings,
 * animation steps, floor parts and the host's quit flag.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

/// <summary>
/// The look, the animation, the logo, the floor and exit on a new sphere, one test each.
/// </summary>
public class LookTests : World
{
    public LookTests()
    {
        Click("bNewSphere");
        Run(2f);
    }

    [Fact]
    public void DraftModeSwapsTheLookTwice()
    {
        Floor floor = Floor.inst;
        // The strip's non-draft material is kept before any toggle so the second half of each
        // round can compare against it.
        Material strip = Global.inst.strips[0].model.GetComponent<Renderer>().sharedMaterial;
        // Two rounds check that the swap is repeatable: the second round starts from the state
        // that the first round restored.
        for (int i = 0; i < 2; i++)
        {
            Click("bDraftMode");
            Run(1f);
            Assert.True(Camera.main.orthographic);
            Assert.Equal(Color.white, Camera.main.backgroundColor);
            Assert.Same(Global.inst.ppDraft, Camera.main.GetComponent<PostProcessingBehaviour>().profile);
            Assert.Equal(UI.inst.btnColorDefaultDraft, UI.inst.btnColorDefault);
            Assert.Equal(Global.inst.stripMatDraft.color, Global.inst.strips[0].model.GetComponent<Renderer>().sharedMaterial.color);
            Assert.Equal(floor.matGridDraft.color, floor.grid.sharedMaterial.color);
            Assert.Equal(0.9f, floor.floor.sharedMaterial.color.r, 3);
            Assert.False(floor.bigFloor.gameObject.activeSelf);

            Click("bDraftMode");
            Run(1f);
            Assert.False(Camera.main.orthographic);
            Assert.Equal(60f, Camera.main.fieldOfView, 3);
            Assert.Equal(Color.black, Camera.main.backgroundColor);
            Assert.Same(Global.inst.ppNonDraft, Camera.main.GetComponent<PostProcessingBehaviour>().profile);
            Assert.Equal(UI.inst.btnColorDefaultNonDraft, UI.inst.btnColorDefault);
            Assert.Equal(strip.color, Global.inst.strips[0].model.GetComponent<Renderer>().sharedMaterial.color);
            Assert.Equal(floor.matGrid.color, floor.grid.sharedMaterial.color);
            // The non-draft floor takes global colour 1, which is the colour of the first
            // animation step in the test below.
            Assert.Equal(Global.inst.colors[1].r, floor.floor.sharedMaterial.color.r, 3);
            Assert.True(floor.bigFloor.gameObject.activeSelf);
        }
    }

    [Fact]
    public void ShadowsAndQualityToggle()
    {
        Click("bShadows");
        Assert.False(Global.inst.light.gameObject.activeSelf);
        // Without the light the ambient rises from half to three quarters white, and turning the
        // light back on restores half.
        Assert.Equal(Color.white * 0.75f, RenderSettings.ambientLight);
        Assert.False(UI.inst.bShadows.isOn);
        Click("bShadows");
        Assert.True(Global.inst.light.gameObject.activeSelf);
        Assert.Equal(Color.white * 0.5f, RenderSettings.ambientLight);

        Click("bHQ");
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.True(Global.inst.isHQ && UI.inst.bHQ.isOn);
        Click("bHQ");
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.False(Global.inst.isHQ || UI.inst.bHQ.isOn);
    }

    [Fact]
    public void AnimationStepsAreAddedChosenTimedPlayedAndRemoved()
    {
        Anim anim = Anim.inst;
        Click("animAdd");
        Click("colors3");
        Click("animAdd");
        Click("colors5");
        // Each fade button moves by one second: the new step's 1.0 s fade becomes 2.0 s here, and
        // one minus click from 1.0 s reaches 0.0 s below.
        Click("animFadePlus");
        Click("animHoldPlus");
        Click("animHoldPlus");
        Assert.Equal("2.0 s", TextOf("animFadeTime"));
        Assert.Equal("3.0 s", TextOf("animHoldTime"));
        // The first step keeps colour 1 and each added step takes the colour clicked after it.
        Assert.Equal(new[] { 1, 3, 5 }, new[] { anim.steps[0].Color, anim.steps[1].Color, anim.steps[2].Color });

        Click("Step1");
        Assert.Equal(0, anim.CurStep);
        Assert.Equal("1.0 s", TextOf("animFadeTime"));
        Assert.True(UI.inst.colors[1].isOn);
        Click("animFadeMinus");
        // The minus button is disabled at zero, so this click leaves the fade at 0.0 s.
        Click("animFadeMinus"); // below zero: refused
        Assert.Equal("0.0 s", TextOf("animFadeTime"));
        Assert.False(UI.inst.animFadeMinus.isInteractable);

        Click("animPlay");
        Assert.Equal("PAUSE", TextOf("animPlayText"));
        Run(1.5f);
        Assert.Equal(1, anim.CurStep);
        Run(1.5f);
        Assert.Equal(2, anim.CurStep);
        // The fade label follows the current step, so it shows the third step's 2.0 s.
        Assert.Equal("2.0 s", TextOf("animFadeTime"));
        Click("animPlay");
        Assert.Equal("PLAY", TextOf("animPlayText"));
        Run(6f);
        Assert.Equal(2, anim.CurStep);
        // While paused, the floor shows the current step's own colour with no blend, so its green
        // equals colour 5.
        Assert.Equal(Global.inst.colors[5].g, Floor.inst.floor.material.color.g, 3);

        // Steps are removed from the end so the remaining button names stay valid.
        Click("RemoveStep3");
        Click("RemoveStep2");
        Assert.Single(anim.steps);
        // the last step's remove button is not offered, and does nothing
        Assert.False(anim.steps[0].remove.image.gameObject.activeSelf);
        Click("RemoveStep1");
        Assert.Single(anim.steps);
    }

    [Fact]
    public void LogoOffersTheNewModelsAgainAndTheInterfaceFades()
    {
        Click("bDraftMode");
        // The logo leaves draft mode and offers both new-model buttons again.
        Click("bLogo");
        Run(1f);
        Assert.True(UI.inst.bNewSphere.gameObject.activeSelf && UI.inst.bNewTriangle.isInteractable);
        Assert.False(Global.inst.IsDraftMode);
        Click("bNewTriangle");
        Run(2f);
        // A new triangle leaves exactly one quad in the design.
        Assert.Single(Global.inst.quads);
        Assert.False(UI.inst.blackness.gameObject.activeSelf);

        Click("ToggleInterface");
        Run(1f);
        // One second is enough for the interface group to fade fully out, and later fully back in.
        Assert.Equal(0f, UI.inst.interfaceGroup.alpha);
        Click("ToggleInterface");
        Run(1f);
        Assert.Equal(1f, UI.inst.interfaceGroup.alpha);
    }

    [Fact]
    public void FloorButtonsShowAndHideTheFloorParts()
    {
        Floor f = Floor.inst;
        UI ui = UI.inst;
        // Grid, floor and reflection start on, so one click each turns them all off.
        Click("bGrid");
        Click("bFloor");
        Click("bReflect");
        Assert.False(f.grid.gameObject.activeSelf || f.IsFloor || f.mirror.gameObject.activeSelf);
        Assert.False(ui.bGrid.isOn || ui.bFloor.isOn || ui.bReflect.isOn);
        Click("bFloor");
        Assert.True(f.IsFloor && ui.bFloor.isOn);
        // opaque without the mirror under it
        Assert.Equal(1f, f.floor.material.color.a);

        // the other panel's buttons match once it refreshes (as on the switch to VR)
        ui.uiVR.RefreshState();
        Assert.False(ui.uiVR.bGrid.isOn || ui.uiVR.bReflect.isOn);
        Assert.True(ui.uiVR.bFloor.isOn);
    }

    [Fact]
    public void ExitEndsTheProgram()
    {
        Click("Exit");
        // The host only records the request to quit, so the test can still read it afterwards.
        Assert.True(EngineHost.quitRequested);
    }
}

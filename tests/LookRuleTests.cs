using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules under the looks and the animation, on a new triangle: step timing and colour blend,
/// removing a step, the draft palette, the button colours.
/// </summary>
public class LookRuleTests : World
{
    readonly Module module;

    public LookRuleTests()
    {
        Click("bNewTriangle");
        Run(2f);
        module = Global.inst.modules.Find(m => !m.IsGhost);
    }

    Color Emission()
    {
        return module.GetBody.render.materials[0].GetColor("_EmissionColor");
    }

    static void AssertRgb(Color expected, Color actual)
    {
        Assert.Equal(expected.r, actual.r, 3);
        Assert.Equal(expected.g, actual.g, 3);
        Assert.Equal(expected.b, actual.b, 3);
    }

    [Fact]
    public void PlayHoldsEachStepForItsFadeAndHoldThenWrapsAround()
    {
        Anim anim = Anim.inst;
        Click("animAdd");
        Click("animAdd");
        anim.steps[1].fade = 0;
        anim.steps[1].hold = 2;
        anim.steps[2].fade = 2;
        anim.steps[2].hold = 1;
        Click("Step1");
        Click("animPlay"); // starts in step 1's hold: 1 s left
        Run(0.85f);
        Assert.Equal(0, anim.CurStep);
        Run(0.3f);
        Assert.Equal(1, anim.CurStep);
        Run(1.7f);
        Assert.Equal(1, anim.CurStep);
        Run(0.3f);
        Assert.Equal(2, anim.CurStep);
        Run(2.7f);
        Assert.Equal(2, anim.CurStep);
        Run(0.3f);
        Assert.Equal(0, anim.CurStep);
        Assert.Equal(2, anim.PrevStep);
    }

    // While playing, the module and the floor blend from the previous step's colour by time/fade,
    // capped at 1; a fade of 0.1 or less, or a pause, shows the step's own colour. The module
    // takes its own colour where it has one, the global one where it has -1.
    [Theory]
    [InlineData(2f, 0.5f, true, 0.25f)]
    [InlineData(2f, 3f, true, 1f)]
    [InlineData(0.1f, 0.05f, true, 1f)]
    [InlineData(2f, 0.5f, false, 1f)]
    public void StepColourBlendsFromThePreviousStepOverItsFade(float fade, float time, bool playing, float k)
    {
        Anim anim = Anim.inst;
        Click("animAdd");
        Click("colors3");
        module.style.colors[0] = 5;
        anim.steps[1].fade = fade;
        anim.IsPlaying = playing;
        anim.time = time;
        module.UpdateBodyColor();
        Global.inst.UpdateFloorColor();
        Color[] c = Global.inst.colors;
        AssertRgb(Color.Lerp(c[5], c[3], k), Emission());
        AssertRgb(Color.Lerp(c[1], c[3], k), Floor.inst.floor.material.color);
    }

    [Fact]
    public void RemovingAStepShiftsTheLaterStepsDown()
    {
        Anim anim = Anim.inst;
        foreach (int color in new[] { 3, 5, 7 })
        {
            Click("animAdd");
            Click("colors" + color);
        }
        module.style.colors[2] = 9;
        module.style.colors[3] = 11;
        anim.steps[2].fade = 3;

        Click("Step2");
        Click("RemoveStep2");
        Assert.Equal(new[] { 1, 5, 7 }, Global.inst.style.colors.Take(3));
        Assert.Equal(new[] { -1, 9, 11 }, module.style.colors.Take(3));
        Assert.Equal(1, anim.CurStep);
        Assert.Equal(3f, anim.steps[1].fade);
        Assert.Equal(new[] { 1, 5, 7 }, anim.steps.Select(s => s.Color));
        Assert.Equal(new[] { "Step1", "Step2", "Step3" }, anim.steps.Select(s => s.name));
        AssertRgb(Global.inst.colors[9], Emission());
        AssertRgb(Global.inst.colors[5], Floor.inst.floor.material.color);

        // removing the last step makes the one before it current
        Click("Step3");
        Click("RemoveStep3");
        Assert.Equal(1, anim.CurStep);
        Assert.Equal(2, anim.steps.Count);
        Assert.Equal(5, Global.inst.style.colors[1]);
    }

    [Fact]
    public void DraftModeSwapsTheButtonPalette()
    {
        UI ui = UI.inst;
        PlayButton play = ui.animPlay;
        Click("animPlay");
        Assert.Same(play.sprPause, play.image.sprite);
        Click("animFadeMinus"); // fade 0: the minus button is disabled

        Click("bDraftMode");
        Run(0.5f);
        Assert.Equal(ui.btnColorOverDraft, ui.btnColorOver);
        Assert.Equal(ui.btnColorOffDraft, ui.btnColorOff);
        Assert.Equal(ui.btnColorDefaultDraft, ui.bLogo.image.color);
        Assert.Equal(ui.btnColorOverDraft, ui.bDraftMode.image.color);
        Assert.Equal(ui.btnColorOffDraft, ui.bHQ.image.color);
        Assert.Equal(ui.btnColorDisabledDraft, ui.animFadeMinus.image.color);
        Assert.Equal(ui.btnColorOverDraft, Anim.inst.steps[0].button.image.color);
        Assert.Equal(new Color(0, 0, 0, 0.8f), ui.bLogo.text.color);
        Assert.Equal(Color.black, ui.uiFGColor);
        Assert.Same(play.sprPauseDraft, play.image.sprite);
        Click("animPlay");
        Assert.Same(play.sprPlayDraft, play.image.sprite);

        Click("bDraftMode");
        Run(0.5f);
        Assert.Equal(ui.btnColorDefaultNonDraft, ui.bLogo.image.color);
        Assert.Equal(ui.btnColorDisabledNonDraft, ui.animFadeMinus.image.color);
        Assert.Equal(ui.btnColorOverNonDraft, Anim.inst.steps[0].button.image.color);
        Assert.Equal(new Color(1, 1, 1, 0.8f), ui.bLogo.text.color);
        Assert.Equal(Color.white, ui.uiFGColor);
        Assert.Same(play.sprPlay, play.image.sprite);
    }

    [Fact]
    public void ButtonColoursFollowPointerToggleAndInteractable()
    {
        UI ui = UI.inst;
        ButtonWithText b = ui.bLogo;
        Vector3 at = ((RectTransform)b.transform).screenRect.center;
        Vector3 away = new Vector3(640, 300, 0);
        Input.mousePosition = at;
        Run(0.3f);
        Assert.Equal(ui.btnColorOver, b.image.color);
        Assert.Equal(Color.white, b.text.color);
        Input.mousePosition = away;
        Run(0.3f);
        Assert.Equal(ui.btnColorDefault, b.image.color);

        // disabled: its own colour, no hover, no click; the pointer is still noted
        b.SetInteractable(false);
        Input.mousePosition = at;
        Run(0.3f);
        Assert.Equal(ui.btnColorDisabled, b.image.color);
        Assert.Equal(new Color(1, 1, 1, 0.2f), b.text.color);
        Input.SetMouseButton(0, true);
        Run(0);
        Input.SetMouseButton(0, false);
        Run(0.6f);
        Assert.False(ui.blackness.gameObject.activeSelf);
        b.SetInteractable(true);
        Assert.Equal(ui.btnColorOver, b.image.color);

        // a toggle shows on or off whatever the pointer does; a custom alpha overrides
        ButtonWithText t = ui.bGrid;
        ClickAt(((RectTransform)t.transform).screenRect.center);
        Run(0.3f);
        Assert.False(t.isOn);
        Assert.Equal(ui.btnColorOff, t.image.color);
        ClickAt(((RectTransform)t.transform).screenRect.center);
        Run(0.3f);
        Assert.Equal(ui.btnColorOver, t.image.color);
        t.useCustomAlpha = true;
        t.customAlpha = 0.3f;
        t.SetOn(false);
        Assert.Equal(0.3f, t.image.color.a);
        Assert.Equal(new Color(1, 1, 1, 0.3f), t.text.color);

        // clicked twice before the hover and the first press end: it settles as hovered
        ButtonWithText plus = ui.animFadePlus;
        Input.mousePosition = ((RectTransform)plus.transform).screenRect.center;
        Run(0);
        for (int i = 0; i < 2; i++)
        {
            Input.SetMouseButton(0, true);
            Run(0);
            Input.SetMouseButton(0, false);
            Run(0.05f);
        }
        Run(0.5f);
        Assert.Equal(ui.btnColorOver, plus.image.color);
        Assert.Equal(new Vector3(ui.btnScaleOver, ui.btnScaleOver, 1), plus.image.transform.localScale);
    }
}

using System.Collections.Generic;
using UnityEngine;

// The colour animation: a timeline of steps, each with a fade and a hold time. Step i's colours
// are ModuleStyle.colors[i] of the global style and of every module.
public class Anim : MonoBehaviour {
    public static Anim inst;

    // a StepButton with a ButtonWithText (toggle) and a remove ButtonWithText child
    public GameObject stepButtonPrefab;
    public float defaultFade = 1f, defaultHold = 1f;

    public List<StepButton> steps = new List<StepButton>();

    // time since the current step began: first its fade, then its hold
    public float time;

    // ModuleStyle holds 100 colours, one per step
    const int MaxSteps = 100;

    int curStep;
    bool isPlaying;

    void Awake() {
        inst = this;
    }

    void Update() {
        if (!isPlaying || steps.Count == 0)
            return;
        time += Time.deltaTime;
        if (time >= steps[curStep].fade + steps[curStep].hold)
            CurStep = (curStep + 1) % steps.Count;
        else
            UpdateColors();
    }

    public int PrevStep { get; private set; }

    public int CurStep {
        get { return curStep; }
        set {
            PrevStep = curStep;
            curStep = value;
            time = 0;
            UpdateColors();
            UI.inst.SelectCurColor();
            RefreshState();
        }
    }

    public bool IsPlaying {
        get { return isPlaying; }
        set {
            if (isPlaying != value) {
                isPlaying = value;
                // play starts in the hold of the current step, so the colours do not jump
                time = steps[curStep].fade;
                UpdateColors();
            }
            UI.inst.animPlay.SetPlaying(isPlaying);
        }
    }

    // Empties the timeline; callers add the steps again.
    public void Clear() {
        foreach (StepButton b in steps)
            Destroy(b.gameObject);
        steps.Clear();
        curStep = 0;
        PrevStep = 0;
        time = 0;
    }

    // Appends a step. With select, the new step takes the current step's colours and becomes the
    // current one (loading passes false: the colours and the current step come from the data).
    public void AddStep(bool select) {
        StepButton b = Instantiate(stepButtonPrefab, UI.inst.animStepButtonParent).GetComponent<StepButton>();
        b.GetComponent<ButtonWithText>().action.AddListener(b.Select);
        b.remove.action.AddListener(b.Remove);
        b.fade = defaultFade;
        b.hold = defaultHold;
        b.Color = -1;
        steps.Add(b);
        if (select && steps.Count > 1) {
            foreach (ModuleStyle s in Styles())
                s.colors[steps.Count - 1] = s.colors[curStep];
            CurStep = steps.Count - 1;
        } else {
            RefreshState();
        }
    }

    // the animAdd button
    public void NewStep() {
        AddStep(true);
        Global.inst.OnChanged();
    }

    // Removes the current step; the later steps' colours move down by one.
    public void RemoveStep() {
        if (steps.Count < 2)
            return;
        foreach (ModuleStyle s in Styles())
            System.Array.Copy(s.colors, curStep + 1, s.colors, curStep, steps.Count - 1 - curStep);
        Destroy(steps[curStep].gameObject);
        steps.RemoveAt(curStep);
        CurStep = Mathf.Min(curStep, steps.Count - 1);
        Global.inst.OnChanged();
    }

    // the animPlay button
    public void TogglePlay() {
        IsPlaying = !IsPlaying;
    }

    // the plus/minus buttons: change the current step's fade or hold time by delta seconds
    public void ChangeFade(float delta) {
        steps[curStep].fade = Mathf.Max(0, steps[curStep].fade + delta);
        OnTimesChanged();
    }

    public void ChangeHold(float delta) {
        steps[curStep].hold = Mathf.Max(0, steps[curStep].hold + delta);
        OnTimesChanged();
    }

    void OnTimesChanged() {
        RefreshState();
        Global.inst.OnChanged();
    }

    // Shows the current step's times, the play state and the step buttons on the panel in use.
    public void RefreshState() {
        UI ui = UI.inst;
        StepButton b = steps[curStep];
        ui.animFadeTime.text = b.fade.ToString("F1") + " s";
        ui.animHoldTime.text = b.hold.ToString("F1") + " s";
        ui.animFadeMinus.SetInteractable(b.fade > 0);
        ui.animHoldMinus.SetInteractable(b.hold > 0);
        ui.animAdd.SetInteractable(steps.Count < MaxSteps);
        ui.animPlay.SetPlaying(isPlaying);
        UpdateButtons();
    }

    // Lays the step buttons out in a row on the current panel, with their number, global colour
    // and selection.
    public void UpdateButtons() {
        RectTransform parent = UI.inst.animStepButtonParent;
        float width = stepButtonPrefab.GetComponent<RectTransform>().sizeDelta.x;
        for (int i = 0; i < steps.Count; i++) {
            StepButton b = steps[i];
            if (b.transform.parent != parent)
                b.transform.SetParent(parent, false);
            b.GetComponent<RectTransform>().anchoredPosition = new Vector2(i * width, 0);
            b.Id = i;
            // named by number, so a step and its remove button can be told apart by name
            b.name = "Step" + (i + 1);
            b.remove.name = "RemoveStep" + (i + 1);
            b.Selected = i == curStep;
            // the global style does not exist yet while the first design is being made
            if (Global.inst.style != null)
                b.Color = Global.inst.style.colors[i];
        }
        RectTransform content = UI.inst.animScrollContent;
        content.sizeDelta = new Vector2(steps.Count * width, content.sizeDelta.y);
    }

    // the draft/non-draft theme for the step buttons, which UI's button list does not hold
    public void UpdateButtonColors(float animTime) {
        foreach (StepButton b in steps) {
            b.button.UpdateColor(animTime);
            b.remove.UpdateColor(animTime);
        }
    }

    // Module and floor colours for the current step, blended from the previous one while playing.
    void UpdateColors() {
        foreach (Module m in Global.inst.modules)
            m.UpdateBodyColor();
        Global.inst.UpdateFloorColor();
    }

    List<ModuleStyle> Styles() {
        List<ModuleStyle> list = Global.inst.modules.ConvertAll(m => m.style);
        list.Add(Global.inst.style);
        return list;
    }
}

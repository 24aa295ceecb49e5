using UnityEngine;
using UnityEngine.UI;

public class StepButton : MonoBehaviour {

  // this step's fade and hold seconds, set and read by Anim
  [HideInInspector]
  public float fade, hold;

  public ButtonWithText button;
  public ButtonWithText remove;
  public Text number;
  public Image image;
  public RectTransform mirror;

  // the id of this button
  int id;

  // the color of the image in the timeline
  int color;

  // whether this is the current step
  bool selected = true;

  void Awake() {
    button = GetComponent<ButtonWithText>();
  }

  public int Id {
    get { return id; }
    set {
      id = value;
      // The label is one-based, so id 0 shows "1".
      number.text = (id + 1).ToString();
    }
  }

  public void SetMirror(bool value) {
    mirror.localScale = value ? new Vector3(1, -1, 1) : Vector3.one;
  }

  public int Color {
    get { return color; }
    set {
      // Returning early on an unchanged value skips needless colour lookups; -1 hides the image,
      // and any other value indexes Global.inst.colors.
      if (color == value)
        return;
      
      color = value;

      // if its -1, its default (and invisible here)
      if (color == -1) {
        image.gameObject.SetActive(false);
      } else {
        image.gameObject.SetActive(true);
        image.color = Global.inst.colors[color];
      }
    }
  }

  public bool Selected {
    get { return selected; }
    set {
      selected = value;
      // The remove button is hidden when only one step is left, so the last step cannot be
      // removed.
      remove.SetVisible(selected && Anim.inst.steps.Count > 1);
      button.SetOn(selected);
    }
  }

  // makes this the current step and stops playback
  public void Select() {
    Anim.inst.CurStep = id;
    Anim.inst.IsPlaying = false;
  }

  // remove this step from the timeline
  public void Remove() {
    // Playback stops before the step list changes.
    Anim.inst.IsPlaying = false;
    Anim.inst.RemoveStep();
  }
}

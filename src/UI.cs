/*
 * Drives the editor's on-screen interface. Two copies of this component exist: a flat-screen one
 * held in `ui` and a curved VR one in `uiVR`. The static `inst` points to whichever copy is live,
 * and `SetVRMode` swaps it. Selection, style and mode state is read from the `Global`, `Select`,
 * `Anim` and `Floor` singletons and mirrored onto toggles, buttons and status texts. Nearly every
 * visual change is a DOTween tween, and each tween is tagged with an id or target so a later call
 * can kill or complete it before starting its own. Article labels over the 3D scene are painted
 * each frame in `OnGUI`.
 */
using UnityEngine;
using UnityEngine.UI;
using Ookii.Dialogs;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class UI : MonoBehaviour
{
  /// <summary>
  /// Points to the flat-screen copy after `Awake`, and to the active copy once `SetVRMode` has run,
  /// so other code reaches whichever interface is in use through it.
  /// </summary>
  public static UI inst;

  /// <summary>
  /// The flat and VR copies are both assigned here, so any copy can reach the other when switching
  /// modes or showing the VR panel.
  /// </summary>
  public UI ui;
  public UI uiVR;
  public bool isVR = false;

  public UnityEngine.EventSystems.StandaloneInputModule stdInputModule;
  public CurvedUIInputModule curvedInputModule;

  public ToggleGroup colorTogglesGroup;
  public UnityEngine.UI.Toggle[] colors;
  public ButtonWithText[] texs;
  public ButtonWithText[] sizes;
  public Text ArticlesText;
  public Text ActiveMode;
  public Text ActiveMode2;
  public Text MultisizeMode;
  public Text MultisizeMode2;
  public Text message;

  public ButtonWithText bNewSphere;
  public ButtonWithText bNewTriangle;
  public ButtonWithText bArticles;
  public ButtonWithText bDraftMode;
  public ButtonWithText bLogo;
  public ButtonWithText bGrid;
  public ButtonWithText bFloor;
  public ButtonWithText bReflect;
  public ButtonWithText bShadows;
  public ButtonWithText bHQ;
  public ButtonWithText bOculus;
  public ButtonWithText bEnviron;
  public Text selectNewText;

  public Image logo;
  public Image blackness;
  public Image background;
  public Image newModelAnim;

  private ButtonWithText[] allButtons;

  public Texture ConArticleTexture;
  public Texture CapsuleArticleTexture;

  public CanvasGroup canvasGroup;
  public CanvasGroup interfaceGroup;
  public CanvasGroup vrPartGroup;

  public GameObject galRootObject;
  public Image galBackground;
  public RectTransform galScrollBar;
  public RectTransform galContent;
  public Text galLoadingText;

  public PlayButton animPlay;
  public Text animFadeText;
  public Text animHoldText;
  public Text animFadeTime;
  public Text animHoldTime;
  public ButtonWithText animFadePlus;
  public ButtonWithText animFadeMinus;
  public ButtonWithText animHoldPlus;
  public ButtonWithText animHoldMinus;
  public ButtonWithText animAdd;

  public RectTransform animStepButtonParent;
  public RectTransform animScrollContent;

  public GameObject buttonsParent;  

  public Color btnColorDefault;
  public Color btnColorDisabled;
  public Color btnColorOff;
  public Color btnColorOver;

  public Color btnColorDefaultNonDraft;
  public Color btnColorDisabledNonDraft;
  public Color btnColorOffNonDraft;
  public Color btnColorOverNonDraft;

  public Color btnColorDefaultDraft;
  public Color btnColorDisabledDraft;
  public Color btnColorOffDraft;
  public Color btnColorOverDraft;

  public float btnScaleOver;
  public float btnTimeOver;
  public Ease btnEaseEnter;
  public Ease btnEaseExit;
  public float btnScalePressed;
  public float btnTimePressed;
  public Ease btnEasePressed;
  public Ease ArtShowEase;
  public float artShowTime = 0.2f;

  public float draftAnimDuration = 0.2f;

  public Color uiBGColor = Color.black;
  public Color uiFGColor = Color.white;

  /// <summary>
  /// Created only by the flat-screen copy; the VR copy shares the same list object in `Start`, so
  /// items added through either copy are seen by both.
  /// </summary>
  public List<IArticleable> articleables;

  public bool vrUIActive = false;
  
  /// <summary>
  /// Round-robin cursor into `articleables` used by `UpdateArticleVisibility`, so large lists are
  /// refreshed a slice at a time across frames.
  /// </summary>
  private int nextArticleInd = 0;

  private void Awake() {
    // Only the flat copy claims `inst` and creates the list. Unity runs every `Awake` in a scene
    // before any `Start`, so the VR copy can safely take the list over in `Start`.
    if(!isVR) {
        inst = this;
        articleables = new List<IArticleable>();
    }
    canvasGroup = GetComponent<CanvasGroup>();
    // Desktop input starts enabled; the curved VR input module is enabled only by `SetVRMode` or
    // `ShowVRUI`.
    stdInputModule.enabled = true;
    curvedInputModule.enabled = false;
  }

  // Use this for initialization
  void Start () {
    if(isVR) {
        articleables = ui.articleables;
    }

    // Collects every `ButtonWithText` in the scene, across both copies, so `SetDraftMode` can
    // recolour them all.
    allButtons = FindObjectsOfType<ButtonWithText>();

    //a little trick to make black toggle initially visible
    for(int i = 0; i < colors.Length; ++i) {
        // Each colour toggle takes the palette entry at the same index, so `colors` and
        // `Global.inst.colors` must be the same length and in the same order.
        colors[i].GetComponent<Toggle>().targetGraphic.color = Global.inst.colors[i];
    }
    colors[0].GetComponent<Toggle>().targetGraphic.color = new Color(0.25f, 0.25f, 0.25f, 1f);

    SelectCurTex();
    SelectCurColor();

    ActiveMode.gameObject.SetActive(false);
    ActiveMode2.gameObject.SetActive(false);
    MultisizeMode.gameObject.SetActive(false);
    MultisizeMode2.gameObject.SetActive(false);
    message.gameObject.SetActive(false);

    // Sets the button palette and the background and text colours to their non-draft values at
    // startup.
    SetDraftMode(false);

    // The VR copy finishes initialising and then hides itself; it is shown only through
    // `ShowVRUI`, and it never runs the intro sequence.
    if(isVR) {
        gameObject.SetActive(false);
        return;
    }

    StartCoroutine(crStartSequence());
  }

  private void Update() {
  }

  public void SetVRMode(bool isVR) {
    // Playback state is captured first and restored at the end, because rebuilding the interface
    // state in between could otherwise change it.
    bool wasPlaying = Anim.inst.IsPlaying;
    Save.inst.SaveUndo();

    if(isVR) {
        GameView.inst.SetActive(false);
        ToggleInterface(true);
        bLogo.SetInteractable(false);
        UpdateActiveMode();
        // In VR the flat interface stays visible for its VR part, and `inst` moves to the VR copy,
        // so later `RefreshState` and `UpdateActiveMode` calls reach the curved panel.
        inst = uiVR;
    } else {
        GameView.inst.SetActive(true);
        ui.ToggleInterface();
        ui.bLogo.SetInteractable(true);
        inst = ui;
        uiVR.gameObject.SetActive(false);
    }
    stdInputModule.enabled = !isVR;
    curvedInputModule.enabled = isVR;

    // Runs on the newly chosen `inst`, so its toggles and buttons reflect the current model and
    // selection.
    inst.RefreshState();
    Anim.inst.IsPlaying = wasPlaying;
  }

  public void ToggleVRUI() {
    if(vrUIActive) {
        HideVRUI();
    } else {
        ShowVRUI();
     }
  }

  public void ShowVRUI() {
    // Every tween in the show animation is tagged with the canvas group as its id, so this kill
    // and the one in `HideVRUI` cancel the whole set at once.
    DOTween.Kill(uiVR.canvasGroup, false);
    uiVR.canvasGroup.alpha = 0;
    uiVR.gameObject.SetActive(true);
    DOTween.To(()=> uiVR.canvasGroup.alpha, (float x)=> uiVR.canvasGroup.alpha = x, 1, 0.5f).SetEase(Ease.OutCubic).SetId(uiVR.canvasGroup);
    uiVR.GetComponent<CurvedUI.CurvedUISettings>().Angle = 350;
    // Starts the panel nearly wrapped around (angle 350) and unbends it to 60 while it grows from
    // a near-zero scale and moves out from the origin.
    DOTween.To(()=> uiVR.GetComponent<CurvedUI.CurvedUISettings>().Angle, (int x)=> uiVR.GetComponent<CurvedUI.CurvedUISettings>().Angle = x, 60, 0.25f).SetEase(Ease.OutCubic).SetId(uiVR.canvasGroup);
    uiVR.transform.localPosition = Vector3.zero;
    DOTween.To(
        ()=> uiVR.transform.localPosition,
        (Vector3 x)=> uiVR.transform.localPosition = x,
        new Vector3(VRControl.inst.isLeftHanded ? -0.25f : 0.25f, 0.25f, 0.25f), 0.25f).SetEase(Ease.OutCubic).SetId(uiVR.canvasGroup);
    uiVR.transform.localScale = Vector3.one * 0.00001f;
    DOTween.To(
        ()=> uiVR.transform.localScale,
        (Vector3 x)=> uiVR.transform.localScale = x,
        Vector3.one * 0.0005f, 0.25f).SetEase(Ease.OutCubic).SetId(uiVR.canvasGroup);

    vrUIActive = true;
    // While the VR panel is open, UI clicks go through the curved input module rather than the
    // standalone one.
    stdInputModule.enabled = false;
    curvedInputModule.enabled = true;
  }

  public void HideVRUI() {
    VRKeyboard.inst.CloseKeyboard();

    DOTween.Kill(uiVR.canvasGroup, false);
    // The alpha fade ends after 0.25s and deactivates the panel. The curve, position and scale
    // tweens run for 0.5s, and the last of them hides `blackness` when it completes.
    DOTween.To(()=> uiVR.canvasGroup.alpha, (float x)=> uiVR.canvasGroup.alpha = x, 0, 0.25f)
        .SetEase(Ease.InCubic).SetId(uiVR.canvasGroup)
        .OnComplete(()=>{uiVR.gameObject.SetActive(false);});
    DOTween.To(()=> uiVR.GetComponent<CurvedUI.CurvedUISettings>().Angle, (int x)=> uiVR.GetComponent<CurvedUI.CurvedUISettings>().Angle = x, 350, 0.5f).SetEase(Ease.InCubic).SetId(uiVR.canvasGroup);
    DOTween.To(()=> uiVR.transform.localPosition, (Vector3 x)=> uiVR.transform.localPosition = x, Vector3.zero, 0.5f).SetEase(Ease.InCubic).SetId(uiVR.canvasGroup);
    DOTween
        .To(()=> uiVR.transform.localScale, (Vector3 x)=> uiVR.transform.localScale = x, Vector3.one * 0.00001f, 0.5f)
        .SetEase(Ease.InCubic).SetId(uiVR.canvasGroup)
        .OnComplete(()=> {blackness.gameObject.SetActive(false);});
    // Also removes the new-model picker, in case the panel is closed partway through that
    // sequence.
    bNewSphere.gameObject.SetActive(false);
    bNewTriangle.gameObject.SetActive(false);
    selectNewText.gameObject.SetActive(false);
    newModelAnim.gameObject.SetActive(false);

    vrUIActive = false;
  }

  /// <summary>
  /// Rebuilds every toggle and button from the current global and selection state. It is called
  /// after a mode switch, and is useful whenever state changes outside the UI.
  /// </summary>
  public void RefreshState() {
    SelectCurTex();
    SelectCurColor();
    SelectCurSize();
    bGrid.SetOn(Floor.inst.grid.gameObject.activeSelf);
    bFloor.SetOn(Floor.inst.IsFloor);
    bReflect.SetOn(Floor.inst.mirror.gameObject.activeSelf);
    bArticles.SetOn(Global.inst.isArticles);
    bHQ.SetOn(Global.inst.isHQ);
    bShadows.SetOn(Global.inst.isShadows);
    bDraftMode.SetOn(Global.inst.IsDraftMode);
    bEnviron.SetOn(Global.inst.isEnv);

    // Article text is regenerated rather than cached, so labels always match the current model.
    if(Global.inst.isArticles) {
        ShowArticles(Articles.inst.GenerateArticles(false));
    }
    else HideArticles();

    Anim.inst.RefreshState();
    Save.inst.UpdateButtons();
    UpdateActiveMode();
  }

  IEnumerator crStartSequence() {
    blackness.gameObject.SetActive(true);
    // Waits three frames under full blackness before the logo shows.
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();

    logo.gameObject.SetActive(true);
    logo.color = Color.black;
    bNewSphere.gameObject.SetActive(false);
    bNewTriangle.gameObject.SetActive(false);
    selectNewText.gameObject.SetActive(false);
    // Logo timeline: fade in over 0.5s, hold for 2s, fade out over 0.5s, then the prompt text
    // fades in over 1s, and the two new-model buttons appear 0.5s after the prompt starts.
    DOTween.To(()=> logo.color, x=> logo.color = x, Color.white, 0.5f).SetEase(Ease.OutCubic);

    yield return new WaitForSeconds(2.0f);

    DOTween.To(()=> logo.color, x=> logo.color = x, Color.black, 0.5f).SetEase(Ease.OutCubic);
    yield return new WaitForSeconds(0.5f);
    logo.gameObject.SetActive(false);

    selectNewText.gameObject.SetActive(true);
    selectNewText.color = new Color(1, 1, 1, 0.0f);
    DOTween.To(()=> selectNewText.color, x=> selectNewText.color = x, Color.white, 1.0f).SetEase(Ease.OutCubic);

    yield return new WaitForSeconds(0.5f);

    bNewSphere.gameObject.SetActive(true);
    bNewTriangle.gameObject.SetActive(true);
    bNewSphere.Fade(0.5f, false);
    bNewTriangle.Fade(0.5f, false);
  }

  public bool IsNewButtonsOn() {
    // Reports whether the new-model buttons are active by checking the sphere button's image
    // object.
    return bNewSphere.image.gameObject.activeSelf;
  }

  public void SelectCurSize() {
    // Uses -1 for "nothing selected", which falls back to the global default size, and -2 for
    // "selected modules differ". Example: sizes 1, 1 and 2 give -2, so every size button stays
    // off.
    int size = -1;
    if(Select.inst.selected.Count > 0) {
        size = Select.inst.selected[0].Size;
        foreach(Module m in Select.inst.selected) {
            if(m.Size != size) {
                size = -2;
                break;
            }
        }
    }
    if(size == -1) {        //nothing is selected, global properties for new modules shown
        size = Global.inst.Size;
    }

    foreach(ButtonWithText b in sizes)
        b.SetOn(false);

    // The size value is used directly as an index into `sizes`.
    if(size != -2)
        sizes[size].SetOn(true);
  }

  public int GetStepColor(int step) {
    // With no selection this returns the global style's colour for the step. Otherwise it returns
    // the colour id shared by all selected modules, or -1 as soon as two modules differ.
    int color = Global.inst.style.colors[step];

    if(Select.inst.selected.Count > 0) {
        color = -1;
        foreach(Module m in Select.inst.selected) {
            int thisGlobalColor = Global.inst.GetColorId(m.style.colors[step], step);
            if(color == -1) {
                color = thisGlobalColor; //first module - it's the hypotethical color for selection
            } else {
                //other modules - if new color is different from the previous ones, deselection happens
                if(thisGlobalColor != color) {
                    color = -1;
                    break;
                }
            }
        }
    }
    return color;
  }

  public void SelectCurColor() {
    // Colour is step-dependent, so the current animation step picks which colour slot is shown.
    SelectColor(GetStepColor(Anim.inst.CurStep));
  }

  public void SelectCurTex() {
    // `TexKinds.parent` is reused here as the marker for "selected modules have different
    // textures", which leaves every texture button off.
    TexKinds kind = Global.inst.style.texKind;
    if(Select.inst.selected.Count > 0) {
        kind = Select.inst.selected[0].style.texKind;
        foreach(Module m in Select.inst.selected) {
            if(m.style.texKind != kind) {
                kind = TexKinds.parent;
                break;
            }
        }
    }
    SelectTex(kind);
  }

  public void SelectColor(int id) {
    // Switch-off is allowed so the group can show no toggle on, as it does when the selection is
    // mixed (id -1).
    colorTogglesGroup.allowSwitchOff = true;

    foreach(Toggle item in colors) {
        item.isOn = false;
    }
    if(id != -1)
        colors[Global.inst.GetColorId(id, Anim.inst.CurStep)].isOn = true;
  }

  public void SelectTex(TexKinds kind) {
    foreach(ButtonWithText b in texs)
        b.SetOn(false);

    if(kind != TexKinds.parent)
        texs[(int)kind-1].SetOn(true);
  }

  public void SetDraftMode(bool isOn) {
    Color targetBgColor = isOn ? Color.white : Color.black;
    Color targetFgColor = isOn ? Color.black : Color.white;

    // Completes, rather than stops, every tween targeting this component, including article fades.
    // That way a repeated toggle starts from final colours and not from a half-finished blend.
    DOTween.Kill(this, true);
    DOTween.To(()=> Camera.main.backgroundColor, x=> Camera.main.backgroundColor = x, targetBgColor, draftAnimDuration).SetEase(Ease.OutCubic).SetTarget(this);
    DOTween.To(()=> uiVR.background.color, x=> uiVR.background.color = x, targetBgColor, draftAnimDuration).SetEase(Ease.OutCubic).SetTarget(this);
    // The active button palette is swapped before the buttons are recoloured, because
    // `UpdateColor` reads these fields.
    btnColorOver = isOn ? btnColorOverDraft : btnColorOverNonDraft;
    btnColorDefault = isOn ? btnColorDefaultDraft : btnColorDefaultNonDraft;
    btnColorDisabled = isOn ? btnColorDisabledDraft : btnColorDisabledNonDraft;
    btnColorOff = isOn ? btnColorOffDraft : btnColorOffNonDraft;
    foreach(ButtonWithText but in allButtons)
        but.UpdateColor(draftAnimDuration*0.1f);

    Anim.inst.UpdateButtonColors(draftAnimDuration*0.1f);
    UpdateTextColor(animFadeText, draftAnimDuration*0.1f);
    UpdateTextColor(animFadeTime, draftAnimDuration*0.1f);
    UpdateTextColor(animHoldText, draftAnimDuration*0.1f);
    UpdateTextColor(animHoldTime, draftAnimDuration*0.1f);
    UpdateTextColor(ArticlesText, draftAnimDuration*0.1f);
    UpdateTextColor(VRKeyboard.inst.title, draftAnimDuration*0.1f);
    UpdateTextColor(VRKeyboard.inst.name, draftAnimDuration*0.1f);

    // The large floor is visible only outside draft mode.
    Floor.inst.bigFloor.gameObject.SetActive(!isOn);

    Color ArtColor = targetFgColor;
    // The article text keeps its current alpha, so hidden articles stay hidden while their colour
    // still changes.
    ArtColor.a = ArticlesText.color.a;
    DOTween.To(()=> ArticlesText.color, x=> ArticlesText.color = x, ArtColor, draftAnimDuration).SetTarget(this);
    // `uiBGColor` and `uiFGColor` are tweened rather than set, so `OnGUI` labels fade along with
    // the background.
    DOTween.To(()=> uiBGColor, x=> uiBGColor = x, targetBgColor, draftAnimDuration).SetTarget(this);
    DOTween.To(()=> uiFGColor, x=> uiFGColor = x, targetFgColor, draftAnimDuration).SetTarget(this);
    // The animation labels keep the button alpha that UpdateTextColor gave them above.
    Color animTextColor = targetFgColor;
    animTextColor.a = btnColorDefault.a;
    DOTween.To(()=> animFadeTime.color, x=> animFadeTime.color = x, animTextColor, draftAnimDuration).SetEase(Ease.OutCubic);
    DOTween.To(()=> animHoldTime.color, x=> animHoldTime.color = x, animTextColor, draftAnimDuration).SetEase(Ease.OutCubic);
    DOTween.To(()=> animFadeText.color, x=> animFadeText.color = x, animTextColor, draftAnimDuration).SetEase(Ease.OutCubic);
    DOTween.To(()=> animHoldText.color, x=> animHoldText.color = x, animTextColor, draftAnimDuration).SetEase(Ease.OutCubic);

    animPlay.SetPlaying(Anim.inst.IsPlaying);
    UpdateActiveMode();
  }
  void UpdateTextColor(Text text, float animDuration) {
    // Colour comes from `Global.inst.IsDraftMode`, not from the `isOn` argument of `SetDraftMode`,
    // so the result depends on that flag's value when this is called. Alpha follows the current
    // default button colour.
    Color colorText = (Global.inst.IsDraftMode) ? Color.black : Color.white;
    colorText.a = btnColorDefault.a;
    DOTween.To(()=> text.color, x=> text.color = x, colorText, animDuration).SetEase(Ease.OutCubic);
    if(text.GetComponent<Outline>()) {
        Color colorOutline = Global.inst.IsDraftMode ? new Color(1, 1, 1, 0.5f) : Color.black;
        text.GetComponent<Outline>().enabled = false;
        text.GetComponent<Outline>().effectColor = colorOutline;
        text.GetComponent<Outline>().effectDistance = Vector3.one * 0.5f;
    }
  }

  public void ShowMessage(string text, Color color) {
    // Killing tweens tagged with the message object also cancels a pending hide, so a new message
    // restarts the full show-then-hide timing.
    DOTween.Kill(message.gameObject);
    message.color = new Color(color.r, color.g, color.b, 0);
    message.text = text;
    message.gameObject.SetActive(true);
    // Fades in over 0.5s, then `HideMessage` waits 2s and fades out over 0.5s before deactivating,
    // about 3s in total.
    DOTween.To(()=> message.color, x=> message.color = x, color, 0.5f).SetEase(Ease.OutCubic).SetId(message.gameObject).OnComplete(()=>HideMessage());
  }

  public void HideMessage() {
    DOTween.To(()=> message.color, x=> message.color = x, new Color(message.color.r, message.color.g, message.color.b, 0), 0.5f).SetDelay(2f).SetEase(Ease.OutCubic).SetId(message.gameObject).OnComplete(()=>message.gameObject.SetActive(false));
  }

  public void UpdateActiveMode() {
    bool anyText = false;

    // Orbit mode is announced only during the first 5s after it starts. Later checks overwrite the
    // text, so the connector notice beats static-elements mode, which beats orbit mode.
    if(Global.inst.isOrbitMode && Time.time - Global.inst.orbitModeStartTime < 5.0f) {
        anyText = true;
        ActiveMode.text = "Orbit Mode is active!";
        ActiveMode2.text = "To switch it OFF, press (ORBIT)";
    }
    if(Global.inst.IsStatelMode) {
        anyText = true;
        ActiveMode.text = "Static Elements Mode is active!";
        ActiveMode2.text = "To switch it OFF, press (SE)";
    }
    if(Select.inst.selectedCon != null) {
        anyText = true;
        ActiveMode.text = "Connector switch is active!";
        ActiveMode2.text = "Select second connector";
    }

    UpdateModeTexts(ActiveMode, ActiveMode2, anyText);
    // Multisize mode has its own pair of texts, driven independently of the active-mode pair.
    UpdateModeTexts(MultisizeMode, MultisizeMode2, Global.inst.isMultiSize);
  }

    public void UpdateModeTexts(Text text1, Text text2, bool enabled) {
    // All earlier fades and pulses on both texts are dropped, so each call decides their state
    // from scratch.
    DOTween.Kill(text1.gameObject, false);
    DOTween.Kill(text2.gameObject, false);
    Color color1 = Global.inst.IsDraftMode ? Color.black : Color.white;
    Color color2 = Global.inst.IsDraftMode ? Color.white : Color.black;
    text1.GetComponent<Outline>().effectColor = color2;
    text2.GetComponent<Outline>().effectColor = color2;

    // Already showing: restarts an endless yoyo pulse between full alpha and half alpha (0.75 in
    // draft mode). The secondary line stays faint, at 0.2 alpha (0.5 in draft).
    if(enabled && text1.gameObject.activeSelf) {
        text1.color = color1;
        DOTween.To(()=> text1.color, x=>text1.color = x, new Color(text1.color.r, text1.color.g, text1.color.b, text1.color.a*(Global.inst.IsDraftMode ? 0.75f : 0.5f)), 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.OutCubic).SetId(text1.gameObject);
        color1.a = Global.inst.IsDraftMode ? 0.5f : 0.2f;
        text2.color = color1;
    } else if(!enabled && text1.gameObject.activeSelf) {
        DOTween.To(()=> text1.color, x=>text1.color = x, new Color(text1.color.r, text1.color.g, text1.color.b, 0), 0.25f).SetEase(Ease.OutCubic).SetId(text1.gameObject).OnComplete(()=> text1.gameObject.SetActive(false));
        DOTween.To(()=> text2.color, x=>text2.color = x, new Color(text2.color.r, text2.color.g, text2.color.b, 0), 0.25f).SetEase(Ease.OutCubic).SetId(text2.gameObject).OnComplete(()=> text2.gameObject.SetActive(false));
    } else if(enabled && !text1.gameObject.activeSelf) {
        color1.a = 0;
        text1.color = color1;
        text1.gameObject.SetActive(true);
        DOTween.To(()=> text1.color, x=>text1.color = x, new Color(text1.color.r, text1.color.g, text1.color.b, 1), 0.25f).SetEase(Ease.OutCubic).SetId(text1.gameObject).OnComplete(()=>inst.UpdateActiveMode());
        text2.color = color1;
        text2.gameObject.SetActive(true);
        DOTween.To(()=> text2.color, x=>text2.color = x, new Color(text2.color.r, text2.color.g, text2.color.b, Global.inst.IsDraftMode ? 0.5f : 0.2f), 0.25f).SetEase(Ease.OutCubic).SetId(text2.gameObject).OnComplete(()=>inst.UpdateActiveMode());
    }
  }

  public void ShowNewButtons() {
    StartCoroutine(crShowNewButtons());
  }

  public IEnumerator crShowNewButtons() {
    blackness.gameObject.SetActive(true);
    blackness.color = Color.clear;
    // Articles are turned off before the screen goes black, and the toggle is updated to match.
    if(Global.inst.isArticles) {
        Global.inst.ToggleArticles();
        bArticles.SetOn(false);
    }

    DOTween.To(()=> blackness.color, x=> blackness.color = x, Color.black, 0.5f).SetEase(Ease.OutCubic);
    yield return new WaitForSeconds(0.5f);

    // Draft mode is left while the screen is fully black, so the colour change is hidden.
    if(Global.inst.IsDraftMode) {
        bDraftMode.SetOn(false);
        Global.inst.ToggleDraft();
    }

    bNewSphere.gameObject.SetActive(true);
    bNewTriangle.gameObject.SetActive(true);
    // The buttons accept no clicks until their 0.25s fade-in has finished.
    bNewSphere.isInteractable = false;
    bNewTriangle.isInteractable = false;
    selectNewText.gameObject.SetActive(true);
    selectNewText.color = new Color(1, 1, 1, 0.0f);
    DOTween.To(()=> selectNewText.color, x=> selectNewText.color = x, Color.white, 0.25f).SetEase(Ease.OutCubic);
    bNewSphere.Fade(0.25f, false);
    bNewTriangle.Fade(0.25f, false);

    yield return new WaitForSeconds(0.25f);
    bNewSphere.SetInteractable(true);
    bNewTriangle.SetInteractable(true);
  }

  public void PlayNewSequence(ButtonWithText button) {
    // The new model is created first; the coroutine that follows only animates the picker away.
    if(button == bNewSphere)
        Global.inst.NewSphere();
    if(button == bNewTriangle)
        Global.inst.NewTriangle();
    StartCoroutine(crPlayNewSequence(button));
  }

  public IEnumerator crPlayNewSequence(ButtonWithText button) {
    bNewSphere.isInteractable = false;
    bNewTriangle.isInteractable = false;
    // Copies the clicked button's sprite and position into `newModelAnim`, which then fades in,
    // slides to the centre, and fades out with `blackness`.
    newModelAnim.sprite = button.image.sprite;
    newModelAnim.rectTransform.anchoredPosition = button.GetComponent<RectTransform>().anchoredPosition;
    newModelAnim.color = new Color(1, 1, 1, 0.0f);
    newModelAnim.gameObject.SetActive(true);
    DOTween.To(()=> newModelAnim.color, x=> newModelAnim.color = x, Color.white, 0.25f);
    yield return new WaitForSeconds(0.25f);

    // Both buttons fade out, including the one that was clicked, since `newModelAnim` now stands
    // in for it.
    bNewSphere.Fade(0.25f, true);
    bNewTriangle.Fade(0.25f, true);
    DOTween.To(()=> selectNewText.color, x=> selectNewText.color = x, new Color(1, 1, 1, 0.0f), 0.25f).SetEase(Ease.OutCubic);
    yield return new WaitForSeconds(0.25f);
    bNewSphere.gameObject.SetActive(false);
    bNewTriangle.gameObject.SetActive(false);
    selectNewText.gameObject.SetActive(false);

    DOTween.To(()=> newModelAnim.rectTransform.anchoredPosition, x=> newModelAnim.rectTransform.anchoredPosition = x, Vector2.zero, 0.5f).SetEase(Ease.OutCubic);
    yield return new WaitForSeconds(0.5f);

    DOTween.To(()=> blackness.color, x=> blackness.color = x, Color.clear, 0.5f).SetEase(Ease.OutCubic);
    DOTween.To(()=> newModelAnim.color, x=> newModelAnim.color = x, new Color(1, 1, 1, 0.0f), 0.5f).SetEase(Ease.OutCubic);
    yield return new WaitForSeconds(0.5f);
    blackness.gameObject.SetActive(false);
  }

  public void ToggleInterface(bool isVR = false) {
    // With `isVR` true the VR part ignores the parent group's alpha, so it stays visible while the
    // rest of the interface fades.
    vrPartGroup.ignoreParentGroups = isVR;
    DOTween.Kill(interfaceGroup, false);
    // Alpha above 0.1 counts as shown, so the call fades out; otherwise it fades in. A
    // half-finished fade is judged by this threshold.
    if(interfaceGroup.alpha > 0.1f) {
        DOTween.To(()=> interfaceGroup.alpha, x=> interfaceGroup.alpha = x, 0.0f, 0.5f).SetEase(Ease.OutCubic).SetTarget(interfaceGroup);
    } else {
        DOTween.To(()=> interfaceGroup.alpha, x=> interfaceGroup.alpha = x, 1.0f, 0.5f).SetEase(Ease.OutCubic).SetTarget(interfaceGroup);
    }
  }

  public void ShowArticles(string text) {
    // The text is always updated, but the fade-in runs only when the label is currently hidden.
    ArticlesText.text = text;
    if(ArticlesText.gameObject.activeSelf) return;

    // Completes any tween targeting this component, including draft-mode colour tweens, before the
    // article fade starts.
    DOTween.Kill(this, true);
    ArticlesText.gameObject.SetActive(true);
    Color artColor = ArticlesText.color;
    artColor.a = 1;
    DOTween.To(()=> ArticlesText.color, x=> ArticlesText.color = x, artColor, artShowTime).SetEase(ArtShowEase).SetTarget(this);
  }

  public void HideArticles() {
    if(!ArticlesText.gameObject.activeSelf) return;

    // Ends the same way as `ShowArticles`: the label fades out and is deactivated only when the
    // fade completes.
    DOTween.Kill(this, true);
    Color artColor = ArticlesText.color;
    artColor.a = 0;
    DOTween.To(()=> ArticlesText.color, x=> ArticlesText.color = x, artColor, artShowTime).SetEase(ArtShowEase).SetTarget(this)
        .OnComplete(()=> ArticlesText.gameObject.SetActive(false));
  }

  private void UpdateArticleVisibility() {
    // Returning early on an empty list also avoids the modulo-by-zero below.
    if(articleables.Count == 0) return;

    int counter = 0;
    // The cursor is wrapped back into range, since the list can shrink between calls.
    if(nextArticleInd > articleables.Count-1) nextArticleInd = 0;
    int startInd = nextArticleInd;

    // Refreshes at most 10 items per call and stops early after a full lap. Example: 25 items
    // starting at 20 refresh 20–24 and 0–4, leaving the cursor at 5. With 3 items starting at 1,
    // it refreshes 1, 2 and 0.
    do {
        articleables[nextArticleInd].UpdateArticleVisibility();
        counter++;
        nextArticleInd = (nextArticleInd + 1) % articleables.Count;
    } while(counter < 10 && nextArticleInd != startInd);
  }

  public void OnGUI()
  {

    // Labels are painted only in article mode on the flat screen; in VR this method draws nothing.
    if(!Global.inst.isArticles)
        return;

    if(VRControl.inst.isVR)
        return;

    UpdateArticleVisibility();

    foreach(IArticleable a in articleables)  {
        if(!a.IsShowArticle())
            continue;

        if(!a.IsArticleVisible()) continue;

        // IMGUI counts y from the top, so screen y is flipped as Screen.height - screenPoint.y.
        // Points with z below 0 are behind the camera.
        Vector3 screenPoint = Camera.main.WorldToScreenPoint(a.GetArticlePos());
        if(screenPoint.z < 0) continue;
        // Time since the item's visibility changed drives a 0.25s fade-in. Example: after 0.1s the
        // alpha is 0.1 / 0.25 = 0.4.
        float changeTimeElapsed = Time.time - a.GetVisChangeTime();

        float offset = 5;

        // Circle articles get a 20×20 badge centred on the point. Label text then switches to
        // `uiBGColor`, so it reads on top of the foreground-coloured badge.
        if(a.GetArticleKind() == ArticleKinds.circle) {
            GUI.contentColor = uiFGColor;
            Color imageColor = uiFGColor;

            if(changeTimeElapsed < 0.25f) {
                GUI.contentColor = new Color(GUI.contentColor.r, GUI.contentColor.g, GUI.contentColor.b, changeTimeElapsed / 0.25f);
                imageColor.a = changeTimeElapsed / 0.25f;
            }
            
            GUI.DrawTexture(new Rect(screenPoint.x-10, Screen.height - screenPoint.y-10, 20, 20), ConArticleTexture, ScaleMode.StretchToFill, true, 1f, imageColor, 0.0f, 0.0f);
            GUI.contentColor = uiBGColor;
        } else if(a.GetArticleKind() == ArticleKinds.capsule) {
            GUI.contentColor = uiFGColor;
            Color imageColor = uiFGColor;
            if(changeTimeElapsed < 0.25f) {
                GUI.contentColor = new Color(GUI.contentColor.r, GUI.contentColor.g, GUI.contentColor.b, changeTimeElapsed / 0.25f);
                imageColor.a = changeTimeElapsed / 0.25f;
            }
            // Capsule badges are 30×20, so the label shifts 10 pixels left instead of 5.
            GUI.DrawTexture(new Rect(screenPoint.x-15, Screen.height - screenPoint.y-10, 30, 20), CapsuleArticleTexture, ScaleMode.StretchToFill, true, 1f, imageColor, 0.0f, 0.0f);
            offset = 10;
            GUI.contentColor = uiBGColor;
        } else if(a.GetArticleKind() == ArticleKinds.module) {
            TexKinds kind = Global.inst.GetTexKind((a as Module).style.texKind);
            // Module labels use the UI foreground colour only on off, hole and lens textures, and
            // black on every other texture.
            GUI.contentColor = (kind == TexKinds.off || kind == TexKinds.hole || kind == TexKinds.lens) ? uiFGColor : Color.black;
        }
        if(changeTimeElapsed < 0.25f) {
            GUI.contentColor = new Color(GUI.contentColor.r, GUI.contentColor.g, GUI.contentColor.b, changeTimeElapsed / 0.25f);
        }

        // The label box starts `offset` pixels left of the point and 10 pixels above it, in the
        // top-down GUI coordinates.
        GUI.Label(new Rect(screenPoint.x-offset, Screen.height - screenPoint.y-10, 100, 100), a.GetArticle());
    }
  }
}

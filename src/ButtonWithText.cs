using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
public class ButtonWithText : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {

  public Image image;
  public Image imageDesat;
  public Text text;
  public UnityEvent action;

  public Texture2D envTex;

  public Sprite sprNonDraft;
  public Sprite sprDraft;

  public string openFilePath = string.Empty;
  public string ToggleGroup = string.Empty;

  public bool isToggle;
  public bool isOn;
  public bool isInteractable = true;

  public bool useCustomScale;
  public float customScale = 1;

  public bool useCustomAlpha;
  public float customAlpha = 1;

  public bool customStartColor;

  bool isBusy;
  bool isOver;

  void Start() {
    // if not using custom color, use defaults
    if (!customStartColor) {
      UpdateColor();
    }

    if (imageDesat) {
      // The desaturated overlay starts hidden and appears only on hover.
      imageDesat.color = new Color(1, 1, 1, 0);
    }
  }

  public void SetInteractable(bool value) {
    isInteractable = value;
    UpdateColor();
  }

  public void SetVisible(bool value) {
    if (image != null)
      image.gameObject.SetActive(value);
    if (text != null)
      text.gameObject.SetActive(value);
  }

  public void UpdateColor(float animTime = -1) {
    Color col = UI.inst.btnColorDefault;

    if (!isInteractable) {
      col = UI.inst.btnColorDisabled;
    } else if (isToggle) {
      col = isOn ? UI.inst.btnColorOver : UI.inst.btnColorOff;
    } else if (isOver) {
      col = UI.inst.btnColorOver;
    }

    if (useCustomAlpha)
      col.a = customAlpha;

    // Text follows the image's alpha but not its tint: black on the draft look, white otherwise.
    Color textCol = Global.inst.IsDraftMode ? Color.black : Color.white;
    textCol.a = col.a;

    // if theres a text element, update the color of the button text and outline
    if (text) {
      // Tweens made here are not tagged with this component, so DOTween.Kill(this) in the pointer
      // handlers does not stop them.
      if (animTime > 0)
        DOTween.To(() => text.color, x => text.color = x, textCol, animTime).SetEase(Ease.OutCubic);
      else
        text.color = textCol;

      if (text.GetComponent<Outline>()) {
        Color shadowCol = Global.inst.IsDraftMode ? new Color(1, 1, 1, 0.5f) : Color.black;

        // The outline is always turned off here, although its colour and distance are still
        // refreshed.
        text.GetComponent<Outline>().enabled = false;
        text.GetComponent<Outline>().effectColor = shadowCol;
        text.GetComponent<Outline>().effectDistance = Vector2.one * 0.5f;
      }
    }

    // if theres an image element, update the sprite and color of the button img
    if (image) {
      // if draft mode, and the draft sprite is appended, change it
      if (Global.inst.IsDraftMode && sprDraft != null) {
        image.sprite = sprDraft;
      }
      // if not draft mode, and the nondraft sprite is appended, change it
      if (!Global.inst.IsDraftMode && sprNonDraft != null) {
        image.sprite = sprNonDraft;
      }

      Color imgCol = col;

      if (animTime > 0)
        DOTween.To(() => image.color, x => image.color = x, imgCol, animTime).SetEase(Ease.OutCubic);
      else
        image.color = imgCol;

      if (imageDesat) {
        // The desaturated overlay is fully shown only while the pointer is over the button.
        float desatAlpha = 0;
        if (isOver)
          desatAlpha = 1;
        if (animTime > 0)
          DOTween.To(() => imageDesat.color, x => imageDesat.color = x, new Color(1, 1, 1, desatAlpha), animTime).SetEase(Ease.OutCubic);
        else
          imageDesat.color = new Color(1, 1, 1, desatAlpha);
      }
    }
  }

  // if fading, change the colors then change em back
  // this is to avoid the tweening conflicting
  public void Fade(float time, bool toBlack) {
    Color endColor = UI.inst.btnColorDefault;
    if (toBlack) {
      endColor.a = 0;
    }

    if (text) {
      // The starting colour is set directly first, so the fade always runs from a known value and
      // not from whatever a running tween left.
      text.color = toBlack ? UI.inst.btnColorDefault : new Color(1, 1, 1, 0);
      DOTween.To(() => text.color, x => text.color = x, endColor, time).SetEase(toBlack ? Ease.OutCubic : Ease.InCubic);
    }
    if (image) {
      image.color = toBlack ? UI.inst.btnColorDefault : new Color(1, 1, 1, 0);
      DOTween.To(() => image.color, x => image.color = x, endColor, time).SetEase(toBlack ? Ease.OutCubic : Ease.InCubic);
    }
  }

  public void OnPointerEnter(PointerEventData eventData) {
    isOver = true;

    // isOver is still recorded when disabled, so UpdateColor stays correct once the button is
    // enabled again.
    if (!isInteractable)
      return;

    // prevent animations breaking when the user is clicking
    if (isBusy)
      return;

    // Tweens here are tagged with this component, so killing by this target stops any hover or
    // press tween still running before the new one starts.
    DOTween.Kill(this, false);

    // scale animation
    Transform target = null;
    if (image) {
      target = image.transform;
    } else if (text) {
      target = text.transform;
    }
    if (target != null) {
      float endVal = UI.inst.btnScaleOver;
      if (useCustomScale) {
        endVal = customScale;
      }
      DOTween.To(() => target.localScale, x => target.localScale = x, new Vector3(endVal, endVal, 1), UI.inst.btnTimeOver)
         .SetEase(UI.inst.btnEaseEnter)
         .SetTarget(this);
    }

    // color animation
    if (!isToggle) {
      Color endColor = UI.inst.btnColorOver;

      if (useCustomAlpha)
        endColor.a = customAlpha;

      if (text) {
        Color textCol = Global.inst.IsDraftMode ? Color.black : Color.white;
        textCol.a = endColor.a;

        DOTween.To(() => text.color, x => text.color = x, textCol, UI.inst.btnTimeOver)
         .SetEase(UI.inst.btnEaseEnter)
         .SetTarget(this);
      }
      if (image) {
        DOTween.To(() => image.color, x => image.color = x, endColor, UI.inst.btnTimeOver)
         .SetEase(UI.inst.btnEaseEnter)
         .SetTarget(this);

        // desaturated image if any
        // reversed in OnPointerExit
        if (imageDesat)
          DOTween.To(() => imageDesat.color, x => imageDesat.color = x, new Color(1, 1, 1, 1), UI.inst.btnTimeOver)
           .SetEase(UI.inst.btnEaseEnter)
           .SetTarget(this);
      }
    }
  }

  public void OnPointerExit(PointerEventData eventData) {
    isOver = false;

    if (!isInteractable)
      return;

    // prevent animations breaking when the user is clicking
    if (isBusy)
      return;

    DOTween.Kill(this, false);

    // scale animation
    Transform target = null;
    if (image) {
      target = image.transform;
    } else if (text) {
      target = text.transform;
    }
    if (target != null)
      DOTween.To(() => target.localScale, x => target.localScale = x, Vector3.one, UI.inst.btnTimeOver)
         .SetEase(UI.inst.btnEaseEnter)
         .SetTarget(this);

    // color animation
    if (!isToggle) {
      Color endColor = UI.inst.btnColorDefault;
      if (useCustomAlpha) {
        endColor.a = customAlpha;
      }

      if (text) {
        Color textCol = Global.inst.IsDraftMode ? Color.black : Color.white;
        textCol.a = endColor.a;

        DOTween.To(() => text.color, x => text.color = x, textCol, UI.inst.btnTimeOver)
         .SetEase(UI.inst.btnEaseExit)
         .SetTarget(this);
      }
      if (image) {
        DOTween.To(() => image.color, x => image.color = x, endColor, UI.inst.btnTimeOver)
         .SetEase(UI.inst.btnEaseExit)
         .SetTarget(this);

        // desaturated image if any
        // reversed in OnPointerEnter
        if (imageDesat)
          DOTween.To(() => imageDesat.color, x => imageDesat.color = x, new Color(1, 1, 1, 0), UI.inst.btnTimeOver)
           .SetEase(UI.inst.btnEaseExit)
           .SetTarget(this);
      }
    }
  }

  public void OnPointerClick(PointerEventData eventData) {
    if (!isInteractable)
      return;

    // toggle this button if its a toggle
    if (isToggle)
      SetOn(!isOn);

    // run action
    action.Invoke();

    // open gallery file if any
    if (openFilePath != string.Empty)
      Gallery.inst.OpenGalleryFile(this);

    // Complete before the press tween so a half-finished hover or press tween ends at its end
    // value and cannot fight the yoyo below.
    DOTween.Kill(this, true);

    // ignore clicks while in busy
    isBusy = true;

    // pressed scale animation
    Transform target = null;
    if (image) {
      target = image.transform;
    } else if (text) {
      target = text.transform;
    }
    if (target != null)
      // bit of a hack but lets you know that buttons are being clicked
      DOTween.To(() => target.localScale, x => target.localScale = x, new Vector3(useCustomScale ? 1f : UI.inst.btnScalePressed, useCustomScale ? 1f : UI.inst.btnScalePressed, 1), UI.inst.btnTimePressed)
         .SetEase(UI.inst.btnEasePressed)
         .SetLoops(2, LoopType.Yoyo)
         .SetTarget(this)
         .OnComplete(() => {
             // The yoyo runs out and back, so the scale ends where it began; only then are hover
             // events accepted again.
             isBusy = false;
           // If the pointer left during the press, the exit was skipped while busy, so it is
           // replayed here to shrink and recolour the button.
           if (!isOver)
             OnPointerExit(eventData);
         });
  }

  public void SetOn(bool _isOn) {
    isOn = _isOn;
    UpdateColor();
  }
}

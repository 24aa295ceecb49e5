/*
 * Swaps the sibling ButtonWithText between play and pause sprites for both draft and normal modes,
 * and relabels the text to match.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlayButton : MonoBehaviour {
  public Image image;
  public Text text;

  public Sprite sprPlay;
  public Sprite sprPause;

  public Sprite sprPlayDraft;
  public Sprite sprPauseDraft;

  public void SetPlaying(bool isPlaying) {
    GetComponent<ButtonWithText>().sprDraft = isPlaying ? sprPauseDraft : sprPlayDraft;
    GetComponent<ButtonWithText>().sprNonDraft = isPlaying ? sprPause : sprPlay;
    // UpdateColor is what copies the chosen sprite onto the image for the current mode, so the
    // swap shows at once.
    GetComponent<ButtonWithText>().UpdateColor();
    text.text = isPlaying ? "PAUSE" : "PLAY";
  }
}
